  /*
   * Paints the contents of one chart panel and converts between pixel rows and scale values.
   * GetSortedBackColorSeries builds an ordered list of series containers, while DoPaintBars and
   * DrawIndicator render bar series and indicators clipped to the panel bounds, each on its own
   * scale range. DrawChartObject filters drawing objects by panel, attachment and visible range,
   * and records them in chartControl.chartObjectsDrawn so that later panels in the same pass skip
   * them. The price and crosshair markers draw labels on the axes. GetMin, GetMax, GetValueByY and
   * the step-size helper all read the same per-scale yAxisTmpValues and the panel bounds, so those
   * must hold the current scale when these methods run.
   */
  using System;
using System.Drawing;
using System.Collections;
using VeltaLia.Cbi;
using VeltaLia.Indicator;
using VeltaLia.Data;
using VeltaLia.Strategy;
using System.Drawing.Drawing2D;

namespace VeltaLia.Gui.Chart
{
	internal partial class ChartPanel
	{		
		/// <summary>
		/// Returns the chart series containers sorted for the back color series.
		/// </summary>
		private ArrayList GetSortedBackColorSeries()
		{
			// chartSeriesContainerSegment gathers the containers whose primary series is a bar
			// series on this panel. chartSeriesContainers is the list that is returned.
			ArrayList chartSeriesContainerSegment	= new ArrayList();
			ArrayList chartSeriesContainers			= new ArrayList();
			
			// The loop runs under a lock on ChartObjects, so any other code that locks the same
			// collection cannot change it during enumeration.
			lock (chartControl.ChartObjects)
				foreach (ChartObject chartObject in chartControl.ChartObjects)
					if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
						chartSeriesContainers.Add(chartObject);
			
			// Each strategy is wrapped in a new container so it sorts in the same list as the
			// indicator containers.
			foreach (StrategyBase strategy in chartControl.Strategies)
			{
				ChartSeriesContainer chartSeriesContainer		= new ChartSeriesContainer();
				chartSeriesContainer.strategy					= strategy;
				chartSeriesContainers.Add(chartSeriesContainer);
			}

			// Only the indicator and strategy containers are sorted here. The color-series
			// containers added below keep their insertion position.
			chartSeriesContainers.Sort(new Globals.ChartObjectComparer());
			
			// Element 1 of saColorSeries goes after all sorted indicators and strategies in the
			// first part. Its container has no indicator and no strategy, so the matching loop
			// below never selects it.
			if (chartControl.saColorSeries != null && chartControl.saColorSeries[1] != null)
			{
				ChartSeriesContainer chartSeriesContainer 				= new ChartSeriesContainer();
				chartSeriesContainer.colorSeries						= chartControl.saColorSeries[1];
				chartSeriesContainers.Add(chartSeriesContainer);
			}
			
			lock (chartControl.ChartObjects)
			{
				// For each bar series on the chart, this keeps the probes whose first BarsArray
				// entry is that series. Indicators must also map to this panel through
				// GetPanelIdx, while strategies are checked through the bars' own Panel.
				foreach (ChartObject chartObject in chartControl.ChartObjects)
					if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null)
					{	
						Bars bars = (chartObject as ChartSeriesContainer).barsArray;
				
						foreach (ChartObject probe in chartSeriesContainers) 
							if ((probe as ChartSeriesContainer).indicator != null &&
								chartControl.GetPanelIdx((probe as ChartSeriesContainer).indicator) == panel && 										// indicator must be in this panel
								(probe as ChartSeriesContainer).indicator.BarsArray.Length > 0 && 
								(probe as ChartSeriesContainer).indicator.BarsArray[0] == bars)															//indicator.barsArray[0] == primarySeries
									chartSeriesContainerSegment.Add(probe);
							else if (bars.Panel == panel && 
								(probe as ChartSeriesContainer).strategy != null &&
								(probe as ChartSeriesContainer).strategy.BarsArray.Length > 0 && 
								(probe as ChartSeriesContainer).strategy.BarsArray[0] == bars)															// strategy.barsArray[0] == primarySeries
									chartSeriesContainerSegment.Add(probe);
					}
			}
			
			// sort for the indicators and add a seperator to the list; thereafter add the indicators to chartSeriesContainers
			chartSeriesContainerSegment.Sort(new Globals.ChartObjectComparer());
			// A string element separates the two parts, so the returned ArrayList mixes a string
			// with ChartSeriesContainer objects. Consumers must check the element type.
			chartSeriesContainers.Add("");

			// Containers in the segment were already added above, so each one appears twice: once
			// before the separator and once after it.
			foreach (ChartObject chartObject in chartSeriesContainerSegment)
				chartSeriesContainers.Add(chartObject);
			
			// add a new chartObject to the list to be able to override the indicator colors
			if (chartControl.saColorSeries != null && chartControl.saColorSeries[0] != null)
			{
				// Element 0 of saColorSeries is appended last, after the panel-specific
				// containers, so it comes after them in the list.
				ChartSeriesContainer chartSeriesContainer 				= new ChartSeriesContainer();
				chartSeriesContainer.colorSeries						= chartControl.saColorSeries[0];
				chartSeriesContainers.Add(chartSeriesContainer);
			}
			// Result order is: sorted indicators and strategies, optional color series 1,
			// separator, this panel's sorted containers, optional color series 0.
			return chartSeriesContainers;
		}
		
		/// <summary>
		/// Plots the Bars or ChartStyle associated with a ChartPanel to a graphic object.
		/// </summary>
		internal ArrayList DoPaintBars(Graphics graphics, Bars barsTmp, ChartStyle chartStyle, bool getOutline)
		{
			// barDistanceOutline stays 0 when no outline is requested. The loop tests !getOutline
			// first, so the modulo by zero is never evaluated.
			int barDistanceOutline	= 0;
			ArrayList outlineCoordinates = null;
			if (getOutline)
			{
				outlineCoordinates		= new ArrayList();
				// With equidistant bars the chart-wide painted count is used. Otherwise the count
				// is this series' cached index span, floored at 0.
				int barsPainted			= chartControl.EquidistantBars ? chartControl.BarsPainted : Math.Max(0, barsTmp.cacheLastIdxPainted - barsTmp.cacheFirstIdxPainted);
				// Sampling spacing grows with the visible bar count. 3 bars give 1, 5 bars give 2,
				// 90 bars give max(3, 3) = 3, and 300 bars give 10.
				barDistanceOutline		= barsPainted <= 3 ? 1 : barsPainted <= 8 ? 2 : Math.Max(3, barsPainted / 30);
			}
			
			// Clipping to the panel bounds keeps the chart style from painting into neighbouring
			// panels or axes.
			graphics.SetClip(bounds);

			for (int idx = barsTmp.cacheFirstIdxPainted; idx <= barsTmp.cacheLastIdxPainted; idx++)
			{			
				// Only indices divisible by the spacing are sampled. With spacing 3 over indices
				// 10 to 20, the points come from bars 12, 15 and 18.
				if (!getOutline || idx % barDistanceOutline != 0)		
					continue;

				// The x coordinate comes from the bar index in equidistant mode, or from the bar's
				// end time otherwise.
				int x					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxEquidistant(idx) : chartControl.GetXByTime(barsTmp.GetTimeEnd(idx));						
				// Each outline point sits at the bar's close price on the series' own scale.
				outlineCoordinates.Add(new Point(x, chartControl.GetYByValue(barsTmp, barsTmp.GetClose(idx))));
			}

			// The chart style receives the cached visible index range and the min and max of the
			// series' scale, so those must already be computed.
			chartStyle.PaintBars(chartControl, graphics, barsTmp, panel, barsTmp.cacheFirstIdxPainted, barsTmp.cacheLastIdxPainted, bounds, 
				yAxisTmpValues[(int) barsTmp.ScaleJustification].max, yAxisTmpValues[(int) barsTmp.ScaleJustification].min);
			
			// The return value is null when getOutline is false; otherwise it holds the sampled
			// close points.
			return outlineCoordinates;
		}
		
		/// <summary>
		/// Draws the order price marker on the right axis of the ChartPanel.
		/// </summary>
		internal void DoPaintOrderPrice(Graphics graphics, double price, Color backColor)
		{
			// The marker is skipped when the price lies outside the right scale. The negated <=
			// test also rejects NaN.
			if (price < GetMin(ScaleJustification.Right) || !(price <= GetMax(ScaleJustification.Right)))
				return;

			// The primary series is needed only to format the price with its instrument's rules.
			Bars bars = chartControl.GetPrimarySeries();
			if (bars == null)
				return;
			
			string priceText				= bars.Instrument.MasterInstrument.FormatPrice(price);
			SizeF priceTextLength			= graphics.MeasureString(priceText, chartControl.Font);
			Size priceSizeText				= priceTextLength.ToSize();
			// X0 sits inside the right axis area, shifted by half the text height to leave room
			// for the arrow tip.
			int X0							= X + Width - chartControl.yAxisOffsetRight + priceSizeText.Height/2;
			// Y0 is the top of the label, placed so the text centres on the price's pixel row.
			int Y0							= GetYByValue(price, ScaleJustification.Right) - chartControl.textHeight/2 - 1;
			
			// The points form a rectangle with a left-pointing tip at the vertical centre. The
			// last point repeats the first to close the outline.
			Point[] points					= new Point[] 
											{																
												new Point(X0									, Y0),
												new Point(X0 + priceSizeText.Width - 1			, Y0),
												new Point(X0 + priceSizeText.Width - 1			, Y0 + priceSizeText.Height),
												new Point(X0									, Y0 + priceSizeText.Height),
												new Point(X0 - priceSizeText.Height/2			, Y0 + priceSizeText.Height/2),
												new Point(X0									, Y0)
											};

			// The marker gets the active color only while the newest bar is in view. Equidistant
			// mode compares the last painted bar index, otherwise the last painted time is
			// compared with the final bar's end time. If the newest bar is not in view, the shared
			// inactive brush is used.
			SolidBrush axisBrush;
			if (chartControl.EquidistantBars)
				axisBrush					= chartControl.LastBarPainted >= barsArray[0].Count - 1 	? new SolidBrush(backColor) : chartControl.chartData.priceMarkerInactive;
			else
				axisBrush					= chartControl.LastBarTimePainted >= barsArray[0].GetTimeEnd(barsArray[0].Count - 1) 	? new SolidBrush(backColor) : chartControl.chartData.priceMarkerInactive;
			// The fill is drawn first so the outline and text lie on top of it.
			graphics.FillPolygon(axisBrush, points);

			// Anti-aliasing is enabled only for the outline and then restored, so later drawing on
			// this Graphics is unaffected.
			SmoothingMode oldSmoothingMode	= graphics.SmoothingMode;
			graphics.SmoothingMode			= SmoothingMode.AntiAlias;
			
			graphics.DrawPolygon(chartControl.axisPen, points);
			graphics.SmoothingMode			= oldSmoothingMode;
			
			// The text brush is derived from the fill color so the label contrasts with its
			// background.
			graphics.DrawString(priceText, chartControl.Font, chartControl.GetAxisBrush(axisBrush.Color), X0, Y0,
				chartControl.stringFormatAxisYRight);
			
			// Only a brush created in this call is disposed. The shared inactive brush belongs to
			// chartData and must stay usable.
			if (axisBrush != chartControl.chartData.priceMarkerInactive)
				axisBrush.Dispose();
		}
		
		/// <summary>
		/// Draws the average entry price marker on the ChartPanel.
		/// </summary>
		private void DoPaintPositionPrice(Graphics graphics)
		{
			// Nothing is drawn without an open position, or when the average price lies outside
			// the right scale. NaN is also excluded by the negated comparison.
			if (chartControl.chartTrader.position == null || 
				chartControl.chartTrader.position.AvgPrice < GetMin(ScaleJustification.Right) || !(chartControl.chartTrader.position.AvgPrice <= GetMax(ScaleJustification.Right)))
				return;

			// Unlike the order marker, this formats with the panel's first bar series rather than
			// the chart's primary series.
			string priceText				= barsArray[0].Instrument.MasterInstrument.FormatPrice(chartControl.chartTrader.position.AvgPrice);
			SizeF priceTextLength			= graphics.MeasureString(priceText, chartControl.Font);
			Size priceSizeText				= priceTextLength.ToSize();
			int X0							= X + Width - chartControl.yAxisOffsetRight + priceSizeText.Height/2;
			int Y0							= GetYByValue(chartControl.chartTrader.position.AvgPrice, ScaleJustification.Right) - chartControl.textHeight/2 - 1;
			
			Point[] points					= new Point[] 
											{																
												new Point(X0,													Y0),
												new Point(X0 + priceSizeText.Width - 1,							Y0),
												new Point(X0 + priceSizeText.Width - 1,							Y0 + priceSizeText.Height),
												new Point(X0,													Y0 + priceSizeText.Height),
												new Point(X0 - priceSizeText.Height/2,							Y0 + priceSizeText.Height/2),
												new Point(X0,													Y0)
											};

			// The same active/inactive rule as the order marker applies, but the active color
			// comes from the entry price pen.
			SolidBrush axisBrush;
			if (chartControl.EquidistantBars)
				axisBrush					= chartControl.LastBarPainted >= barsArray[0].Count - 1 	? new SolidBrush(chartControl.EntryPricePen.Color) : chartControl.chartData.priceMarkerInactive;
			else
				axisBrush					= chartControl.LastBarTimePainted >= barsArray[0].GetTimeEnd(barsArray[0].Count - 1) 	? new SolidBrush(chartControl.EntryPricePen.Color) : chartControl.chartData.priceMarkerInactive;
			graphics.FillPolygon(axisBrush, points);

			SmoothingMode oldSmoothingMode	= graphics.SmoothingMode;
			graphics.SmoothingMode			= SmoothingMode.AntiAlias;
			
			graphics.DrawPolygon(chartControl.axisPen, points);
			graphics.SmoothingMode			= oldSmoothingMode;
			
			graphics.DrawString(priceText, chartControl.Font, chartControl.GetAxisBrush(axisBrush.Color), X0, Y0,
				chartControl.stringFormatAxisYRight);
			
			// The brush is disposed only when it was created locally, never the shared inactive
			// brush.
			if (axisBrush != chartControl.chartData.priceMarkerInactive)
				axisBrush.Dispose();
		}

		/// <summary>
		/// Draws the chart object onto the chartcontrol.
		/// </summary>
		private void DrawChartObject(Graphics graphics, ChartObject chartObject)
		{
			// With no bar series on the chart there is no coordinate basis, so nothing is drawn.
			if (chartControl.BarsArray.Length == 0)
				return;

			if (chartObject.disposed)
				return;

			// chartObjectsDrawn spans all panels in a paint pass. An object already handled by
			// another panel is skipped, which also keeps the later Add from hitting a duplicate
			// key.
			if (chartControl.chartObjectsDrawn.Contains(chartObject))
				return;
	
			// Objects that end before the first bar are dropped. Horizontal lines, Fibonacci
			// extensions and fixed text are exempt and still drawn.
			if ((chartControl.EquidistantBars && chartObject.GetMaxBar() < 0) || (!chartControl.EquidistantBars && chartObject.GetMaxTime() < chartControl.commonSession.BarsMinTime))	// the chartControl.commonSession has no timezones and is therefore more consistant
			{
				if (!(chartObject is ChartHorizontalLine)  && !(chartObject is FibonacciExtensions) && !(chartObject is ChartTextFixed))		// hlines are drawn all the time (between the bars)
					return;																	
			}
			
			// These are exact type checks, so subclasses of ChartRegion or ChartTextFixed fall
			// through to the general branch.
			if (chartObject.GetType() == typeof(ChartRegion))
			{			
				if (chartObject.Panel != panel)
					return;
				
				// A region is visible if its start or end lies in the painted range, or if it
				// spans the range in either direction. The right end includes virtual margin bars
				// for start and end bars. Time-based clauses cover non-equidistant mode.
				if (!((chartControl.EquidistantBars && chartControl.FirstBarPainted <= chartObject.StartBar && chartObject.StartBar <= chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) 		||
					(chartControl.FirstBarPainted <= (chartObject as ChartRegion).EndBar && (chartObject as ChartRegion).EndBar <= chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) 					||
					(chartObject.StartBar <= chartControl.FirstBarPainted && chartControl.LastBarPainted <= (chartObject as ChartRegion).EndBar) 																				||
					((chartObject as ChartRegion).EndBar <= chartControl.FirstBarPainted && chartControl.LastBarPainted <= chartObject.StartBar) 																				||
					(!chartControl.EquidistantBars && chartControl.FirstBarTimePainted <= chartObject.Time && chartObject.Time <= chartControl.LastBarTimePainted) 															||
					(chartControl.FirstBarTimePainted <= (chartObject as ChartRegion).EndTime && (chartObject as ChartRegion).EndTime <= chartControl.LastBarTimePainted)					||
					(chartObject.Time <= chartControl.FirstBarTimePainted && chartControl.LastBarTimePainted <= (chartObject as ChartRegion).EndTime)										||
					((chartObject as ChartRegion).EndTime <= chartControl.FirstBarTimePainted && chartControl.LastBarTimePainted <= chartObject.Time)))											
						return;
				
				// The region is plotted on the scale of the panel's first bar series, else the
				// first indicator, else Right. It then gets its own setting back, so the stored
				// justification is unchanged.
				ScaleJustification scaleJustificationBackup	= chartObject.ScaleJustification;
				chartObject.ScaleJustification				= barsArray.Length > 0 ? barsArray[0].ScaleJustification : 
					indicators.Length > 0 ? indicators[0].ScaleJustification : ScaleJustification.Right;
				chartObject.Plot(chartControl, graphics, false);
				chartObject.ScaleJustification				= scaleJustificationBackup;
				chartControl.chartObjectsDrawn.Add(chartObject, chartObject);

			}
			else if (chartObject.GetType() == typeof(ChartTextFixed))	// ChartTextFixed
			{
				// Fixed text is drawn without range checks and is never passed as selected.
				chartObject.Plot(chartControl, graphics, false);
				chartControl.chartObjectsDrawn.Add(chartObject, chartObject);
			}
			else
			{
				// Several branches below overwrite Panel to draw here. The finally block restores
				// it even when the method returns early.
				int panelBackup						= chartObject.Panel;
			
				try
				{
					bool drawOnPricePanel 			= false;
					bool isOnVisibleBarSeries		= false;
					bool drawOnScriptsPanel 		= false;
					
					// An instrument-attached object moves to this panel if any bar series here has
					// the same instrument full name. Otherwise it keeps its own panel and faces
					// the panel test below.
					if (chartObject.AttachedTo is Instrument)
					{
						foreach (Bars bars in barsArray)
						{
							if (bars.Instrument.FullName == (chartObject.AttachedTo as Instrument).FullName)
							{
								chartObject.Panel = panel;
								break;
							}
						}
					}
					
					else if (chartObject.AttachedTo is Bars)
					{
						// A bars-attached object is drawn only if its exact Bars instance is on
						// this panel. drawOnPricePanel then bypasses the panel test.
						bool isAttachedToBars	= false;
						foreach (Bars bars in barsArray)
							if (bars == chartObject.AttachedTo)
							{
								drawOnPricePanel	= true;
								isAttachedToBars	= true;
								break;
							}
						if (!isAttachedToBars)
							return;
					}
					else if (chartObject.AttachedTo is IndicatorBase)
					{	
						// An object drawn by an indicator with DrawOnPricePanel goes to the panel
						// of that indicator's primary series. Otherwise it is drawn only on the
						// indicator's own panel, and any other panel skips it.
						if (chartObject.drawnByScript != null && 
							chartObject.drawnByScript is IndicatorBase &&
							(chartObject.drawnByScript as IndicatorBase).DrawOnPricePanel &&
							(chartObject.drawnByScript as IndicatorBase).BarsArray != null &&
							(chartObject.drawnByScript as IndicatorBase).BarsArray.Length > 0 &&
							panel == (chartObject.drawnByScript as IndicatorBase).BarsArray[0].Panel)
						{
							drawOnScriptsPanel	= true;
							chartObject.Panel	= panel;
						}
						else if (panel == chartControl.GetPanelIdx(chartObject.AttachedTo as IndicatorBase))
						{
							chartObject.Panel	= panel;
						}
						else
							return;
						
					}
					else if (chartObject is ChartExecution)
					{
						// An execution on this panel takes the scale of the bar series with the
						// same instrument, so its marker lines up with those prices.
						if (chartObject.Panel == panel)
						{
							isOnVisibleBarSeries	= true;
							foreach (Bars bars in barsArray)
							{
								if (bars.Instrument == (chartObject as ChartExecution).Execution.Instrument)
								{
									chartObject.ScaleJustification = bars.ScaleJustification;
									break;
								}
							}
						}
					}
					else if (chartObject.AttachedTo == null && chartObject.VisibleOnInstrument != "")
					{
						// An unattached object restricted to an instrument is drawn only where a
						// bar series with that full name exists.
						bool visibleOnInstrument = false;
						foreach (Bars bars in barsArray)
						{
							if (bars.Instrument.FullName == chartObject.VisibleOnInstrument)
							{
								visibleOnInstrument	= true;
								break;
							}
						}
						if (!visibleOnInstrument)
							return;
					}
				
					// This is the final panel test. The flags let objects whose own Panel differs
					// still be drawn here.
					if (chartObject.Panel != panel && !drawOnPricePanel && !isOnVisibleBarSeries && !drawOnScriptsPanel)
						return;

					// do not draw chartexecutions if plotting executions is turned off for the series
					if (chartObject is ChartExecution && !chartControl.RestrictedMenu && (int) ((chartObject as ChartExecution).globalObjectBarSeries.barsData.PlotExecutions) == 0)
						return;
				
					// Trade lines that lie fully left of the view are skipped. A line is drawn
					// only when both ends are at or before the last painted bar. With bars 100 to
					// 200 painted, 90 to 95 is skipped, 150 to 210 is not drawn, and 120 to 180 is
					// drawn.
					if (chartObject is ChartExecution && chartObject.Panel == panel)
					{
						foreach (ChartLine chartLine in (chartObject as ChartExecution).tradeLines)
						{				
							if (chartControl.EquidistantBars && chartLine.StartBar < chartControl.FirstBarPainted && chartLine.EndBar < chartControl.FirstBarPainted)
								continue;
							if (!chartControl.EquidistantBars && chartLine.Time < chartControl.FirstBarTimePainted && chartLine.EndTime < chartControl.FirstBarTimePainted)
								continue;

							if ((chartControl.EquidistantBars && chartLine.StartBar <= chartControl.LastBarPainted && chartLine.EndBar <= chartControl.LastBarPainted) || 
								(!chartControl.EquidistantBars && chartLine.Time <= chartControl.LastBarTimePainted && chartLine.EndTime <= chartControl.LastBarTimePainted))
								chartLine.Plot(chartControl, graphics, false);
						}
					}					
					
					// This is true when the object's Y value lies within the min and max of its
					// own scale.
					bool isOnChartRange					= yAxisTmpValues[(int) chartObject.ScaleJustification].min <= chartObject.Y && chartObject.Y <= yAxisTmpValues[(int) chartObject.ScaleJustification].max;
					
					// ChartLine objects are always plotted. Multi-anchor shapes need any anchor in
					// the range extended by the right margin. Executions need their start inside
					// the painted range with no margin. All other objects need Y on scale and a
					// start in the extended range.
					if (chartObject is ChartLine ||
						(
							(		chartObject is RegressionChannel || 
									chartObject is FibonacciRetracements || 
									chartObject is ChartShape || 
									chartObject is ChartRuler ||
									chartObject is ChartTrendChannel) && 
									
											(chartControl.EquidistantBars && chartObject.IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars())
												|| !chartControl.EquidistantBars && chartObject.IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))) ||
						
							(chartObject is ChartExecution && (	
								(chartControl.EquidistantBars && chartControl.FirstBarPainted <= chartObject.StartBar && chartObject.StartBar <= chartControl.LastBarPainted) 					||
								(!chartControl.EquidistantBars && chartControl.FirstBarTimePainted <= chartObject.Time && chartObject.Time <= chartControl.LastBarTimePainted))) 				||
						
							(!(chartObject is ChartExecution) &&  isOnChartRange != false &&
						
								((chartControl.EquidistantBars && chartControl.FirstBarPainted <= chartObject.StartBar && chartObject.StartBar <= chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars() )
								||	(!chartControl.EquidistantBars && chartControl.FirstBarTimePainted <= chartObject.Time && chartObject.Time <= chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime())))))
								)
							chartObject.Plot(chartControl, graphics, chartObject == chartControl.selectedObject);
					
					// The object is recorded even when the condition above skipped Plot, so later
					// panels in the same pass will not try it again.
					chartControl.chartObjectsDrawn.Add(chartObject, chartObject);
				}
				finally
				{
					// This restores the panel the object had before any reassignment above.
					chartObject.Panel = panelBackup;
				}
			}
		}

		/// <summary>
		/// Draws the crosshair price marker on the left.
		/// </summary>
		private void DrawCrosshairPriceMarkerLeft(Graphics graphics, double valLeft, Bars barsLeft)
		{
			// The points form a label box with a right-pointing tip that ends 5 pixels short of
			// the left axis width, at half the text height.
			Point[] points = new Point[] 
							{ new Point(crossHairYLabelLeftX, 																crossHairYLabelY),
								new Point(crossHairYLabelLeftX + chartControl.yAxisOffsetLeft - 5 - chartControl.textHeight/2, crossHairYLabelY),
								new Point(crossHairYLabelLeftX + chartControl.yAxisOffsetLeft - 5, 							crossHairYLabelY + chartControl.textHeight/2),
								new Point(crossHairYLabelLeftX + chartControl.yAxisOffsetLeft - 5 - chartControl.textHeight/2, crossHairYLabelY + chartControl.textHeight),
								new Point(crossHairYLabelLeftX, 																crossHairYLabelY + chartControl.textHeight) };
			
			// The label is drawn in the order fill, outline, then text, matching the price
			// markers.
			graphics.FillPolygon(chartControl.chartData.crossHairLabelBrush, points);
			
			SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			
			graphics.DrawPolygon(chartControl.axisPen, points);
			graphics.SmoothingMode = oldSmoothingMode;

			// With a known series the value is formatted by its instrument's rules. Otherwise the
			// generic Y formatting is used.
			string f = barsLeft != null ? 
				barsLeft.Instrument.MasterInstrument.FormatPrice(valLeft) : 
				ChartControl.FormatYValue(valLeft);
			
			graphics.DrawString(f, chartControl.Font, 
				chartControl.GetAxisBrush(chartControl.chartData.crossHairLabelBrush.Color), crossHairYLabelLeftX, crossHairYLabelY, 
				chartControl.stringFormatAxisYRight);
		}
		
		/// <summary>
		/// Draws the crosshair price marker on the right.
		/// </summary>
		private void DrawCrosshairPriceMarkerRight(Graphics graphics, double valRight, Bars barsRight)
		{
			// This is the mirror of the left marker: the tip points left at crossHairYLabelRightX
			// and the box extends to 5 pixels short of the right axis width.
			Point[] points = new Point[] 
							{ new Point(crossHairYLabelRightX, 													crossHairYLabelY + chartControl.textHeight/2),
								new Point(crossHairYLabelRightX + chartControl.textHeight/2,					crossHairYLabelY),
								new Point(crossHairYLabelRightX + chartControl.yAxisOffsetRight - 5, 			crossHairYLabelY),
								new Point(crossHairYLabelRightX + chartControl.yAxisOffsetRight - 5, 			crossHairYLabelY + chartControl.textHeight),
								new Point(crossHairYLabelRightX + chartControl.textHeight/2,					crossHairYLabelY + chartControl.textHeight) };
			
			graphics.FillPolygon(chartControl.chartData.crossHairLabelBrush, points);
			
			SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			
			graphics.DrawPolygon(chartControl.axisPen, points);
			graphics.SmoothingMode = oldSmoothingMode;

			string f = barsRight != null ? 
				barsRight.Instrument.MasterInstrument.FormatPrice(valRight) : 
				ChartControl.FormatYValue(valRight);
			
			// The text starts past the tip, offset by half the text height.
			graphics.DrawString(f, chartControl.Font, 
				chartControl.GetAxisBrush(chartControl.chartData.crossHairLabelBrush.Color), crossHairYLabelRightX + chartControl.textHeight/2, crossHairYLabelY, 
				chartControl.stringFormatAxisYRight);
		}

		/// <summary>
		/// Draws the indicator line and plots the indicator onto the chart.
		/// </summary>
		private void DrawIndicator(Graphics graphics, IndicatorBase indicator)
		{			
			// hadException is set by the catch blocks below, so once an indicator fails it is
			// skipped on later paints unless the flag is cleared.
			if (!indicator.Enabled || indicator.hadException)
				return;
			
			// Without bars, indicator values have no coordinate basis.
			if (chartControl.Bars.Length == 0)
				return;
			
			try
			{		
				// indicator lines
				foreach (Line line in indicator.Lines)
				{	
					// Lines outside the indicator's scale range are skipped. The negated
					// comparisons also skip NaN values.
					if (!(line.Value >= yAxisTmpValues[(int) indicator.ScaleJustification].min) || !(line.Value <= yAxisTmpValues[(int) indicator.ScaleJustification].max))
						continue;

					// The line is placed on the indicator's own scale and spans from CanvasLeft to
					// CanvasRight.
					int y = chartControl.GetYByValue(indicator, line.Value);
					// Draw always over the complete canvas
					graphics.DrawLine(line.Pen, chartControl.CanvasLeft, y, chartControl.CanvasRight, y);
				}
			}
			catch (Exception ex) 
			{
				// The two phases sit in separate try blocks, so a failed line still lets DoPlot
				// run in this same call. The flag stops drawing only from the next paint on.
				indicator.hadException = true;
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on drawing indicator line for indicator '" + indicator.GetType().Name + "': " + ex.Message, LogLevel.Error));
			}
			
			// indicator plot data 
			try 
			{	
				// The clip is set right before plotting so indicator output stays inside the panel
				// bounds.
				graphics.SetClip(bounds);
				indicator.DoPlot(graphics, bounds, yAxisTmpValues[(int) indicator.ScaleJustification].min, yAxisTmpValues[(int) indicator.ScaleJustification].max);
			}
			catch (Exception ex) 
			{
				indicator.hadException = true;
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on plotting indicator '" + indicator.GetType().Name + "'. Please check the 'OnBarUpdate' or the 'Plot' method: " + ex.Message, LogLevel.Error));
			}
		}

		/// <summary>
		/// Returns the expected data box rows excluding some bar fields. (e.g. bar.BarRange)
		/// </summary>
		internal int ExpectedDataBoxRows
		{
			get
			{
				// Example: on panel 0 with two bar series and one indicator of three values, the
				// count is 1 + 40 + 1 + 4 = 46.
				int rows = 0;
				
				// always time
				rows = 1;
				
				// bars
				foreach (Bars bars in barsArray)
				{
					rows += 20;
				}
				
				// first panel
				if (panel == 0)
				{
					rows += 1;
				}
				
				// extra space for indicators
				foreach (IndicatorBase indicator in indicators)
				{
					// Each indicator adds one row per value series plus one extra row.
					rows += indicator.Values.Length + 1;
				}
				return rows;
			}
		}
		
		/// <summary>
		/// Left and Right map to their own settings. Overlay, or any other value, uses the overlay
		/// setting.
		/// </summary>
		internal AutoScaleDateRangeType GetAutoScaleDateRangeType(ScaleJustification scaleJustification)
		{
			switch (scaleJustification)
			{
				case ScaleJustification.Left: 	return PanelData.AutoScaleDateRangeTypeLeft;
				case ScaleJustification.Right: 	return PanelData.AutoScaleDateRangeTypeRight;
				default: 						return PanelData.AutoScaleDateRangeTypeOver;		
			}
		}

		/// <summary>
		/// The first bar series in panel order on the given scale is returned, or null if the scale
		/// has none.
		/// </summary>
		internal Bars GetFirstBarsOnScale(ScaleJustification scaleJustification)
		{
			foreach (Bars bars in barsArray)
				if (bars.ScaleJustification == scaleJustification)
					return bars;

			return null;
		}
		
		/// <summary>
		/// The range is read from the per-scale cache indexed by the enum value, so it reflects the
		/// last scale computation.
		/// </summary>
		public double GetMax(ScaleJustification scaleJustification)
		{ 
			return yAxisTmpValues[(int) scaleJustification].max;
		}
		
		public double GetMin(ScaleJustification scaleJustification)
		{
			return yAxisTmpValues[(int) scaleJustification].min;
		}	

		private double GetPanelYAxisStepSize(double scaleRealMin, double scaleRealMax, double horGridInterval, bool barsOnPanelAndScale)
		{
			// The tick size falls back to 1 when the panel has no bars.
			double tickSize					= barsArray.Length == 0 ? 1 : barsArray[0].Instrument.MasterInstrument.TickSize;
			// These are the binary fractions 1/8, 1/32, 1/64 and 1/128, which are passed on as a
			// fraction flag.
			bool barsTickFraction			= tickSize == 0.125 || tickSize == 0.03125 || tickSize == 0.015625 || tickSize == 0.0078125;
			bool barsOnGridFraction			= !(horGridInterval == 0);

			// This is the vertical space left for the axis after the x-axis area and the chart's
			// top and bottom margins.
			int panelYAxisHeight			= Height - XAxisOffset - chartControl.MarginBottom - chartControl.MarginTop;
			// A non-zero grid interval wins only when horizontal grid lines are enabled both
			// chart-wide and for this panel.
			if (barsOnGridFraction && chartControl.HorizontalGridLines && horizontalGridLines)
				return horGridInterval;
			// When bars are on this panel and scale, the step is never smaller than one tick.
			if (barsOnPanelAndScale)
				return Math.Max(barsArray[0].Instrument.MasterInstrument.TickSize, 
					GetYAxisStepSizeIndicator(scaleRealMin, scaleRealMax, panelYAxisHeight, chartControl.textHeight, barsTickFraction, tickSize));
			// Otherwise the step has a small positive floor and no fraction handling.
			return Math.Max(0.000001, GetYAxisStepSizeIndicator(scaleRealMin, scaleRealMax, panelYAxisHeight, chartControl.textHeight, false, tickSize));
		}

		internal DateTime GetSnappedTimeNonEquidistant(int x, DateTime time, out Bars snapBars, out ArrayList snapIndicators, out int snapBarIdx)
		{
			// MinDate means no time was supplied, so the time is derived from the x pixel.
			DateTime timeReal = time == VeltaLia.Cbi.Globals.MinDate ? chartControl.GetTimeByX(x) : time;

			// the bar idx can be off but will still be calculated until we snap into the series
			if (barsArray.Length == 0 && indicators.Length == 0)
			{
				// Outputs are null and -1 when there is nothing to snap to.
				snapBars		= null;
				snapIndicators	= null;
				snapBarIdx		= -1;
				return timeReal;
			}
			
			// if no Bars, use the Indicator series
			bool useIndicatorBarSeries		= false;
			// The candidates are the panel's bar series, or the primary series of each indicator
			// when the panel has no bars.
			ArrayList barsSeries			= new ArrayList();
			if (barsArray.Length > 0)
				foreach (Bars bars in barsArray)
					barsSeries.Add(bars);
			else
			{			
				useIndicatorBarSeries = true;
				foreach (IndicatorBase indicator in indicators)
					if (indicator.BarsArray != null && indicator.BarsArray.Length > 0 && indicator.BarsArray[0] != null)
						barsSeries.Add(indicator.BarsArray[0]);
			}

			// bestOffset starts at double.MaxValue so the first non-empty series always wins the
			// first comparison.
			int bestIndex						= 0;
			DateTime bestTime					= VeltaLia.Cbi.Globals.MinDate;
			double bestOffset					= double.MaxValue;
			Bars bestBars						= null;
			
			foreach (Bars b in barsSeries)
			{
				// Empty series are skipped. If every series is empty, the method returns MinDate,
				// index 0 and null bars.
				if (b.Count == 0)
					continue;

				// first time = end time = close time!
				int barIdx						= chartControl.GetBarIdxByXNonEquidistant(b, x);
				// A position with no bar falls back to index 0, so the series still competes,
				// using its first bar.
				if (barIdx < 0)					// snap to the first bar if no bar is found
					barIdx						= 0;
				DateTime timeLast				= b.GetTimeByBarIdx(chartControl, barIdx);
				// Distance is measured in seconds, and the strict < keeps the earlier series on
				// ties. For a real time of 10:00:20, a bar at 10:00:00 (20 s) loses to one at
				// 10:00:30 (10 s).
				double distanceToTimeReal		= Math.Abs(timeReal.Subtract(timeLast).TotalSeconds);
				if (distanceToTimeReal < bestOffset)
				{
					bestOffset			= distanceToTimeReal;
					bestBars			= b;
					bestIndex			= barIdx;
					bestTime			= timeLast;
				}
			}
			
			// move indicator(s) to the same bar time
			if (useIndicatorBarSeries)
			{
				// Indicators are matched to the winning series by DisplayText, not by reference.
				snapIndicators = new ArrayList();
				foreach (IndicatorBase indicator in indicators)
					if (bestBars != null && indicator.BarsArray != null && indicator.BarsArray.Length > 0 && indicator.BarsArray[0] != null && 
						indicator.BarsArray[0].DisplayText == bestBars.DisplayText)
						snapIndicators.Add(indicator);

				// In indicator mode no bars are reported; callers read snapIndicators instead.
				snapBars			= null;
			}
			else
			{
				snapBars			= bestBars;
				snapIndicators		= null;
			}
			
			// The index refers to the winning series and is 0 when every series was empty.
			snapBarIdx				= bestIndex;

			return bestTime;						
		}
		
		internal double GetValueByY(int y)
		{
			// The one-argument overload always uses the right scale.
			return GetValueByY(y, ScaleJustification.Right);
		}
		
		
		internal double GetValueByY(int y, ScaleJustification scaleJustification)
		{
			// Log mapping applies when PanelData is set and the given scale is set to logarithmic.
			// Otherwise the linear formula at the end is used.
			if (PanelData != null && 
				((scaleJustification == ScaleJustification.Left && PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic) ||
				(scaleJustification == ScaleJustification.Right && PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic) ||
				(scaleJustification == ScaleJustification.Overlay && PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)))
			{
				double max = GetMax(scaleJustification);
				double min = GetMin(scaleJustification);
				// This is the pixel row of value 0 on this scale, recomputed on every call.
				cacheZeroY = GetYByValue(0, scaleJustification);
				
				// The log bounds are recomputed when min or max differ from cacheMin and cacheMax,
				// or while the cached bounds still hold the MinValue sentinel.
				if (cacheMin != min || cacheMax != max || cacheGetValByYLogMax == double.MinValue || cacheGetValByYLogMin == double.MinValue)
				{
					// This is a signed log: v > 0 gives log10(v + 1), and v <= 0 gives -log10(1 -
					// v). For example, max 99 gives 2 and min -9 gives -1.
					cacheGetValByYLogMax = max > 0 ? Math.Log10(max + 1) : -Math.Log10(Math.Abs(max - 1));
					cacheGetValByYLogMin = min > 0 ? Math.Log10(min + 1) : -Math.Log10(Math.Abs(min - 1));
					// The divisor is the span of the transformed range, used to scale pixel
					// fractions back into log space.
					cacheGetValByYDivisor = ChartControl.MaxMinusMin(cacheGetValByYLogMax, cacheGetValByYLogMin);
				}
				
				// The exact zero row returns 0 directly, avoiding rounding from the log inversion.
				if (y == cacheZeroY)
					return 0;
				
				// Rows above zero invert the positive branch. The fraction is 0 at the bottom and
				// -1 at the top, so with log min 0 and divisor 2 the top row gives 10^2 - 1 = 99.
				if (y < cacheZeroY)
					return Math.Pow(10, ((cacheGetValByYLogMin - cacheGetValByYDivisor*
						((double) (y - (bounds.Y + bounds.Height))/(double) (bounds.Height)))))-1;
				else
					return -Math.Pow(10, (-cacheGetValByYLogMin + cacheGetValByYDivisor*
						((double) (y - (bounds.Y + bounds.Height))/(double) (bounds.Height))))+1;
			}
				
			// Linear mapping sends the bottom edge to min and the top edge to max. With bounds.Y
			// 0, height 200, min 10 and max 20, y = 50 gives 150 × 10 / 200 + 10 = 17.5.
			return ((bounds.Y + bounds.Height - y)*ChartControl.MaxMinusMin(GetMax(scaleJustification), 
				GetMin(scaleJustification))/(bounds.Height))+GetMin(scaleJustification);
		}
	}
}
