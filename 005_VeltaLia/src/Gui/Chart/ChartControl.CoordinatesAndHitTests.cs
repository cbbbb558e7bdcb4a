/*
 * Converts between screen positions and chart time or price values, tests whether a point lies on
 * a painted bar series or indicator, and exposes grid-line, caption and data box settings of the
 * chart. In equidistant mode, x follows bar indices spaced BarSpace apart, and times between two
 * neighbouring bars are interpolated through the common session's net and gross time differences.
 * Otherwise x maps to time through the sessions on the chart and netTimeRatio. The hit tests paint
 * one series into a shared offscreen bitmap and read the pixel under the point. The per-panel
 * scale settings read and write chartData.panelData at contextMenuOnPanelIdx, so that index must
 * point at an existing panel first.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The VeltaLia Chart User Control
	/// </summary>
	public partial class ChartControl : System.Windows.Forms.UserControl, IChartData, ICloneable, VeltaLia.Data.IHotKeyProcessor
	{
		/// <summary>
		/// Rebuilds the shared global data box for this chart. It clears the rows, caches, filters
		/// and spanning rows, lets every panel set up its own entries, and only then has each panel
		/// fill in its labels and values.
		/// </summary>
		internal void InitDataBox()
		{
			// The data box is global, so when it is hidden nothing is cleared and it keeps
			// whatever it last showed.
			if (!Gui.Globals.ChartDataBox.Visible) return;
			Gui.Globals.ChartDataBox.Grid.DataTable.Rows.Clear();
			Gui.Globals.ChartDataBox.indicatorPosition.Clear();
			Gui.Globals.ChartDataBox.series2FirstRow.Clear();
			Gui.Globals.ChartDataBox.invisibleDataSeries = 0;
			Gui.Globals.ChartDataBox.dataSeries2ExecutionFilter.Clear();
			Gui.Globals.ChartDataBox.Grid.Rows.ColumnFilters.ClearAllFilters();
			Gui.Globals.ChartDataBox.Grid.UpdateData();
			Gui.Globals.ChartDataBox.RestoreRowFilters();
			Gui.Globals.ChartDataBox.SpanningRows.Clear();
			foreach (ChartPanel panel in Panels)
				panel.InitDataBox();
			// panelCount and updateBars are set after every panel has run InitDataBox and before
			// any panel runs UpdateDataBox.
			Gui.Globals.ChartDataBox.panelCount = Panels.Length;
			Gui.Globals.ChartDataBox.updateBars = true;
			foreach (ChartPanel panel in Panels)
			{
				// currentPanel is switched before each UpdateDataBox call, so each panel's update
				// sees itself as the current panel.
				Gui.Globals.ChartDataBox.currentPanel				= panel;
				panel.SetDataBoxLabels								= true;
				panel.UpdateDataBox();
			}
			// The box is resized only after all panels have added their rows, so the height covers
			// every row.
			if (Gui.Globals.ChartDataBox.autoSize) Gui.Globals.ChartDataBox.HeightAutoSize();
		}
		
		[System.ComponentModel.Category("Window")]
		[System.ComponentModel.Description("Global cross hair time axis scrolling.")]
		[Gui.Design.DisplayName("Global cross hair time axis scrolling")]
		public bool GlobalCrossHairScrolling
		{
			get {return chartData.GlobalCrossHairScrolling;}
			set
			{
				chartData.GlobalCrossHairScrolling = value;
			}
		}
		
		/// <summary>
		/// Returns the x pixel for a time when bars are equally spaced, interpolating between the
		/// pixel of the bar found for the time and its neighbour. Times before the first bar end,
		/// or with no bar index, get the x of the leftmost painted bar slot.
		/// </summary>
		internal int GetXByTimeEquidistant(System.DateTime time, bool calculateWithRatio)
		{
			// This is the x of the leftmost painted slot. Example: CanvasRight 1000,
			// BarMarginRight 10, paint width 6, BarsPainted 100, BarSpace 8 gives 1000 - 10 - 3 -
			// 99*8 = 195.
			int defaultValue	= CanvasRight - BarMarginRight - GetBarPaintWidth(null) / 2 - (BarsPainted - 1) * BarSpace; 
		
			if (BarsArray.Length == 0) return defaultValue;
			
			Data.Bars bars		= BarsArray[0];
			int barIdx			= bars.GetBarIdxByTime(this, time);
						
			if (barIdx < 0 || time < BarsArray[0].GetTimeEnd(0))
				return defaultValue;
			else
			{
				TimeSpan	timeBefore				= TimeSpan.Zero;
				TimeSpan	timeHere				= TimeSpan.Zero;
				TimeSpan	timeAfter				= TimeSpan.Zero;
		
				// do the hack for future bars
				if (barIdx >= bars.Count - 2)
				{
					// With a single bar there is no second-to-last bar to extrapolate from, so the
					// default x is used.
					if (bars.Count == 1) 
					{
						return defaultValue;
					}
					// Indices past the loaded bars are given times extrapolated in whole seconds
					// from the second-to-last bar. Example: Count 50, barIdx 52, diff 60 gives
					// adjustment 4, so timeHere is 240s, timeBefore 180s and timeAfter 300s. The
					// value is also stored in the estimatedFutureBarTimeDiff field.
					estimatedFutureBarTimeDiff	= bars.EstimatedFutureBarTimeDiff;
					int barsAdjustment			= barIdx - (bars.Count - 2);
					timeBefore					= new TimeSpan(0, 0, (barsAdjustment -1) * estimatedFutureBarTimeDiff);
					timeHere					= new TimeSpan(0, 0, barsAdjustment * estimatedFutureBarTimeDiff);
					timeAfter					= new TimeSpan(0, 0, (barsAdjustment +1) * estimatedFutureBarTimeDiff);
				}
				// For an index up to the last bar, the bar's own end time is used. Past the last
				// bar, timeHere is added to the second-to-last bar's end as gross time, so the gap
				// follows the session.
				System.DateTime actualTime		= barIdx <= bars.Count - 1 ? bars.GetTimeEnd(barIdx) : bars.GetTimeEnd(bars.Count - 2).Add(commonSession.GetGrossTimeDiff(bars.GetTimeEnd(bars.Count - 2), timeHere));
				int actualX						= GetXByBarIdxOffbars(barIdx);
				if (time == actualTime)
					return actualX;
				else if (time > actualTime)
				{
					System.DateTime lastBarTime		= bars.GetTimeEnd(bars.Count - 2);
					System.DateTime afterTime		= barIdx + 1 < 0 ? bars.GetTimeEnd(0) : barIdx + 1 > bars.Count - 1 ? lastBarTime.Add(commonSession.GetGrossTimeDiff(lastBarTime, timeAfter)) : bars.GetTimeEnd(barIdx + 1);
					int afterX						= GetXByBarIdxOffbars(Math.Max(0, barIdx + 1));
					// The ratio is the net session time from actualTime to the given time, divided
					// by the net gap to the next bar. The divisor is at least 1 second so a zero
					// gap cannot divide by zero. Example: a 60s gap, 30s elapsed, actualX 400,
					// afterX 408 gives 0.5 and x 404. Without calculateWithRatio the midpoint 0.5
					// is used.
					double ratio					= calculateWithRatio ? (commonSession.GetNetTimeDiff(actualTime, time.Subtract(actualTime)).TotalSeconds / (Math.Max(1, commonSession.GetNetTimeDiff(actualTime, afterTime.Subtract(actualTime)).TotalSeconds))) : .5;
					return actualX + (int)(ratio * ((double)afterX - (double) actualX));
				}
				else
				{
					System.DateTime lastBarTime		= bars.GetTimeEnd(bars.Count - 2);
					System.DateTime beforeTime		= barIdx - 1 < 0 ? bars.GetTimeEnd(0) : barIdx - 1 > bars.Count - 1 ? lastBarTime.Add(timeBefore) : bars.GetTimeEnd(barIdx -1);
					int beforeX						= GetXByBarIdxOffbars(Math.Max(0, barIdx - 1));
					// Mirrors the branch above, measuring from the previous bar towards
					// actualTime.
					double ratio					= calculateWithRatio ? (commonSession.GetNetTimeDiff(beforeTime, time.Subtract(beforeTime)).TotalSeconds / (Math.Max(1, commonSession.GetNetTimeDiff(beforeTime, actualTime.Subtract(beforeTime)).TotalSeconds))) : .5;
					return beforeX + (int)(ratio * ((double)actualX  - (double) beforeX));
				}
			}
		}
		
		/// <summary>
		/// Inverse of GetXByTimeEquidistant. In equidistant mode it interpolates a time between the
		/// bar under x and its neighbour. Otherwise it measures from the start of the session drawn
		/// at or left of x.
		/// </summary>
		internal DateTime GetTimeByX(int x)
		{
			if (EquidistantBars)
			{
				// With no bar series the sentinel minimum date is returned.
				if (BarsArray.Length == 0) return Cbi.Globals.MinDate;
				
				Data.Bars bars	= BarsArray[0];
				int barIdx		= GetBarIdxByXEquidistant(x);
				// An x left of every bar returns the first bar's end time.
				if(barIdx < 0)
				{
					return bars.GetTimeEnd(0);
				}
				else
				{
					TimeSpan	timeBefore				= TimeSpan.Zero;
					TimeSpan	timeHere				= TimeSpan.Zero;
					TimeSpan	timeAfter				= TimeSpan.Zero;
		
					// do the hack for future bars
					if (barIdx >= bars.Count - 2)
					{
						if (bars.Count == 1) 
						{
							return bars.GetTimeEnd(0);
						}
						estimatedFutureBarTimeDiff	= bars.EstimatedFutureBarTimeDiff;
						int barsAdjustment			= barIdx - (bars.Count - 2);
						timeBefore					= new TimeSpan(0, 0, (barsAdjustment -1) * estimatedFutureBarTimeDiff);
						timeHere					= new TimeSpan(0, 0, barsAdjustment * estimatedFutureBarTimeDiff);
						timeAfter					= new TimeSpan(0, 0, (barsAdjustment +1) * estimatedFutureBarTimeDiff);
					}
					// Past-end times are built the same way as in GetXByTimeEquidistant, so the
					// two conversions agree for future bars.
					System.DateTime lastBarTime		= bars.GetTimeEnd(bars.Count - 2);
					System.DateTime actualTime		= barIdx < 0 ? bars.GetTimeEnd(0) : barIdx > bars.Count - 1 ? lastBarTime.Add(commonSession.GetGrossTimeDiff(lastBarTime, timeHere)) : bars.GetTimeEnd(barIdx);
					int actualX						= GetXByBarIdxOffbars(barIdx);
					if(x == actualX)
					{
						return actualTime;
					}
					else if (x > actualX)
					{
						System.DateTime afterTime		= barIdx + 1 < 0 ? actualTime : barIdx + 1 > bars.Count - 1 ? lastBarTime.Add(commonSession.GetGrossTimeDiff(lastBarTime, timeAfter)) : bars.GetTimeEnd(barIdx + 1);
						int afterX						= GetXByBarIdxOffbars(barIdx + 1);
						// The ratio is the pixel fraction of the way to the next bar, and 0 when
						// both bars share an x, which would otherwise divide by zero. Example:
						// actualX 400, afterX 408, x 402 gives 0.25 of a 60000 ms net gap, so
						// 15000 ms. That is then turned into gross time, so session breaks are
						// skipped.
						double ratio					= afterX == actualX ? 0 : ((double) x - (double) actualX) / ((double) afterX - (double) actualX);
						return actualTime.Add(commonSession.GetGrossTimeDiff(actualTime, new TimeSpan(0, 0, 0 , 0 , (int) (ratio * commonSession.GetNetTimeDiff(actualTime, afterTime.Subtract(actualTime)).TotalMilliseconds))));
					}
					else
					{
						System.DateTime beforeTime		= barIdx - 1 < 0 ? actualTime : barIdx - 1 > bars.Count - 1 ? lastBarTime.Add(commonSession.GetGrossTimeDiff(lastBarTime, timeBefore)) : bars.GetTimeEnd(barIdx - 1);
						int beforeX						= GetXByBarIdxOffbars(Math.Max(0, barIdx - 1));
						double ratio					= beforeX == actualX ? 0 : ((double) x - (double) beforeX) / ((double) actualX - (double) beforeX);
						return beforeTime.Add(commonSession.GetGrossTimeDiff(beforeTime, new TimeSpan(0, 0, 0 , 0 , (int) (ratio * commonSession.GetNetTimeDiff(beforeTime, actualTime.Subtract(beforeTime)).TotalMilliseconds))));
					}
				}
			}
			else
			{
				// Nothing is painted, so the sentinel minimum date is returned.
				if (TimePainted == System.TimeSpan.Zero || BarsPainted == 0) 
					return Cbi.Globals.MinDate;
				XTime[] sessionsOnChart = GetSessionsOnChart();
				int panelIndex;
				// Scans from the last session backwards and stops at the first one whose start x
				// is at or left of x.
				for (panelIndex = sessionsOnChart.Length - 1; panelIndex >= 0; panelIndex--)
					if (sessionsOnChart[panelIndex].x <= x) break;
				// An x left of every session start resolves to the first painted time.
				if (panelIndex < 0)
					return FirstBarTimePainted == LastBarTimePainted ? LastBarTimePainted : FirstBarTimePainted;
				else
					return Data.Session.GetValidTime(TimeZoneInfo.Local, sessionsOnChart[panelIndex].beginTime.AddMilliseconds(netTimeRatio * (double) ((x - sessionsOnChart[panelIndex].x) * 1000)));
			}
		}

		public int GetYByValue(Data.Bars bars, double value)
		{
			// Uses the panel the series is drawn on and the scale side (left, right or overlay) it
			// is justified to.
			return Panels[bars.Panel].GetYByValue(value, bars.ScaleJustification);
		}
		/// <summary>
		/// get Y coordinate of a plot value on the panel of the indicator
		/// </summary>
		/// <param name="indicator">indicator active on chart</param>
		/// <param name="value">plot value</param>
		/// <returns></returns>
		public int GetYByValue(Indicator.IndicatorBase indicator, double value)
		{
			// Chartpanel index, where Indicator present
			int panelIndex = GetPanelIdx(indicator);
			// Only the upper bound is checked. An index past the last panel is logged and yields 0
			// instead of throwing.
			if (panelIndex < Panels.Length)
			{
				return Panels[panelIndex].GetYByValue(value, indicator.ScaleJustification);
			}
			else
			{
				Cbi.LogEventArgs.ProcessEventArgs(
					new Cbi.LogEventArgs("Error on calling 'GetYByValueFromPanel' method: index has to be smaller than length.",
						Cbi.LogLevel.Error));

				return 0;
			}
		}

		/// <summary>
		/// Scrolls so the given time shows about five bars in from the left edge, clamped to the
		/// end of the data, then relays out the chart.
		/// </summary>
		internal void GoTo(DateTime time)
		{
			if (BarsArray.Length == 0) return;
			if (EquidistantBars)
			{
				// BarsPainted is computed with the right axis offset temporarily set to 72, and
				// then the saved offset is put back. BarsPainted keeps the value computed with 72.
				int saveYAxisOffsetRight	= yAxisOffsetRight;
				yAxisOffsetRight			= 72;
				InitBarsPainted();
				yAxisOffsetRight			= saveYAxisOffsetRight;
				// Example: target bar 200 and BarsPainted 80 give LastBarPainted 275, so the
				// target sits five bars from the left, unless there are fewer bars.
				LastBarPainted				= Math.Min(BarsArray[0].Count - 1, BarsArray[0].GetBar(time) - 5 + BarsPainted);
			}
			else
			{
				DateTime	firstTime		= time.Subtract(TimePainted);
				// offset equals TimePainted minus five bar widths of time. Example: TimePainted
				// 10h and BarTimePainted 5min give 9h35m. That offset is added after the target as
				// net session time.
				TimeSpan	offset			= time.Subtract(firstTime.Add(new TimeSpan(0, 0, (int) (5d * BarTimePainted.TotalSeconds))));
				DateTime	lastTime		= time.Add(commonSession.GetNetTimeDiff(time.Subtract(offset), offset));
				LastBarTimePainted			= new DateTime(Math.Min(commonSession.BarsMaxTime.Ticks, lastTime.Ticks));
			}
			// The drawing order is flagged for refresh before Arrange, so objects are reordered
			// for the new range.
			doRefreshDrawingOrder			= true;
			Arrange();
		}

		/// <summary>
		/// Builds period settings that match how the series was loaded: days back with an end date,
		/// bars back with an end date, or an explicit from/to range. Returns null when the chart
		/// has no series, whatever is passed in.
		/// </summary>
		internal ChartControl.PeriodSettings GetPeriodSettingsFromChart(Data.Bars bars)
		{
			if (BarsArray.Length == 0) return null;
			if (bars.BarsData.RangeType == RangeType.Days)
				return new ChartControl.PeriodSettings(bars.Period, bars.Period.Id, bars.Period.Value, bars.BarsData.DaysBack, bars.To, bars.Period.MarketDataType);
			if (bars.BarsData.RangeType == RangeType.Bars)
				return new ChartControl.PeriodSettings(bars.Period, bars.Period.Id, bars.Period.Value, bars.To, bars.BarsData.BarsBack, bars.Period.MarketDataType);
			// For the range case, the start is pushed forward by ToRolledForwardDays when that
			// value is positive.
			DateTime from	= bars.BarsData.ToRolledForwardDays > 0 ? bars.From.AddDays((double) bars.BarsData.ToRolledForwardDays) : bars.From;
			return new ChartControl.PeriodSettings(bars.Period, bars.Period.Id, bars.Period.Value, from, bars.To, bars.Period.MarketDataType);
		}

		/// <summary>
		/// Builds the caption text: the instrument text plus the painted date range. It returns an
		/// empty string when there are no series or nothing is painted yet.
		/// </summary>
		public string GetChartCaption(bool forChartCaption)
		{
			if (BarsArray.Length == 0) return "";
			DateTime	firstTime;
			DateTime	lastTime;
			string		dateText	= string.Empty;
			if (!EquidistantBars && TimePainted > TimeSpan.Zero)
			{
				DateTime minTime	= commonSession.BarsMinTime;
				DateTime maxTime	= commonSession.BarsMaxTime;
				// The painted times are clamped into the session's data range, so scrolled-off
				// empty space does not show dates outside the data.
				firstTime			= new DateTime(Math.Max(minTime.Ticks, Math.Min(FirstBarTimePainted.Ticks, maxTime.Ticks)));
				lastTime			= new DateTime(Math.Max(minTime.Ticks, Math.Min(LastBarTimePainted.Ticks, maxTime.Ticks)));
				// Dates are formatted by the series with the smallest period. Intraday series show
				// only the last date.
				Data.Bars bars		= GetBarsMinPeriod();
				if (bars.BarsType.IsIntraday)
					dateText		= bars.BarsType.ChartDataBoxDate(lastTime);
				else
					dateText		= bars.BarsType.ChartDataBoxDate(firstTime) + " - " + bars.BarsType.ChartDataBoxDate(lastTime);
				return GetBarsArrayInstrumentsText(forChartCaption) + "  " + dateText;
			}
			if (EquidistantBars && BarsArray[0].Count > 0 && LastBarPainted >= 0)
			{
				// The painted indices are clamped to 0..Count-1, because LastBarPainted can lie in
				// the right margin past the last bar.
				firstTime			= BarsArray[0].GetTimeEnd(Math.Max(0, Math.Min(FirstBarPainted, BarsArray[0].Count - 1)));
				lastTime			= BarsArray[0].GetTimeEnd(Math.Max(0, Math.Min(LastBarPainted, BarsArray[0].Count - 1)));
				if (BarsArray[0].BarsType.IsIntraday)
					dateText		= BarsArray[0].BarsType.ChartDataBoxDate(lastTime);
				else if (BarsArray[0].Period.Id == Data.PeriodType.Week)
					dateText		= "Week " + BarsArray[0].BarsType.ChartDataBoxDate(firstTime) + " - Week " + BarsArray[0].BarsType.ChartDataBoxDate(lastTime);
				else
					dateText		= BarsArray[0].BarsType.ChartDataBoxDate(firstTime) + " - " + BarsArray[0].BarsType.ChartDataBoxDate(lastTime);
				return GetBarsArrayInstrumentsText(forChartCaption) + "  " + dateText;
			}
			return "";
		}

		public bool HasLeftYAxis
		{
			get
			{
				// True when any panel has a left axis. HasOverlayScale and HasRightYAxis below
				// work the same way.
				foreach (ChartPanel panel in Panels)
					if (panel.HasLeftYAxis) return true;
				return false;
			}
		}

		public bool HasOverlayScale
		{
			get
			{
				foreach (ChartPanel panel in Panels)
					if (panel.HasOverlayScale) return true;
				return false;
			}
		}

		public bool HasRightYAxis
		{
			get
			{
				foreach (ChartPanel panel in Panels)
					if (panel.HasRightYAxis) return true;
				return false;
			}
		}

		/// <summary>
		/// Closes the mini data box, if one is open.
		/// </summary>
		internal void HideMiniDataBox()
		{
			if (miniDataBox == null) return;
			// The timer is stopped before the box is disposed. Nulling the field makes later calls
			// return at the first check.
			miniDataBoxTimer.Stop();
			miniDataBox.Dispose();
			miniDataBox		= null;
			// Puts back the TopMost state of the hosting form, which is stored in saveFormTopMost.
			if (Parent is Form)
				((Form) Parent).TopMost = saveFormTopMost;
		}

		[System.ComponentModel.Category("\tColor / Display")]
		[System.ComponentModel.Description("Highlight color.")]
		[Gui.Design.DisplayName("Highlight color")]
		public Color HighlightColor
		{
			get { return chartData.HighlightColor; }
			set
			{
				chartData.HighlightColor = value;
			}
		}

		[Category("Grid lines")]
		[Description("Plot horizontal grid lines.")]
		[Gui.Design.DisplayName("Plot horizontal grid lines")]
		public bool HorizontalGridLines
		{
			get { return chartData.HorizontalGridLines; }
			set
			{
				// An unchanged value returns early, so no relayout runs. Otherwise the value is
				// copied to every panel before Arrange.
				if (chartData.HorizontalGridLines == value) return;
				chartData.HorizontalGridLines = value;
				foreach (ChartPanel panel in Panels)
				panel.horizontalGridLines = value;
				Arrange();
			}
		}

		[Category("\t\t\rLeft scale")]
		[Description("Interval between horizontal grid lines. A value of ‘0’ (zero) will use automatic horizontal grid line generation.")]
		[Gui.Design.DisplayName("\rHorizontal grid lines interval value")]
		public double HorizontalGridLinesIntervalLeft
		{
			// Reads the panel data of the panel the context menu was opened on. Unlike
			// HorizontalGridLinesPen, these setters do not call Arrange.
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalLeft; }
			set
			{	
				((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalLeft = value;
			}
		}

		[Category("\t\t\rRight scale")]
		[Description("Interval between horizontal grid lines. A value of ‘0’ (zero) will use automatic horizontal grid line generation.")]
		[Gui.Design.DisplayName("\rHorizontal grid lines interval value")]
		public double HorizontalGridLinesIntervalRight
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalRight; }
			set
			{	
				((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalRight = value;
			}
		}

		[Category("Grid lines")]
		[Description("Pen for horizontal grid lines.")]
		[Gui.Design.DisplayName("Horizontal grid lines")]
		[TypeConverter(typeof(Gui.Design.PenConverter))]
		[Editor(typeof(Gui.Design.PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Pen HorizontalGridLinesPen
		{
			get { return chartData.HorizontalGridLinesPen; }
			set
			{
				chartData.HorizontalGridLinesPen = value;
				Arrange();
			}
		}

		[Category("\t\t\rLeft scale")]
		[Description("Horizontal grid lines interval type.")]
		[Gui.Design.DisplayName("\rHorizontal grid lines interval type")]
		public HorizontalGridlinesIntervalType HorizontalGridLinesIntervalTypeLeft
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalTypeLeft; }
			set
			{	
				((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalTypeLeft = value;
			}
		}

		[Category("\t\t\rRight scale")]
		[Description("Horizontal grid lines interval type.")]
		[Gui.Design.DisplayName("\rHorizontal grid lines interval type")]
		public HorizontalGridlinesIntervalType HorizontalGridLinesIntervalTypeRight
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalTypeRight; }
			set
			{	
				((PanelData)chartData.panelData[contextMenuOnPanelIdx]).HorizontalGridLinesIntervalTypeRight = value;
			}
		}
		
		/// <summary>
		/// Paints one bar series into the offscreen hit-test bitmap and reports whether the pixel
		/// at (x, y) was drawn on. It always misses unless object selection is on or the ruler tool
		/// is active.
		/// </summary>
		private bool HitTestBars(int x, int y, ChartPanel panel, Data.Bars barsTmp, bool addSensitivity)
		{
			if (!ChartObjectSelection && editMode != DrawType.Ruler)
				return false;
			InitHitTestBitmap();
			Graphics g							= Graphics.FromImage(seriesHitTestBitmap);
			g.Clear(Color.Empty);
			// While disableArrangeOnSet is true, the style clone can be widened without starting a
			// relayout. The clone also keeps the shown style unchanged.
			disableArrangeOnSet					= true;
			using (ChartStyle chartStyleClone	= (ChartStyle) barsTmp.barsData.ChartStyle.Clone())
			{
				int barIndex					= EquidistantBars ? LastBarPainted : barsTmp.GetBar(LastBarTimePainted);
				int barCoordinateTmp			= GetXByBarIdxEquidistant(barIndex);
			
				if (addSensitivity)
				{
					// With sensitivity on, bars grow 12 px and both pens 8 px, so points close to
					// the bars also count as hits.
					chartStyleClone.BarWidth	+= 12;
					chartStyleClone.Pen.Width	+= 8;
					chartStyleClone.Pen2.Width	+= 8;
				}

				int newX2						= GetXByBarIdxEquidistant(barIndex);
				// The drawing is shifted by half the difference between the two x values for the
				// same bar index.
				g.TranslateTransform((float) ((barCoordinateTmp - newX2)/ 2), 0);
				panel.DoPaintBars(g, barsTmp, chartStyleClone, false);
				g.ResetTransform();
			}
			disableArrangeOnSet					= false;
			g.Dispose();
			
			// Points outside the bitmap are misses. The bitmap is sized to the control when it is
			// first created.
			if (x >= 0 && x < seriesHitTestBitmap.Width 
				&& y >= 0 && y < seriesHitTestBitmap.Height)
			{
				Color c						= seriesHitTestBitmap.GetPixel(x, y);
				// The bitmap was cleared to Color.Empty (all channels zero), so any non-zero
				// channel means the series was painted at that pixel.
				if (c.A > 0 || c.B > 0 || c.G > 0 || c.R > 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Pixel hit test for an indicator. Disabled indicators and ones that had an exception
		/// never hit. A hit also requires a ChartSeriesContainer in chartObjects that holds this
		/// indicator.
		/// </summary>
		private bool HitTestIndicator(int x, int y, ChartPanel panel, Indicator.IndicatorBase tmpIndicator, bool addSensitivity)
		{
			if (tmpIndicator.Enabled && !tmpIndicator.hadException)
			{
				if (ChartObjectSelection || editMode == DrawType.Ruler)
				{
					InitHitTestBitmap();
					Graphics g = Graphics.FromImage(seriesHitTestBitmap);
					g.Clear(Color.Empty);

					// Each plot pen is widened by 10 px for sensitivity. The original widths are
					// saved in plot order, and the finally block puts them back and disposes the
					// graphics even when DoPlot throws.
					System.Collections.ArrayList savedPenWidths	= new System.Collections.ArrayList();
					try
					{
						for (int i = 0; i < tmpIndicator.Plots.Length; i++)
						{
							float penWidth	= tmpIndicator.Plots[i].Pen.Width;
							savedPenWidths.Add(penWidth);
							tmpIndicator.Plots[i].Pen.Width += addSensitivity ? 10 : 0;
						}
						
						// The plot is drawn shifted 3 px right, and inHitTest is set only around
						// this DoPlot call.
						g.TranslateTransform(3, 0);
						tmpIndicator.inHitTest		= true;
						// The value range comes from the panel's temporary axis values for the
						// indicator's scale side.
						tmpIndicator.DoPlot(g, panel.bounds, panel.yAxisTmpValues[(int) tmpIndicator.ScaleJustification].min, panel.yAxisTmpValues[(int) tmpIndicator.ScaleJustification].max);
						tmpIndicator.inHitTest		= false;
						g.ResetTransform();
					}
					catch{}
					finally
					{
						for (int i = 0; i < tmpIndicator.Plots.Length; i++)
							tmpIndicator.Plots[i].Pen.Width = (float) savedPenWidths[i];
						g.Dispose();
					}
					if (x >= 0 && x < seriesHitTestBitmap.Width 
						&& y >= 0 && y < seriesHitTestBitmap.Height)
					{
						Color c						= seriesHitTestBitmap.GetPixel(x, y);
						if (c.A > 0 || c.B > 0 || c.G > 0 || c.R > 0)
						{
							// chartObjects is locked while it is searched for the container that
							// owns this indicator.
							lock (chartObjects)
							{
								foreach (ChartObject obj in chartObjects)
									if (obj is ChartSeriesContainer && ((ChartSeriesContainer) obj).indicator == tmpIndicator)
										return true;
							}
						}
					}
				}
			}
			return false;
		}
		
		[Browsable(false)]
		public VeltaLia.Indicator.IndicatorBase[] Indicators
		{get {return indicators;}}

		/// <summary>
		/// Counts how many bar slots fit across the panel. Usable width is the panel width minus
		/// the left margin, any left axis, the right axis (or marginRight when there is none), both
		/// bar margins and one bar width. That width is divided by BarSpace, rounded down, and 1 is
		/// added. Example: 800 - 5 - 0 - 70 - 15 - 6 = 704, and 704 / 8 = 88, so 89 bars. The count
		/// is 0 with no series or zero width.
		/// </summary>
		internal void InitBarsPainted()
		{
			BarsPainted = BarsArray.Length == 0 || PanelWidth == 0 ? 0 : (int) Math.Floor((double) (PanelWidth - MarginLeft - ((HasLeftYAxis ? yAxisOffsetLeft + axisWidth : 0)) - (HasRightYAxis ? yAxisOffsetRight + axisWidth : marginRight) - BarMarginLeft - BarMarginRight - GetBarPaintWidth(null)) / (double) BarSpace) + 1;
		}
		
		internal void InitHitTestBitmap()
		{
			// Created once at the control's current size and then reused by both hit tests.
			if (seriesHitTestBitmap == null)
				seriesHitTestBitmap	= new Bitmap(Width, Height);
		}

		/// <summary>
		/// Rebuilds the instrument map and both instrument drop-down menus, but only when the list
		/// named "Default" changes.
		/// </summary>
		private void InstrumentListUpdated(object sender, System.EventArgs e)
		{
			if (sender == null || !(sender is Cbi.InstrumentList) || ((Cbi.InstrumentList) sender).Name != "Default")
				return;
			instrumentList.Clear();
			instrumentsMenuItem.DropDownItems.Clear();
			btnInstrument.DropDownItems.Clear();
			// Instruments are keyed by their string form, and menu items are then created from the
			// map's keys.
			foreach (Cbi.Instrument instrument in ((Cbi.InstrumentList) sender).Instruments)
				instrumentList.Add(instrument.ToString(), instrument);
			foreach (string instrumentName in instrumentList.Keys)
			{
				btnInstrument.DropDownItems.Add(new ToolStripMenuItem(instrumentName));
				btnInstrument.DropDownItems[btnInstrument.DropDownItems.Count - 1].Click += new EventHandler(OnInstrumentSelect);
				instrumentsMenuItem.DropDownItems.Add(new ToolStripMenuItem(instrumentName, null, new EventHandler(OnInstrumentSelect)));
			}
		}

		internal event Cbi.InstrumentNotifyEventHandler InstrumentSelected
		{
			// Forwards subscriptions to the private instrumentSelected delegate.
			add {instrumentSelected += value;}
			remove {instrumentSelected -= value;}
		}

		private bool IsAllBarSeriesEmpty()
		{
			// True when there are no series or every series has zero bars.
			if (BarsArray.Length == 0) return true;
			foreach (Data.Bars bars in BarsArray)
				if (bars.Count > 0) return false;
			return true;
		}

		internal bool IsAnchorOnBars(DateTime time, double barDouble)
		{
			// In equidistant mode an anchor is on the bars when its fractional index lies within
			// 0..Count-1 of the first series. Otherwise its time must lie within the session's
			// data range.
			if (EquidistantBars)
				return BarsArray.Length != 0 && barDouble >= 0 && barDouble <= BarsArray[0].Count - 1;
			return time >= commonSession.BarsMinTime && time <= commonSession.BarsMaxTime;
		}

		internal bool IsAnchorOnChart(DateTime time, double barDouble, bool allowOffscreen)
		{
			// Off-screen anchors may reach one screen width past the last painted bar. Note that
			// (int) truncates towards zero, so a barDouble of -0.5 passes the lower bound.
			if (EquidistantBars && allowOffscreen)
				return BarsArray.Length != 0 && (int) barDouble >= 0 && barDouble <= LastBarPainted - 1 + BarsPainted;
			// On-screen anchors must lie between the first painted bar and the last painted bar
			// plus the virtual bars of the right margin.
			if (EquidistantBars && !allowOffscreen)
				return BarsArray.Length != 0 && (int) barDouble >= FirstBarPainted && barDouble <= LastBarPainted + GetRightMarginVirtBars();
			if (!EquidistantBars && allowOffscreen)
				return time >= commonSession.BarsMinTime && time <= commonSession.BarsMaxTime.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, TimePainted));
			// The time-based on-screen check extends the last painted time by the right margin's
			// virtual time, converted to gross session time.
			return time >= FirstBarTimePainted && time <= LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, GetRightMarginVirtTime()));
		}

		internal static bool IsChartObjectOnInstrument(ChartObject objectOnChart)
		{
			// An object counts as on the instrument when its global counterpart is in any of the
			// global chart object collections. Objects without one never count.
			ChartObject globalObject	= objectOnChart.globalObject;
			if (globalObject == null) return false;
			foreach (DictionaryEntry entry in globalChartObjects)
				if (((ChartObjectCollection) entry.Value).Contains(globalObject))
					return true;
			return false;
		}

		internal bool IsHiddenChartObject(ChartObject chartObject)
		{
			// Executions and attached objects are never hidden. Others are hidden only when they
			// name an instrument that no series on this chart uses.
			if (chartObject is ChartExecution) return false;
			if (chartObject.AttachedTo != null) return false;
			return chartObject.VisibleOnInstrument != null && chartObject.VisibleOnInstrument != string.Empty && !GetBarsArrayInstruments().Contains(chartObject.VisibleOnInstrument);
		}

		/// <summary>
		/// True when no other autoscaling source shares this indicator's panel and scale side:
		/// neither a bar series nor another indicator from the open indicator dialog's list. It
		/// returns false when no indicator dialog is open.
		/// </summary>
		internal bool IsLastAutoScaleIndicator(Indicator.IndicatorBase indicator)
		{
			if (ChartIndicators.currentChartIndicators == null) return false;
			// A negative Panel means the panel is resolved through GetPanelIdx, which needs the
			// indicator's bar series. Without a first bar series the method returns false.
			if (indicator.Panel < 0 && (indicator.BarsArray == null || indicator.BarsArray.Length == 0 || indicator.BarsArray[0] == null))
				return false;
			int							panelIdx			= indicator.Panel >= 0 ? indicator.Panel : GetPanelIdx(indicator);
			ScaleJustification			scaleJustification	= indicator.ScaleJustification;
			foreach (Data.Bars bars in BarsArray)
				if (bars.Panel == panelIdx && bars.ScaleJustification == scaleJustification && bars.BarsData.AutoScale)
					return false;

			// The other indicators are taken from the dialog's editor list, not from the chart's
			// Indicators array.
			ArrayList otherIndicators	= new ArrayList();
			if (ChartIndicators.currentChartIndicators.indicatorListEditor != null && ChartIndicators.currentChartIndicators.indicatorListEditor.List != null)
				foreach (object item in ChartIndicators.currentChartIndicators.indicatorListEditor.List)
					if (item is Indicator.IndicatorBase)
						otherIndicators.Add(item as Indicator.IndicatorBase);

			// Other indicators with no panel of their own match any panel. A single matching
			// autoscaling indicator makes the result false.
			foreach (Indicator.IndicatorBase other in otherIndicators)
				if (other != indicator && other.ScaleJustification == scaleJustification
					&& (other.Panel < 0 || other.Panel == panelIdx)
					&& (GetPanelIdx(other) < 0 || GetPanelIdx(other) == panelIdx)
					&& other.AutoScale)
					return false;
			return true;
		}
	}
}
