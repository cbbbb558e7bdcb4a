#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	internal partial class ChartPanel
	{
		/// <summary>
		/// Draws the pane
		/// </summary>
		internal void DoPaint(Graphics graphics)
		{
			// check for a propper chart control: check if indicator was added to chart
			if (chartControl == null || chartControl.BarsArray.Length == 0  || (barsArray.Length == 0 && indicators.Length == 0)) 
				return;

			// find out if current panel is being maximized
			bool isMaximized = false;
			// check all panels to see if some other one is being maximized
			foreach (ChartPanel maxPanel in chartControl.Panels)
			{
				// check if the current panel is being maximized
				if (maxPanel.PanelData.Maximized)
				{
					// check if the maximized panel is this one
					if (maxPanel == this)
						isMaximized = true;
					else
					{
						// another panel is maximized: only paint the last bar arrow
						if (barsArray.Length > 0)
							if (chartControl.EquidistantBars && chartControl.LastBarPainted != barsArray[0].Count - 1
								|| (!chartControl.EquidistantBars && chartControl.LastBarTimePainted != barsArray[0].GetTimeEnd(barsArray[0].Count - 1)))
								PaintLastBarArrow(graphics);
						// Returning here skips the whole rest of the paint, so a panel hidden
						// behind another maximized panel draws only the bars-ago arrow, and only
						// when the chart is scrolled away from the newest bar or time.
						return;
					}

					// The scan stops at the first maximized panel found, so only that panel
					// decides whether this one paints.
					break;
				}
			}

			// calculate chart size
			CalculateBounds();

			// Holds the x pixel of the current label, shared by the vertical grid and the x-axis
			// label loops.
			int axisPos;
			// min tick size value
			double minTick;
			if (barsArray.Length > 0) minTick = barsArray[0].Instrument.MasterInstrument.TickSize;
			else minTick = 1;

			// Background and back-color series are painted only when the chart holds at least one
			// bars series.
			if (chartControl.BarsArray.Length > 0)
			{			
				// paint the background
                if (chartControl.BackColor != Color.Empty)
                {
                    // The shared backbrush is recolored before each fill; the fill is inset by one
                    // pixel on every side so the panel border stays visible.
                    backbrush.Color = chartControl.BackColor;
                    graphics.FillRectangle(backbrush, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
                }

                // The sorted list is built once and reused while it has entries; if it comes back
                // empty it is rebuilt on every paint.
                if (sortedBackColorSeries.Count == 0) // cache result
                    sortedBackColorSeries = GetSortedBackColorSeries();

				// Starts true and stays true only until the first entry that is not a
				// ChartSeriesContainer is met in the sorted list.
				bool indicatorPaintAllSeries = true;

				// paint the back color series
				foreach (object obj in sortedBackColorSeries)
				{
					// Entries that come after such an entry read BackColorSeries instead of
					// BackColorAllSeries, so each container's choice depends on its position in
					// the sorted list.
					if (!(obj is ChartSeriesContainer))
					{
						indicatorPaintAllSeries = false;
						continue;
					}

					// The entry is known to be a ChartSeriesContainer here; indicator, strategy
					// and colorSeries are read from it.
					ChartObject chartSeries = obj as ChartObject;

					// indicator that is bound to this chart
					IndicatorBase indicator = (chartSeries as ChartSeriesContainer).indicator;
					// strategy that is bound to this chart
					StrategyBase strategy = (chartSeries as ChartSeriesContainer).strategy;
					// series that is bound to the chart
					ColorSeries colorSeries = (chartSeries as ChartSeriesContainer).colorSeries;
				
					// bind source of color series
					Bars src = indicator != null ? indicator.BarsArray[0] : strategy != null ? strategy.BarsArray[0] : null;

					// A plain color series has no bars of its own, so it is indexed by the chart's
					// first bars; an entry with neither indicator, strategy nor color series is
					// skipped.
					if (colorSeries != null && chartControl.BarsArray.Length > 0)
						src = chartControl.BarsArray[0];
					else if (src == null)
						continue; // should not happen

					// check if all relevant bars were painted and paint series background
					for (int idx = src.cacheFirstIdxPainted; idx <= src.cacheLastIdxPainted; idx++)
					{
						// convert colorSeries to Color
						Color backColor = Color.Empty;
					
						// Priority is indicator, then strategy, then the plain color series; the
						// flag picks the all-series color or the per-panel color for indicators
						// and strategies.
						if (indicator != null && indicatorPaintAllSeries == true)
							backColor = (indicator as IndicatorBase).BackColorAllSeries.Get(idx);
                        else if (indicator != null && indicatorPaintAllSeries == false)
                            backColor = (indicator as IndicatorBase).BackColorSeries.Get(idx);
                        else if (strategy != null && indicatorPaintAllSeries == true)
                            backColor = (strategy as StrategyBase).BackColorAllSeries.Get(idx);
                        else if (strategy != null && indicatorPaintAllSeries == false)
                            backColor = (strategy as StrategyBase).BackColorSeries.Get(idx);
                        else if (colorSeries != null)
                            backColor = colorSeries.Get(idx);

						// Color.Empty means this bar has no background, so nothing is filled.
						if (backColor == Color.Empty)
							continue;

						// Equidistant mode fills a column BarSpace wide centered on the bar, e.g.
						// bar x 100 and BarSpace 8 give a fill from 96 to 104.
						if (chartControl.EquidistantBars)
						{
							// paint background
							backbrush.Color = backColor;
							// Vertically the top panel (or a maximized one) starts below MarginTop
							// plus MarginBottom, while other panels start half a splitter higher;
							// the bottom panel stops above the x-axis area. A middle panel with
							// splitterHeight 4 is filled from Y - 2 with height Height + 4,
							// reaching halfway into both splitters.
							graphics.FillRectangle(backbrush, 
								// calculate left edge of current bar
								chartControl.GetXByBarIdxEquidistant(idx) - chartControl.BarSpace / 2,
								Y + (panel == 0 || isMaximized ? chartControl.MarginTop + chartControl.MarginBottom : 0) - (int) ((panel == 0 || isMaximized ? 0 : 0.5) * chartControl.splitterHeight),
								chartControl.BarSpace,
								Height - (panel == 0 || isMaximized ? chartControl.MarginTop + chartControl.MarginBottom : 0)   
								- (panel == chartControl.Panels.Length - 1  || isMaximized ? (XAxisOffset + chartControl.MarginBottom + chartControl.axisWidth) : 0)
								+ (int) (((panel == chartControl.Panels.Length -1 || isMaximized ? 0 : 0.5) + (panel == 0 || isMaximized ? 0 : 0.5)) * chartControl.splitterHeight)
								);
						}
						else
						{
							// In time-based mode the x positions come from the cache, indexed
							// relative to cacheFirstIdxPainted; the first painted bar uses the
							// canvas left edge instead of a previous bar.
							int leftEdge = idx == src.cacheFirstIdxPainted ? chartControl.CanvasLeft + 1 : src.xPosCache[idx - src.cacheFirstIdxPainted - 1];
							// Pixel x of the current bar from the same cache.
							int current	 = src.xPosCache[idx - src.cacheFirstIdxPainted];
							// The last painted bar uses the canvas right edge instead of a
							// following bar.
							int rightEdge = idx == src.cacheLastIdxPainted ? chartControl.CanvasRight - 1 : src.xPosCache[Math.Min(src.xPosCache.Length, idx - src.cacheFirstIdxPainted + 1)];

							// The fill spans from the midpoint with the previous bar to the
							// midpoint with the next bar, e.g. neighbors at 90 and 120 around 100
							// give l = 95 and r = 110.
							int l = idx == src.cacheFirstIdxPainted ? chartControl.CanvasLeft + 1 : (leftEdge + current) / 2;
							// Right edge of the fill; for the last painted bar it is the canvas
							// right edge minus one.
							int r = idx == src.cacheLastIdxPainted ? chartControl.CanvasRight - 1 : (current  + rightEdge) / 2;

							// The vertical extent follows the same splitter and x-axis rules as
							// the equidistant branch.
							backbrush.Color = backColor;
							// Fill rectangle from l to r, with the same vertical extent rules
							// applied.
							graphics.FillRectangle(backbrush, l, Y + (panel == 0 ? chartControl.MarginTop + chartControl.MarginBottom : 0)
							- (int) ((panel == 0 ? 0 : 0.5) * chartControl.splitterHeight), r - l, Height - (panel == 0 ? chartControl.MarginTop + chartControl.MarginBottom : 0)
							- (panel == chartControl.Panels.Length - 1 ? (XAxisOffset + chartControl.MarginBottom + chartControl.axisWidth) : 0)
							+ (int) (((panel == chartControl.Panels.Length -1 ? 0 : 0.5) + (panel == 0 ? 0 : 0.5)) * chartControl.splitterHeight));
						}
					}
				}
			}

			//
			//vertical grid
			//
			if (chartControl.VerticalGridLines && verticalGridLines && chartControl.BarsArray.Length > 0)
			{

				// One line per x label computed by the chart control.
				for (int xLab = 0; xLab < chartControl.xLabels; xLab++)
				{
					// Labels of type None get no gridline; GridlineOnly labels do, and only lose
					// their text later.
					if(chartControl.xDateLabelType[xLab] != ChartControl.DateLabelType.None)
					{
						// The label's pixel position is precomputed in xLabelBarPos.
						axisPos = chartControl.xLabelBarPos[xLab];
						// The line spans the same vertical range as the background fills, reaching
						// halfway into neighboring splitters.
						graphics.DrawLine(chartControl.VerticalGridLinesPen,
							axisPos, 
							Y + (panel == 0 || isMaximized ? chartControl.MarginTop + chartControl.MarginBottom : 0) 
							- (int) ((panel == 0 || isMaximized ? 0 : 0.5) * chartControl.splitterHeight),
							axisPos,
							Y + Height - (panel == chartControl.Panels.Length - 1  || isMaximized ? (XAxisOffset + chartControl.MarginBottom + chartControl.axisWidth) : 0)
							+ (int) ((panel == chartControl.Panels.Length -1 || isMaximized ? 0 : 0.5) * chartControl.splitterHeight)
							);
					}
				}
			}

			//
			//HORIZONTAL GRIDLINES
			//

			if (HasRightYAxis)
			{
				// Right-axis ticks run outward from the axis line by tickLength, one for each
				// precomputed label.
				foreach(YAxisInfo yAxisInfo in yAxisLabelsRight)
				{
					// paint scale
					graphics.DrawLine(chartControl.axisPen, X + Width - chartControl.yAxisOffsetRight, yAxisInfo.yTick, X + Width - chartControl.yAxisOffsetRight + chartControl.tickLength, yAxisInfo.yTick);

					// Labels with an empty string keep their tick but draw no text.
					if (yAxisInfo.valStr != "")
						graphics.DrawString(yAxisInfo.valStr, chartControl.Font, chartControl.axisBrush, X + Width - chartControl.yAxisOffsetRight + chartControl.tickLength, yAxisInfo.labelY, chartControl.stringFormatAxisYRight);
				}

				// yAxisTmpValues index 0 holds the right scale range, the same index the
				// ScaleJustification cast picks further down; the step uses the user's gridline
				// setting.
				double yAxisStepSizeRight = GetPanelYAxisStepSize(yAxisTmpValues[0].min, yAxisTmpValues[0].max, GetHorizontalGridlineUI(ScaleJustification.Right), !(GetFirstBarsOnScale(ScaleJustification.Right) == null));
				// The same step computed with 0 as the gridline setting.
				double yAxisMinStepSizeRight = GetPanelYAxisStepSize(yAxisTmpValues[0].min, yAxisTmpValues[0].max, 0, !(GetFirstBarsOnScale(ScaleJustification.Right) == null));
				// The larger of the two is used, so gridlines never come closer than the step
				// returned for 0, e.g. 0.25 requested and 0.5 minimum give 0.5.
				double yAxisPaintStepSizeRight = (yAxisMinStepSizeRight > yAxisStepSizeRight ? yAxisMinStepSizeRight : yAxisStepSizeRight);

				// Gridlines on the right scale use that step.
				PaintHorizontalGridLines(graphics, GetHorizontalGridlineUI(ScaleJustification.Right), yAxisPaintStepSizeRight, ScaleJustification.Right);
			}
			// The left axis repeats the same steps using the left scale range at index 1.
			if (HasLeftYAxis)
			{
				// Left-axis ticks run from one pixel left of the canvas outward by tickLength.
				foreach(YAxisInfo yAxisInfo in yAxisLabelsLeft)
				{
						// paint scale
						graphics.DrawLine(chartControl.axisPen, X + chartControl.CanvasLeft - 1, yAxisInfo.yTick, X + chartControl.CanvasLeft - 1- chartControl.tickLength, yAxisInfo.yTick);
						// Empty labels again get only a tick.
						if (yAxisInfo.valStr != "")
							graphics.DrawString(yAxisInfo.valStr, chartControl.Font, chartControl.axisBrush, chartControl.CanvasLeft - chartControl.tickLength, yAxisInfo.labelY, chartControl.stringFormatAxisYLeft);
				}

				// Step from the user's gridline setting on the left scale range.
				double yAxisStepSizeLeft = GetPanelYAxisStepSize(yAxisTmpValues[1].min, yAxisTmpValues[1].max, GetHorizontalGridlineUI(ScaleJustification.Left), !(GetFirstBarsOnScale(ScaleJustification.Left) == null));
				// Step computed with 0 on the left scale range.
				double yAxisMinStepSizeLeft = GetPanelYAxisStepSize(yAxisTmpValues[1].min, yAxisTmpValues[1].max, 0, !(GetFirstBarsOnScale(ScaleJustification.Left) == null));
				// The larger step wins, as on the right.
				double yAxisPaintStepSizeLeft = (yAxisMinStepSizeLeft > yAxisStepSizeLeft ? yAxisMinStepSizeLeft : yAxisStepSizeLeft);

				// Gridlines on the left scale use that step.
				PaintHorizontalGridLines(graphics, GetHorizontalGridlineUI(ScaleJustification.Left), yAxisPaintStepSizeLeft, ScaleJustification.Left);
			}

			//
			// session breaks
			//

			if (sessionBreakLines)
			{
				// The keys are x pixel positions of session breaks; each maps to the pen for its
				// line.
				foreach (int lPos in chartControl.sessionBreak.Keys)
				{
					// The collection is untyped, so the value is cast to Pen.
					Pen pen = (Pen) chartControl.sessionBreak[lPos];
					// Same vertical extent rules as the vertical gridlines.
					graphics.DrawLine(pen, lPos, Y + (panel == 0 || isMaximized ? chartControl.MarginTop + chartControl.MarginBottom : 0)
						- (int) ((panel == 0 || isMaximized ? 0 : 0.5) * chartControl.splitterHeight),
						lPos, Y + Height - (panel == chartControl.Panels.Length - 1  || isMaximized ? (XAxisOffset + chartControl.MarginBottom + chartControl.axisWidth) : 0)
						+ (int) ((panel == chartControl.Panels.Length -1 || isMaximized ? 0 : 0.5) * chartControl.splitterHeight)
					);
				}
			}

			//Paint Xbars axis texts
			if (chartControl.BarsArray.Length > 0 && chartControl.GetBarsArrayBarsCount() > 0 && (panel == chartControl.Panels.Length - 1 || isMaximized))
			{
				// X-axis text is drawn only on the bottom panel or a maximized one, using the
				// chart's first bars as time base.
				Bars bars = chartControl.BarsArray[0];

				// One text per label; labels of type None or GridlineOnly are skipped further
				// down.
				for (int idx=0; idx < chartControl.xLabels; idx++)
				{
					// initialize date time for the label
					DateTime axisPosDateTime;

					// Equidistant labels beyond the last bar get an extrapolated time:
					// estimatedFutureBarTimeDiff seconds per bar, passed through GetGrossTimeDiff,
					// added to the end time of the bar before the last one. E.g. Count 100,
					// LastBarPainted 99, label bar 103 and 60 seconds give 60 * (103 - 99 + 1) =
					// 300 seconds after bar 98.
					if (chartControl.EquidistantBars)
					{
						// use the label time if set, else the time of the bar;
						// beyond the last bar extrapolate the time from the last known bars
						if (chartControl.xLabelTime[idx] > Cbi.Globals.MinDate)
							axisPosDateTime = chartControl.xLabelTime[idx];
						else if (chartControl.xLabelBarIdx[idx] < bars.Count)
							axisPosDateTime = bars.GetTimeEnd(chartControl.xLabelBarIdx[idx]);
						// with at most one bar extrapolate from the last bar
						else if (bars.Count <= 1)
							axisPosDateTime = bars.GetTimeEnd(bars.Count - 1).Add(chartControl.commonSession.GetGrossTimeDiff(bars.GetTimeEnd(bars.Count - 1), new TimeSpan(0, 0, chartControl.estimatedFutureBarTimeDiff * (chartControl.xLabelBarIdx[idx] - chartControl.lastBarTimeIndex))));
						// else extrapolate from the bar before the last one
						else
							axisPosDateTime = bars.GetTimeEnd(bars.Count - 2).Add(chartControl.commonSession.GetGrossTimeDiff(bars.GetTimeEnd(bars.Count - 2), new TimeSpan(0, 0, chartControl.estimatedFutureBarTimeDiff * (chartControl.xLabelBarIdx[idx] - Math.Max(0, Math.Min(chartControl.LastBarPainted, chartControl.BarsArray[0].Count - 1)) + 1))));
					}
					else
						axisPosDateTime = (chartControl.xLabelTime[idx]);

					// calculate absolute position ob text bottom
					axisPos = chartControl.xLabelBarPos[idx];

					// GridlineOnly and None labels got their gridline above and draw no text here.
					switch (chartControl.xDateLabelType[idx])
					{
						// GridlineOnly labels draw no text.
						case ChartControl.DateLabelType.GridlineOnly:
							// Skips to the next label.
							continue;
						// None labels draw nothing.
						case ChartControl.DateLabelType.None:
							// Skips to the next label.
							continue;
					}

					// The one-minute bars type is created on first use and kept for formatting
					// intraday labels.
					if(barsTypeMinute == null)
						barsTypeMinute = BarsType.GetInstance(new Period(PeriodType.Minute, 1, MarketDataType.Last));

					// Label types not handled below leave the text empty.
					string dateAxis = "";

					//
					// daily and longer bars
					//

 					if (!(chartControl.GetBarsMinPeriod().BarsType.IsIntraday))
					{
						// Month name in the current culture, cut to three and one characters.
						string monthText = axisPosDateTime.ToString("MMM", Cbi.Globals.CurrentCulture);
						// Math.Min guards month texts shorter than three characters.
						string monthText3 = monthText.Substring(0, Math.Min(3,monthText.Length));
						// Single-letter month text, with the same guard.
						string monthText1 = monthText.Substring(0, Math.Min(1,monthText.Length));

						// now build format
						switch (chartControl.xDateLabelType[idx])
						{
							// Empty labels keep their position but show no text.
							case ChartControl.DateLabelType.Empty:
								// No text for this label.
								dateAxis = "";
								// Done with this label type.
								break;					
							// Two-digit year, zero-padded, e.g. a year ending in 5 shows 05.
							case ChartControl.DateLabelType.Year2:
								// Year modulo 100 formatted with two digits.
								dateAxis = String.Format("{0:D2}", axisPosDateTime.Date.Year % 100);
								// Done with this label type.
								break;					
							// Both four-digit year types print the full year.
							case ChartControl.DateLabelType.Year4:
							// Same text as Year4.
							case ChartControl.DateLabelType.Year4_5:
								// Full year number.
								dateAxis = axisPosDateTime.Date.Year.ToString();
								// Done with this label type.
								break;					
							// All Month3 variants print the three-character month text.
							case ChartControl.DateLabelType.Month3:
							// Same text as Month3.
							case ChartControl.DateLabelType.Month3_2:
							// Same text as Month3.
							case ChartControl.DateLabelType.Month3_3:
							// Same text as Month3.
							case ChartControl.DateLabelType.Month3_6:
								// Three-character month text.
								dateAxis = monthText3;
								// Done with this label type.
								break;					
							// Month1 variants print a single letter.
							case ChartControl.DateLabelType.Month1:
							// Same text as Month1.
							case ChartControl.DateLabelType.Month1_3:
								// Single-letter month text.
								dateAxis = monthText1;
								// Done with this label type.
								break;					
							// Day-of-month labels print the day without padding.
							case ChartControl.DateLabelType.Day2:
							// Same text as Day2.
							case ChartControl.DateLabelType.Day2_7:
								// Day of month as plain number.
								dateAxis = axisPosDateTime.Date.Day.ToString();
								// Done with this label type.
								break;
						}
					}
					//
					// intraday bars
					//
					else
					{
						// Intraday Date labels show unpadded month/day such as 3/7; other intraday
						// labels use the seconds format when enabled, else the minute bars type's
						// label.
						if (chartControl.xDateLabelType[idx] == ChartControl.DateLabelType.Date)
							dateAxis = axisPosDateTime.Date.Month.ToString() + "/" + axisPosDateTime.Date.Day.ToString();
						else if (chartControl.displayIntradayTimeWithSec)
							dateAxis = axisPosDateTime.ToString(chartControl.LabelFormatSecond, Cbi.Globals.CurrentCulture);
						else dateAxis = barsTypeMinute.ChartLabel(chartControl, axisPosDateTime);
					}

					// The text sits just below the x-axis line, two pixels plus a tick length
					// under the axis.
					graphics.DrawString(dateAxis, chartControl.Font, chartControl.axisBrush, axisPos, chartControl.PanelHeight - chartControl.XAxisOffset - chartControl.MarginBottom - chartControl.axisWidth + 2 + chartControl.tickLength, chartControl.stringFormatAxisX);
				}
			}


			//
			// regions
			//

			graphics.SetClip(bounds);
			// Regions are painted before indicators and bars so they lie underneath; only objects
			// whose exact type is ChartRegion are taken, and ChartObjects stays locked while
			// enumerated.
			if (chartControl.BarsArray.Length > 0)
				lock(chartControl.ChartObjects)
					foreach (ChartObject chartObject in chartControl.ChartObjects)
						if (chartObject.GetType() == typeof(ChartRegion)) DrawChartObject(graphics, chartObject);

			// Non-overlay indicators below are painted without the panel clip.
			graphics.ResetClip();

			//
			// non-overlay indicators
			//
			if (indicators.Length > 0)
			{
				// paint non-overlay indicators
				foreach (IndicatorBase indicator in chartControl.sortedIndicatorsZNegative)
				{
					// The z-sorted indicator list is shared by all panels, so only indicators
					// mapped to this panel are drawn.
					if (chartControl.GetPanelIdx(indicator) == panel)
						DrawIndicator(graphics, indicator);
				}

				// The selected indicator is replotted with highlight after all non-overlay
				// indicators.
				if (chartControl.selectedObject is ChartSeriesContainer && (chartControl.selectedObject as ChartSeriesContainer).indicator != null)
					chartControl.selectedObject.Plot(chartControl, graphics, true);
			}

			//
			//
			// series, overlay indicators and draw objects
			//
			//

			graphics.SetClip(bounds);

			// One pass in draw order handles this panel's bars series, overlay indicators and
			// drawing objects, keeping their z-order relative to each other.
			foreach (ChartObject chartObject in chartControl.sortedChartObjectsForDrawing)
			{
				//
				// series
				//
				if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null && (chartObject as ChartSeriesContainer).barsArray.Panel == panel)
				{
					//highlight, if selected and paint normal if not
					if (chartControl.selectedObject is ChartSeriesContainer && (chartControl.selectedObject as ChartSeriesContainer).barsArray == (chartObject as ChartSeriesContainer).barsArray)
					{
						// A bars series matching selectedObject is painted highlighted; the
						// outline points returned by DoPaintBars are stored on the selected
						// container before Plot draws the selection.
						Bars seriesToPaint = (chartObject as ChartSeriesContainer).barsArray;
						(chartControl.selectedObject as ChartSeriesContainer).outlinePoints = DoPaintBars(graphics, seriesToPaint, seriesToPaint.BarsData.ChartStyle, true);
						chartControl.selectedObject.Plot(chartControl, graphics, true);
					}
					else if (chartControl.selectedSeries is ChartSeriesContainer && (chartControl.selectedSeries as ChartSeriesContainer).barsArray == (chartObject as ChartSeriesContainer).barsArray)
					{
						// Otherwise a match with selectedSeries is painted the same way;
						// selectedObject takes precedence when both match.
						Bars seriesToPaint = (chartObject as ChartSeriesContainer).barsArray;
						(chartControl.selectedSeries as ChartSeriesContainer).outlinePoints = DoPaintBars(graphics, seriesToPaint, seriesToPaint.BarsData.ChartStyle, true);
						chartControl.selectedSeries.Plot(chartControl, graphics, true);
					}
					else
					{
						// Unselected series are painted plainly.
						Bars seriesToPaint = (chartObject as ChartSeriesContainer).barsArray;
						// The outline points are not needed when the series is not selected.
						DoPaintBars(graphics, seriesToPaint, seriesToPaint.BarsData.ChartStyle, false);
					}

					// need to draw series here, saves us one loop
					chartControl.chartObjectsDrawn.Add(chartObject, chartObject);

				}

				//
				// overlay indicators
				//
				else if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
				{
					// Indicators assigned to another panel are ignored here.
					if (chartControl.GetPanelIdx((chartObject as ChartSeriesContainer).indicator) == panel)
					{
						// The indicator is drawn, then replotted highlighted if it is the selected
						// object or series.
						DrawIndicator(graphics, (chartObject as ChartSeriesContainer).indicator);
						//highlight
						if (chartControl.selectedObject is ChartSeriesContainer && (chartControl.selectedObject as ChartSeriesContainer).indicator == (chartObject as ChartSeriesContainer).indicator)
							chartControl.selectedObject.Plot(chartControl, graphics, true);
						else if (chartControl.selectedSeries is ChartSeriesContainer && (chartControl.selectedSeries as ChartSeriesContainer).indicator == (chartObject as ChartSeriesContainer).indicator)
							chartControl.selectedSeries.Plot(chartControl, graphics, true);

						// need to draw indicator here, saves us one loop
						chartControl.chartObjectsDrawn.Add(chartObject, chartObject);
					}
				}

				//
				// draw objects
				//
				else if (!(chartObject is ChartSeriesContainer) && chartObject.Panel < chartControl.Panels.Length && chartControl.Panels[chartObject.Panel] == this)
				{
					// Drawing objects are matched by panel index and only drawn when that index is
					// valid.
					DrawChartObject(graphics, chartObject);
					// The clip is re-applied after a triangle so later objects stay clipped to the
					// panel.
					if (chartObject is ChartTriangle)
						graphics.SetClip(bounds);
				}
			}

			// paint ChartTrader executions
			foreach (ChartObject chartObject in chartControl.executions2Draw)
				DrawChartObject(graphics, chartObject);


			//
			// fixed text
			//
			if (chartControl.BarsArray.Length > 0)
				lock(chartControl.ChartObjects)
					foreach (ChartObject chartObject in chartControl.ChartObjects)
						if (chartObject.GetType() == typeof(ChartTextFixed) && chartObject.Panel == panel)
							DrawChartObject(graphics, chartObject);

			//
			// paint chart header
			//
			StringBuilder sbHeader = new StringBuilder();
			// Bars names appear in the header only when the chart holds more than one bars series;
			// a single-series chart shows only strategies and indicators.
			if(chartControl.BarsArray.Length > 1)
			{
				// Each name has its "" pairs removed; names left empty are neither separated nor
				// appended.
				for(int i = 0; i < barsArray.Length; i++)
				{
					// do not show ""
					if (barsArray[i].barsData.ToString().Replace("\"\"", "") != "")
						sbHeader.Append(sbHeader.Length > 0 && barsArray[i].barsData.ToString().Length > 0 ? ", " : "");

					// The cleaned name is appended after its separator.
					if (barsArray[i].barsData.ToString().Replace("\"\"", "") != "")
						sbHeader.Append(barsArray[i].barsData.ToString().Replace("\"\"", ""));
				}
			}

			// append strategies
			if (strategyHeaders.Count > 0)
			{
				// Strategy headers follow the bars names, separated by ", ".
				for (int idx = 0; idx < strategyHeaders.Count; idx++)
				{
					// A separator is added only when the header already has text.
					sbHeader.Append(sbHeader.Length > 0 ? ", " : "");
					// Strategy header text is appended as is.
					sbHeader.Append(strategyHeaders[idx]);
				}
			}

			// append indicators
			if (indicatorHeaders.Count > 0)
			{
				// Empty indicator headers are skipped entirely.
				for (int idx = 0; idx < indicatorHeaders.Count; idx++)
				{
					// check for empty strings
					if (indicatorHeaders[idx] == "")
						continue;

					// The first indicator after strategies is joined with " / ", others with ", ",
					// e.g. "S1 / I1, I2"; if the first indicator header is empty, the next one
					// gets ", " instead.
					sbHeader.Append(sbHeader.Length > 0 ? (strategyHeaders.Count > 0 && idx == 0) ? " / ": ", " : ""); 
		
					// Indicator header text is appended as is.
					sbHeader.Append(indicatorHeaders[idx]);
				}
			}

			// draw header text
			graphics.DrawString(sbHeader.ToString(), chartControl.Font, chartControl.axisBrush, X + chartControl.CanvasLeft, Y + chartControl.MarginTop, chartControl.headerStringFormat);

			//
			// chart trader
			//
			Bars ctBar = chartControl.GetPrimarySeries();
			// Chart trader paints only on the panel holding the primary series, using the value
			// range of the scale of this panel's first bars.
			if (barsArray.Length > 0 && ctBar != null && ctBar.Panel == panel)
				chartControl.chartTrader.DoPaint(graphics, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height),
				yAxisTmpValues[(int)barsArray[0].ScaleJustification].min, yAxisTmpValues[(int)barsArray[0].ScaleJustification].max);

			graphics.ResetClip();

			// paint copyright notice
			if (panel == chartControl.Panels.Length - 1  || isMaximized)
				graphics.DrawString(copyRight, copyRightFont, chartControl.axisBrush, chartControl.CanvasLeft, Y + Height - (XAxisOffset + chartControl.MarginBottom + chartControl.axisWidth) - 1 * copyRightFontHeight);

			//
			// paint fixed range indicators
			//

			if (HasRightYAxis && this.PanelData.YAxisRangeTypeRight == YAxisRangeType.Fixed)
			{
				// When chart trader is enabled but hidden, the right box moves left by the width
				// of the button that shows it again.
				int chartTraderOffset = (chartControl.ChartTraderEnabled && !chartControl.ChartTraderVisible && chartControl.ctrChartTraderControl != null ? chartControl.ctrChartTraderControl.btnChartTraderVisible.Width : 0);
				// The box sits two pixels inside the panel's right edge, minus that offset.
				fixedRangeBoxXRight = X + Width - chartControl.fBoxSize - 2 - chartTraderOffset;
				// The box y is shared by the left and right boxes.
				fixedRangeBoxY = Y + 2;
				// Paints the right "F" box.
				chartControl.PaintClickableBox(graphics, fixedRangeBoxXRight, fixedRangeBoxY, "F");
			}
			else
				fixedRangeBoxXRight = X - 20;

			if (HasLeftYAxis && this.PanelData.YAxisRangeTypeLeft == YAxisRangeType.Fixed)
			{
				// Left box sits two pixels inside the panel's left edge.
				fixedRangeBoxXLeft = X + 2;
				// Same y as the right box.
				fixedRangeBoxY = Y + 2;
				// Paints the left "F" box.
				chartControl.PaintClickableBox(graphics, fixedRangeBoxXLeft, fixedRangeBoxY, "F");
			}
			else
				fixedRangeBoxXLeft = X - 20;
			
			// Saved so each antialiased outline below can restore the previous smoothing mode.
			SmoothingMode oldMode = graphics.SmoothingMode;

			//Outside GUI and has data
			if (yAxisTmpValues[1].max != double.MinValue || yAxisTmpValues[0].max != double.MinValue || yAxisTmpValues[2].max != double.MinValue)
			{
					//
					// on bar close plots
					//
					if (chartControl.BarsArray.Length > 0)
					{

						// Indicator markers are drawn only while the painted position lies within
						// the data: equidistant needs LastBarPainted in [0, Count - 1 +
						// BarsPainted), time-based needs LastBarTimePainted between BarsMinTime
						// and BarsMaxTime plus TimePainted.
						if (chartControl.EquidistantBars && chartControl.BarsArray[0].Count > 0 && chartControl.LastBarPainted >= 0 && chartControl.LastBarPainted < chartControl.BarsArray[0].Count - 1 + chartControl.BarsPainted
							|| (!chartControl.EquidistantBars && chartControl.LastBarTimePainted >= chartControl.commonSession.BarsMinTime && chartControl.LastBarTimePainted <= chartControl.commonSession.BarsMaxTime.Add(chartControl.TimePainted)))
							foreach (IndicatorBase indicator in indicators)
								if (indicator.Enabled && !indicator.hadException)
									try
									{
										// Indicators that do not paint price markers are skipped.
										if (!indicator.PaintPriceMarkers) continue;

										// Markers read the indicator's first bars series.
										Bars barsForPaint = indicator.BarsArray[0];
										// Nothing to mark when that series is missing or empty.
										if (barsForPaint == null || barsForPaint.Count == 0) continue;
										// Without any y-axis there is nowhere to place a marker.
										if (!chartControl.HasLeftYAxis && !chartControl.HasRightYAxis) continue;

										// Overlay indicators go to the right axis when it exists,
										// otherwise left; Left goes left and Right goes right.
										ScaleJustification indicatorScale = indicator.ScaleJustification == ScaleJustification.Right || (indicator.ScaleJustification == ScaleJustification.Overlay && chartControl.HasRightYAxis) ? ScaleJustification.Right : ScaleJustification.Left;
	
										// One marker per plot value series.
										for (int plotIdx = 0; plotIdx < indicator.Values.Length; plotIdx++)
										{
											// Skips when the displaced bar lies before 0 or,
											// unless ShowBarsRequired, before BarsRequired, e.g.
											// LastBarPainted 10, Displacement 2, BarsRequired 20
											// gives 8 < 20.
											if (chartControl.EquidistantBars && (chartControl.LastBarPainted - indicator.Displacement < 0 || (!chartControl.ShowBarsRequired && chartControl.LastBarPainted - indicator.Displacement < indicator.BarsRequired))) continue;

											// check for indicators that are on hold and therefore might not have yet calculated values
											int lastBarCalculated = chartControl.EquidistantBars ? chartControl.LastBarPainted : barsForPaint.GetBar(chartControl.LastBarTimePainted) - (indicator.CalculateOnBarClose && indicator.Displacement <= 0 ? 1 : 0);
											// At or beyond the last bar it clamps to the last bar,
											// minus one when CalculateOnBarClose without positive
											// displacement, since the forming bar has no value
											// yet, e.g. Count 50 gives 48.
											int curLastBarCalculated = lastBarCalculated >= barsForPaint.Count - 1 ? barsForPaint.Count - 1 - (indicator.CalculateOnBarClose && indicator.Displacement <= 0 ? 1 : 0) : lastBarCalculated;

											// check if this bar was already calculated and don't paint anything according to some logical constructs
											if (curLastBarCalculated < 0 || curLastBarCalculated < indicator.FirstBarIndexPainted)
												continue;

											// Value of this plot at the chosen bar.
											double val = indicator.Values[plotIdx].Get(curLastBarCalculated);
											// NaN, invalid plots and values outside the scale's
											// current range draw no marker.
											if (double.IsNaN(val) || !indicator.Values[plotIdx].IsValidPlot(curLastBarCalculated) || val < yAxisTmpValues[(int)indicator.ScaleJustification].min || yAxisTmpValues[(int)indicator.ScaleJustification].max < val) continue;

											// Indicators with fewer plots than value series fall
											// back to the default plot.
											Plot plot = chartControl.defaultPlot;
											// Marker text uses the indicator's own price
											// formatting.
											string formatedValue = indicator.FormatPriceMarker(val);
											// Marker size follows the measured text.
											Size size = graphics.MeasureString(formatedValue, chartControl.Font).ToSize();
											// Centers the marker vertically on the value.
											int top = chartControl.GetYByValue(indicator, val) - chartControl.textHeight / 2 - 1;
											// A left-axis marker ends at the axis offset; a
											// right-axis marker starts half a text height past the
											// axis line, e.g. height 14 puts its tip 7 pixels left
											// of the text.
											int left = indicatorScale == ScaleJustification.Left ? X + chartControl.yAxisOffsetLeft - size.Width - size.Height / 2 + 2 : X + Width - chartControl.yAxisOffsetRight + size.Height / 2;

											// Left-axis outline: a box with its tip pointing right
											// toward the chart.
											Point[] leftMarkerPoints = new Point[] {
													new Point(left - 1, top),
													new Point(left + size.Width - 2, top),
													new Point(left + size.Width - 2 + size.Height / 2, top  + size.Height / 2),
													new Point(left + size.Width - 2, top + size.Height),
													new Point(left - 1, top + size.Height),
													new Point(left - 1, top)
											};

											// Right-axis outline: a box with its tip pointing left
											// toward the chart.
											Point[] rightMarkerPoints = new Point[] {
													new Point(left, top),
													new Point(left + size.Width - 1, top),
													new Point(left + size.Width - 1, top + size.Height),
													new Point(left, top + size.Height),
													new Point(left - size.Height / 2, top + size.Height / 2),
													new Point(left, top)
											};

											// The indicator's own plot is used when it exists for
											// this index.
											if (indicator.Plots.Length > plotIdx)
												plot = indicator.Plots[plotIdx];

											// Transparent plots get no marker.
											if (plot.Pen.Color != Color.Transparent)
											{
												// Per-bar plot color for this bar; Color.Empty falls
												// back to the plot pen color.
												Color markerColor = indicator.PlotColors[plotIdx].Get(curLastBarCalculated);
												// Only the last bar (one earlier under
												// CalculateOnBarClose) gets a colored brush; older
												// bars use the shared inactive brush.
												SolidBrush markerBrush = curLastBarCalculated >= barsForPaint.Count - 1 - (indicator.CalculateOnBarClose ? 1 : 0) ? (markerColor != Color.Empty ? new SolidBrush(markerColor) : new SolidBrush(plot.Pen.Color))
													: chartControl.chartData.priceMarkerInactive;

												// paint marker
												graphics.FillPolygon(markerBrush, indicatorScale == ScaleJustification.Left ? leftMarkerPoints : rightMarkerPoints);
												// Antialiasing is on only for the outline and is
												// restored right after.
												graphics.SmoothingMode = SmoothingMode.AntiAlias;
												// Outline drawn with the axis pen.
												graphics.DrawPolygon(chartControl.axisPen, indicatorScale == ScaleJustification.Left ? leftMarkerPoints : rightMarkerPoints);
												// Restores the saved smoothing mode.
												graphics.SmoothingMode = oldMode;

												// paint text on marker
												graphics.DrawString(formatedValue, chartControl.Font, chartControl.GetAxisBrush(markerBrush.Color), left, top, chartControl.stringFormatAxisYRight);

												// the inactive brush is shared and must not be disposed
												if (markerBrush != chartControl.chartData.priceMarkerInactive)
													markerBrush.Dispose();
											}
										}
									}
									catch (Exception ex)
									{
										// The flag excludes this indicator from marker painting on
										// every later paint, so a failing indicator logs once.
										indicator.hadException = true;
										// invoke log event
										LogEventArgs e = new LogEventArgs("Error on plotting last value for indicator '" + indicator.GetType().Name + "'. Please check the 'OnBarUpdate' method: " + ex.Message, LogLevel.Error);
										// Reports the error through the log event.
										LogEventArgs.ProcessEventArgs(e);
									}
					}

					// chart trader price levels
					if (barsArray.Length > 0 && (chartControl.EquidistantBars && chartControl.LastBarPainted >= 0
						|| (!chartControl.EquidistantBars && chartControl.LastBarTimePainted != Cbi.Globals.MinDate) ))
							if (chartControl.ChartTraderEnabled && chartControl.GetPrimarySeries() != null && chartControl.GetPrimarySeries().Panel == panel)
							{
								// Position price is drawn first, then order levels; the topMost
								// level is skipped in the loop and drawn last so it lies above the
								// others.
								DoPaintPositionPrice(graphics);

								// priceLevels stays locked while its values are enumerated.
								lock(chartControl.chartTrader.priceLevels) foreach (ChartTrader.PriceLevel priceLevel in chartControl.chartTrader.priceLevels.Values)
									if (chartControl.chartTrader.topMost == null || chartControl.chartTrader.topMost != priceLevel)
										DoPaintOrderPrice(graphics, priceLevel.Price, priceLevel.BuyPen != null ? priceLevel.BuyPen.Color : priceLevel.SellPen.Color);

								// Draws the topMost level last, with its buy pen color or else its
								// sell pen color.
								if (chartControl.chartTrader.topMost != null)
											DoPaintOrderPrice(graphics, chartControl.chartTrader.topMost.Price, chartControl.chartTrader.topMost.BuyPen != null ? chartControl.chartTrader.topMost.BuyPen.Color : chartControl.chartTrader.topMost.SellPen.Color);
							}
			
					//
					// paint last price
					//
					if (barsArray.Length > 0 && barsArray[0].Count > 0)
						if (chartControl.EquidistantBars && chartControl.LastBarPainted >= 0 && chartControl.LastBarPainted < barsArray[0].Count - 1 + chartControl.BarsPainted
							|| (!chartControl.EquidistantBars && chartControl.LastBarTimePainted != Cbi.Globals.MinDate))
							foreach(Bars barsForPaint in barsArray)
							{
								// Empty series have no last price.
								if (barsForPaint.Count == 0) continue;
								// Series with price markers off or a transparent chart style are
								// skipped.
								if (barsForPaint.barsData.PaintPriceMarker == false || barsForPaint.barsData.ChartStyle.IsTransparent) continue;

								// In time mode nothing is shown while the painted time lies before
								// the series' first bar.
								if (!chartControl.EquidistantBars && chartControl.LastBarTimePainted < barsForPaint.GetTimeEnd(0)) continue;

								// Without any y-axis there is nowhere to place the marker.
								if (!chartControl.HasRightYAxis && !chartControl.HasLeftYAxis) continue;

								// Same axis choice as for indicator markers.
								ScaleJustification barScale = barsForPaint.ScaleJustification == ScaleJustification.Right || (barsForPaint.ScaleJustification == ScaleJustification.Overlay && chartControl.HasRightYAxis) ? ScaleJustification.Right : ScaleJustification.Left;

								// Price shown on the marker.
								double value;
								// The price comes from the last painted bar, clamped to the series
								// end.
								if (chartControl.EquidistantBars)
								{
									// E.g. Count 100 and LastBarPainted 120 give 99.
									int value2Display = Math.Min(chartControl.LastBarPainted, barsForPaint.Count-1);
									// On the series' last bar LastPrice is shown instead of the
									// close; earlier bars show their close.
									value = value2Display == barsForPaint.Count-1 ? barsForPaint.LastPrice : barsForPaint.GetClose(value2Display);
								}
								else
								{
									// Time mode finds the bar by the painted time and clamps it
									// the same way.
									int value2Display = Math.Min(barsForPaint.GetBar(chartControl.LastBarTimePainted), barsForPaint.Count-1);
									// Same LastPrice or close rule as the equidistant branch.
									value = value2Display == barsForPaint.Count-1 ? barsForPaint.LastPrice : barsForPaint.GetClose(value2Display);
								}

								// Price text uses the instrument's price formatting.
								string lastPriceString = barsForPaint.Instrument.MasterInstrument.FormatPrice(value);
								// Marker size follows the measured text.
								Size size = graphics.MeasureString(lastPriceString, chartControl.Font).ToSize();
								// Y uses the series' own scale justification, not the chosen axis
								// side.
								int top = GetYByValue(value, barsForPaint.ScaleJustification) - chartControl.textHeight / 2 - 1;
								// Same placement rule as for indicator markers.
								int left = barScale == ScaleJustification.Left ? X + chartControl.yAxisOffsetLeft - size.Width - size.Height / 2 + 2 : X + Width - chartControl.yAxisOffsetRight + size.Height / 2;

								// Brush for the marker fill.
								SolidBrush lastPriceBrush;
								// The series' marker brush is used only when its last bar is in
								// view; otherwise the shared inactive brush.
								if (chartControl.EquidistantBars)
								{
									// Equidistant: LastBarPainted at or beyond the series' last
									// bar.
									lastPriceBrush = chartControl.LastBarPainted >= barsForPaint.Count - 1 ? barsForPaint.barsData.priceMarkerBrush : chartControl.chartData.priceMarkerInactive;
								}
								else
								{
									// Time-based: painted time at or beyond the series' last bar
									// end time.
									lastPriceBrush = chartControl.LastBarTimePainted >= barsForPaint.GetTimeEnd(barsForPaint.Count - 1) ? barsForPaint.barsData.priceMarkerBrush : chartControl.chartData.priceMarkerInactive;
								}

								// Right-axis outline with its tip pointing left.
								Point[] rightMarkerPoints = new Point[] {
									new Point(left, top),
									new Point(left + size.Width - 1, top),
									new Point(left + size.Width - 1, top + size.Height),
									new Point(left, top + size.Height),
									new Point(left - size.Height / 2, top + size.Height / 2),
									new Point(left, top)
								};

								// Left-axis outline with its tip pointing right.
								Point[] leftMarkerPoints = new Point[] {
									new Point(left - 1, top),
									new Point(left + size.Width - 2, top),
									new Point(left + size.Width - 2 + size.Height / 2, top  + size.Height / 2),
									new Point(left + size.Width - 2, top + size.Height),
									new Point(left - 1, top + size.Height),
									new Point(left - 1, top)
								};

								// Clip rectangle covering the axis strip of the chosen side over
								// the panel height, so the marker cannot spill into the canvas.
								Rectangle rect = new Rectangle();
								// The left strip starts at MarginLeft, the right one at
								// CanvasRight.
								rect.X = barScale == ScaleJustification.Left ? chartControl.MarginLeft : chartControl.CanvasRight;
								// Starts at the panel top.
								rect.Y = bounds.Y;
								// The width is that side's axis offset.
								rect.Width = barScale == ScaleJustification.Left ? chartControl.yAxisOffsetLeft : chartControl.yAxisOffsetRight;
								// Covers the full panel height.
								rect.Height = bounds.Height;

								//set clip before painting
								graphics.SetClip(rect);

								// paint marker
								graphics.FillPolygon(lastPriceBrush, barScale == ScaleJustification.Left ? leftMarkerPoints : rightMarkerPoints);
								// Antialiasing only for the outline.
								graphics.SmoothingMode = SmoothingMode.AntiAlias;
								// Outline drawn with the axis pen.
								graphics.DrawPolygon(chartControl.axisPen, barScale == ScaleJustification.Left ? leftMarkerPoints : rightMarkerPoints);
								// Restores the saved smoothing mode.
								graphics.SmoothingMode = oldMode;

								// paint text on marker
								graphics.DrawString(lastPriceString, chartControl.Font, chartControl.GetAxisBrush(lastPriceBrush.Color), left, top, chartControl.stringFormatAxisYRight);

								//set to default clip
								graphics.ResetClip();
							}

					//
					// paint barsAgo arrow
					//
					if (chartControl.BarsArray.Length > 0)
						if (chartControl.EquidistantBars && chartControl.LastBarPainted != chartControl.BarsArray[0].Count - 1
							|| (!chartControl.EquidistantBars && chartControl.LastBarTimePainted != chartControl.commonSession.BarsMaxTime))
							PaintLastBarArrow(graphics);
			}


			//
			// paint Z-order info to screen
			//

			if (chartControl.zOrderDisplayText != "" && chartControl.actualMouseY >= 0 && chartControl.GetPanel(chartControl.actualMouseY) != null && chartControl.GetPanel(chartControl.actualMouseY).panel == panel)
			{
				// Z-order text appears just above and right of the mouse, only on the panel under
				// the cursor, over a filled box zOrderInfoWidth wide.
				graphics.FillRectangle(chartControl.backBrush, chartControl.actualMouseX + 5, chartControl.actualMouseY - chartControl.Font.Height - 5,
					chartControl.zOrderInfoWidth, chartControl.Font.Height);

				// Text drawn at the same offset as its box.
				graphics.DrawString(chartControl.zOrderDisplayText, chartControl.Font, chartControl.axisBrush, chartControl.actualMouseX + 5, chartControl.actualMouseY - chartControl.Font.Height - 5);
			}

			//
			// highlight panel
			//
			if (chartControl.highlightNewPanelTop && panel == 0)
			{
				// A half-transparent blue strip newPanelMargin high marks where a new panel would
				// be added; the top strip wins if both flags are set.
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.Blue)))
					graphics.FillRectangle(brush, bounds.X, bounds.Y, bounds.Width, chartControl.newPanelMargin);
			}
			else if (chartControl.highlightNewPanelBottom && panel == chartControl.Panels.Length - 1)
			{
				// Bottom strip on the last panel.
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.Blue)))
					graphics.FillRectangle(brush, bounds.X, bounds.Y + bounds.Height - chartControl.newPanelMargin, bounds.Width, chartControl.newPanelMargin);
			}

			// Loading state is tracked on the panel's first bars series.
			Bars firstBarsOnPanel = barsArray.Length > 0 ? barsArray[0] : null;
			// The first paint that finds data decrements LoadingUICounter once; the flag keeps it
			// from happening again.
			if (!initialLoadComplete && firstBarsOnPanel != null && firstBarsOnPanel.Count > 0)
			{
				// Set so the initial decrement runs once.
				initialLoadComplete = true;
				// Balances the counter for the initial load.
				Gui.Globals.LoadingUICounter--;
			}
			else if (waitingForReloadComplete && firstBarsOnPanel != null && firstBarsOnPanel.Count > 0)
			{	
				// After a reload the counter is decremented only once bar count, last bar time or
				// last volume differ from the stored old values.
				if (firstBarsOnPanel.Count != oldBarsCount || firstBarsOnPanel.GetTime(firstBarsOnPanel.Count - 1) > oldLastBarTimestamp || firstBarsOnPanel.GetVolume(firstBarsOnPanel.Count - 1) != oldLastBarVolume	)
				{
					// Cleared so the reload decrement runs once.
					waitingForReloadComplete = false;
					// Balances the counter for the reload.
					Gui.Globals.LoadingUICounter--;
				}
			}
		}
	}
}
