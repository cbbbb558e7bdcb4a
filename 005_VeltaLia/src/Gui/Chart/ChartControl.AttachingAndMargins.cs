/*
 * Part of the chart control that links chart objects to a shared per-instrument repository,
 * re-links pasted objects to a panel's indicators, bars or instruments, and works out layout
 * values. Most appearance and spacing properties write through to chartData and then call Arrange
 * so the layout is rebuilt. CalculateMinMaxAndMargins sets panel bounds and value ranges before it
 * computes axis labels, because it then measures those labels and the indicator scale markers to
 * widen the y-axis offsets. CalculateBasketTimeSpan turns the loaded time range into a basket
 * length. CalculateSessionBreaks refills the sessionBreak map from x pixel to pen for the bars
 * currently painted.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Wilson.ORMapper;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		#region AttachChartObjectToInstrument()
		// attach chart object to a global instrument collection
		internal void AttachChartObjectToInstrument(string instrumentName, ChartObject objectOnChart)
		{
			// The repository entry for an instrument is created on first use, so the cast further
			// down always finds a collection for this name.
			if (!globalChartObjects.ContainsKey(instrumentName))
				globalChartObjects.Add(instrumentName, new ChartObjectCollection());
			
			// Takes the first series on the object's panel whose full instrument name matches; if
			// none matches, bars stays null and is still passed to UpdateBarTime and stored on the
			// object.
			Bars bars = null;
			foreach (Bars b in this.BarsArray)
				if (b.Panel == objectOnChart.Panel && b.Instrument.FullName == instrumentName)
				{
					bars = b;
					break;
				}

			// recreate internal tag in all ove cases
			lock (this.ChartObjects)
				if (this.ChartObjects.Contains(objectOnChart))
				{
					// The object is taken out of ChartObjects before its Tag changes and added
					// back afterwards, so the collection holds it under its new "@"-prefixed auto
					// tag; objects not in ChartObjects keep their tag.
					this.ChartObjects.Remove(objectOnChart);
					objectOnChart.Tag = "@" + this.GetNewAutoTag();						
					this.ChartObjects.Add(objectOnChart);
				}
			
			ChartObjectCollection globalChartObjectsForSelectedInstrument = (ChartObjectCollection)globalChartObjects[instrumentName];
			

			lock (globalChartObjectsForSelectedInstrument)
			{
				// The repository receives a clone stamped with the current time, while the
				// on-chart original keeps links to that clone and to its bars series.
				ChartObject p = (ChartObject)objectOnChart.Clone();
				p.LastSeen = DateTime.Now;
				p.UpdateBarTime(this, bars);

                objectOnChart.globalObjectBarSeries = bars;		// store info for disposing
                objectOnChart.globalObject = p;					// store info

                globalChartObjectsForSelectedInstrument.Add(p);									// all ok: add to repository

                // The event is raised while the repository lock is still held, and it carries the
                // on-chart original rather than the stored clone.
                globalChartObjectChangedEventHandler(this, new GlobalChartObjectChangedEventArgs(Instrument.GetObject(instrumentName), objectOnChart, ChangedAction.Added));
            }
		}
		#endregion
		
		#region AttachPastedObjectTo()
		// attach pasted object to the default future/indicator (or empty string) after copy&paste
		private string AttachPastedObjectTo(ChartObject chartObj)
		{
			// InstrumentOnCopyPaste is read as "type;name". Type 1 links to an indicator, type 0
			// to a bars series and type 2 to an Instrument. Only type 2 returns a name, for
			// example "2;ABC" returns "ABC" when a series named ABC is on the panel; every other
			// path returns an empty string.
			string instrumentName = string.Empty;
            string dataFrame = chartObj.InstrumentOnCopyPaste;
			if (dataFrame != "")
			{
				string[] pInfo = dataFrame.Split(new char[] { ';' });
				// Any text without exactly two parts, or a panel index beyond Panels, leaves
				// AttachedTo as it was; a first part that is not a number makes Convert.ToInt32
				// throw.
				if (pInfo.Length == 2 && chartObj.Panel < Panels.Length)
				{
					// determine type of attachment
					ChartPanel panel = Panels[chartObj.Panel];
					int pType = Convert.ToInt32(pInfo[0]);
					string name = pInfo[1];
					bool found = false;
					
					// attach to indicator
					if (pType == 1)
					{
						// Fallback order for type 1: indicator with the same name, then the
						// panel's first indicator, then bars with the same name, then the first
						// bars series.
						foreach (IndicatorBase i in panel.indicators)
							if (i.Instrument.FullName == name)
							{
								chartObj.AttachedTo = i;
								found = true;
								break;
							}
						// older attached indicator not found
						if (!found && panel.indicators.Length > 0)
						{
							chartObj.AttachedTo = panel.indicators[0];
							found = true;
						}
						if (!found)
						{
							// if ray was attached to a future and ChartObjects.Clear() above did not work
							foreach (Bars b in panel.barsArray)
								if (b.Instrument.FullName == name)
								{
									chartObj.AttachedTo = b;
									found = true;
									break;
								}
							
							// still not?
							if (!found && panel.barsArray.Length > 0)						
							{
								chartObj.AttachedTo = panel.barsArray[0];
 								found = true;
							}
						}
					}
					else if (pType == 0 || pType == 2)
					{
						// For types 0 and 2 the search runs in the reverse order: bars with the
						// same name, first bars series, indicator with the same name, first
						// indicator; type 2 stores the Instrument itself instead of the bars
						// series.
						foreach(Bars b in panel.barsArray)
							if (b.Instrument.FullName == name)
							{
								if (pType == 2)
								{
									chartObj.AttachedTo = Instrument.GetObject(name);
									instrumentName = name;
								}
								else
									chartObj.AttachedTo = b;
								found = true;
								break;
							}
						
						// older attached instrument not found
						if (!found && panel.barsArray.Length > 0)
						{
							if (pType == 2)
							{
								chartObj.AttachedTo = Instrument.GetObject(panel.barsArray[0].Instrument.FullName);
								instrumentName = panel.barsArray[0].Instrument.FullName;
							}
							else
							{
								chartObj.AttachedTo = panel.barsArray[0];
							}
							found = true;
						}
                        
						// Reached only when the panel has no bars series at all; any type other
						// than 0, 1 or 2 attaches nothing.
						if (!found)
						{
							// if ray was attached to an indicator and ChartObjects.Clear() above did not work
							foreach (IndicatorBase i in panel.indicators)
								if (i.Instrument.FullName == name)
								{
									chartObj.AttachedTo = i;
									found = true;
									break;
								}
							
							// still not?
							if (!found && panel.indicators.Length > 0)
								chartObj.AttachedTo = panel.indicators[0];
						}
					}
				}
			}
			return instrumentName;
		}
		#endregion

		[VeltaLia.Gui.Design.DisplayName("Color for axis")]
		[Category("Axis")]
		[Description("Color to paint the axis and the labels.")]
		public Color AxisColor
		{
			get {return chartData.AxisColor;}
			set	
			{
				// The splitter pen takes the axis color too, and the cached brush and pen are
				// disposed and rebuilt so later painting uses the new color at the current
				// axisWidth.
				chartData.AxisColor = SplitterPen.Color = value;

				axisBrush.Dispose();
				axisBrush = new SolidBrush(chartData.AxisColor);

				axisPen.Dispose();
				axisPen = new Pen(chartData.AxisColor, axisWidth);

				Arrange();
			}
		}
		
		[Category("Window")]
		[VeltaLia.Gui.Design.DisplayName("Color for background")]
		[Description("Color for background.")]
		public override Color BackColor
		{
			get {return chartData.BackColor;}
			set	
			{
				// transparent order comming from lines collection editor
				if (value == System.Drawing.Color.Transparent) return;
				// Transparent is rejected before anything is stored, so both the control's own
				// BackColor and chartData keep the previous color.
				base.BackColor  = chartData.BackColor = value;

				backBrush.Dispose();
				backBrush = new SolidBrush(value);

                // The crosshair cursor is swapped only in the two crosshair modes: a background
                // with brightness of 0.5 or more (white is 1.0) gets the black cursor, a darker
                // one the white cursor, loaded from embedded resources.
                if ((ChartCursor == ChartCursor.CrossHair) || (ChartCursor == ChartCursor.GlobalCrossHair))
                    pnlChart.Cursor = cursorBeforeEdit = currentCursor = 
						(value.GetBrightness() >= 0.5) ?
							// light back => black cursor
							new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.CrossHairBlack.cur")):
							// dark back => white cursor
							new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.CrossHairWhite.cur"));

				Arrange();
			}
		}

        [Browsable(false)]
        public ColorSeries BarColorSeries
        {
            get { return barColorSeries; }
            set { barColorSeries = value; }
        }		
		
        [Browsable(false)]
        public int BarMarginLeft
        {
            get { return barMarginLeft; }
            set
            {
                // Negative margins are clamped to 0; unlike the right margin, this value lives in
                // a field of the control and not in chartData.
                barMarginLeft = Math.Max(0, value);
                Arrange();
            }
        }
        
        [Category("Window")]
		[VeltaLia.Gui.Design.DisplayName("Right side margin")]
		[Description("Margin between last bar and y-axis as # of pixels.")]
		public int BarMarginRight
		{
			get {return chartData.BarMarginRight;}
			// The right margin is kept at 1 pixel or more.
			set	{ chartData.BarMarginRight = Math.Max(1, value); Arrange();}
		}
		
		[Browsable(false)]
		public Bars[] Bars
		{
			// Same array as BarsArray, under a second name.
			get { return BarsArray; }
		}
		
		[Browsable(false)]
		public Bars[] BarsArray
		{
			get {return barsArray;}
            set { barsArray = value; }
		}
		
		[Browsable(false)]
		public int BarsPainted
		{
			get {return barsPainted;}
			internal set {barsPainted = value;}
		}
					
		[Browsable(false)]
		public bool BarsReloadEnabled
		{
			get{return barsReloadEnabled;}
			set{barsReloadEnabled = value;}
		}

		[Browsable(false)]
		public int BarSpace
		{
			// The getter clamps too, so a stored spacing of 0 or less reads back as 1.
			get {return Math.Max(1, chartData.BarSpace);}
			set {chartData.BarSpace = Math.Max(1, value); Arrange();}
		}
		
		[Browsable(false)]
		public double BarSpaceIntern
		{
			get {return chartData.BarSpaceIntern;}
			set {chartData.BarSpaceIntern = value;}
		}
		
		internal TimeSpan BarTimePainted
		{
			// Average whole seconds between painted bars: 3600 seconds over 61 bars gives 3600 /
			// 60 = 60 seconds. With two or fewer bars the divisor is held at 1.
			get { return new TimeSpan(0,0,(int)Math.Floor(NetTimePainted.TotalSeconds / Math.Max(1, BarsPainted -1))); }
		}
		
		[Browsable(false)]
		public int BarWidth
		{
			get 
			{
				// Width comes from the chart style of the first series; 0 is returned, and the
				// setter does nothing, when there is no series, no barsData or no chart style.
				if (BarsArray.Length == 0 || BarsArray[0].barsData == null || BarsArray[0].barsData.ChartStyle == null) 
					return 0; 
				return BarsArray[0].barsData.ChartStyle.BarWidthUI;
			}
			set 
			{
				if (BarsArray.Length == 0 || BarsArray[0].barsData == null || BarsArray[0].barsData.ChartStyle == null) 
					return; 
				BarsArray[0].barsData.ChartStyle.BarWidthUI = value;
			}
		}

		#region BringObjectToFront()
		private void BringObjectToFront(int panelIdx)
		{
			// oss is the panel's objects in selection order, and zs gathers their distinct z-order
			// values in the order they first appear there.
			ArrayList oss = (BarsArray.Length == 0) ? 
				// no instrument loaded, so there cannot be anything to be sorted...
				new ArrayList() : 
				this.GetSortedObjectsForSelecting(GetBarsArrayInstruments(), panelIdx);

			ArrayList zs = new ArrayList();
			foreach (ChartObject p in oss)
				if (!zs.Contains(p.ZOrder))
					zs.Add(p.ZOrder);
			
			// now exchange the z-order : exchange it to the end of list
			int idx = 0;
			// tmpZOrder is used as a parking value at the start and end; the loop swaps the
			// selected object's z-order with the next distinct value until it is the last entry in
			// zs.
			this.SwapZOrder(oss, selectedObject.ZOrder, this.tmpZOrder);
			while ((idx = zs.IndexOf(selectedObject.ZOrder)) < zs.Count - 1)
				this.SwapZOrder(oss, selectedObject.ZOrder, (int)zs[idx + 1]);
			this.SwapZOrder(oss, this.tmpZOrder, selectedObject.ZOrder);
			
			// Both flags make the cached drawing and selection orders be rebuilt before they are
			// used again.
			this.doRefreshDrawingOrder	= true;
			this.doRefreshSelectingOrder= true;			
		}
		#endregion
		
		[Category("\tColor / Display")]
		[VeltaLia.Gui.Design.DisplayName("Buy buttons color")]
		[Description("Back color to paint all buy buttons.")]
		public Color BuyColor
		{
			get {return chartData.BuyColor;}
			set {
				// Each of the three buy buttons of the chart trader control is recolored at once,
				// not at the next repaint.
				chartData.BuyColor = value;
				ctrChartTraderControl.btnBuyAsk.BackColor = value;
				ctrChartTraderControl.btnBuyBid.BackColor = value;
				ctrChartTraderControl.btnBuyMarket.BackColor = value;
			}
		}
		
		#region CalculateBasketTimeSpan()
		internal void CalculateBasketTimeSpan()
		{
			// Time covered by the loaded bars; a negative span, meaning max time before min time,
			// is treated as zero.
			TimeSpan   lt = this.commonSession.BarsMaxTime.Subtract(this.commonSession.BarsMinTime);
			if (lt < new TimeSpan(0)) 	lt = new TimeSpan(0);
            	
			int totalBarsCount = this.GetBarsArrayBarsCount();
            int loadedBarsSeriesCount = this.BarsArray.Length;
			if (lt != new TimeSpan(0) && totalBarsCount != 0 && loadedBarsSeriesCount != 0)
			{
				double b = Convert.ToDouble(totalBarsCount);
				double nofBarsSeries = Convert.ToDouble(loadedBarsSeriesCount);
				// Seconds per bar, using the average bar count per series, times
				// chartObjectsPerBasket, converted to whole hours. For example, 864000 s with 2000
				// bars in 2 series gives 864 s per bar; times 50 gives 43200 s, which is 12 hours.
				int hours = (int)( (lt.TotalSeconds / ((b / nofBarsSeries)) * this.chartObjectsPerBasket) / 3600 );
				// Truncation can give 0 hours, so the basket is held at 1 hour or more; an empty
				// span, no bars or no series also falls back to 1 hour.
				this.chartGrossTimePerBasket = new TimeSpan(Math.Max(1, hours), 0, 0); // convert to timespan
			}
			else
			{
				this.chartGrossTimePerBasket = new TimeSpan(1,0,0);
			}
		}
		#endregion
		
		#region CalculateMinMaxAndMargins()
		private void CalculateMinMaxAndMargins(Graphics graphics)
		{
			// When any panel is maximized, only maximized panels get new y-axis labels in the
			// second loop.
			bool adjustingTopBottomMaximized = false;
			foreach (ChartPanel panel in Panels)
				if (panel.PanelData.Maximized)
				{
					adjustingTopBottomMaximized = true;
					break;
				};

			for (int panelIdx = 0; panelIdx < Panels.Length; panelIdx++)
			{
				// Bounds come first and min/max for all three scale sides second, because the
				// label pass and the marker checks below read those ranges.
				Panels[panelIdx].CalculateBounds();
				Panels[panelIdx].CalculateMinMax(ScaleJustification.Right);
				Panels[panelIdx].CalculateMinMax(ScaleJustification.Left);
				Panels[panelIdx].CalculateMinMax(ScaleJustification.Overlay);
			}
			
			for (int panelIdx = 0; panelIdx < Panels.Length; panelIdx++)
			{
				if (!adjustingTopBottomMaximized || Panels[panelIdx].PanelData.Maximized)
				{
					if (Panels[panelIdx].HasRightYAxis)
						Panels[panelIdx].CalculateYAxisLabels(ScaleJustification.Right);
					if (Panels[panelIdx].HasLeftYAxis)
						Panels[panelIdx].CalculateYAxisLabels(ScaleJustification.Left);
				}
			}

			if (this.HasRightYAxis)
			{
				#region Calculate right y-axis offset
				// The longest label is picked by character count and only that string is measured,
				// as a proxy for the widest label.
				int maxYAxisLabelWidth = 0;
				string valLabel = "";

				int newYAxisOffset = this.yAxisOffsetRight;
				for (int panelIdx = 0; panelIdx < Panels.Length; panelIdx++)
					if (Panels[panelIdx].HasRightYAxis)
						foreach (YAxisInfo yai in Panels[panelIdx].yAxisLabelsRight)
							if (yai.valStr.Length > maxYAxisLabelWidth)
							{
								maxYAxisLabelWidth = yai.valStr.Length;
								valLabel = yai.valStr;
							}

				if (valLabel != "")
				{
					SizeF sf = graphics.MeasureString(valLabel, this.Font);
					// Offset is the text width plus 3 pixels, plus the axis pen width, plus the
					// tick length.
					newYAxisOffset = (int)( sf.Width + 3 + this.axisPen.Width + this.tickLength);
				}
					
				// Calculate max width in pixel for scale markers (empty InstrumentScript markers, strategy markers)
				int maxMarkerWidth = 0;
				for (int panelIdx = 0; panelIdx < Panels.Length; panelIdx++)
				{
					foreach (VeltaLia.Indicator.IndicatorBase indicator in Panels[panelIdx].indicators)
					{
						if (BarsArray.Length == 0 || !indicator.Enabled || indicator.ScaleJustification != ScaleJustification.Right || indicator.Disposed)
							continue;
						Bars bars = EquidistantBars ? BarsArray[0] : indicator.BarsArray[0];
						
						if (bars == null || bars.Count == 0) continue;
						bool indicatorDisposed = false;
                        for (int v = 0; v < indicator.Values.Length; v++)
						{							
							// This test does not depend on v, so when it holds every value of the
							// indicator is skipped.
							if (LastBarPainted - indicator.Displacement < 0 || !ShowBarsRequired && LastBarPainted - indicator.Displacement < indicator.BarsRequired) continue;	// break only for all positive displacements
							int index = EquidistantBars ? LastBarPainted : bars.GetBar(LastBarTimePainted);							
							// At or past the last bar the last bar is used, or the one before it
							// when the indicator calculates on bar close with no positive
							// displacement: Count 100 and index 120 give 98.
							int theBar = ( index >= bars.Count - 1 ) ? bars.Count - 1 - ((!indicator.CalculateOnBarClose || indicator.Displacement > 0) ? 0 : 1) : index;
							if (theBar < 0) continue;
							double p = indicator.Values[v].Get(theBar);
							// A disposed indicator ends the scan of the rest of this panel's
							// indicators, not just the current one.
							if (indicator == null || indicator.Disposed)
							{
								indicatorDisposed = true;
								break;
							}
							// Values that are NaN, not valid plots, or outside the panel's
							// temporary min/max on that scale side add no marker width.
							if (double.IsNaN(p) || !indicator.Values[v].IsValidPlot(theBar) || p < Panels[panelIdx].yAxisTmpValues[(int)indicator.ScaleJustification].min || p > Panels[panelIdx].yAxisTmpValues[(int)indicator.ScaleJustification].max) continue;
				
							int t1 = GetMarkerWidthFromIndicatorPrice(graphics, indicator, p);
							if (t1 > maxMarkerWidth)
								maxMarkerWidth = t1;
							// Marker widths are also measured for the values 2 and 7 pixels lower
							// on screen, because the displayed value at those positions can be a
							// longer string.
							double p2 = Panels[panelIdx].GetValueByY(Panels[panelIdx].GetYByValue(p, ScaleJustification.Right) + 2, ScaleJustification.Right);
							t1 = GetMarkerWidthFromIndicatorPrice(graphics, indicator, p2);
							if (t1 > maxMarkerWidth)
								maxMarkerWidth = t1;
							double p3 = Panels[panelIdx].GetValueByY(Panels[panelIdx].GetYByValue(p, ScaleJustification.Right) + 7, ScaleJustification.Right);
							t1 = GetMarkerWidthFromIndicatorPrice(graphics, indicator, p3);
							if (t1 > maxMarkerWidth)
								maxMarkerWidth = t1;						
						}
						if (indicatorDisposed)
							break;
					}
				}
				// now check if the marker width is wider than the y-axis width
				if (maxMarkerWidth != 0 && maxMarkerWidth > newYAxisOffset)
				{
					newYAxisOffset = maxMarkerWidth;
				}

				// The offset only grows: it must beat the saved value, then 15% is added and
				// saved, so 60 becomes 69 and a later 65 leaves it at 69.
				if (newYAxisOffset > this.saveYAxisOffsetRight)
				{
					this.yAxisOffsetRight = Convert.ToInt32(newYAxisOffset * 1.15);
					this.saveYAxisOffsetRight = this.yAxisOffsetRight;
				}
				#endregion				
			}
			
			if (this.HasLeftYAxis)
			{
				#region Calculate left y-axis offset
				int leftMaxYAxisLabelWidth = 0;
				string leftValLabel = "";
				// Same steps as the right axis, using the left labels and left-justified
				// indicators; this loop has no disposed-indicator check.
				int newLeftYAxisOffset = this.yAxisOffsetRight;
				for (int panelIdx = 0; panelIdx < Panels.Length; panelIdx++)
					if (Panels[panelIdx].HasLeftYAxis)
						foreach (YAxisInfo yai in Panels[panelIdx].yAxisLabelsLeft)
							if (yai.valStr.Length > leftMaxYAxisLabelWidth)
							{
								leftMaxYAxisLabelWidth = yai.valStr.Length;
								leftValLabel = yai.valStr;
							}
				if (leftValLabel != "")
					newLeftYAxisOffset = (int)( graphics.MeasureString(leftValLabel, this.Font).Width + 3 + this.axisPen.Width + this.tickLength);

				// Calculate max width in pixel for scale markers (empty InstrumentScript markers, strategy markers)
				int leftMaxMarkerWidth = 0;
				for (int panelIdx = 0; panelIdx < Panels.Length; panelIdx++)
				{
					foreach (VeltaLia.Indicator.IndicatorBase indicator in Panels[panelIdx].indicators)
					{
						if (BarsArray.Length == 0 || !indicator.Enabled || indicator.ScaleJustification != ScaleJustification.Left) continue;
						Bars bars = EquidistantBars ? BarsArray[0] : indicator.BarsArray[0];

						if (bars == null || bars.Count == 0) continue;
                        for (int v = 0; v < indicator.Values.Length; v++)
						{							
							if (LastBarPainted - indicator.Displacement < 0 || !ShowBarsRequired && LastBarPainted - indicator.Displacement < indicator.BarsRequired) continue;	// break only for all positive displacements
							int index = EquidistantBars ? LastBarPainted : bars.GetBar(LastBarTimePainted);
							int theBar = ( index >= bars.Count - 1 ) ? bars.Count - 1 - ((!indicator.CalculateOnBarClose || indicator.Displacement > 0) ? 0 : 1) : index;
							if (theBar < 0) continue;
							double p = indicator.Values[v].Get(theBar);
				
							if (double.IsNaN(p) || !indicator.Values[v].IsValidPlot(theBar) || p < Panels[panelIdx].yAxisTmpValues[(int)indicator.ScaleJustification].min || p > Panels[panelIdx].yAxisTmpValues[(int)indicator.ScaleJustification].max) continue;
				
							int t1 = GetMarkerWidthFromIndicatorPrice(graphics, indicator, p);
							if (t1 > leftMaxMarkerWidth)
								leftMaxMarkerWidth = t1;
							double p2 = Panels[panelIdx].GetValueByY(Panels[panelIdx].GetYByValue(p, ScaleJustification.Left) + 2, ScaleJustification.Left);
							t1 = GetMarkerWidthFromIndicatorPrice(graphics, indicator, p2);
							if (t1 > leftMaxMarkerWidth)
								leftMaxMarkerWidth = t1;
							double p3 = Panels[panelIdx].GetValueByY(Panels[panelIdx].GetYByValue(p, ScaleJustification.Left) + 7, ScaleJustification.Left);
							t1 = GetMarkerWidthFromIndicatorPrice(graphics, indicator, p3);
							if (t1 > leftMaxMarkerWidth)
								leftMaxMarkerWidth = t1;		
						}
					}
				}
				// now check if the marker width is wider than the y-axis width
				if (leftMaxMarkerWidth != 0 && leftMaxMarkerWidth > newLeftYAxisOffset)
				{
					newLeftYAxisOffset = leftMaxMarkerWidth;
				}

				if (newLeftYAxisOffset > this.saveYAxisOffsetLeft)
				{
					this.yAxisOffsetLeft = Convert.ToInt32(newLeftYAxisOffset * 1.15);
					this.saveYAxisOffsetLeft = this.yAxisOffsetLeft;
				}
				#endregion				
			}			
		}
		#endregion
		
		#region CalculateSessionBreaks()
		private void CalculateSessionBreaks()
		{
			// The map is rebuilt from scratch on each call and keyed by x pixel, so two breaks on
			// the same pixel keep only the first pen.
			this.sessionBreak.Clear();
			
			if (this.BarsArray.Length == 0) return; 	// we cannot calculate anything if no BarsArray exists
			
			DateTime endTime 	= Globals.MinDate;
			DateTime beginTime 	= Globals.MinDate;

			if (this.EquidistantBars)
			{
				this.GetBarPaintWidth(this.BarsArray[0]);
				
				DateTime newDate  	= Globals.MinDate;
				DateTime OldDate  	= Globals.MinDate;
				DateTime sessionEnd	= Globals.MinDate;
				
				if (this.BarsArray[0].barsData.PlotSessionBreaks && BarsArray[0].BarsType.IsIntraday)
				{
					// Walks the painted window: LastBarPainted 199 with BarsPainted 50 gives idx
					// 150 to 199; indexes outside the first series' painted cache are skipped.
					for (int i = 0; i < this.BarsPainted; i++)
					{
						int idx = this.LastBarPainted - this.BarsPainted + 1 + i;
						if (idx < this.BarsArray[0].cacheFirstIdxPainted || idx > this.BarsArray[0].cacheLastIdxPainted)
							continue;
						
						// The break is placed at the x of the bar before idx, so it falls between
						// the last bar of one session and the first bar of the next.
						int x = this.GetXByBarIdx(this.BarsArray[0], idx - 1);
                        
						// Second-based series and series built from minutes start a new session
						// only when a bar is strictly after the session end; others do so when it
						// is at or after the end.
						bool isIntradayHistorical = 
							this.BarsArray[0].Period.Id == PeriodType.Second 					||
							this.BarsArray[0].Period.BasePeriodType	== PeriodType.Second	||
							this.BarsArray[0].BarsType.BuiltFrom == PeriodType.Minute;
						bool sessionBreakFound = false; // prevent that first ShortDate session break is drawn
						
						// A new session range is fetched only after the bar passes the current
						// end; it counts as a break only when its begin date is not MinDate.
						if ((isIntradayHistorical && this.BarsArray[0].GetTime(idx) > sessionEnd) || (!isIntradayHistorical && this.BarsArray[0].GetTime(idx) >= sessionEnd))
						{
							this.BarsArray[0].Session.GetNextBeginEnd( this.BarsArray[0].GetTime(idx), isIntradayHistorical, out beginTime, out endTime );
							OldDate = beginTime.Date;
							sessionEnd = endTime;
							newDate = OldDate;
							
							if (newDate != Globals.MinDate)
								sessionBreakFound = true;
						}
					
						// No break is recorded at the first painted bar or before it, or when
						// FirstBarPainted is -1.
						if (this.FirstBarPainted != -1 && idx > this.FirstBarPainted)
							if (sessionBreakFound)
								if (!this.sessionBreak.ContainsKey(x))
									this.sessionBreak.Add( x, this.BarsArray[0].barsData.SessionBreakPen);
					}
					// In equidistant mode only the first series is used, and the method returns
					// here.
					return;
				}
			}
			else // dynamic bars
			{
				for (int i = 0; i < this.BarsArray.Length; i++)
				{
					Bars b = this.BarsArray[i];
					if (b.barsData.PlotSessionBreaks)
					{
						// A non-intraday series with breaks enabled ends the whole method, so
						// series after it in BarsArray are not processed.
						if (!b.BarsType.IsIntraday) return;	// session breaks only for intraday						
						DateTime seconds = this.FirstBarTimePainted;
						// Steps from session to session across the painted time range, starting
						// each search one second after the previous session end.
						while (seconds < this.LastBarTimePainted)
						{
							try
							{
								bool isIntradayHistorical = 
									b.Period.Id == PeriodType.Second 					||
									b.Period.BasePeriodType	== PeriodType.Second	||
									b.Period.Id == PeriodType.Minute;
								b.Session.GetNextBeginEnd( seconds, isIntradayHistorical, out beginTime, out endTime );
							
								// Only session ends that fall inside the painted time range become
								// breaks, placed at the x for that time.
								if ( endTime >= this.FirstBarTimePainted && endTime <= this.LastBarTimePainted )
								{	
									int x = this.GetXByTime(endTime);
									if (!this.sessionBreak.ContainsKey(x))
										this.sessionBreak.Add( x, b.barsData.SessionBreakPen);
								}
							}	
							finally
							{
								seconds = endTime.AddSeconds(1);
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
