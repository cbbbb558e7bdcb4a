/*
 * Files chart objects into baskets indexed by time as they are added to or removed from the chart
 * object collection. It also moves this chart's crosshair to match a global crosshair set on
 * another chart, and handles the toolbar buttons, license changes and strategy performance menus.
 * Insertion and removal sort objects with the same type tests and recompute the same basket
 * indices, and both set the drawing and selecting order refresh flags before anything else.
 * UpdateIndicators recalculates indicators behind a reentry flag and then runs Arrange through
 * Globals.SynchronizeInvoke. PeriodSettings holds a chart's period and its data range, given as a
 * custom date range, a bar count or a day count.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
using License = VeltaLia.Cbi.License;
#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : UserControl, IChartData, System.ICloneable, VeltaLia.Data.IHotKeyProcessor
	{		
		/// <summary>
		/// Shown by OnToolBar when Chart Trader is switched on while the primary series is not
		/// justified to the right.
		/// </summary>
		internal static string		chartTraderScaleErrorTxt	= "The primary Data Series scale justification parameter must be set to 'Right' in order to use Chart Trader.";
		internal static Hashtable	globalChartObjects			= null;
		private static bool			loggedMail					= false;
		private static int			runGC						= 0;
		
		/// <summary>
		/// This event handler is invoked when chart objects are added to the chart object collection
		/// </summary>
		private void OnChartObjectsInsertComplete(object sender, CollectionEventArgs e)
		{
			// Both flags are set before the early returns, so the drawing and selecting order is
			// rebuilt even when the object is not placed in a basket.
			doRefreshDrawingOrder = true;
			doRefreshSelectingOrder = true;
			
			if (BarsArray.Length == 0)
				return;
			
			// Series containers and fixed text are never put into baskets or the tag table.
			if (e.Value is ChartSeriesContainer || ((ChartObject)e.Value).GetType() == typeof(ChartTextFixed))
				return;
				
			ChartObject chartObject = (ChartObject) e.Value;

			if (chartObject.AttachedTo is Bars)
			{
				// An object tied to bars of an instrument this chart does not show is ignored, and
				// its chartControl is left unset.
				if (!GetBarsArrayInstruments().Contains((chartObject.AttachedTo as Bars).Instrument.FullName))
				{
					return;
				}
			}
				
			chartObject.chartControl	= this;
		
			// Only user-drawn objects go into the tag table. Any exception from Add, for example
			// for a tag that is already there, is swallowed so the insert goes on and the earlier
			// entry stays.
			if (!(chartObject is ChartExecution) && !(chartObject is ChartSeriesContainer) && chartObject.UserDrawn)
			{
				// lets make sure there are no similar drawing tags in this basket
				try { tag2ChartObject.Add(chartObject.Tag, chartObject); } catch {}
			}
			
			// Picks the bars used to set the object's bar time, in order of priority: the global
			// object series, the first series of the script that drew it, the first series of an
			// attached indicator, attached bars, and finally the chart's primary series.
			Bars bars;
			if (chartObject is ChartExecution && chartObject.globalObjectBarSeries != null)
				bars = chartObject.globalObjectBarSeries;
			else
			if (!(chartObject is ChartExecution) && chartObject.globalObjectBarSeries != null)
				bars = chartObject.globalObjectBarSeries;	
			else if (chartObject.drawnByScript != null &&
				chartObject.drawnByScript is IndicatorBase &&
				(chartObject.drawnByScript as IndicatorBase).BarsArray.Length > 0 &&
				(chartObject.drawnByScript as IndicatorBase).BarsArray[0] != null)
				bars = (chartObject.drawnByScript as IndicatorBase).BarsArray[0];
			else if (chartObject.drawnByScript != null &&
				chartObject.drawnByScript is StrategyBase &&
				(chartObject.drawnByScript as StrategyBase).BarsArray.Length > 0 &&
				(chartObject.drawnByScript as StrategyBase).BarsArray[0] != null)
				bars = (chartObject.drawnByScript as StrategyBase).BarsArray[0];
			else if (chartObject.AttachedTo is IndicatorBase && 
				(chartObject.AttachedTo as IndicatorBase).BarsArray != null && 
				(chartObject.AttachedTo as IndicatorBase).BarsArray.Length > 0 &&
				(chartObject.AttachedTo as IndicatorBase).BarsArray[0] != null)
				bars = (chartObject.AttachedTo as IndicatorBase).BarsArray[0];
			else if (chartObject.AttachedTo is Bars) 
				bars = chartObject.AttachedTo as Bars;
			else
				bars = BarsArray[0];
			
			// The bar time is only set when the chosen series has at least one bar.
			if (bars.Count > 0)
				chartObject.UpdateBarTime(this, bars);
		
			// Executions, markers, text and vertical lines skip this block and go only into the
			// basket of their own time, in the else branch below.
			if (!(chartObject is ChartExecution) && 
				!(chartObject is ChartMarker) &&
				!(chartObject is ChartText) && 
				!(chartObject is ChartVerticalLine))			
			{
				// These types all go into basket 0, whatever their time.
				if (chartObject is ChartHorizontalLine || 
					chartObject is ChartRay || 
					chartObject is ChartTrendChannel || 
					chartObject is ChartExtendedLine ||
					chartObject is FibonacciRetracements || 
					chartObject is RegressionChannel)
				{
					lock (chartObjectBaskets)
					{
						// Makes sure basket 0 exists. The loop runs only when the list is empty,
						// and then it adds exactly one basket.
						for (int i = chartObjectBaskets.Count; i <= 0; i++)
							chartObjectBaskets.Add(new ArrayList());
						(chartObjectBaskets[0] as ArrayList).Add(chartObject); 
					}
				}
				else if (chartObject is ChartRegion)
				{
					// Regions go into the basket of their start time and, when it differs, also
					// into the basket of their end.
					int idx = GetFirstBasketIdx(chartObject.Time);

					lock (chartObjectBaskets)
					{
						// Pads the list with empty baskets up to idx. With Count 2 and idx 4 it
						// adds baskets 2, 3 and 4, so the indexer below stays in range.
						for (int i = chartObjectBaskets.Count; i <= idx; i++)
							chartObjectBaskets.Add(new ArrayList());
						(chartObjectBaskets[idx] as ArrayList).Add(chartObject);					
					}
					
					int lastIdx = GetLastBasketIdx(chartObject);
					if (idx != lastIdx) // other basket? copy it there too
					{
						lock (chartObjectBaskets)
						{
							for (int i = chartObjectBaskets.Count; i <= lastIdx; i++)
								chartObjectBaskets.Add(new ArrayList());
							(chartObjectBaskets[lastIdx] as ArrayList).Add(chartObject);					
						}
					}
				}			
				else if (chartObject is ChartShape && chartObject.GetType() != typeof(ChartTriangle))
				{
					// Shapes other than triangles are filed like regions, in their first basket
					// and their last basket.
					int idx = GetFirstBasketIdx(chartObject.Time);

					lock (chartObjectBaskets)
					{
						for (int i = chartObjectBaskets.Count; i <= idx; i++)
							chartObjectBaskets.Add(new ArrayList());
						(chartObjectBaskets[idx] as ArrayList).Add(chartObject);					
					}
					
					int lastIdx = GetLastBasketIdx(chartObject);
					if (idx != lastIdx) // other basket? copy it there too
					{
						lock (chartObjectBaskets)
						{
							for (int i = chartObjectBaskets.Count; i <= lastIdx; i++)
								chartObjectBaskets.Add(new ArrayList());
							(chartObjectBaskets[lastIdx] as ArrayList).Add(chartObject);					
						}
					}
				}
				// copy it in the 3 basket system
				else if (chartObject is ChartLine || chartObject is ChartTriangle || chartObject is ChartRuler)
				{
					// copy it into the first basket
					if (!(chartObject is ChartTriangle) && !(chartObject is ChartRuler))
					{
						// Lines are filed in their first and last baskets, the same as regions and
						// shapes.
						int idx = GetFirstBasketIdx(chartObject.Time);
	
						lock (chartObjectBaskets)
						{
							for (int i = chartObjectBaskets.Count; i <= idx; i++)
								chartObjectBaskets.Add(new ArrayList());
							(chartObjectBaskets[idx] as ArrayList).Add(chartObject);					
						}
						
						int lastIdx = GetLastBasketIdx(chartObject);
						if (idx != lastIdx) // other basket? copy it there too
						{
							lock (chartObjectBaskets)
							{
								for (int i = chartObjectBaskets.Count; i <= lastIdx; i++)
									chartObjectBaskets.Add(new ArrayList());
								(chartObjectBaskets[lastIdx] as ArrayList).Add(chartObject);
							}
						}
					}
					else
					{
						int idx = GetFirstBasketIdx(chartObject.Time);

						lock (chartObjectBaskets)
						{
							for (int i = chartObjectBaskets.Count; i <= idx; i++)
								chartObjectBaskets.Add(new ArrayList());
							(chartObjectBaskets[idx] as ArrayList).Add(chartObject);					
						}
						
						// Triangles and rulers also go into the basket of their middle point.
						int middleIdx = GetMiddleBasketIdx(chartObject);
						
						if (middleIdx != idx)
						{
							lock (chartObjectBaskets)
							{
								for (int i = chartObjectBaskets.Count; i <= middleIdx; i++)
									chartObjectBaskets.Add(new ArrayList());
								(chartObjectBaskets[middleIdx] as ArrayList).Add(chartObject);					
							}
						}
						
						int lastIdx = GetLastBasketIdx(chartObject);
						// The last index is compared with both earlier indices, so the object is
						// never added twice to one basket.
						if (lastIdx != idx && lastIdx != middleIdx) // other basket? copy it there too
						{
							lock (chartObjectBaskets)
							{
								for (int i = chartObjectBaskets.Count; i <= lastIdx; i++)
									chartObjectBaskets.Add(new ArrayList());
								(chartObjectBaskets[lastIdx] as ArrayList).Add(chartObject);
							}
						}
					}
				}
			}
			else
			{
				// Executions, markers, text and vertical lines are kept only in the basket of
				// their own time.
				int idx = GetFirstBasketIdx(chartObject.Time);

				lock (chartObjectBaskets)
				{
					for (int i = chartObjectBaskets.Count; i <= idx; i++)
						chartObjectBaskets.Add(new ArrayList());
					(chartObjectBaskets[idx] as ArrayList).Add(chartObject);					
				}
			}
			return;
		}
		
		/// <summary>
		/// This event handler is invoked when chart objects are removed from to the chart object collection
		/// </summary>
		private void OnChartObjectsRemoveComplete(object sender, CollectionEventArgs e)
		{
			doRefreshDrawingOrder = true;
			doRefreshSelectingOrder = true;
			
			// With no bars or no baskets there is nothing to remove. The refresh flags above are
			// still set.
			if (BarsArray.Length == 0 || chartObjectBaskets.Count == 0)
				return;
			
			ChartObject chartObject = (ChartObject) e.Value;
			
			if (e.Value is ChartSeriesContainer || chartObject.GetType() == typeof(ChartTextFixed))
				return;
				
			// Detaches the object from this chart and drops its tag entry before it is taken out
			// of the baskets.
			chartObject.chartControl = null;
			tag2ChartObject.Remove(chartObject.Tag);
			
			if (!(chartObject is ChartExecution) &&
				!(chartObject is ChartMarker) &&
				!(chartObject is ChartText) && 
				!(chartObject is ChartVerticalLine))			
			{
				if (chartObject is ChartHorizontalLine || 
					chartObject is ChartRay || 
					chartObject is ChartTrendChannel || 
					chartObject is ChartExtendedLine ||
					chartObject is FibonacciRetracements || 
					chartObject is RegressionChannel)
				{
					// Mirrors insertion: these types only ever sit in basket 0.
					if (0 >= chartObjectBaskets.Count) return;
				
					(chartObjectBaskets[0] as ArrayList).Remove(chartObject);
				}
				else if (chartObject is ChartRegion)
				{
					// Basket indices are recomputed from the object's times, as on insertion. Each
					// index is checked against Count, because the list may be shorter than that
					// index.
					int idx = GetFirstBasketIdx(chartObject.Time);

					if (idx < chartObjectBaskets.Count)
					{
						(chartObjectBaskets[idx] as ArrayList).Remove(chartObject);
					}
					
					int lastIdx = GetLastBasketIdx(chartObject);
					if (idx != lastIdx && lastIdx < chartObjectBaskets.Count) // remove it also from other basket if there
						(chartObjectBaskets[lastIdx] as ArrayList).Remove(chartObject);
				}
				else if (chartObject is ChartShape && chartObject.GetType() != typeof(ChartTriangle))
				{
					int idx = GetFirstBasketIdx(chartObject.Time);

					if (idx < chartObjectBaskets.Count)
					{
						(chartObjectBaskets[idx] as ArrayList).Remove(chartObject);
					}
					
					int lastIdx = GetLastBasketIdx(chartObject);
					if (idx != lastIdx && lastIdx < chartObjectBaskets.Count) // remove it also from other basket if there
						(chartObjectBaskets[lastIdx] as ArrayList).Remove(chartObject);
				}
				else if (chartObject is ChartTriangle || chartObject is ChartRuler)
				{
					// Triangles and rulers are removed from their first, middle and last baskets,
					// skipping any index already handled.
					int idx = GetFirstBasketIdx(chartObject.Time);
					if (idx < chartObjectBaskets.Count)
					{
						(chartObjectBaskets[idx] as ArrayList).Remove(chartObject);
					}
					
					int middleIdx = GetMiddleBasketIdx(chartObject);
					
					if (middleIdx != idx && middleIdx < chartObjectBaskets.Count)
					{
						(chartObjectBaskets[middleIdx] as ArrayList).Remove(chartObject);					
					}
					
					int lastIdx = GetLastBasketIdx(chartObject);
					if (lastIdx != idx && lastIdx != middleIdx && lastIdx < chartObjectBaskets.Count) // remove it also from other basket if there
						(chartObjectBaskets[lastIdx] as ArrayList).Remove(chartObject);
				}
				else if (chartObject is ChartLine)
				{
					int idx = GetFirstBasketIdx(chartObject.Time);

					if (idx < chartObjectBaskets.Count)
					{
						(chartObjectBaskets[idx] as ArrayList).Remove(chartObject);
					}
					
					int lastIdx = GetLastBasketIdx(chartObject);
					if (idx != lastIdx && lastIdx < chartObjectBaskets.Count) // remove it also from other basket if there
						(chartObjectBaskets[lastIdx] as ArrayList).Remove(chartObject);
				}
			}
			else
			{
				int idx = GetFirstBasketIdx(chartObject.Time);
				if (idx < chartObjectBaskets.Count)
				{
					(chartObjectBaskets[idx] as ArrayList).Remove(chartObject);
				}		
			}
			return;
		}
		
		private void OnChartTraderVisibleChanged(object sender, EventArgs e)
		{
			// Keeps the toolbar button's checked state in step with the Chart Trader panel's
			// visibility.
			btnChartTrader.Checked = ctrChartTraderControl.Visible; 
		} 

		private void OnCrossHairChanged(object sender, CrosshairChangedEventArgs e)
		{
			// Ignores this chart's own crosshair events, cursors other than the global crosshair,
			// and charts with no bars.
			if (sender == this) return;
			if (BarsArray.Length == 0) return;
			if (ChartCursor != ChartCursor.GlobalCrossHair) return;
			
			// a weird problem. somehow the globalEventHandler that recieves this event is still active after it has been unregistered
			// i cant figure out how it still lives, but it happens a lot when you switch charts. we just need to make sure this one isnt doing anything fancy
			if ((EquidistantBars && BarsArray[0].Count == 0) || (!EquidistantBars && commonSession.BarsMinTime == Globals.MaxDate)) return;

			// When the shortest period is not intraday, the time is cut to its date, so the
			// crosshair lands on a daily bar.
			DateTime toTime = (GetBarsMinPeriod().BarsType.IsIntraday ? e.Time : e.Time.Date);
			
			int mouseX = -1;
			bool doGraph = true;

			if (EquidistantBars)
			{
				// The incoming time is in front of the last painted bar or behind the first.
				// Indices are clamped to the series so GetTime stays in range.
				bool infrontPainted	= (toTime > BarsArray[0].GetTime(Math.Min(BarsArray[0].Count == 0 ? 0 : BarsArray[0].Count - 1, Math.Max(0, LastBarPainted))));
				bool behindPainted	= (toTime < BarsArray[0].GetTime(Math.Min(BarsArray[0].Count - 1, FirstBarPainted)));

				// With scrolling on, the view moves so the time becomes visible. With scrolling
				// off, a time outside the view hides the crosshair instead.
				if (GlobalCrossHairScrolling)
				{
					if (infrontPainted)
					{
						if (toTime > BarsArray[0].GetTime(BarsArray[0].Count - 1))
						{
							// A time past the newest bar scrolls to the end of the series.
							LastBarPainted = BarsArray[0].Count - 1;
							doRefreshDrawingOrder = true;
							Arrange();
						}
						else
						{
							// Otherwise the first bar at or after the time becomes the last
							// painted bar.
							for (int i = 0; i <= BarsArray[0].Count - 1; i++)
							{
								if (BarsArray[0].GetTime(i) >= toTime)
								{
									LastBarPainted = i;
									doRefreshDrawingOrder = true;
									Arrange();
									break;
								}
							}
						}
					}
					else if (behindPainted)
					{
						if (toTime < BarsArray[0].GetTime(0))
						{
							// A time before the first bar shows the oldest bars: LastBarPainted is
							// set to BarsPainted.
							LastBarPainted = BarsPainted;
							doRefreshDrawingOrder = true;
							Arrange();
						}
						else
						{
							for (int i = Math.Min(BarsArray[0].Count - 1, FirstBarPainted); i >= 0; i--)
							{
								if (BarsArray[0].GetTime(i) <= toTime)
								{
									// The matching bar becomes about the first one shown. With
									// BarsPainted 50 and a match at bar 10, LastBarPainted becomes
									// 60.
									LastBarPainted = i + BarsPainted;
									doRefreshDrawingOrder = true;
									Arrange();
									break;
								}
							}
						}
					}
				}
				else
				{
					if (infrontPainted || behindPainted) 
						doGraph = false;
				}

				// next search a matching bar to sync crosshairs
				for (int i = FirstBarPainted; i <= Math.Min(BarsArray[0].Count - 1, LastBarPainted); i++)
				{
					// The crosshair goes to the first painted bar whose time is at or after the
					// incoming time. If none matches, mouseX stays -1.
					if (BarsArray[0].GetTime(i) >= toTime)
					{
						if (i >= FirstBarPainted)
							mouseX = GetXByBarIdxEquidistant(i);
						break;
					}
				}
				
				// A time beyond the newest bar pins the crosshair to the last bar.
				if (toTime > BarsArray[0].GetTime(BarsArray[0].Count - 1))
					mouseX = GetXByBarIdxEquidistant(BarsArray[0].Count - 1);
			}
			else
			{
				DateTime barsMaxTime		= commonSession.BarsMaxTime;				
				DateTime barsMinTime		= commonSession.BarsMinTime;
				
				bool infrontPainted = false;
				bool behindPainted = false;
				// In time-based layout, scrolling only happens for times inside the series' range.
				// That range is widened by the gross time span of the painted net time, at both
				// ends.
				infrontPainted	= (toTime > LastBarTimePainted && toTime < barsMaxTime.Add(commonSession.GetGrossTimeDiff(barsMaxTime, NetTimePainted)));
				behindPainted	= (toTime < FirstBarTimePainted && toTime >= barsMinTime.Add(commonSession.GetGrossTimeDiff(barsMinTime, NetTimePainted)));
				if (GlobalCrossHairScrolling)
				{
					if (infrontPainted)
					{
						// In both directions the incoming time becomes the new right edge of the
						// view.
						LastBarTimePainted = toTime;
						doRefreshDrawingOrder = true;
						Arrange();
					}
					else if (behindPainted)
					{
						LastBarTimePainted = toTime;
						doRefreshDrawingOrder = true;
						Arrange();
					}
				}
				else
				{
					if (infrontPainted || behindPainted)
						doGraph = false;
				}
				mouseX	= GetXByTime(toTime);
			}
			
			// The crosshair is drawn straight onto the chart panel, and the Graphics object is
			// disposed in finally.
			Graphics grfx = Graphics.FromHwnd(pnlChart.Handle);
			try
			{
				CrossHairReset(grfx);
				// Setting mouseX to -1 when doGraph is false leaves the crosshair undrawn.
				actualMouseX = this.mouseX =  (doGraph ? mouseX : -1);
				crossHairTime = toTime;
				crossHairValueRight = e.ValueRight;
				crossHairValueLeft = e.ValueLeft;
				CrossHairSet(grfx, false);
				// crossHairTime holds the incoming time only during CrossHairSet, then goes back
				// to MinDate.
				crossHairTime = Globals.MinDate;
			}
			finally
			{
				if (grfx != null)
					((IDisposable)grfx).Dispose();
			}
		}
		
		private void OnLicenseChanged(object sender, EventArgs e)
		{
			// Strategies can be opened only when Chart Trader is off, at least one account exists
			// and the license is not direct.
			strategiesMenuItem.Enabled = btnStrategies.Enabled =  !ChartTraderEnabled && Globals.Accounts.Count > 0 && !License.IsDirect;	
			
			// A direct license that is not a legacy one turns off Chart Trader support.
			if (License.IsDirect && !License.IsDirectLegacy)
				ChartTraderSupported = false;
		}
		
		/// <summary>
		/// Used to show performance results dependant on the menu item asking for these results
		/// </summary>
		private void OnStrategyPerformanceClick(object sender, EventArgs e)
		{
			// The menu item is the key for its strategy. With no mapped strategy (null), nothing
			// is shown.
			StrategyBase strategy = (StrategyBase)performanceDropDown2Strategy[sender];
			if (strategy == null) return;
			
			PerformanceForm.ShowMode cMode = PerformanceForm.ShowMode.HistoricalAndRealTime;
			
			// The item text picks the mode. Any text other than the two below shows historical and
			// real-time results together.
			if ((sender as ToolStripDropDownItem).Text == "Real-time")
				cMode = PerformanceForm.ShowMode.RealTime;
			else if ((sender as ToolStripDropDownItem).Text == "Historical")
				cMode = PerformanceForm.ShowMode.Historical;
			
			PerformanceForm.ShowNewForm(strategy, cMode, false);
		}
		
		/// <summary>
		/// Used to show performance results dependant on the menu item asking for these results
		/// </summary>
		private void OnStrategyPerformanceMenu(object sender, EventArgs e)
		{
			// Same as OnStrategyPerformanceClick, but for ToolStripMenuItem senders, with their
			// own lookup table.
			StrategyBase strategy = (StrategyBase)performanceMenuItem2Strategy[sender];
			if (strategy == null) return;
			
			PerformanceForm.ShowMode cMode = PerformanceForm.ShowMode.HistoricalAndRealTime;
			
			if ((sender as ToolStripMenuItem).Text == "Real-time")
				cMode = PerformanceForm.ShowMode.RealTime;
			else if ((sender as ToolStripMenuItem).Text == "Historical")
				cMode = PerformanceForm.ShowMode.Historical;
			
			PerformanceForm.ShowNewForm(strategy, cMode, false);
		}
	
		internal void OnToolBar(object sender, EventArgs e)
		{
			// Any pending Chart Trader cursor or selection is cleared before any toolbar action.
			chartTrader.ResetCursor();
			chartTrader.ResetSelected();
			string toolTip = (sender as ToolStripItem).Text;
		
			if (toolTip == "Chart trader")
			{
				Bars bars = GetPrimarySeries();
				// Chart Trader needs the primary series justified to the right. With no primary
				// series, the check is skipped.
				if (bars != null && bars.ScaleJustification != ScaleJustification.Right)
				{
					MessageBox.Show(chartTraderScaleErrorTxt, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				
				ChartTraderEnabled = !ChartTraderEnabled;
				// The button is set only when it differs, so setting Checked here does not start a
				// second toggle.
				if (btnChartTrader.Checked != ChartTraderEnabled)
					btnChartTrader.Checked = ChartTraderEnabled;
				Arrange();
			}
			else
			{
				// data box is toggled in chart windows, not individually per chart window
				if (toolTip == "Show Data Box")
					dataWindowMenuItem.Checked = !(btnDataBox.Checked);
				
				// pass eventargs to menu handler
				OnMenuItem(sender, e);
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		[Category("Window")]
		[Gui.Design.DisplayName("Show toolbar")]
		[Description("Displays the chart tool bar.")]
		[RefreshPropertiesAttribute(RefreshProperties.All)]
		public bool ToolBarEnabled
		{
			// The value is stored in chartData, so it lives with the chart's saved settings rather
			// than in this control.
			get { return chartData.ToolBarEnabled; }
			set
			{
				// Setting the same value again does nothing. When the running process is
				// devenv.exe, the Visual Studio designer host, the setter also returns early.
				if (ToolBarEnabled == value)
					return;
				
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
					return;
				
				chartData.ToolBarEnabled	= value;
				tsrTool.Visible				= value;
				// Showing or hiding the toolstrip changes the space left for the chart, so the
				// layout is recomputed.
				DoSizeChanged();
			}
		}
		
		/// <summary>
		/// Recalculate indicators on incoming Ticks
		/// </summary>
		private void UpdateIndicators(object action)
		{
			// Only one update runs at a time. A call that arrives while another is running returns
			// at once instead of waiting.
			lock (inUpdateIndicatorsLock)
			{
				if (inUpdateIndicators)
				{
					return;
				}
				
				inUpdateIndicators = true;
			}

			try
			{
				// update the indicators which support multi threading
				foreach (IndicatorBase indicator in Indicators)
					if (indicator.BarsArray[0] != null && indicator.BarsArray[0].Count > 0 && indicator.MultiThreadSupport)
						indicator.Update(indicator.BarsArray[0].Count - 1 - (indicator.CalculateOnBarClose ? 1 : 0));
		
				// enable manual indicator's update process after we have recalculated
				foreach (IndicatorBase indicator in Indicators)
					indicator.Enabled = true;
				
				// The flag is set before Arrange is invoked through Globals.SynchronizeInvoke,
				// which waits for Arrange to finish.
				updatingIndicators = 1;
				Globals.SynchronizeInvoke.Invoke(new MethodInvoker(Arrange),null);	
			}
			finally
			{
				// The finally block clears the flag even if an update throws, so later calls are
				// not blocked.
				inUpdateIndicators = false;
			}
		}
		
		#region PeriodSettings class
		/// <summary>
		/// Holds the period and the range of data requested for a chart
		/// </summary>
		public class PeriodSettings
		{
			internal Period				period;
			/// <summary>
			/// barsBack and daysBack stay -1 unless the constructor for that range type sets them.
			/// </summary>
			internal int				barsBack		= -1;
			internal int				daysBack		= -1;
			internal DateTime			lastDate		= DateTime.Now.Date;
			internal MarketDataType		marketDataType	= MarketDataType.Last;
			internal PeriodType			periodType		= PeriodType.Minute;
			internal int				periodValue		= 1;
			internal RangeType			rangeType		= RangeType.Days;
			internal DateTime			startDate		= Globals.MinDate;
			
			/// <summary>
			/// Custom date range
			/// </summary>
			internal PeriodSettings(Period period, PeriodType periodType, int periodValue, DateTime startDate, DateTime lastDate, MarketDataType marketDataType)
			{
				this.marketDataType	= marketDataType;
				rangeType			= RangeType.CustomRange;
				this.period			= period;
				this.periodType		= periodType;
				this.periodValue	= periodValue;
				this.startDate		= startDate;
				this.lastDate		= lastDate;
				// daysBack is the whole number of days between the two dates, rounded down. A
				// start 2.5 days before lastDate gives 2.
				daysBack			= (int) lastDate.Subtract(startDate).TotalDays;
				
				// Only the calendar dates are compared, so a start later on the same day as
				// lastDate is accepted.
				if (startDate.Date > lastDate.Date)
					throw new ApplicationException("startDate > lastDate");
			}
			
			/// <summary>
			/// Number of bars back from the last date
			/// </summary>
			internal PeriodSettings(Period period, PeriodType periodType, int periodValue, DateTime lastDate, int barsBack, MarketDataType marketDataType)
			{
				this.marketDataType	= marketDataType;
				rangeType			= RangeType.Bars;
				this.period			= period;
				this.periodType		= periodType;
				this.periodValue	= periodValue;
				this.lastDate		= lastDate;
				this.barsBack		= barsBack;
				// In the bar-count form, startDate equals lastDate, so the check below cannot
				// throw.
				startDate			= lastDate;
				
				if (startDate.Date > lastDate.Date)
					throw new ApplicationException("startDate > lastDate");
			}
			
			/// <summary>
			/// Number of days back from the last date
			/// </summary>
			internal PeriodSettings(Period period, PeriodType periodType, int periodValue, int daysBack, DateTime lastDate, MarketDataType marketDataType)
			{
				this.marketDataType	= marketDataType;
				rangeType			= RangeType.Days;
				this.period			= period;
				this.periodType		= periodType;
				this.periodValue	= periodValue;
				this.lastDate		= lastDate;
				// A negative daysBack puts startDate after lastDate, and the check below then
				// throws.
				startDate			= lastDate.AddDays(-daysBack);
				this.daysBack		= daysBack;
				
				if (startDate.Date > lastDate.Date)
					throw new ApplicationException("startDate > lastDate");
			}
		}
		#endregion
		
		#region DateLabelType enum
		internal enum DateLabelType
		{
			Empty,
			Year2,
			Year4,
			Year4_5,
			GridlineOnly,
			Intraday,
			Month3,
			Month3_2,
			Month3_3,
			Month3_6,
			Month1,
			Month1_3,
			None,
			Date,
			Day2_7,
			Day2,
		}
		#endregion
	}
}
