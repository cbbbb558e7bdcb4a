/*
 * Property accessors, dialogs, hotkeys and zoom handling for the chart control. Most settings live
 * in the shared chartData object, and the setters that change appearance write there and then call
 * Arrange. The rubber-band zoom frame works in two steps: ZoomFrameSet saves the pixels under the
 * frame's four edges before drawing it, and ZoomFrameReset paints them back, so the two calls must
 * alternate. ZoomInOutSmooth rescales bar spacing and every series' bar width from saved values.
 * Chart objects are sorted into time baskets, indexed by whole hours since the session's earliest
 * bar time.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Gui.Design;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
// custom usings
using StringBuilder = System.Text.StringBuilder;
#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		#region Accessors

		[Browsable(false)]
		public bool SnapToOhlc
		{
			get { return SnapModePrice; }
			set { SnapModePrice = value; }
		}
		
		[Browsable(false)]
		public bool StayInDrawMode
		{
			get { return chartData.StayInDrawMode; }
			set 
			{
				// The setter returns without changing anything when the lower-cased executable
				// path contains this name. In that case the stored value and both check marks stay
				// as they were.
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
					return;
					
				// Three places hold this flag: the stored setting, the menu item's check mark and
				// the toolbar item's check mark. They are set together so they stay in step.
				chartData.StayInDrawMode = value;
				mnuStayInDrawMode.Checked = value;
				stayInDrawMode.Checked = value;
			}
		}
		
		[Design.DisplayName("Stop limit offset")]
		[Category("\tGeneral")]
		[Description("Sets the number of ticks the limit price is away from the stop price of a stop limit entry or exit order. Enter 'Off' to disable this feature.")]
		public string StopLimitOffset
		{
			get { return chartData.StopLimitOffset; }
			set { chartData.StopLimitOffset = value; }
		}

		[TypeConverter(typeof(PenConverter))]
		[Category("\tColor / Display")]
		[Design.DisplayName("Stop limit orders")]
		[Description("Pen for stop limit orders.")]
		[Editor(typeof(PenEditor), typeof(UITypeEditor))]
		public Pen StopLimitOrderPen
		{
			get { return chartData.StopLimitOrderPen; }
			set { chartData.StopLimitOrderPen = value; Arrange(); }
		}
		
		[TypeConverter(typeof(PenConverter))]
		[Category("\tColor / Display")]
		[Design.DisplayName("Stop loss")]
		[Description("Pen for the stop loss.")]
		[Editor(typeof(PenEditor), typeof(UITypeEditor))]
		public Pen StopLossPen
		{
			get { return chartData.StopLossPen; }
			set { chartData.StopLossPen = value; Arrange(); }
		}
		
		[Design.DisplayName("Middle mouse button is stop market")]
		[Category("\tGeneral")]
		[Browsable(false)]
		[Description("Places a stop market as default instead of stop limit.")]
		public bool StopMarketDefault
		{
			get { return chartData.StopMarketDefault; }
			set { chartData.StopMarketDefault = value; }
		}
		
		[TypeConverter(typeof(PenConverter))]
		[Category("\tColor / Display")]
		[Design.DisplayName("Stop market orders")]
		[Description("Pen for stop market orders.")]
		[Editor(typeof(PenEditor), typeof(UITypeEditor))]
		public Pen StopMarketOrderPen
		{
			get { return chartData.StopMarketOrderPen; }
			set { chartData.StopMarketOrderPen = value; Arrange(); }
		}
		
		[Browsable(false)]
		internal StrategyBase[] Strategies
		{
			get { return strategies; }
			set
			{
				// Assigning this property rebuilds the whole strategy performance menu. Both
				// item-to-strategy maps are cleared first, so items from the previous strategy set
				// cannot resolve to stale strategies.
				strategies = value;
				
				strategyPerformanceMenuItem.DropDownItems.Clear();
				performanceDropDown2Strategy.Clear();
				performanceMenuItem2Strategy.Clear();
				
				foreach (StrategyBase strategy in value)
				{
					string strategyName = strategy.ToString();
					// A blank ToString falls back to the type name. Names that are still blank, or
					// that start with '(', get no menu entry.
					if (strategyName.Trim().Length == 0)
						strategyName = strategy.GetType().Name;
					
					if (strategyName.Trim().Length > 0 && strategyName.Trim()[0] != '(')
					{
						ToolStripMenuItem perfRealTime = null;
						ToolStripMenuItem perfRealTimeSub = null;
						
						ToolStripMenuItem perf = new ToolStripMenuItem(strategyName);
					
						// Only strategies on an account other than the backtest account get the
						// "Real-time" and "Historical & Real-time" entries. Every listed strategy
						// gets "Historical". In menu text, "&&" shows as a single ampersand.
						if (strategy.Account.Name != Connection.BacktestAccountName)
						{	
							perfRealTime = new ToolStripMenuItem("Real-time");
							perfRealTime.Click += new EventHandler(OnStrategyPerformanceClick);
							
							perfRealTimeSub = new ToolStripMenuItem("Real-time", null, new EventHandler(OnStrategyPerformanceMenu));
							perf.DropDownItems.Add(perfRealTimeSub);
							// Each entry is created twice: once as a click item and once as a
							// submenu item. Each copy is mapped to the same strategy in its own
							// dictionary, so the click handlers can look up which strategy was
							// chosen.
							performanceDropDown2Strategy.Add(perfRealTime, strategy);	
							performanceMenuItem2Strategy.Add(perfRealTimeSub, strategy);	
							
							perfRealTime = new ToolStripMenuItem("Historical && Real-time");
							perfRealTime.Click += new EventHandler(OnStrategyPerformanceClick);
							
							perfRealTimeSub = new ToolStripMenuItem("Historical && Real-time", null, new EventHandler(OnStrategyPerformanceMenu));
							perf.DropDownItems.Add(perfRealTimeSub);
							performanceDropDown2Strategy.Add(perfRealTime, strategy);	
							performanceMenuItem2Strategy.Add(perfRealTimeSub, strategy);	
						}
						
						perfRealTime = new ToolStripMenuItem("Historical");
						perfRealTime.Click += new EventHandler(OnStrategyPerformanceClick);
						
						perfRealTimeSub = new ToolStripMenuItem("Historical", null, new EventHandler(OnStrategyPerformanceMenu));
						perf.DropDownItems.Add(perfRealTimeSub);
						performanceDropDown2Strategy.Add(perfRealTime, strategy);	
						performanceMenuItem2Strategy.Add(perfRealTimeSub, strategy);	
						
						strategyPerformanceMenuItem.DropDownItems.Add(perf);
					}
				}
				
			}
		}
		
		private void ShowBarsProperties(Bars bars)
		{
			// The bars dialog is modal and is disposed by the using block. The selection is
			// cleared afterwards because the dialog may have changed the series the selected
			// object depended on.
			using (ChartBars dlg = new ChartBars(this, bars))
			{
				dlg.TopMost = AlwaysOnTop;
				dlg.ShowDialog();
			}
			selectedObject = null;
			Arrange();
		}
		
		[Browsable(false)]
		public bool ShowBarsRequired
		{
			get { return showBarsRequired; }
			// Assignments are ignored, so from outside this property is read-only.
			set { }
		}
		
		private void ShowChartProperties()
		{
			// The static flag is set before the dialog is constructed, so the dialog can already
			// see it.
			ChartProperties.chartPropertiesLoaded = true;
			ChartProperties dlg = new ChartProperties();
			dlg.ChartControl = this;
			dlg.TopMost = AlwaysOnTop;
			dlg.ShowDialog();
			SetFocus();
			Arrange();
		}
		
		internal void ShowIndicatorProperties(IndicatorBase selectedIndicator)
		{
			// Indicator edits are refused while historical bars are still loading. A chart with no
			// data series shows nothing.
			if (pendingBarsToLoad > 0)
			{
				MessageBox.Show("You cannot add/change/remove an indicator until your prior request has completed loading historical data.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			
			if (BarsArray.Length == 0)
				return;

			// The static currentChartControl points at this chart only while the modal dialog is
			// open. It is set back to null after the dialog is disposed.
			ListEditorControl.currentChartControl = this;
			ChartIndicators dlg = new ChartIndicators();
			dlg.ChartControl = this;
			dlg.TopMost = AlwaysOnTop;
			dlg.SelectedIndicator = selectedIndicator;
			dlg.ShowDialog();
			dlg.Dispose();		
			ListEditorControl.currentChartControl = null;

			selectedObject = null;
			SetFocus();
			Arrange();
		}
		
		internal void ShowLoadingDataMessage()
		{
			MessageBox.Show("You cannot add/change/remove a Data Series until your prior request has completed loading historical data.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		
		internal void ShowMiniDataBox()
		{
			if (BarsArray.Length == 0)
				return;
			
			// The box is created lazily on first use and reused afterwards. It is placed 10 pixels
			// right of and below the cursor, and the timer is started.
			if(miniDataBox == null)
				miniDataBox = new MiniDataBox(this);
			
			miniDataBox.Location = new Point(Cursor.Position.X + 10 , Cursor.Position.Y + 10);
			miniDataBoxTimer.Start();
		}
		
		private void ShowPanelProperties()
		{
			ChartProperties.panelPropertiesLoaded = true;
			ChartProperties dlg = new ChartProperties();
			dlg.ChartControl = this;
			dlg.TopMost = AlwaysOnTop;
			// The panel index is zero-based, so the caption shows it plus one. For example, index
			// 0 appears as "Panel 1".
			dlg.Text = string.Format("Chart Panel Properties - Panel {0}", contextMenuOnPanelIdx + 1);
			dlg.ShowDialog();
			SetFocus();
			Arrange();
		}
		
		[Category("Window")]
		[Design.DisplayName("Show scrollbar")]
		[Description("Displays a horizontal scroll bar at the bottom of the chart.")]
		public bool ShowScrollBar
		{
			get { return chartData.ShowScrollBar; }
			set 
			{ 
				// The chained assignment stores the setting and shows or hides the scroll bar
				// control in one step.
				scrChart.Visible = chartData.ShowScrollBar = value;
				Arrange();
			}
		}
		
		[Browsable(false)]
		public Pen SplitterPen
		{
			get { return chartData.SplitterPen; }
			set { chartData.SplitterPen = value; }
		}
		
		/// <summary>
		/// Swaps two z-order values using tmpZOrder as a placeholder, for example old 2 and new 5.
		/// Objects at 5 move to the placeholder, objects at 2 move to 5, then the placeholder
		/// objects move to 2. No object may already hold tmpZOrder, or it would also end up at
		/// oldZOrder.
		/// </summary>
		private void SwapZOrder(ArrayList sortedObjects, int oldZOrder, int newZOrder)
		{
			foreach (ChartObject tmpObject in sortedObjects)
				if (tmpObject.ZOrder == newZOrder)
					tmpObject.ZOrder = tmpZOrder;
			
			foreach (ChartObject tmpObject in sortedObjects)
				if (tmpObject.ZOrder == oldZOrder)
					tmpObject.ZOrder = newZOrder;
			
			foreach (ChartObject tmpObject in sortedObjects)
				if (tmpObject.ZOrder == tmpZOrder)
					tmpObject.ZOrder = oldZOrder;
		}

		internal void UpdateDataBox()
		{
			// This only raises a flag, and only while the global data box is visible. The box is
			// not refreshed here.
			if (!Globals.ChartDataBox.Visible)
				return;

			dataBoxNeedsUpdate = true;	
		}
	
		internal void UpdateExecutionTradeLinesPen(Bars bars, Pen winningPen, Pen losingPen)
		{
			// Trade lines can be shared by several executions. They are collected without
			// duplicates while chartObjects is locked, and the pens are then set outside the lock.
			ArrayList checkTradeLine = new ArrayList();
			lock (chartObjects)
			{
				foreach (ChartObject chartObject in chartObjects)
				{
					if (chartObject is ChartExecution && (chartObject as ChartExecution).globalObjectBarSeries == bars)
					{
						foreach (ChartLine tradeLine in (chartObject as ChartExecution).tradeLines)
						{
							if (!checkTradeLine.Contains(tradeLine))
								checkTradeLine.Add(tradeLine);
						}
					}
				}
			}
			
			foreach (ChartLine tradeLine in checkTradeLine)
			{
				// Each line gets the winning or losing pen according to its own flag. Lines of
				// executions on other bar series are left alone.
				if (tradeLine.isWinningTradeLine)
					tradeLine.Pen = winningPen;
				else
					tradeLine.Pen = losingPen;
			}
		}
		
		internal void UpdateChartObjectsLastSeen(Bars bars)
		{
			lock (chartObjects)
			{
				// Objects are stamped only if they are on this series' instrument, matched by full
				// name, and reach at least the series' start time.
				foreach (ChartObject chartObject in chartObjects)
					if (chartObject.MaxTime >= bars.From && chartObject.VisibleOnInstrument == bars.Instrument.FullName)
						chartObject.LastSeen = DateTime.Now;
			}
		}

		public TimeSpan TimePainted 
		{ 
			get { return timePainted; } 
			internal set { timePainted = value; } 
		}
		
		[Browsable(false)]
		public Color UpColor 
		{
			get 
			{
				// The up color belongs to the first data series' chart style. It reads as
				// Color.Empty, and writes are dropped, when there are no series.
				if (BarsArray.Length == 0)
					return Color.Empty;
				
				return BarsArray[0].barsData.ChartStyle.UpColor;
			}

			set 
			{
				if (BarsArray.Length == 0)
					return;
				
				BarsArray[0].barsData.ChartStyle.UpColor = value; 
			}
		}
		
		[Design.DisplayName("Use stop market for stop loss orders")]
		[Category("\tGeneral")]
		[Description("Strategies will submit stop market order for stop loss otherwise a stop limit is used. This property is ignored for Ecbot/Eurex/FX where stop market is used.")]
		public bool UseStopMarket
		{
			get { return chartData.UseStopMarket; }
			set { chartData.UseStopMarket = value; }
		}

		[Design.DisplayName("Plot vertical grid lines")]
		[Category("Grid lines")]
		[Description("Plot vertical grid lines")]
		public bool VerticalGridLines
		{
			get { return chartData.VerticalGridLines; } 
			set 
			{ 
				chartData.VerticalGridLines = value;
				// The new value is pushed into every panel's own copy of the flag as well as into
				// chartData.
				foreach (ChartPanel panel in Panels)
					panel.verticalGridLines = value;
				Arrange();
			}
		}
		
		[TypeConverter(typeof(PenConverter))]
		[Category("Grid lines")]
		[Design.DisplayName("Vertical grid lines")]
		[Description("Pen for vertical grid lines.")]
		[Editor(typeof(PenEditor), typeof(UITypeEditor))]
		public Pen VerticalGridLinesPen
		{
			get { return chartData.VerticalGridLinesPen; }
			set { chartData.VerticalGridLinesPen = value; Arrange(); }
		}
		
		internal int XAxisOffset
		{
			// Tick length plus one and a half text lines. For example, tickLength 5 and textHeight
			// 12 give 5 + 18 = 23 pixels.
			get { return tickLength + (int)(1.5 * textHeight); }
		}
		
		private void ZoomFrameReset(Graphics graphics)
		{
			// Nothing happens unless ZoomFrameSet has saved the strips. Painting them back at the
			// positions they were copied from erases the dashed frame. Nulling them lets the next
			// ZoomFrameSet run.
			if (zoomX >= 0 && zoomImageLeft != null)
			{
				int xMax = Math.Max(mouseDownX, zoomX);
				int xMin = Math.Min(mouseDownX, zoomX);
				int yMax = Math.Max(mouseDownY, zoomY);
				int yMin = Math.Min(mouseDownY, zoomY);
				graphics.DrawImage(zoomImageLeft, xMin, yMin);	// left
				graphics.DrawImage(zoomImageLower, xMin, yMax);	// lower
				graphics.DrawImage(zoomImageRight, xMax, yMin);	// right
				graphics.DrawImage(zoomImageUpper, xMin, yMin);	// upper
				zoomImageLeft	= null;
				zoomImageLower	= null;
				zoomImageRight	= null;
				zoomImageUpper	= null;
			}
		}
		
		private void ZoomFrameSet(Graphics graphics)
		{
			// The frame is drawn only during a left-button canvas zoom drag that is not a
			// splitter, y-axis or object drag, and only if no frame is already saved.
			if (zoomModeCanvas && isLeftButtonDown && mouseDownX >= 0 && !splitterDraging && !yZoomDragingRight && !yZoomDragingLeft && !objectMoving && zoomImageLeft == null)
			{
				// The far corner is pulled one pixel back toward the press point. For example, a
				// press at (100,50) with the mouse at (160,90) gives a corner at (159,89).
				if (mouseX > mouseDownX) zoomX = mouseX - 1; else zoomX = mouseX + 1;
				if (mouseY > mouseDownY) zoomY = mouseY - 1; else zoomY = mouseY + 1;
				int xMax = Math.Max(mouseDownX, zoomX);
				int xMin = Math.Min(mouseDownX, zoomX);
				int yMax = Math.Max(mouseDownY, zoomY);
				int yMin = Math.Min(mouseDownY, zoomY);

				// A zero-width or zero-height drag draws nothing. The early return skips creating
				// any strip.
				if (xMax - xMin > 0 && yMax - yMin > 0)
				{
					IntPtr hDC, hDC2 = graphics.GetHdc();
					//left
					zoomImageLeft = new Bitmap(1, yMax - yMin + 1);
					Graphics tempGraphics = Graphics.FromImage(zoomImageLeft);
					hDC = tempGraphics.GetHdc();
					BitBlt(hDC, 0, 0, zoomImageLeft.Width, zoomImageLeft.Height, hDC2, xMin, yMin, 0x00CC0020);
					tempGraphics.ReleaseHdc(hDC);
					tempGraphics.Dispose();
					// lower
					zoomImageLower = new Bitmap(xMax - xMin + 1, 1);
					tempGraphics = Graphics.FromImage(zoomImageLower);
					hDC = tempGraphics.GetHdc();
					BitBlt(hDC, 0, 0, zoomImageLower.Width, zoomImageLower.Height, hDC2, xMin, yMax, 0x00CC0020);
					tempGraphics.ReleaseHdc(hDC);
					tempGraphics.Dispose();
					// right
					zoomImageRight = new Bitmap(1, yMax - yMin + 1);
					tempGraphics = Graphics.FromImage(zoomImageRight);
					hDC = tempGraphics.GetHdc();
					BitBlt(hDC, 0, 0, zoomImageRight.Width, zoomImageRight.Height, hDC2, xMax, yMin, 0x00CC0020);
					tempGraphics.ReleaseHdc(hDC);
					tempGraphics.Dispose();
					// upper
					zoomImageUpper = new Bitmap(xMax - xMin + 1, 1);
					tempGraphics = Graphics.FromImage(zoomImageUpper);
					hDC = tempGraphics.GetHdc();
					BitBlt(hDC, 0, 0, zoomImageUpper.Width, zoomImageUpper.Height, hDC2, xMin, yMin, 0x00CC0020);
					tempGraphics.ReleaseHdc(hDC);
					tempGraphics.Dispose();
				
					// The window device context is released only after all four copies, so it is
					// held open just for the copy steps.
					graphics.ReleaseHdc(hDC2);
					
					// On a bright background, with brightness 0.5 or more, the frame is drawn with
					// the black pen, and otherwise with the white pen. The chosen pen is switched
					// to dashed.
					Pen zFramePen = BackColor.GetBrightness() >= 0.5 ? zoomFramePenBlack : zoomFramePenWhite;
					zFramePen.DashStyle = DashStyle.Dash;
					graphics.DrawRectangle(zFramePen, xMin, yMin, xMax - xMin, yMax - yMin);
				}
				else
					return;
			}
		}
		
		private bool ZoomInOutSmooth(double oldBarSpace, ArrayList oldBarWidthArray, ref double zoomRatio)
		{
			// The saved widths must line up with BarsArray one to one. Otherwise the zoom is
			// refused.
			if (oldBarWidthArray.Count != 0 && oldBarWidthArray.Count == BarsArray.Length)
			{
				// check minimum user selectable time
				if(!EquidistantBars && zoomRatio < 1.0)
				{
					// When zooming out on time-based bars, the painted time grows by 1/zoomRatio.
					// For example, 3600 s at ratio 0.5 proposes 7200 s. If the session's net time
					// is only 5400 s, the ratio is raised to 3600/5400 ≈ 0.667.
					TimeSpan proposedNetTime = new TimeSpan(0, 0, (int)(saveNetTimePainted.TotalSeconds / zoomRatio));
					if (proposedNetTime > commonSession.BarsNetTime)
					{
						double maxZoomRatio = saveNetTimePainted.TotalMilliseconds / commonSession.BarsNetTime.TotalMilliseconds;
						if (zoomRatio < maxZoomRatio)
							zoomRatio = maxZoomRatio;
					}
				
					// check minimum bar distance, not allowed to see before Bars Min
					else if (this.commonSession.BarsMinTime.Add(commonSession.GetGrossTimeDiff(commonSession.BarsMinTime, proposedNetTime)) >= saveLastBarTimePainted)
						return false;
				}

				// check if max bar width exceeds max canvas width
				bool OK = true;
				// If any series' new bar width would reach the canvas width, the plain zoom below
				// is blocked.
				foreach (double barWidth in oldBarWidthArray)
					if (barWidth * zoomRatio >= CanvasRight - CanvasLeft)
						OK = false;

				// The new spacing must be at least one pixel and narrower than the canvas. For
				// example, spacing 4 at ratio 0.2 gives 0.8 and fails here.
				if (zoomRatio > 0.0 && oldBarSpace * zoomRatio >= 1.0 && oldBarSpace * zoomRatio < CanvasRight - CanvasLeft && OK)
				{						
					chartData.barSpace = oldBarSpace * zoomRatio;
					for (int i = 0; i < BarsArray.Length; i++)
						BarsArray[i].barsData.ChartStyle.BarWidth = (double) oldBarWidthArray[i] * zoomRatio;
					return true;
				}

				// at min we inch
				if (!EquidistantBars && zoomRatio > 0.0 && zoomRatio < 1.0)
				{
					// The ratio is clamped to the smallest of three limits: one-pixel spacing, the
					// canvas width over the spacing, and the largest canvas-to-bar-width ratio. It
					// is then retried once. In the example, 1/4 = 0.25 brings the spacing back to
					// exactly 1.
					double zoomLimit1 = 1.0 / oldBarSpace;
					double zoomLimit2 = (CanvasRight - CanvasLeft) / oldBarSpace;
					double zoomLimit3 = 0.0;
					foreach (double oldBarWidth in oldBarWidthArray)
						zoomLimit3 = Math.Max(zoomLimit3, (CanvasRight - CanvasLeft) / oldBarWidth);
					// If the ratio already equals the clamp, recursing would change nothing, so
					// the call stops here.
					if (zoomRatio == Math.Min(zoomLimit1, Math.Min(zoomLimit2, zoomLimit3)))
						return false;
					zoomRatio = Math.Min(zoomLimit1, Math.Min(zoomLimit2, zoomLimit3));
					return ZoomInOutSmooth(oldBarSpace, oldBarWidthArray, ref zoomRatio);
				}
				else
					return false;
			}
			return false;
		}
		#endregion

		#region Operations

		internal void ChangeBarsPeriodInstrument(Bars bars, Period period, Instrument instrument)
		{
			// update any strategies, the chart overall is responsible for updating
			foreach (StrategyBase tmpStrategy in Strategies)
				if (tmpStrategy.BarsDisplayText == bars.DisplayText)
					tmpStrategy.SetBarsPeriodInstrument(period, instrument);

			// do not update indicators running on any strategy if is also the same period instrument the chart is using
			foreach (IndicatorBase tmpIndicator in Indicators)
				if (tmpIndicator.BarsDisplayText == bars.DisplayText)
				{
					bool isStrategyIndicator = false;
					// Reference equality against every strategy's indicators decides whether this
					// indicator belongs to a strategy.
					foreach (StrategyBase tmpStrategy in Strategies)
						foreach (IndicatorBase tmpStrategyIndicator in tmpStrategy.Indicators)
							if (tmpIndicator == tmpStrategyIndicator)
								isStrategyIndicator = true;
					
					if (!isStrategyIndicator)
						tmpIndicator.SetBarsPeriodInstrument(period, instrument);
				}
		}
		
		private int GetFirstBasketIdx(DateTime time)
		{
			// The index is the whole hours since the session's earliest bar, integer-divided by
			// the basket span, plus one. With 24-hour baskets, 50 hours gives 50/24 = 2, so index
			// 3. Times before the start clamp to index 1. The basket span's truncated hour count
			// is the divisor, so it must be at least one hour.
			return 1 + Math.Max(0, (int)Math.Floor(time.Subtract(commonSession.BarsMinTime).TotalHours) / (int)chartGrossTimePerBasket.TotalHours);
		}

		private int GetLastBasketIdx(ChartObject chartObject)
		{
			// Only lines, regions, shapes and triangles have an end time here. Any other object
			// gets MinDate, which lands in basket 1.
			DateTime lastTime = chartObject is ChartLine ?				(chartObject as ChartLine).EndTime :
								chartObject is ChartRegion ?			(chartObject as ChartRegion).EndTime :
								chartObject is ChartShape ?				(chartObject as ChartShape).EndTime :
								chartObject is ChartTriangle ?			(chartObject as ChartTriangle).EndTime :		
								Cbi.Globals.MinDate;	

			return 1 + Math.Max(0, (int)Math.Floor(lastTime.Subtract(commonSession.BarsMinTime).TotalHours) / (int)chartGrossTimePerBasket.TotalHours);
		}

		private int GetMiddleBasketIdx(ChartObject chartObject)
		{
			// Triangles use their middle time and rulers use their third anchor. All other objects
			// fall back to MinDate, which lands in basket 1.
			DateTime middleTime = chartObject is ChartTriangle ? (chartObject as ChartTriangle).MiddleTime :
								  chartObject is ChartRuler ? (chartObject as ChartRuler).Anchor3Time :
								  Cbi.Globals.MinDate;

			return 1 + Math.Max(0, (int)Math.Floor(middleTime.Subtract(commonSession.BarsMinTime).TotalHours) / (int)chartGrossTimePerBasket.TotalHours);
		}
		
		public static string FormatYValue(double val)
		{
			// Smaller magnitudes get more decimal places. For example, 0.00456 uses "0.#####" and
			// prints 0.00456, while 5.678 prints 5.68.
			if (Math.Abs(val) < 0.0001)
        		return val.ToString("0.#######", Cbi.Globals.CurrentCulture);
			
			if (Math.Abs(val) < 0.001)
        		return val.ToString("0.######", Cbi.Globals.CurrentCulture);
			
			if (Math.Abs(val) < 0.01)
				return val.ToString("0.#####", Cbi.Globals.CurrentCulture);
				
			if (Math.Abs(val) < 0.1)
				return val.ToString("0.####", Cbi.Globals.CurrentCulture);
			
			if (Math.Abs(val) < 1)
        		return val.ToString("0.###", Cbi.Globals.CurrentCulture);
			
			if (Math.Abs(val) < 10)
				return val.ToString("0.##", Cbi.Globals.CurrentCulture);
				
			if (Math.Abs(val) < 100000)
				return val.ToString("0.##", Cbi.Globals.CurrentCulture);
				
			// Magnitudes of ten million or more are floored to whole millions, so 25,000,000
			// prints "25M". Flooring rounds negative values down, so -123,456 becomes "-124K".
			if (Math.Abs(val) >= 10000000)
			{
				double millions = Math.Floor(val / 1000000);
				return millions + "M";
			}
			
			// From 100,000 up to ten million the value is shown in thousands: 123,456 becomes
			// "123K". Finite values are all handled above, so only NaN reaches the final line.
			if (Math.Abs(val) >= 100000)
				return Math.Floor(val / 1000) + "K";
				
			return val.ToString();
		}
		
		public bool HotKey(Keys keys)
		{
			// Each recognised key returns true even when its menu item is disabled, so the key
			// counts as handled. Unrecognised keys return false.
			if ((int)keys == HotKeyManager.ChartHotKeys.ReloadAllHistoricalData)
			{
				if (reloadHistoricalData.Enabled)
					OnMenuItem(reloadHistoricalData, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.ReloadNinjaScript)
			{
				if (reloadNinjaScript.Enabled)
					OnMenuItem(reloadNinjaScript, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.Print)
			{
				if (printContextItem.Enabled)
					OnMenuItem(printContextItem, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.EmailImage)
			{
				if (emailImageContextItem.Enabled)
					OnMenuItem(emailImageContextItem, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.SaveAsImage)
			{
				if (saveAsImageContextItem.Enabled)
					OnMenuItem(saveAsImageContextItem, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.RemoveDrawingObjects)
			{
				if (removeDrawingObjectsContextItem.Enabled)
					OnMenuItem(removeDrawingObjectsContextItem, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.Properties)
			{
				if (propertiesContextItem.Enabled)
					OnMenuItem(propertiesContextItem, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.ShowChartTrader)
			{
				if (!RestrictedMenu)
					OnToolBar(btnChartTrader, new EventArgs());
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.ShowScrollbar)
			{
				// The scroll bar toggle flips the control directly. Unlike the ShowScrollBar
				// property, it does not update chartData or call Arrange.
				scrChart.Visible = !scrChart.Visible;
				return true;
			}
			if ((int)keys == HotKeyManager.ChartHotKeys.ShowToolbar)
			{
				tsrTool.Visible = !tsrTool.Visible;
				return true;
			}
			return false;
		}

		private void OnChartObjectsClearComplete(object sender, CollectionEventArgs e)
		{
			// Once the object collection is cleared, the drawing and selection orders are marked
			// for rebuild and the basket and tag indexes are emptied. The auto-tag counter is
			// reset so numbering starts over.
			doRefreshDrawingOrder = true;
			doRefreshSelectingOrder = true;
			chartObjectBaskets.Clear();
			tag2ChartObject.Clear();
			maxAutoTag = -1;
		}

		#endregion // Operations Methods

		private void SortBarsArray()
		{
			// Series are reordered by barSeriesPosition. A duplicate position is moved past the
			// highest position seen so far, and that change is written back into the series data.
			SortedList sortedList = new SortedList();
			
			int maxBarSeriesPosition = -1;
			foreach (Bars bars in BarsArray)
			{
				// The maximum is updated before the duplicate check. For example, positions 1, 0,
				// 1 keep 1 and 0 and give the second 1 the new position 2, so the final order is
				// 0, 1, 2.
				if (bars.BarsData.barSeriesPosition > maxBarSeriesPosition)
					maxBarSeriesPosition = bars.BarsData.barSeriesPosition;

				if (sortedList.ContainsKey(bars.BarsData.barSeriesPosition))
					bars.BarsData.barSeriesPosition = ++maxBarSeriesPosition;
					
				sortedList.Add(bars.BarsData.barSeriesPosition, bars);
			}

			Bars[] tmpBarsArray = new Bars[BarsArray.Length];
			sortedList.Values.CopyTo(tmpBarsArray, 0);
			BarsArray = tmpBarsArray;
		}
	}
}
