#region Using declarations
#define TRACE

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The chart control is the main visual control within VeltaLia.
	/// </summary>
	/// <seealso cref="VeltaLia.Cbi.Accounts"/>
	/// <seealso cref="VeltaLia.Cbi.Executions"/>
	/// <seealso cref="VeltaLia.Cbi.Instruments"/>
	/// <seealso cref="VeltaLia.Data.BarsPeriod"/>
	/// <seealso cref="VeltaLia.Data.BarsPeriodType"/>
	/// <seealso cref="VeltaLia.Data.Bars"/>
	/// <seealso cref="VeltaLia.Data.ColorSeries"/>
	/// <seealso cref="VeltaLia.Cbi.Connection"/>
	/// <seealso cref="VeltaLia.Data.Period"/>
	///	<seealso cref="VeltaLia.Cbi.Instrument"/>
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, VeltaLia.Data.IHotKeyProcessor
	{
		#region NinjaScript Properties on Plot Interface
		#region Color
		[Category("\tColor / Display")]
		[VeltaLia.Gui.Design.DisplayName("Action buttons color")]
		[Description("Back color to paint all action buttons.")]	
		public Color ActionColor
		{
			get { return chartData.ActionColor; }
			set
			{
				chartData.ActionColor = value;
				ctrChartTraderControl.btnClose.BackColor = value;
				ctrChartTraderControl.btnReverse.BackColor = value;
			}
		}
		#endregion
		#endregion

		internal void AddBars(BarsData newBarsData, bool splitAdjusted, bool dividendAdjusted, bool forceReloadFromProvider, string clientBarsRequestKey)
		{
			// The bars are fetched on a thread-pool thread so the UI isn't blocked. The state
			// array order here must match the casts in AddBarsInWorkerThread.
			ThreadPool.QueueUserWorkItem(new WaitCallback(AddBarsInWorkerThread), new object[] {newBarsData, splitAdjusted, dividendAdjusted, forceReloadFromProvider, clientBarsRequestKey});
		}

		private void AddBarsInWorkerThread(object state)
		{
			displayLoadingMessage = true;
			Arrange();

			BarsData	newBarsData             = (BarsData) ((object[]) state)[0];
			bool		splitAdjusted           = (bool) ((object[]) state)[1];
			bool		dividendAdjusted        = (bool) ((object[]) state)[2];
			bool		forceReloadFromProvider = (bool) ((object[]) state)[3];
			string		clientBarsRequestKey	= (string) ((object[]) state)[4];

			Bars	newBarSeries			= null;
			
			Instrument	instrument	= Cbi.Instrument.GetObject(newBarsData.Instrument);
			VeltaLia.Data.Session	session		= VeltaLia.Data.Bars.GetSession(instrument, newBarsData.SessionData);
			
			if (newBarsData.RangeType == RangeType.Bars)
				newBarSeries = VeltaLia.Data.Bars.GetBarsAgo(instrument, newBarsData.Period, newBarsData.BarsBack, newBarsData.To, session, splitAdjusted, dividendAdjusted, forceReloadFromProvider);
			else
				newBarSeries = VeltaLia.Data.Bars.GetBars(instrument, newBarsData.Period,
					newBarsData.RangeType == RangeType.Days ? 
					newBarsData.To.AddDays(-newBarsData.DaysBack) : 
					newBarsData.From, newBarsData.To, session, splitAdjusted, dividendAdjusted, forceReloadFromProvider, false);

			newBarSeries.barsData				= newBarsData;
			newBarSeries.clientBarsRequestKey	= clientBarsRequestKey;
			// Chart state is only changed on the main thread, reached through SynchronizeInvoke.
			Cbi.Globals.SynchronizeInvoke.Invoke(new Cbi.Connection.WorkerArgs1(this.AddBarsInMainThread), new object[] {newBarSeries});
		}
		
		internal void AddBarsInWorkerThreadBarsData(object state)
		{
			Bars	oldBarSeriesWithSameInstrument	= (Bars)((object[])state)[0];
			Bars 	newBarSeries					= null;
			BarsData	newBarsData					= (BarsData)((object[])state)[1];
			Instrument	instrument					= VeltaLia.Data.ExternalAdapter.GetInstrument(newBarsData.Instrument);
			Trace.Assert(instrument != null, "no valid instrument: '" + newBarsData.InstrumentFullName + "'");
			
			VeltaLia.Data.Session session = null;

			// An empty or UseInstrumentSettings session value uses the instrument's session. A
			// named template that no longer exists also falls back to it, after an error is
			// logged.
			if(newBarsData.SessionData.Length != 0 && newBarsData.SessionData != VeltaLia.Data.Session.UseInstrumentSettings)
			{
				session	= VeltaLia.Data.Session.String2Session(newBarsData.SessionData);
				if (session == null)
				{
					// session template no longer exists: fall back to the instrument settings
					LogEventArgs.ProcessEventArgs(new LogEventArgs( "A chart of '" + instrument.FullName + "' references the '" + newBarsData.SessionData + "' session template which no longer exists. VeltaLia will use the session template defined for this instrument instead.", LogLevel.Error));
					session	= instrument.MasterInstrument.Session;
				}
			}
			else
				session	= instrument.MasterInstrument.Session;

			displayLoadingMessage = true;
			Arrange();

			if (newBarsData.RangeType == RangeType.Bars)
				newBarSeries = VeltaLia.Data.Bars.GetBarsAgo(instrument, newBarsData.Period, newBarsData.BarsBack, newBarsData.To, session, VeltaLia.Data.Bars.SplitAdjust, VeltaLia.Data.Bars.DividendAdjust, false);
			else
				newBarSeries = VeltaLia.Data.Bars.GetBars(instrument, newBarsData.Period, newBarsData.RangeType != RangeType.CustomRange ? newBarsData.To.AddDays(-newBarsData.DaysBack) : 
					newBarsData.From, newBarsData.To, session, VeltaLia.Data.Bars.SplitAdjust, VeltaLia.Data.Bars.DividendAdjust);

			// A load made for an older link generation is dropped. Its bars are disposed and it
			// still counts down pendingBarsToLoad, so the loading message clears once the last
			// pending load finishes.
			if (newBarsData.generation > 0 && Parent is ChartForm && newBarsData.generation < (Parent as ChartForm).LinkButton.Generation)
			{
				newBarSeries.Dispose();
				if (--pendingBarsToLoad == 0)
					displayLoadingMessage = false;
				return;
			}
			
			// A replaced series keeps the position of the series it replaces.
			if (oldBarSeriesWithSameInstrument != null)
				newBarsData.barSeriesPosition = oldBarSeriesWithSameInstrument.BarsData.barSeriesPosition;
			newBarSeries.barsData = newBarsData;
			Cbi.Globals.SynchronizeInvoke.Invoke(new Cbi.Connection.WorkerArgs3(ReplaceBarsInMainThread), new object[] {oldBarSeriesWithSameInstrument, newBarSeries, newBarsData});
		}

		internal void AddBarsInMainThread(object state1)
		{
			if (disposed)
				return;

			barsMinPeriod = null;
			saveBarWidthArray.Clear();
			zoomSaveList.Clear();

			Bars barsToAdd = (Bars) state1;
			int panelIdx = barsToAdd.barsData.Panel;
			bool isVisible = Enabled;
			barsToAdd.ScaleJustification = barsToAdd.barsData.ScaleJustification;
			barsToAdd.Bar += new BarUpdateEventHandler(OnBar);

			while (Panels.Length <= panelIdx)
				AddPanel(false, null);

			if (barsToAdd.barsData.IsPrimarySeries)
			{
				btnPeriod.Text = barsToAdd.Period.ToString();

				//set up the instrument
				btnInstrument.Text = barsToAdd.Instrument.FullName;
			}
			
			CurrentBar = -1;
			CurrentTime = Cbi.Globals.MinDate;

			// temporarily disable painting the chart while trying to find CurrentX, CurrentY
			Enabled = false;

			// The arrays are replaced with larger copies rather than changed in place, so code
			// holding the old array keeps a consistent snapshot.
			Bars[] tmpseriesArray = new Bars[BarsArray.Length + 1];
			BarsArray.CopyTo(tmpseriesArray, 0);
			tmpseriesArray[tmpseriesArray.Length - 1] = barsToAdd;
			BarsArray = tmpseriesArray;

			// add this to the new panel array
			tmpseriesArray = new Bars[panels[panelIdx].barsArray.Length + 1];
			panels[panelIdx].barsArray.CopyTo(tmpseriesArray, 0);
			tmpseriesArray[tmpseriesArray.Length - 1] = barsToAdd;
			panels[panelIdx].barsArray = tmpseriesArray;
			SortBarsArray();

			barsToAdd.barsData.Instrument = barsToAdd.Instrument.ToString();
			barsToAdd.barsData.Period = barsToAdd.Period;
			barsToAdd.barsData.Panel = panelIdx;

			barsArrayInstruments = null;

			if (BarsArray.Length > 1 && allowPanelHeighRecalculate)
				ReadjustPanelHeightRatios(false, null);

			doRefreshDrawingOrder = true;

			saveBarsCount = 0;
			saveBarsMaxTime = Cbi.Globals.MinDate;

			// With one equidistant series the last bar is placed by index. Otherwise it is placed
			// by the latest end time across all series, and series without bars are skipped. If no
			// series has bars, LastBarTimePainted is left unchanged.
			if (BarsArray.Length == 1 && EquidistantBars)
				LastBarPainted = barsToAdd.Count - 1;
			else
			{
				DateTime	maxTime	= Cbi.Globals.MinDate;
				
				// we need the maximum time of all bar series
				foreach (Bars bs in BarsArray)
				{
					if (bs.Count > 0)
						maxTime = new DateTime(Math.Max(maxTime.Ticks, bs.GetTimeEnd(bs.Count - 1).Ticks));
				}
				
				if (maxTime != Cbi.Globals.MinDate)
					LastBarTimePainted = maxTime;
			}

			if (barsToAdd.barsData.IsPrimarySeries)
				chartTrader.Instrument = barsToAdd.Instrument;

			// reset width since the bar series has changed
			saveYAxisOffsetRight = 0;
			saveYAxisOffsetLeft = 0;

			// Assigning the font to itself makes the control lay out again with the Y-axis offsets
			// that were just reset to zero.
			this.Font = this.Font;

			// Scales reset to automatic only when no series count was recorded before the load, or
			// when the chart holds no more series than that count.
			if (!omitScaleReset)
			{
				if (barSeriesOnChartBeforeLoad <= 0 || BarsArray.Length <= barSeriesOnChartBeforeLoad)
					ResetAllPanelsScalingToAutomatic();
			}
			
			// Colour series are bound to the series added most recently, so with several series
			// they follow the last one loaded.
			candleOutlineColorSeries.Bars = barsToAdd;
			barColorSeries.Bars = barsToAdd;
			
			foreach(IndicatorBase indicator in indicators)
			{
				if (indicator.BackColorSeries != null)
					indicator.BackColorSeries.Bars = barsToAdd;
				if (indicator.BackColorAllSeries != null)
					indicator.BackColorAllSeries.Bars = barsToAdd;
				if (indicator.BarColorSeries != null)
					indicator.BarColorSeries.Bars = barsToAdd;
				if (indicator.CandleOutlineColorSeries != null)
					indicator.CandleOutlineColorSeries.Bars = barsToAdd;
			}
			
			foreach(StrategyBase strategy in Strategies)
			{
				if (strategy.BackColorSeries != null)
					strategy.BackColorSeries.Bars = barsToAdd;
				if (strategy.BackColorAllSeries != null)
					strategy.BackColorAllSeries.Bars = barsToAdd;
				if (strategy.BarColorSeries != null)
					strategy.BarColorSeries.Bars = barsToAdd;
				if (strategy.CandleOutlineColorSeries != null)
					strategy.CandleOutlineColorSeries.Bars = barsToAdd;
			}

			// remove the mouse selection as when new bar data is loaded the chart object may refer to an invalid index.
			selectedObject = null;

			// add bar series to the chart collections for painting
			ChartSeriesContainer tempContainer = new ChartSeriesContainer();
			tempContainer.barsArray = barsToAdd;

			if (barsToReloadZOrder.Count > 0)
			{ // date series reloading - preserve the ZOrder if space permits
				tempContainer.ZOrder = (int)barsToReloadZOrder[0];
				barsToReloadZOrder.RemoveAt(0);
			}
			else if (tempContainer.ZOrder == 0)
				tempContainer.ZOrder = GetNewZOrder((int)ZOrdersDefaults.BarSeries);

			tempContainer.Panel = barsToAdd.Panel;

			lock (chartObjects)
				chartObjects.Add(tempContainer);

			// reattach possible chart objects
			// ----------------------------------------------
			ArrayList removeChartObjects = new ArrayList();
			// Executions for this instrument are collected first and removed in a second pass,
			// because removing them while enumerating ChartObjects would invalidate the
			// enumerator. They are recreated for the new series later.
			lock (ChartObjects)
			{
				foreach(ChartObject chartObject in ChartObjects)
					if (chartObject is ChartExecution && ((ChartExecution)chartObject).Execution.Instrument.IsEqual(barsToAdd.Instrument))
						removeChartObjects.Add(chartObject);
			}
			lock (ChartObjects)
				foreach (ChartObject chartObject in removeChartObjects)
				{
					// remove all the trade objects if the series, so they can be recreated properly for this series later
					sortedChartObjectsForDrawing.Remove(chartObject);
					ChartObjects.Remove(chartObject);
					chartObject.Dispose();
				}
			commonSession.Reset();
			CalculateBasketTimeSpan();

			ReattachChartObjects(barsToAdd);

			// rebuild the chart object collection in its current order
			ArrayList oldOrder = new ArrayList();
			
			lock (chartObjects)
			{
				foreach (ChartObject newOrder in chartObjects)
					oldOrder.Add(newOrder);
				chartObjects.Clear();
				
				foreach (ChartObject chartObject in oldOrder)
					chartObjects.Add(chartObject);
			}
			
			// this needs to be delayed until all bar series properties has been modified in order to the the intraday/interday event firing properly
			if (pendingBarsToLoad > 0)
				pendingBarsToLoad--;
			
			if (pendingBarsToLoad == 0)
			{
				barSeriesOnChartBeforeLoad = 0;
				omitScaleReset = false;
				allowPanelHeighRecalculate = true;

				if (chartTemplateToApplyDelayed != string.Empty)
				{
					ApplyChartTemplate(chartTemplateToApplyDelayed, false);
					chartTemplateToApplyDelayed = string.Empty;
				}
				
				if (!applyOnRestoreWhenComplete)
					ApplyIndicatorsStrategies();
			
				displayLoadingMessage = false;

				if (EquidistantBars && CurrentBar < 0)
					CurrentBar = GetBar(actualMouseX);
				else if (!EquidistantBars && CurrentTime == Cbi.Globals.MinDate)
					CurrentTime = GetTimeByX(actualMouseX);

				InitDataBox();

				if (chartBarsDlg != null)
					chartBarsDlg.InitBarSeriesListBox();
				
				NetTimePainted = TimeSpan.Zero;
			}
			// The second argument is true only for the last series of a batch, so object positions
			// are rebuilt once the whole chart is loaded and not on every intermediate call.
			ReaddChartObjects(barsToAdd, pendingBarsToLoad == 0); // only attempt reconstruction of the object positions when the chart is loaded and it gets called several times!

			if (LoadExecutions && Strategies.Length == 0)//don't run this if we're trading a strategy: don't want to re-init all the executions
				LoadExecutionsByAccount(ChartTraderEnabled ? ctrChartTraderControl.Account	 : null, barsToAdd.Instrument);

			// do this to make the crosshairs paint at the correct x and y position
			ResetIndicatorPanelCache();
			ResetAllPanelsLogScaleCache();
			saveBarSpaceInternXAxis = -1;

			if (pendingBarsToLoad == 0)
			{
				Bars primary = GetPrimarySeries();
				if (primary != null)
					ctrChartTraderControl.Instrument = primary.Instrument;
				chartTrader.ResetDisplay();
			}

			Enabled = isVisible;
			if (Enabled)
			{
				InitDataBox();
				Arrange();
			}

			barsReloadInProgress = false;
		}

		internal void Add(ExecutionCollection executions)
		{
			if (BarsArray.Length == 0)
				return;
			
			int	barsAgo = 0;

			lock (chartObjects)
			{
				foreach (Execution execution in executions)
				{
					Bars barsToAddTo = null;
					foreach (Bars Series in BarsArray)
						if (execution.Instrument.FullName == Series.Instrument.FullName)
						{
							barsToAddTo = Series;
							break;
						}
	
					if (barsToAddTo == null)
						continue;
                    
					// find next execution in the past
					while (barsAgo < barsToAddTo.Count - 1 && (execution.Time.AddMilliseconds(-1) <= barsToAddTo.GetTimeEnd(barsAgo)))
						barsAgo++;
	
					// The loop stops at Count - 1, so this only matters when the series has no
					// bars and barsAgo stays at zero.
					if (barsAgo == barsToAddTo.Count)
						barsAgo--;
					
					int barIdx = barsToAddTo.GetBar(execution.Time);
					// a series without bars yet has no place for the execution
					if (barIdx < 0)
						continue;
					
					ChartExecution ce = new ChartExecution(execution, barIdx);
					ce.Panel = barsToAddTo.Panel;
					ce.ScaleJustification = barsToAddTo.ScaleJustification;
					ce.globalObjectBarSeries = barsToAddTo;

					chartObjects.Add(ce);

					// insert the execution item by replacing its basket entry with a new one using the new execution list
					int idx = GetFirstBasketIdx(barsToAddTo.GetTime(barIdx));
					// The basket list may have fewer entries than idx when baskets haven't been
					// built yet; the text update is skipped in that case.
					if (chartObjectBaskets.Count > idx)
						lock (chartObjectBaskets)
							ChartExecution.UpdateTextOnSameBar(((System.Collections.ArrayList)chartObjectBaskets[idx]), barsToAddTo, barIdx);
				}
			}

			Arrange();
		}

		/// <summary>
		/// This API method is used to add an indicator instance to the chart.
		/// </summary>
		/// <param name="indicatorTemplate">The indicator instance to add to the chart. The instance first gets cloned so that
		/// future modifications to the indicator instance do not impact the indicator already drawn on the chart.</param>
		/// <seealso cref="VeltaLia.Indicator.IndicatorBase"/>
		/// <seealso cref="VeltaLia.Indicator.Indicator"/> 
		public void Add(IndicatorBase indicatorTemplate)
		{
			// The template is cloned, so later changes to the caller's instance don't affect the
			// indicator on the chart.
			IndicatorBase indicator = (IndicatorBase) indicatorTemplate.Clone();
			if (indicator == null)
				return;
			
			if (BarsArray.Length > 0)
			{
				indicator.Input = BarsArray[0];
				indicator.chartBarsSeriesIdx = 0;
			}
			indicator.ChartControl = this;
			
			AddNow(indicator);
		}

		// called after the primary series has been changed. Chart must have already at least one BarSeries
		internal void AddGlobalChartObjects()
		{
			maxAutoTag = -1;
			
			foreach (Bars bs in BarsArray)
			{
				ChartObjectCollection list = GetGlobalChartObjects(bs.Instrument.FullName);

				foreach (ChartObject o in list)
				{
					DateTime temp = o.MaxTime;
					// Global objects that end before the earliest bar time on the chart are
					// skipped.
					if (temp < commonSession.BarsMinTime)
						continue;

					o.LastSeen = DateTime.Now;
					
					ChartObject cdObject = null;
					lock (chartObjects)
						foreach (ChartObject chartObject in chartObjects)
						{
							if (chartObject.globalObject != null && chartObject.globalObject == o && chartObject.globalObjectBarSeries == bs)
							{
								cdObject = chartObject;
								break;
							}
						}
						
					// The outcome depends on ShowGlobalDrawObjects. If it is on and there is no
					// copy, a copy is made. If it is on and a copy exists, that copy moves to the
					// series panel. If it is off, any existing copy is removed.
					if (bs.BarsData.ShowGlobalDrawObjects && cdObject == null)
					{
						ChartObject copy = (ChartObject)o.Clone();
						o.CopyGlobalPropertiesTo(copy);

						copy.globalObject = o;
						copy.globalObjectBarSeries = bs;
					
						copy.UpdateBarTime(this, bs);
						copy.Panel = bs.Panel;
						copy.ZOrder = GetNewZOrder((int)ZOrdersDefaults.DrawObjects);
						// Copies get an automatic tag starting with "@". maxAutoTag is reset to -1
						// at the start of this method before any new tags are issued.
						copy.Tag = "@" + GetNewAutoTag();

						lock (chartObjects)
							chartObjects.Add(copy);
					}
					else if (bs.BarsData.ShowGlobalDrawObjects)
						cdObject.Panel = bs.Panel;
					else if (!bs.BarsData.ShowGlobalDrawObjects && cdObject != null)
						lock (chartObjects)
							chartObjects.Remove(cdObject);
						
				}
			}
			
			SaveGlobalChartObjects();
		}

		internal void AddNow(IndicatorBase indicator)
		{
			indicator.ChartControl = this;
			indicator.Enabled = false;
			indicator.SetUp();
			if (BarsArray.Length > 0)
				indicator.BarsArray = BarsArray;
			indicator.ChartControl = this;
			
			IndicatorBase[] tmpIndicators = new IndicatorBase[indicators.Length + 1];
			indicators.CopyTo(tmpIndicators, 0);
			tmpIndicators[tmpIndicators.Length - 1] = indicator;
			indicators = tmpIndicators;

			// find panel			

			while (Panels.Length <= GetPanelIdx(indicator))
				AddPanel(false, null);
			
			int panelIdx = GetPanelIdx(indicator);
			// add to the new panel array
			tmpIndicators = new IndicatorBase[panels[panelIdx].indicators.Length + 1];
			panels[panelIdx].indicators.CopyTo(tmpIndicators, 0);
			tmpIndicators[tmpIndicators.Length - 1] = indicator;
			panels[panelIdx].indicators = tmpIndicators;
			panels[panelIdx].UpdateHeaders();

			foreach (ChartPanel panel in Panels)
			{
				// An indicator can only turn off session breaks and grid lines on its panel; it
				// never turns them back on.
				if (GetPanelIdx(indicator) == panel.panel && !indicator.SessionBreakLines)
					panel.sessionBreakLines = false;
				if (GetPanelIdx(indicator) == panel.panel && !indicator.HorizontalGridLines)
					panel.horizontalGridLines = false;
				if (GetPanelIdx(indicator) == panel.panel && !indicator.VerticalGridLines)
					panel.verticalGridLines = false;
			}

            ChartSeriesContainer tempContainer;
			tempContainer = new ChartSeriesContainer();
			tempContainer.indicator = indicator;
			tempContainer.ZOrder = indicator.ZOrder == 0 ? GetNewZOrder((int)ZOrdersDefaults.Indicator) : indicator.ZOrder;

			lock (chartObjects)
				chartObjects.Add(tempContainer);
			
			// Setting this to -1 marks that no indicator has been updated yet during setup.
			updatingIndicators = -1; // used to indicator updates during indicator set up - eg. 0 == IndA, 5 = IndE. 
			// The sorted colour series caches are cleared so they are rebuilt with the new
			// indicator included.
			foreach (ChartPanel panel in Panels)
				panel.sortedBackColorSeries.Clear();
			foreach (Bars barSeries in BarsArray)
				barSeries.sortedBarColorSeries.Clear();
			
			ResetIndicatorPanelCache();
			
			if (Enabled)
			{
				InitDataBox();
				Arrange();
			}
		}

		/// <summary>
		/// Adds a strategy to the chart.
		/// </summary>
		/// <param name="strategyTemplate">The strategy instance to add to the chart. A new instance of the strategy will first be created before adding it to the chart (through the new-generation method)</param>
		/// <seealso cref="VeltaLia.Strategy.StrategyBase"/>
		/// <seealso cref="VeltaLia.Strategy.Strategy"/>
		public void Add(StrategyBase strategyTemplate)
		{
			StrategyBase strategy = null;
			Account account = Cbi.Globals.Accounts.FindByName(strategyTemplate.Account.Name);
			// If the account can't be found, the strategy is disabled, which makes it run as a
			// backtest.
			if (account == null)
				strategyTemplate.Enabled = false; //Force backtest

			if (strategyTemplate.Enabled)
			{
				Bars barSeries = GetPrimarySeries();
				if (barSeries == null)
					return; // perhaps no bars, or we're just optimizing a single strategy

				//use the chart's default session template
				strategyTemplate.SessionData = barSeries.barsData.SessionData;
					
				strategy = (StrategyBase) strategyTemplate.Clone();
				if (strategy == null)
					return;

				// Executions loaded for the account are removed when the first strategy is added,
				// so they aren't shown alongside the strategy's own trades.
				if (Strategies.Length == 0)
					RemoveExecutionsByAccount(null);

				strategy.Account = account;
				strategy.chartControl = this;
				strategy.ZOrder = GetNewZOrder((int)ZOrdersDefaults.Indicator);
				strategy.SetBarsPeriodInstrument(strategyTemplate.BarsPeriods[0], strategyTemplate.Instruments[0]);

				strategy.NewGeneration(strategyTemplate);
				strategy.StrategyData.Recover(account, new StrategyCollection());
				
				if (BarsArray.Length > 0 && barSeries != null)
				{
					// set the input arrays for this strategy (primary and secondary)
					strategy.SetInput(BarsArray);
					// Indicators on the strategy's primary panel are added only when
					// ForceMaximumBarsLookBack256 is off. Overlays go on that panel unless the
					// user set the panel.
					if (!strategy.ForceMaximumBarsLookBack256)
					{	// this will cause a crush at startup for indicators that do not have a proper set-up
						int panelIdx = strategy.BarsArray[0].Panel;
						foreach (IndicatorBase indicator in strategy.Indicators)
						{
							indicator.Strategy = strategy;
							
							if (!indicator.isPanelSetFromUser)
							{
								if (indicator.Overlay)
									indicator.Panel = panelIdx;
								else
									strategy.RecalculateNonOverlayIndicatorPanel(indicator, strategy.Indicators);
							}
							AddNow(indicator);
						}
					}

					if (strategy.Account.Name == Connection.BacktestAccountName) {
						strategy.RunBackTest();
					}

					else
					{
						strategy.Account = Cbi.Globals.Accounts.FindByName(strategy.Account.Name);
						Trace.Assert(strategy.Account.Connection != null, "account='"+strategy.Account+"'");
						strategy.Running = true;
					}

					Add(strategy.Performance.AllTrades, strategy.Instruments.Length == 1);
					
					if (StrategyBase.statusChanged != null)
						StrategyBase.statusChanged(this, new StatusChangedEventArgs(strategy, StatusChange.Loaded));
				}
				else
				{   // this we handle when streaming real-time data data comes, here we only set up the strategy, no indicator support
					strategy.SetUp();
					foreach (IndicatorBase indicator in strategy.Indicators)
					{	// set all indicators to default and it will be updated as soon as data will be available on the chart
						indicator.Strategy = strategy;
						AddNow(indicator);
					}
				}
			}
			else
			{	// Disabled strategies require different handling since they cannot produce senseful calculations on their own. Isolate their handling on startup.
				strategy = (StrategyBase)strategyTemplate.Clone();
				if (strategy == null)
					return;

				if (Strategies.Length == 0)
					RemoveExecutionsByAccount(null);
				
				strategy.chartControl = this;
				strategy.NewGeneration(strategyTemplate);
				strategy.SetBarsPeriodInstrument(strategyTemplate.BarsPeriods[0], strategyTemplate.Instruments[0]);
				
				Bars barSeries = GetPrimarySeries();
				if (BarsArray.Length > 0 && barSeries != null && StrategyBase.statusChanged != null)
					StrategyBase.statusChanged(this, new StatusChangedEventArgs(strategy, StatusChange.Loaded));
			}

			// Chart trading is turned off once any strategy is on the chart.
			ChartTraderEnabled = false;
			ChartTraderSupported = false;
			
			StrategyBase[] tmpStrategies = new StrategyBase[Strategies.Length + 1];
			Strategies.CopyTo(tmpStrategies, 0);
			tmpStrategies[tmpStrategies.Length - 1] = strategy;
			Strategies = tmpStrategies;

			for (int i = 0; i < Panels.Length; i++)
				Panels[i].UpdateHeaders();
			
			ResetIndicatorPanelCache();

			doRefreshDrawingOrder = true;
			
			if (Enabled)
				Arrange();
		}		
	}
}
