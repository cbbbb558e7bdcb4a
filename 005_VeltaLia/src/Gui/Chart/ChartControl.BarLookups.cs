/*
 * Lays out the chart's panels on resize, converts between pixel x positions, bar indexes and chart
 * times, and works out which bars, indicators and time baskets fall inside the painted window. It
 * also resolves per-bar colors from indicators and strategies, measures fonts, and renders the
 * chart to a bitmap. Most members read shared view state: BarsArray, LastBarPainted or
 * LastBarTimePainted, BarsPainted, BarSpace, the canvas bounds and chartData. Which of the
 * index-based or time-based paths a member takes depends on EquidistantBars. Property setters here
 * write into chartData or panel data and then call Arrange() so the layout is rebuilt.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart {
	/// <summary>
	/// Displays chart.
	/// </summary>
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		/// <summary>
		/// Moves the selected object one z-order level down among the objects selectable in the
		/// given panel, which are empty when no bars are loaded. It swaps with the level just
		/// before the object's own level in the list from GetZOrderLevels. An index of 0 or -1 (not
		/// found) leaves the order unchanged. This relies on selectedObject being set.
		/// </summary>
		private void DoSendBackwards(int panelIdx)
		{
			ArrayList sortedChartObjectsForSelecting = 
				BarsArray.Length == 0 ? 
					new ArrayList() : 
					GetSortedObjectsForSelecting(GetBarsArrayInstruments(), panelIdx);
			ArrayList zOrderLevels = GetZOrderLevels(sortedChartObjectsForSelecting);

			int idxZOrderSwap = zOrderLevels.IndexOf(selectedObject.ZOrder);
			if (idxZOrderSwap > 0)
				SwapZOrder(sortedChartObjectsForSelecting, selectedObject.ZOrder, (int)zOrderLevels[idxZOrderSwap - 1]);

			// Refresh chart display order to repaint it in the right sequence
			doRefreshDrawingOrder  = true;
			doRefreshSelectingOrder = true;
		}

		internal void DoSizeChanged()
		{
			// With a zero width or height, nothing is laid out, so panel sizes, scrollbars and the
			// bitmap keep their previous state.
			if (this.Width == 0 || this.Height == 0)
				return;
			
			// When the chart trader panel has shrunk to the size of its visibility button, it is
			// pinned to the top-right corner of the chart area.
			if (ChartTraderEnabled && pnlChartTrader.Size == ctrChartTraderControl.btnChartTraderVisible.Size)
				pnlChartTrader.Location = new Point(pnlChart.Width - pnlChartTrader.Width, 0);

			// Only the first maximized panel counts; any later one is ignored.
			int idxMaximizedPanel = -1;
			for (int i = 0; i < Panels.Length; i++)
				if (Panels[i].PanelData.Maximized)
				{	idxMaximizedPanel = i;
					break;
				}

			// Compute new sizes/positions for panels
			if (idxMaximizedPanel >= 0)
				for (int i = 0; i < Panels.Length; i++)
				{	Panels[i].Height = (i == idxMaximizedPanel) ? PanelHeight : 0;
					Panels[i].Width = PanelWidth;
					Panels[i].X = 0;
					Panels[i].Y = 0;
				}
			else
			{	int iTotY = 0;
				// Panels are stacked top to bottom. Each height is its HeightRatio share minus
				// half a splitter for the first panel and a whole splitter for the others, while
				// the last panel takes whatever remains so rounding leaves no gap. Example:
				// PanelHeight 400, splitter 4, ratios 0.75/0.25 gives 298 at Y 0, then 400-302 =
				// 98 at Y 302.
				for (int i = 0; i < Panels.Length; i++)
				{	Panels[i].Height = 
						(i == Panels.Length - 1) 
							? 	PanelHeight - iTotY
							:	(int)(PanelHeight * ((PanelData)chartData.panelData[i]).HeightRatio - (i == 0 ? 0.5 : 1.0) * splitterHeight);
					Panels[i].Width = PanelWidth;
					Panels[i].X = 0;
					Panels[i].Y = iTotY;
					iTotY += Panels[i].Height + splitterHeight;
				}
			}

			// Update scrollbars
			if (BarsArray.Length > 0 && this.BarsPainted > 0)
			{	if (this.EquidistantBars && this.LastBarPainted >= 0) 
				{	scrChart.LargeChange	= this.BarsPainted;
					scrChart.SmallChange	= 1;
				}
				else if (!this.EquidistantBars && this.LastBarTimePainted > Globals.MinDate) 
				{	// We need to recompute the LastBarPainted so we stay at the same point in time, but with new # of bars painted
				
					// Nonequidistant recalculation of chartscene.LastBarPainted based on resize of panel pixels
					if (saveCanvasPixel != CanvasRight - CanvasLeft) 
					{
						// The ratio of the new canvas width to the saved width scales the visible
						// net time. Example: growing from 800 to 1000 pixels gives 1.25, turning 4
						// hours of net time into 5.
						double dRatio = Math.Max(0, (CanvasRight-CanvasLeft) / (double)saveCanvasPixel);
						TimeSpan newNetTimePainted;
						// TimeSpan's millisecond constructor takes an int, so spans above
						// Int32.MaxValue milliseconds (about 24.8 days) are built from seconds
						// instead.
						if ((long)NetTimePainted.TotalMilliseconds * dRatio > Int32.MaxValue)
							newNetTimePainted = new TimeSpan(0, 0, (int)(NetTimePainted.TotalSeconds * dRatio));
						else
							newNetTimePainted = new TimeSpan(0, 0, 0, 0, (int)(NetTimePainted.TotalMilliseconds * dRatio));
						// The scaled time is kept only if it is positive and shorter than the
						// whole session's net bar time. If the canvas grew past what the data can
						// fill, bar spacing and every series' bar width are widened by the same
						// ratio instead.
						if (newNetTimePainted > TimeSpan.Zero && newNetTimePainted < this.commonSession.BarsNetTime)
							NetTimePainted = newNetTimePainted;
						else if (newNetTimePainted > TimeSpan.Zero && newNetTimePainted > this.commonSession.BarsNetTime && dRatio > 1)
						{
							this.BarSpaceIntern *= dRatio;
							for (int i = 0; i < BarsArray.Length; i++)
								BarsArray[i].barsData.ChartStyle.BarWidth *= dRatio;
						}

						// Only when the canvas grew is the right edge moved later in time. It is
						// placed at BarsMinTime plus the gross time of the new net span, but only
						// if that moves it forward without passing BarsMaxTime.
						if (CanvasRight-CanvasLeft > saveCanvasPixel)
						{
							DateTime newLastBarTimePainted = commonSession.BarsMinTime.Add(commonSession.GetGrossTimeDiff(commonSession.BarsMinTime, NetTimePainted));
							// don't set it beyond our data
							if (newLastBarTimePainted > this.LastBarTimePainted && newLastBarTimePainted <= commonSession.BarsMaxTime)
								LastBarTimePainted = newLastBarTimePainted;
						}
					}

					// In time mode the scroll units are seconds: a page is the painted net time
					// plus one second, and a small step is one bar's duration.
					scrChart.LargeChange = (int)this.NetTimePainted.TotalSeconds + 1;
					scrChart.SmallChange = (int)BarTimePainted.TotalSeconds;
				}
			}

			// The hit-test bitmap is discarded on every resize, so whoever uses it next has to
			// create it again.
			if (this.seriesHitTestBitmap != null)
			{
				 this.seriesHitTestBitmap.Dispose();
				 this.seriesHitTestBitmap = null;
			}

			// Prepare drawing space for charting
			Arrange();
		}

		/// <summary>
		/// The color to use when drawing a bar in a downtick.
		/// </summary>
		[Browsable(false)]
		public Color DownColor
		{
			// Reads and writes the chart style of the first series only, so at least one series
			// must be loaded.
			get { return BarsArray[0].barsData.ChartStyle.DownColor; }
			set { BarsArray[0].barsData.ChartStyle.DownColor = value; }
		}

		/// <summary>
		/// Decides whether a dragged indicator or bar series would fit the target scale. Its range
		/// must lie within the scale and cover at least 30% of it. Example: scale 100..200 with
		/// values 120..150 (span 30) fits, but 120..140 (span 20) does not. Objects that are
		/// neither kind return false. With no values, the sentinels give a negative span, so the
		/// 30% test fails for any nonnegative scale range.
		/// </summary>
		private bool DraggedObjectFitsInScale(ChartObject chartObject, ChartPanel panel, ScaleJustification scaleJustification)
		{
			double barsMinLow		= double.MaxValue;
			double barsMaxHigh	= double.MinValue;
			// The indicator is brought to the Initialized state before its min/max are asked for.
			if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
			{
				(chartObject as ChartSeriesContainer).indicator.EnsureLifeTimeStatus(LifeTimeStatus.Initialized);
				(chartObject as ChartSeriesContainer).indicator.GetMinMaxValues(this, ref barsMinLow, ref barsMaxHigh);
			}
			else if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null)
			{
				Bars tmpBars = (chartObject as ChartSeriesContainer).barsArray;
				// For a bar series, only the cached painted index range is scanned, so bars off
				// screen do not widen the range.
				for (int i = tmpBars.cacheFirstIdxPainted; i <= tmpBars.cacheLastIdxPainted; i++)
				{
					barsMaxHigh	= Math.Max(barsMaxHigh,	tmpBars.GetHigh(i));
					barsMinLow	= Math.Min(barsMinLow,		tmpBars.GetLow(i));
				}
			}
			else
				return false;

			double scaleMin = panel.yAxisTmpValues[(int)scaleJustification].min;
			double scaleMax = panel.yAxisTmpValues[(int)scaleJustification].max;
			
			if (barsMaxHigh <= scaleMax && barsMinLow >= scaleMin && barsMaxHigh - barsMinLow <= scaleMax - scaleMin && barsMaxHigh - barsMinLow >= 0.30 * (scaleMax - scaleMin))
				return true;
			return false;

		}

		/// <summary>
		/// Sets the pen the instument uses to draw the entry price line
		/// </summary>
		[Category("\tColor / Display"),
		Description("Pen for the position entry price."),
		VeltaLia.Gui.Design.DisplayName("Position entry price"),
		Editor(typeof(VeltaLia.Gui.Design.PenEditor), typeof(System.Drawing.Design.UITypeEditor)),
		TypeConverter(typeof(VeltaLia.Gui.Design.PenConverter))]
		public Pen EntryPricePen 
		{
			get { return chartData.EntryPricePen; }
			set 
			{ 
				// Changing the pen re-runs Arrange so the entry line is redrawn with it.
				chartData.EntryPricePen = value; 
				Arrange();
			}
		}
    
		/// <summary>
		/// Indicates if bars spacing is equal for all bars.
		/// </summary>
		[Description("Display x axis with equidistant bars."),
		Category("Axis")]
		[VeltaLia.Gui.Design.DisplayName("Equidistant bar spacing")]
		public bool EquidistantBars
		{
			// More than one series forces non-equidistant mode regardless of the stored flag.
			get { return (BarsArray.Length <= 1) && chartData.EquidistantBars; }
			set
			{
				// When the mode changes with a single series, the painted anchor is converted so
				// the view stays at the same point. Switching to equidistant maps
				// LastBarTimePainted back to a bar index when a time is set.
				if (chartData.EquidistantBars == value)
					return;

				chartData.EquidistantBars = value;
				if (!value && BarsArray.Length == 1)
				{
					// When the index lies inside the data, the anchor becomes that bar's end time.
					if (LastBarPainted >= 0 && LastBarPainted <= BarsArray[0].Count - 1)
						LastBarTimePainted = BarsArray[0].GetTimeEnd(LastBarPainted);
					else if (LastBarPainted >= 0 && LastBarPainted > BarsArray[0].Count - 1)
					{
						// Beyond the data, the time is extrapolated at estimatedFutureBarTimeDiff
						// seconds per virtual bar, converted to gross session time. Example: 3
						// bars past the end at 60 gives 180 seconds of net time after the last
						// bar's end.
						DateTime lastBarTime = BarsArray[0].GetTimeEnd(BarsArray[0].Count - 1);
						LastBarTimePainted = lastBarTime.Add(commonSession.GetGrossTimeDiff(lastBarTime, new TimeSpan(0, 0, estimatedFutureBarTimeDiff * (LastBarPainted - (BarsArray[0].Count - 1)))));
					}
				}
				else if (value && BarsArray.Length == 1 && LastBarTimePainted != Globals.MinDate)
					LastBarPainted = BarsArray[0].GetBarIdxByTime(this, LastBarTimePainted);

				Arrange();
			}
		}

		/// <summary>
		/// Rebuilds each series' indicator cache from scratch. Each enabled, exception-free
		/// indicator that has bars is added only to the chart series that is identical to its
		/// primary series. Caches keep the drawing order passed in.
		/// </summary>
		private void FillIndicatorChartObjectsCache(ArrayList sortedChartObjectsForDrawing)
		{
			// Clear bars' indicatorChartObjectsCache arrays
			foreach (Bars tmpBars in BarsArray)
				tmpBars.indicatorChartObjectsCache.Clear();
		
			// Copy associated indicators to corresponding bars' indicatorChartObjectsCache array
			foreach (ChartObject chartObject in sortedChartObjectsForDrawing)
			{
				if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
				{
					VeltaLia.Indicator.IndicatorBase tmpIndicator = (chartObject as ChartSeriesContainer).indicator;
					if (tmpIndicator.Enabled && !tmpIndicator.hadException && tmpIndicator.BarsArray.Length != 0)
						foreach (Bars tmpBars in BarsArray)
							if (tmpBars == tmpIndicator.BarsArray[0])
							{
								tmpBars.indicatorChartObjectsCache.Add(chartObject);
								break;
							}
				}
			}
		}

		/// <summary>
		/// May be inaccurate on pan scrolling, get actual first bar painted instead
		/// </summary>
		[Browsable(false)]
		public int FirstBarPainted
		{
			get 
			{ 
				// With no bars the result is -1.
				if (BarsArray.Length == 0)
					return -1;
		
				// When the last painted index is inside the data, the result counts back
				// BarsPainted slots, capped by the bar count, and never goes below 0. Example:
				// Count 100, BarsPainted 50, LastBarPainted 99 gives 50.
				if (LastBarPainted < BarsArray[0].Count)
					return Math.Max(0, LastBarPainted - Math.Max(0, Math.Min(BarsArray[0].Count, BarsPainted) - 1));
			
				// Past the data end, virtual future bars are counted. If real plus virtual bars
				// still fill fewer slots than BarsPainted, the view starts at 0. Example: Count
				// 100, LastBarPainted 109 gives 10 virtual bars and a result of 60.
				int iVirtualBarsPainted = Math.Max(0, LastBarPainted - BarsArray[0].Count + 1);
				if (BarsArray[0].Count + iVirtualBarsPainted < BarsPainted)
					return 0;
				return LastBarPainted - BarsPainted + 1;
			}
		}

		internal DateTime FirstBarTimePainted
		{
			// The time of the left edge is derived by subtracting the painted time span from the
			// right edge time.
			get {	return LastBarTimePainted.Subtract(TimePainted);	}
		}

		/// <summary>
		/// The fixed maximum (highest) value for the left scale.
		/// </summary>
		[Category("\t\t\rLeft scale"),
		Description("The fixed maximum (highest) value of the range."),
		VeltaLia.Gui.Design.DisplayName("Maximum")]
		public double FixedPanelMaxLeft
		{
			// All six fixed min/max scale properties read and write the panel at
			// contextMenuOnPanelIdx, so that index must point at the panel being edited before
			// they are used.
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMaxLeft; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMaxLeft = value; }
		}

		/// <summary>
		/// The fixed maximum (highest) value for the overlay scale.
		/// </summary>
		[Category("\t\tOverlay scale"),
		Description("The fixed maximum (highest) value of the range."),
		VeltaLia.Gui.Design.DisplayName("Maximum")]
		public double FixedPanelMaxOverlay
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMaxOver; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMaxOver = value; }
		}

		/// <summary>
		/// The fixed maximum (highest) value for the right scale.
		/// </summary>
		[Category("\t\t\rRight scale"),
		Description("The fixed maximum (highest) value of the range."),
		VeltaLia.Gui.Design.DisplayName("Maximum")]
		public double FixedPanelMaxRight
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMaxRight; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMaxRight = value; }
		}

		/// <summary>
		/// The fixed minimum (lowest) value for the left scale.
		/// </summary>
		[Category("\t\t\rLeft scale"),
		Description("The fixed minimum (lowest) value of the range."),
		VeltaLia.Gui.Design.DisplayName("Minimum")]
		public double FixedPanelMinLeft
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMinLeft; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMinLeft = value; }
		}
		
		/// <summary>
		/// The fixed minimum (lowest) value for the overlay scale.
		/// </summary>
		[Category("\t\tOverlay scale"),
		Description("The fixed minimum (lowest) value of the range."),
		VeltaLia.Gui.Design.DisplayName("Minimum")]
		public double FixedPanelMinOverlay
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMinOver; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMinOver = value; }
		}

		/// <summary>
		/// The fixed minimum (lowest) value for the right scale.
		/// </summary>
		[Category("\t\t\rRight scale"),
		Description("The fixed minimum (lowest) value of the range."),
		VeltaLia.Gui.Design.DisplayName("Minimum")]
		public double FixedPanelMinRight
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMinRight; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).FixedPanelMinRight = value; }
		}

		/// <summary>
		/// Sets the font for the data
		/// </summary>
		[Category("Window"),
		Description("Default font to draw all text items."),
		VeltaLia.Gui.Design.DisplayName("Label font"),
		TypeConverter(typeof(VeltaLia.Gui.Design.NTFontConverter))]
		public override Font Font  // make sure we override the font
		{
			get { return chartData.Font; }
			set
			{
				// Without loaded bars only the stored font changes; the text metrics below are
				// measured only when a series exists.
				chartData.Font = value;
				if (BarsArray.Length > 0)
				{
					// Metrics are measured on a scratch 1x1 bitmap. The date sample uses the
					// seconds format for tick-built series, and otherwise the label format of the
					// shortest-period series.
					Graphics g = Graphics.FromImage(new Bitmap(1, 1));
					Bars minBarPeriods = GetBarsMinPeriod();

					string longDate;
					if (minBarPeriods.BarsType.BuiltFrom == PeriodType.Tick)
						longDate = sampleDate.ToString(LabelFormatSecond, Globals.CurrentCulture);
					else 
						longDate = minBarPeriods.BarsType.ChartLabel(this, sampleDate);

					SizeF fBox			= g.MeasureString("F", Font);
					SizeF csBox			= g.MeasureString("Sell", Font);
					Size	fBoxSizeTmp = fBox.ToSize();
					chartTraderLabelSize	= csBox.ToSize();
					xLabelWidth	= (int)g.MeasureString(longDate,	Font).Width;
					textHeight	= (int)g.MeasureString("WjT",		Font).Height;
					// The box size is the larger side of an "F" measurement, minus one pixel.
					fBoxSize 	= Math.Max(fBoxSizeTmp.Height, fBoxSizeTmp.Width) - 1;
					labelWidth0 	= g.MeasureString("",	Font).Width;
					labelWidth1 	= g.MeasureString("X",	Font).Width;
					labelWidth2 	= g.MeasureString("XX",	Font).Width;
					labelWidth3 	= g.MeasureString("XXX",	Font).Width;
					labelWidth4 	= g.MeasureString("XXXX",	Font).Width;
					labelWidthDay = g.MeasureString("XX/XX",Font).Width;
					labelWidthTime= (BarsArray.Length == 0) ? 0.0f : g.MeasureString(minBarPeriods.BarsType.ChartLabel(this, DateTime.Now), Font).Width;

					// Both saved y-axis offsets are reset to 0 before Arrange runs.
					saveYAxisOffsetLeft = saveYAxisOffsetRight = 0;
				}
	
				Arrange();
			}
		}

		/// <summary>
		/// Retrieves settings for a specified chart panel.
		/// </summary>
		/// <param name="panel">0 based index to panel in ChartControl.Panels</param>
		/// <returns>AutoScaleDateRangeType indicating how the Y axis should auto scale</returns>
		public AutoScaleDateRangeType GetAutoScaleDateRangeType(int panel, ScaleJustification scaleJustification)
		{
			// An empty chart or an out-of-range panel index falls back to ScreenDateRange.
			if (this.Panels.Length > 0 && panel >= 0 && panel < this.Panels.Length)
				 return this.Panels[panel].GetAutoScaleDateRangeType(scaleJustification);
			return AutoScaleDateRangeType.ScreenDateRange;
		}

		/// <summary>
		/// Returns correct color brush for axis.
		/// 
		/// If stands out to much, checks if color is higher than 0.5 here measured in HSV-V space and chooses a correct opposite color.
		/// </summary>
		public SolidBrush GetAxisBrush(Color color)
		{
			// Brightness uses luma weights 0.3/0.59/0.11 on 0..1 channels. If the given color's
			// brightness is within 0.48 of the axis brush's, a white brush is returned for dark
			// colors (below 0.5) and a black one otherwise. Example: a black axis (0.0) against
			// mid grey (about 0.50) differs by about 0.50, so axisBrush is kept.
			double vComputed = color.R / 255.0 * 0.3 + color.G / 255.0 * 0.59 + color.B / 255.0 * 0.11;
			double vAxis = axisBrush.Color.R / 255.0 * 0.3 + axisBrush.Color.G / 255.0 * 0.59 + axisBrush.Color.B / 255.0 * 0.11;
			
			if (Math.Abs(vAxis - vComputed) < 0.48)
				return vComputed < 0.5 ? axisBrushWhite : axisBrushBlack;
			else
				return axisBrush;	
		}

		/// <summary>
		/// Maps x to a bar index in equidistant layout. It is counted from the leftmost slot, minus
		/// the empty slots on the left when there are fewer bars than slots, and clamped to the
		/// last real bar.
		/// </summary>
		private int GetBar(int x)
		{
			if (BarsArray.Length == 0)
				return -1;

			int iBarPaintWidth = GetBarPaintWidth(BarsArray[0]);
			return Math.Min(BarsArray[0].Count - 1, FirstBarPainted + (x - (CanvasRight - BarMarginRight - iBarPaintWidth / 2 - BarSpace / 2 - (BarsPainted - 1) * BarSpace))	/ BarSpace - Math.Max(0, BarsPainted - (LastBarPainted + 1)));
		}

		/// <summary>
		/// Returns a fractional bar position: the slot index at x plus the fraction of the way to
		/// the neighbouring slot. Example: bar 10 at x 500, bar 11 at x 508 and x 504 gives 10.5.
		/// The Max(1, ...) keeps a zero-width gap from dividing by zero. An empty chart gives -1.
		/// </summary>
		internal double GetBarDoubleByX(int x)
		{
			if (BarsArray.Length == 0 || BarsArray[0].Count == 0)
				return -1;

			int barIdx = GetBarIdxByXEquidistant(x);
			int xval = GetXByBarIdxOffbars(barIdx);
			if (x == xval)
				return barIdx;
			else if (x > xval)
			{
				int xval2 = GetXByBarIdxOffbars(barIdx + 1);
				double part = (double)(x - xval) / Math.Max(1, (double)(xval2 - xval));
				return barIdx + part;
			}
			else
			{
				int xval2 = GetXByBarIdxOffbars(barIdx - 1);
				double part = (double)(x - xval2) / Math.Max(1, (double)(xval - xval2));
				return barIdx - 1 + part;
			}
		}

		/// <summary>
		/// Returns color determined by native MajorIndicators and strategies. User overriden with ChartControl.BarColorSeries will be prioritized. Otherwise color is system determined.
		/// </summary>
		public Color GetBarColor(Bars bars, int idx)
		{
			// Delegates entirely to GetBarOverrideColor.
			return GetBarOverrideColor(bars, idx);
		}

		/// <summary>
		/// Returns color determined by user override, indicators and strategies.
		/// </summary>
		public Color GetBarOverrideColor(Bars bars, int idx)
		{
			// we override the system color with the native SetValue's color
			Color color = BarColorSeries.Get(idx);
			// Starts from the chart's own BarColorSeries and builds the sorted list lazily when it
			// is empty. Later entries overwrite earlier ones, so the last indicator or strategy
			// with a non-empty color wins. Indicators must be enabled and exception-free;
			// strategies only exception-free.
			if (bars.sortedBarColorSeries.Count == 0)
				bars.sortedBarColorSeries = bars.GetSortedBarColorSeries(this);
			foreach (ChartObject chartObject in bars.sortedBarColorSeries)
			{
				if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
				{
					VeltaLia.Indicator.IndicatorBase tmpIndicator = (chartObject as ChartSeriesContainer).indicator;
					if (tmpIndicator.Enabled && !tmpIndicator.hadException && tmpIndicator.BarColorSeries != null)
						if (tmpIndicator.BarColorSeries.Get(idx) != Color.Empty)
							color = tmpIndicator.BarColorSeries.Get(idx);
				}
				else if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).strategy != null)
				{
					VeltaLia.Strategy.StrategyBase tmpStrategy = (chartObject as ChartSeriesContainer).strategy;
					if (!tmpStrategy.hadException && tmpStrategy.BarColorSeries != null)
						if (tmpStrategy.BarColorSeries.Get(idx) != Color.Empty)
							color = tmpStrategy.BarColorSeries.Get(idx);
				}
			}
			// The entry at index 2 of saColorSeries overrides all of the above unless the color so
			// far is Transparent.
			if (color != Color.Transparent && saColorSeries != null && saColorSeries[2] != null && saColorSeries[2].Get(idx) != Color.Empty)
				color = saColorSeries[2].Get(idx);

			return color;
		}

		internal int GetBarIdxByXEquidistant(int x)
		{
			if (BarsArray.Length == 0)
				return -1;

			int iBarPaintWidth = GetBarPaintWidth(BarsArray[0]);
			// Integer division snaps x to a slot measured from the rightmost bar's centre, offset
			// by half a bar space. Example: with BarSpace 8, x at the centre gives (4-1)/8 = 0, so
			// LastBarPainted, while 5 pixels left gives (4+5-1)/8 = 1, so one bar earlier.
			return LastBarPainted - (CanvasRight - BarMarginRight - iBarPaintWidth / 2 + BarSpace / 2 - x - 1) / BarSpace;
		}

		internal int GetBarIdxByXNonEquidistant(Bars tmpBars, int x)
		{
			if (BarsArray.Length == 0)
				return -1;
			
			if (tmpBars == null || tmpBars.Count == 0)
				return -1;

			// The time at x is mapped to a bar. An index of 0 or less yields -1, so the first bar
			// is never returned here.
			int curIdx = tmpBars.GetBarIdxByTime(this, GetTimeByX(x));
			if (curIdx <= 0)
				return -1;

			DateTime curBarTime	= tmpBars.GetTimeByBarIdx(this, curIdx);
			DateTime prevBarTime	= tmpBars.GetTimeByBarIdx(this, Math.Max(0,curIdx - 1));
			// The next index may run up to Count-1+BarsPainted, so positions in the future area
			// resolve to virtual bars.
			DateTime nextBarTime	= tmpBars.GetTimeByBarIdx(this, Math.Max(0, Math.Min(tmpBars.Count - 1 + BarsPainted, curIdx + 1)));

			// round to the nearest bar time
			if (GetTimeByX(x) < new DateTime((prevBarTime.Ticks + curBarTime.Ticks)/2))
				return Math.Max(0,curIdx-1);
			else if (GetTimeByX(x) > new DateTime((curBarTime.Ticks + nextBarTime.Ticks)/2))
				return Math.Max(0, Math.Min(tmpBars.Count - 1 + BarsPainted, curIdx + 1));
			else
				return curIdx; 
		}

		/// <summary>
		/// Returns the first and last painted indexes of a series. -1/-2 means nothing is painted,
		/// and an empty series gives 0/-2, so a first..last loop runs zero times.
		/// </summary>
		private void GetBarIndexesPainted(Bars bars, out int firstIdx, out int lastIdx)
		{
			firstIdx = -1;
			lastIdx = -2;
			if (bars.Count == 0)
			{
				firstIdx = 0;
				return;
			}

			if (EquidistantBars)
			{
				for (int i = 0; i < BarsPainted; ++i)
				{
					// Equidistant slots are mapped to indexes, and only those inside the series
					// are kept.
					int bi = this.LastBarPainted - this.BarsPainted + 1 + i;
					if (bi >= 0 && bi < bars.Count)
					{
						if (firstIdx == -1)
							firstIdx = bi;
						lastIdx = bi;
					}
				}
			}
			else
			{
				int first = 0;
				int last = -1;
				// In time mode the scan starts at the bar found 2 seconds after the right edge and
				// walks backward. It keeps bars whose end time lies in the window and stops at the
				// first bar before it; with none found, the result is 0/-1.
				int i = bars.GetBar(LastBarTimePainted.AddSeconds(2.0));
				for (; i >= 0; --i)
				{
					DateTime tm = bars.GetTimeEnd(i);
					if (tm >= FirstBarTimePainted && tm <= LastBarTimePainted)
					{
						if (last == -1) last = i;
						first = i;
					}
					if (tm < FirstBarTimePainted)
						break;
				}
				firstIdx = first;
				lastIdx = last;
			}
		}

		/// <summary>
		/// Like GetBarIndexesPainted, but for an indicator. Displacement shifts which source bar a
		/// slot reads, and the last bar is left out when CalculateOnBarClose is set. Slots before
		/// BarsRequired are dropped unless showBarsRequired is on.
		/// </summary>
		private void GetBarIndexesPaintedIndicator(VeltaLia.Indicator.IndicatorBase indicator, out int firstIdx, out int lastIdx)
		{
			firstIdx = -1;
			lastIdx = -2;

			if (EquidistantBars)
			{
				for (int i = 0; i < BarsPainted; ++i)
				{
					int bi = this.LastBarPainted - this.BarsPainted + 1 + i;
					if (bi - indicator.Displacement >= 0)
					{
						if (bi - indicator.Displacement < BarsArray[0].Count - (indicator.CalculateOnBarClose ? 1 : 0))	// don't calculate last indicator value if not yet calculated
						{
							if (this.showBarsRequired || ((bi - indicator.Displacement) >= indicator.BarsRequired)) // conditional painting
							{
								if (firstIdx == -1)
									firstIdx = bi;
								lastIdx = bi;
							}
						}
					}
				}
			}
			else
			{
				VeltaLia.Data.Bars tmpBars = indicator.BarsArray[0];
				if (tmpBars != null && tmpBars.Count != 0)
				{	firstIdx = Math.Max(indicator.BarsRequired, tmpBars.GetBar(FirstBarTimePainted));
					lastIdx  = Math.Max(firstIdx, tmpBars.GetBar(LastBarTimePainted) + indicator.Displacement - (indicator.CalculateOnBarClose ? 1 : 0));
				}
				else
					firstIdx = 0;
			}
		}

		internal int GetBarsArrayBarsCount()
		{
			// Total of Count over every loaded series.
			int barsCount = 0;
			foreach (Bars tmpBars in this.BarsArray)
				barsCount += tmpBars.Count;
			return barsCount;
		}

		internal ArrayList GetBarsArrayInstruments()
		{
			// If instrument objects have been created already then don't do it each time it's used
			if (barsArrayInstruments == null)
			{
				ArrayList tmpBarsArrayInstruments = new ArrayList();
				foreach (VeltaLia.Data.Bars bars in this.BarsArray)
					if (!tmpBarsArrayInstruments.Contains(bars.Instrument.FullName))
						tmpBarsArrayInstruments.Add(bars.Instrument.FullName);
				barsArrayInstruments = tmpBarsArrayInstruments;
			}
			return barsArrayInstruments;
		}

		internal string GetBarsArrayInstrumentsText(bool forChartCaption)
		{
			StringBuilder instruments = new StringBuilder();
			// Walks panels and their series in order. For a caption, a blank label or a literal
			// pair of quotes is replaced by the instrument name with its period text.
			for (int i = 0; i < Panels.Length; ++i)
				for (int j = 0; j < Panels[i].barsArray.Length; ++j)
				{
					string instrumentText;
                    BarsData barsData = Panels[i].barsArray[j].barsData;
					if (forChartCaption)
					{
						if (barsData.Label == "" || barsData.Label == "\"\"")
							instrumentText = barsData.InstrumentFullName + " (" + Data.BarsType.GetInstance(barsData.Period).ToString(barsData.Period) + ")";
						else
							instrumentText = barsData.ToString();
					}
					else
						instrumentText = barsData.ToString();

					// add " / " between instruments
					instruments.Append(instruments.Length > 0 & instrumentText.Length > 0 ? " / " : "");
					if (instrumentText.Length > 0)
						instruments.Append(instrumentText);
				}

			return instruments.ToString();			
		}
		
		internal Bars GetBarsMinPeriod()
		{
			// The cached result is returned first. Otherwise the choice is the first tick-built
			// series, then the first minute-built one, then the finest of Day < Week < Month <
			// Year, and finally the first series.
			if (barsMinPeriod != null)
				return barsMinPeriod;

			if (BarsArray.Length == 0)
				return null;
	
			// two main cases, either Minute or Tick type
			// first take any Tick based series
			foreach (Bars tmpMinutes in BarsArray)
				if (tmpMinutes.BarsType.BuiltFrom == PeriodType.Tick)
				{
					barsMinPeriod = tmpMinutes;	
					return barsMinPeriod;
				}

			// secondly it might be Minute for Day, Week, Month, Year works as well with severe limitations since Week, Month, Year will have no occurances number in the timestring and only been identified by different color
			foreach (Bars tmpMinutes in BarsArray)
				if (tmpMinutes.BarsType.BuiltFrom == PeriodType.Minute)
				{
					barsMinPeriod = tmpMinutes;	
					return barsMinPeriod;
				}
			
			// take biggest one if no minutes at all (Day|Week|Month|Year)  -  should yield to same results
			int priorityId = -1;
			foreach (Bars testBars in BarsArray)
			{
				// Lower priority numbers mean finer periods. Example: Week then Day in the array
				// ends with Day, because priority 2 > 1 lets Day replace Week. Year is taken only
				// when nothing else has matched.
				if ( testBars.Period.Id == PeriodType.Day && (priorityId > 1 || priorityId == -1) )
				{	priorityId = 1;
					barsMinPeriod = testBars;
					continue;
				}
				if ( testBars.Period.Id == PeriodType.Week && (priorityId > 2 || priorityId == -1) )
				{	priorityId = 2;
					barsMinPeriod = testBars;
					continue;
				}
				if ( testBars.Period.Id == PeriodType.Month && (priorityId > 3 || priorityId == -1) )
				{	priorityId = 3;
					barsMinPeriod = testBars;
					continue;
				}
				if ( testBars.Period.Id == PeriodType.Year && priorityId == -1 )
				{	priorityId = 4;
					barsMinPeriod = testBars;
				}
			}

			if (priorityId >= 1 && priorityId <= 4)
				return barsMinPeriod;

			// otherwise return the first one in the list
			return barsMinPeriod = BarsArray[0];
		}
		
		internal Bars GetBarSeriesOnChart(VeltaLia.Cbi.Instrument instrument, VeltaLia.Data.Period period, out bool changeExchangeOnly)
		{
			// Finds the series with the same instrument full name and period. The out flag reports
			// whether only the exchange differs.
			changeExchangeOnly = false;
			foreach (Bars bars in this.BarsArray)
                if (bars.Instrument.FullName == instrument.FullName && bars.Period.Equals(period))
				{
					changeExchangeOnly = (bars.Instrument.Exchange != instrument.Exchange);
					return bars;
				}

			return null;
		}

		private Bitmap GetBitmap()
		{
			// The chart is painted into a bitmap 1.5 text heights taller than the panels and
			// bordered with the axis pen.
			Bitmap tmpBitmap = new Bitmap(PanelWidth, PanelHeight + (int)(1.5 * textHeight));

			Font tmpFont = new Font(this.Font.FontFamily, 12);  // always use size 12 for this creation

			Graphics graphics = Graphics.FromImage(tmpBitmap);
			graphics.Clear(BackColor);
			DoPaint(graphics);
			graphics.DrawRectangle(axisPen, 0, 0, tmpBitmap.Width - 1, tmpBitmap.Height - 1);
			graphics.Dispose();

			// increase the bitmap to add the title
			Bitmap tmpBitmapFinal = new Bitmap(tmpBitmap.Width, tmpBitmap.Height + (int)(1.5 * tmpFont.GetHeight()));
			graphics			= Graphics.FromImage(tmpBitmapFinal);
			SizeF labelSize	= graphics.MeasureString(GetChartCaption(false), tmpFont);
			SolidBrush tmpBrush = new SolidBrush(BackColor.GetBrightness() >= 0.5f ? this.crossHairPenBlack.Color : this.crossHairPenWhite.Color);
			graphics.Clear(BackColor);
			graphics.DrawImage(tmpBitmap, 0, (int)(1.5 * tmpFont.GetHeight()));
			graphics.DrawString(GetChartCaption(false), tmpFont, tmpBrush, new Point((tmpBitmapFinal.Width - (int)labelSize.Width) / 2, (int)(0.25 * tmpFont.GetHeight())));
			tmpBrush.Dispose();
			tmpFont.Dispose();

			graphics.Dispose();
			tmpBitmap.Dispose();
			return tmpBitmapFinal;
		}

		// Returns all basket indices for the current time frame
		internal int[] GetChartObjectBasketsToLookIn()
		{
			// Time from BarsMinTime is split into baskets of chartGrossTimePerBasket. Slot 0
			// always holds basket 0, followed by each basket from floor(first) to ceil(last plus
			// the right margin value), each shifted by 1. Example: 24-hour baskets with the view
			// 30 to 70 hours in and no margin gives [0, 2, 3, 4].
			if (BarsArray.Length == 0)
				return new int[0];

			// When using nonequidistant bars we must use "chart time" instead of bar indexes because these vary from instrument to instrument
			if (EquidistantBars)
				if (FirstBarPainted == -1 || LastBarPainted == -1 || FirstBarPainted > LastBarPainted)
					return new int[0];
			
			if (!EquidistantBars && (LastBarTimePainted == Globals.MinDate))
				return new int[0];
			
			// Calculate chart time perspective
			DateTime firstTime	= EquidistantBars ? BarsArray[0].GetTimeEnd(FirstBarPainted) : FirstBarTimePainted;
			DateTime lastTime		= EquidistantBars 
										? LastBarPainted <= BarsArray[0].Count - 1
											? BarsArray[0].GetTimeEnd(LastBarPainted) 
											: GetTimeByX(GetXByBarIdxOffbars(LastBarPainted)) 
										: LastBarTimePainted;

			int firstIdx	= (int)Math.Floor(Math.Max(0, firstTime.Subtract(commonSession.BarsMinTime).TotalHours / chartGrossTimePerBasket.TotalHours));
			int lastIdx		= (int)Math.Ceiling(Math.Max(0, (lastTime.Subtract(commonSession.BarsMinTime).TotalHours + GetRightMarginVirtBars()) / chartGrossTimePerBasket.TotalHours));

			int[] basketsToLookIn = new int[lastIdx - firstIdx + 1 + 1];
			int idxIdx = 0;
			basketsToLookIn[idxIdx++] = 0;
			for (int idx = firstIdx; idx <= lastIdx; ++idx)
				basketsToLookIn[idxIdx++] = idx + 1;
			return basketsToLookIn;
		}

		internal static ArrayList GetChartObjectInstruments()
		{
			// Lists the keys of the shared global chart object table; the list is empty when that
			// table is null.
			ArrayList instruments = new ArrayList();
			if (globalChartObjects != null)
				foreach (string instrument in globalChartObjects.Keys)
					instruments.Add(instrument);
			return instruments;
		}

		/// <summary>
		/// Returns candle outline color determined by native MajorIndicators and strategies. User overriden with ChartControl.CandleOutlineColorSeries will be prioritized. Otherwise color is system determined.
		/// </summary>
		public Color GetCandleOutlineColor(Bars bars, int idx)
		{
			// Delegates entirely to GetCandleOutlineOverrideColor.
			return GetCandleOutlineOverrideColor(bars, idx);
		}

		/// <summary>
		/// Returns candle outline color determined by user override, MajorIndicators and strategies.
		/// </summary>
		public Color GetCandleOutlineOverrideColor(Bars bars, int idx)
		{
			// we override the system color with the native SetValue's color
			Color color = candleOutlineColorSeries.Get(idx);
			// Uses the same layering as GetBarOverrideColor, but with the candle outline series,
			// and the final override comes from index 3 of saColorSeries.
			if (bars.sortedBarColorSeries.Count == 0)
				bars.sortedBarColorSeries = bars.GetSortedBarColorSeries(this);
			foreach (ChartObject chartObject in bars.sortedBarColorSeries)
			{
				if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
				{
					VeltaLia.Indicator.IndicatorBase tmpIndicator = (chartObject as ChartSeriesContainer).indicator;
					if (tmpIndicator.Enabled && !tmpIndicator.hadException && tmpIndicator.CandleOutlineColorSeries != null)
						if (tmpIndicator.CandleOutlineColorSeries.Get(idx) != Color.Empty)
							color = tmpIndicator.CandleOutlineColorSeries.Get(idx);
				}
				else if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).strategy != null)
				{
					VeltaLia.Strategy.StrategyBase tmpStrategy = (chartObject as ChartSeriesContainer).strategy;
					if (!tmpStrategy.hadException && tmpStrategy.CandleOutlineColorSeries != null)
						if (tmpStrategy.CandleOutlineColorSeries.Get(idx) != Color.Empty)
							color = tmpStrategy.CandleOutlineColorSeries.Get(idx);
				}
			}
			if (color != Color.Transparent && saColorSeries != null && saColorSeries[3] != null && saColorSeries[3].Get(idx) != Color.Empty)
				color = saColorSeries[3].Get(idx);

			return color;
		}
	}
}
