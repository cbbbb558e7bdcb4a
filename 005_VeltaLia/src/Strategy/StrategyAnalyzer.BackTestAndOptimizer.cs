/*
 * Fills a results-grid row with one strategy's trade statistics, in the unit picked in cbxUnit,
 * and runs the backtests and optimizations whose strategies those rows show. RunBackTest puts the
 * selected instruments in a shared queue that worker threads drain. Each worker clones the
 * strategy for one instrument and records the clone in strategy.Strategies and
 * instrumentStrategies, while the UI thread pumps messages until a shared pending-worker counter
 * reaches zero. RunOptimizer gives one clone per instrument to a cloned optimization method and
 * collects its results into optimizerStrategies and instrumentStrategies. Both runs then add a
 * total strategy, end the progress display and call Display.
 */
#region Using declarations
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinEditors;
using VeltaLia.Cbi;
using VeltaLia.Indicator;
using VeltaLia.Gui.Chart;
using VeltaLia.Data;
using VeltaLia.Gui.Grid;
using VeltaLia.Gui;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Summary description for StrategyAnalyzer.
	/// </summary>
	public partial class StrategyAnalyzer : System.Windows.Forms.Form, IWorkspacePersistance, IMessageFilter, IHotKeyProcessor, IPerformanceUnitProvider
	{
		/// <summary>
		/// Writes the report columns for one strategy into the given grid row, then colours the
		/// sign-sensitive cells. The column order here must match the grid's column layout. The
		/// grids differ in layout: grdInstruments has no date columns, and grdWalkForward shifts
		/// its start date.
		/// </summary>
		private void Populate(NTGrid2 grid, int row, StrategyBase strategy)
		{
			// With no unit selected the row is left untouched, because the unit-specific values
			// below cannot be chosen.
			if (cbxUnit.SelectedItem == null) return;

			// These locals hold the unit-dependent figures. They stay 0 if the selected unit
			// matches none of the three branches below.
			double avgEtd = 0;
			double avgLosingTradeProfit = 0;
			double avgMae = 0;
			double avgMfe = 0;
			double avgProfit = 0;
			double avgWinningTradeProfit = 0;
			double cumProfit = 0;
			double drawdown = 0;
			double losingTradeLargestLoser = 0;
			double winningTradeLargestWinner = 0;
			double profitPerMonth = 0;

			// Winners and losers each come from their own sub-collection's TradesPerformance, so
			// their averages and extremes cover only those trades.
			TradeCollection trades = strategy.Performance.AllTrades;
			TradesPerformance tradesPerformance = trades.TradesPerformance;

			// Each branch reads the same eleven figures from the Currency, Percent or Points view
			// of the performance objects. Only one branch runs.
			if ((PerformanceUnit)cbxUnit.SelectedItem == VeltaLia.Strategy.PerformanceUnit.Currency)
			{
				avgEtd = trades.TradesPerformance.Currency.AvgEtd;
				avgLosingTradeProfit = trades.LosingTrades.TradesPerformance.Currency.AvgProfit;
				avgMae = trades.TradesPerformance.Currency.AvgMae;
				avgMfe = trades.TradesPerformance.Currency.AvgMfe;
				avgProfit = trades.TradesPerformance.Currency.AvgProfit;
				avgWinningTradeProfit = trades.WinningTrades.TradesPerformance.Currency.AvgProfit;
				cumProfit = tradesPerformance.Currency.CumProfit;
				drawdown = tradesPerformance.Currency.DrawDown;
				losingTradeLargestLoser = trades.LosingTrades.TradesPerformance.Currency.LargestLoser;
				winningTradeLargestWinner = trades.WinningTrades.TradesPerformance.Currency.LargestWinner;
				profitPerMonth = tradesPerformance.Currency.ProfitPerMonth;
			}
			else if ((PerformanceUnit)cbxUnit.SelectedItem == VeltaLia.Strategy.PerformanceUnit.Percent)
			{
				avgEtd = trades.TradesPerformance.Percent.AvgEtd;
				avgLosingTradeProfit = trades.LosingTrades.TradesPerformance.Percent.AvgProfit;
				avgMae = trades.TradesPerformance.Percent.AvgMae;
				avgMfe = trades.TradesPerformance.Percent.AvgMfe;
				avgProfit = trades.TradesPerformance.Percent.AvgProfit;
				avgWinningTradeProfit = trades.WinningTrades.TradesPerformance.Percent.AvgProfit;
				cumProfit = tradesPerformance.Percent.CumProfit;
				drawdown = tradesPerformance.Percent.DrawDown;
				losingTradeLargestLoser = trades.LosingTrades.TradesPerformance.Percent.LargestLoser;
				winningTradeLargestWinner = trades.WinningTrades.TradesPerformance.Percent.LargestWinner;
				profitPerMonth = tradesPerformance.Percent.ProfitPerMonth;
			}
			else if ((PerformanceUnit)cbxUnit.SelectedItem == VeltaLia.Strategy.PerformanceUnit.Points)
			{
				avgEtd = trades.TradesPerformance.Points.AvgEtd;
				avgLosingTradeProfit = trades.LosingTrades.TradesPerformance.Points.AvgProfit;
				avgMae = trades.TradesPerformance.Points.AvgMae;
				avgMfe = trades.TradesPerformance.Points.AvgMfe;
				avgProfit = trades.TradesPerformance.Points.AvgProfit;
				avgWinningTradeProfit = trades.WinningTrades.TradesPerformance.Points.AvgProfit;
				cumProfit = tradesPerformance.Points.CumProfit;
				drawdown = tradesPerformance.Points.DrawDown;
				losingTradeLargestLoser = trades.LosingTrades.TradesPerformance.Points.LargestLoser;
				winningTradeLargestWinner = trades.WinningTrades.TradesPerformance.Points.LargestWinner;
				profitPerMonth = tradesPerformance.Points.ProfitPerMonth;
			}

			// fieldUsed is the running column index. Each write below takes the next column, so
			// inserting or removing a write shifts every later column.
			int fieldUsed = 0;

			// performance values
			grid.Rows[row].Cells[fieldUsed++].Value = GetInstrumentNames(strategy);
			grid.Rows[row].Cells[fieldUsed++].Value = Math.Round(strategy.PerformanceValue, 2);
			grid.Rows[row].Cells[fieldUsed++].Value = strategy.DisplayParameters;
			// grdInstruments rows carry no from/to columns, so later columns start two positions
			// earlier there.
			if (grid != grdInstruments)
			{	
				// In the walk-forward grid the shown start moves forward by OptimizationPeriod
				// days. For example, a 30-day optimization period shows a start 30 days after
				// BackTestFrom. Other grids show BackTestFrom unchanged.
				grid.Rows[row].Cells[fieldUsed++].Value = strategy.BackTestFrom.AddDays(grid == grdWalkForward ? strategy.OptimizationPeriod : 0);
				grid.Rows[row].Cells[fieldUsed++].Value = strategy.BackTestTo;
			}

			// report
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.GrossProfit + tradesPerformance.GrossLoss;
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.GrossProfit;
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.GrossLoss;
			grid.Rows[row].Cells[fieldUsed++].Value = trades.TradesPerformance.ProfitFactor;
			grid.Rows[row].Cells[fieldUsed++].Value = cumProfit;						
			grid.Rows[row].Cells[fieldUsed++].Value = drawdown;			
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.SharpeRatio;
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.Commission;
			grid.Rows[row].Cells[fieldUsed++].Value = trades.TradesCount;
			// Share of winning trades, for example 7 winners of 10 trades gives 0.7. Math.Max
			// makes zero trades give 0/1 = 0 instead of dividing by zero.
			grid.Rows[row].Cells[fieldUsed++].Value = (double)trades.WinningTrades.TradesCount / (double)Math.Max(1, trades.TradesCount);
			grid.Rows[row].Cells[fieldUsed++].Value = trades.WinningTrades.TradesCount;
			grid.Rows[row].Cells[fieldUsed++].Value = trades.LosingTrades.TradesCount;
			grid.Rows[row].Cells[fieldUsed++].Value = avgProfit;
			grid.Rows[row].Cells[fieldUsed++].Value = avgWinningTradeProfit;
			grid.Rows[row].Cells[fieldUsed++].Value = avgLosingTradeProfit;
			// Ratio of average winner to average loser, taken from the Currency figures whatever
			// unit is selected. A zero loser average is replaced by 1, so the cell then shows the
			// winners' average itself.
			grid.Rows[row].Cells[fieldUsed++].Value = Math.Abs(trades.WinningTrades.TradesPerformance.Currency.AvgProfit / (trades.LosingTrades.TradesPerformance.Currency.AvgProfit == 0 ? 1 : trades.LosingTrades.TradesPerformance.Currency.AvgProfit));
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.MaxConsecWinner;
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.MaxConsecLoser;
			grid.Rows[row].Cells[fieldUsed++].Value = winningTradeLargestWinner;
			grid.Rows[row].Cells[fieldUsed++].Value = losingTradeLargestLoser;
			// Trades per day over the span from the first to the last trade date. For example, 30
			// trades over 10 days gives 3. Spans under one day are divided by 1, so the value
			// equals the trade count.
			grid.Rows[row].Cells[fieldUsed++].Value = trades.TradesCount / Math.Max(1, trades.TradesPerformance.MaxDate.Subtract(trades.TradesPerformance.MinDate).TotalDays);
            // Shown as text: durations of at most one day are given in minutes, and longer ones in
            // days. For example, 0.5 days becomes "720.0 min" and 2.25 days becomes "2.25 days".
            grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.AvgTradeDuration.TotalDays <= 1 ? VeltaLia.Gui.Globals.FormatDouble(tradesPerformance.AvgTradeDuration.TotalDays * 24 * 60, "0.0") + " min" : VeltaLia.Gui.Globals.FormatDouble(tradesPerformance.AvgTradeDuration.TotalDays, "0.00") + " days";
			grid.Rows[row].Cells[fieldUsed++].Value = profitPerMonth;
			grid.Rows[row].Cells[fieldUsed++].Value = tradesPerformance.MaxTime2Recover.TotalDays;
			grid.Rows[row].Cells[fieldUsed++].Value = avgMae;
			grid.Rows[row].Cells[fieldUsed++].Value = avgMfe;
			grid.Rows[row].Cells[fieldUsed++].Value = avgEtd;

			// set ForeColor according to unit
			fieldUsed = 3;
			// Colouring restarts at the first report column: 3, or 5 when the date columns are
			// present. The skips below jump over columns that are never coloured, so they must
			// stay in step with the value writes above.
			if (grid != grdInstruments)
				fieldUsed += 2;
            
            // Red marks a negative value and black marks zero or above. This cell is net profit,
            // the sum of gross profit and gross loss.
            grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.GrossProfit + tradesPerformance.GrossLoss >= 0) ? Color.Black : Color.Red;
			grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.GrossProfit >= 0) ? Color.Black : Color.Red;
			grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.GrossLoss >= 0) ? Color.Black : Color.Red;			
			grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.ProfitFactor >= 0) ? Color.Black : Color.Red;
			// The cumulative-profit and drawdown colours test the Percent figures for every unit.
			grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.Percent.CumProfit >= 0) ? Color.Black : Color.Red;			
			grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.Percent.DrawDown >= 0) ? Color.Black : Color.Red;
			grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.SharpeRatio >= 0) ? Color.Black : Color.Red;
			// Skips commission, trade count, percent profitable, winner count and loser count.
			fieldUsed += 5;

			// The colour for the average and extreme cells is tested against the same unit whose
			// values were written. The three branches differ only in which view they read.
			if ((PerformanceUnit)cbxUnit.SelectedItem == VeltaLia.Strategy.PerformanceUnit.Currency)
			{
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Currency.AvgProfit >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.WinningTrades.TradesPerformance.Currency.AvgProfit >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.LosingTrades.TradesPerformance.Currency.AvgProfit >= 0) ? Color.Black : Color.Red;
				// Skips the win/loss ratio and the two max-consecutive columns.
				fieldUsed += 3;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.WinningTrades.TradesPerformance.Currency.LargestWinner >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.LosingTrades.TradesPerformance.Currency.LargestLoser >= 0) ? Color.Black : Color.Red;
				// Skips trades per day and average trade duration.
				fieldUsed += 2;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.Currency.ProfitPerMonth >= 0) ? Color.Black : Color.Red;
				// Skips max time to recover.
				fieldUsed++;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Currency.AvgMae >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Currency.AvgMfe >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Currency.AvgEtd >= 0) ? Color.Black : Color.Red;
			}
			else if ((PerformanceUnit)cbxUnit.SelectedItem == VeltaLia.Strategy.PerformanceUnit.Percent)
			{
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Percent.AvgProfit >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.WinningTrades.TradesPerformance.Percent.AvgProfit >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.LosingTrades.TradesPerformance.Percent.AvgProfit >= 0) ? Color.Black : Color.Red;
				fieldUsed += 3;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.WinningTrades.TradesPerformance.Percent.LargestWinner >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.LosingTrades.TradesPerformance.Percent.LargestLoser >= 0) ? Color.Black : Color.Red;
				fieldUsed += 2;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.Percent.ProfitPerMonth >= 0) ? Color.Black : Color.Red;
				fieldUsed++;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Percent.AvgMae >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Percent.AvgMfe >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Percent.AvgEtd >= 0) ? Color.Black : Color.Red;
			}
			else if ((PerformanceUnit)cbxUnit.SelectedItem == VeltaLia.Strategy.PerformanceUnit.Points)
			{
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Points.AvgProfit >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.WinningTrades.TradesPerformance.Points.AvgProfit >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.LosingTrades.TradesPerformance.Points.AvgProfit >= 0) ? Color.Black : Color.Red;
				fieldUsed += 3;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.WinningTrades.TradesPerformance.Points.LargestWinner >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.LosingTrades.TradesPerformance.Points.LargestLoser >= 0) ? Color.Black : Color.Red;
				fieldUsed += 2;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (tradesPerformance.Points.ProfitPerMonth >= 0) ? Color.Black : Color.Red;
				fieldUsed++;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Points.AvgMae >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Points.AvgMfe >= 0) ? Color.Black : Color.Red;
				grid.Rows[row].Cells[fieldUsed++].Appearance.ForeColor = (trades.TradesPerformance.Points.AvgEtd >= 0) ? Color.Black : Color.Red;
			}

			// Applies the number formatting for the form's current PerformanceUnit after the
			// values and colours are in place.
			SetPerformanceUnitFormatting(PerformanceUnit);
		}

		#region IMessageFilter Member

		/// <summary>
		/// Runs before the message is dispatched. Returning true swallows it, and returning false
		/// lets it reach its target unchanged.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			// Only this one message code is handled. Every other message passes straight through.
			if (m.Msg == 0x0204)
			{
                // Cursor position in the property grid's client coordinates. It is used below to
                // require the cursor to lie inside that grid.
                Point p = newStrategy.grdProperties.PointToClient(Cursor.Position);

                // The length checks walk the nested control chain of the first dock pane before
                // indexing, so a missing child ends the test instead of throwing. The message must
                // target the third child of that chain, the cursor must be inside grdProperties,
                // and a strategy must be loaded.
                if (ultraDockManager.ControlPanes[0].Control != null &&
                    ultraDockManager.ControlPanes[0].Control.Controls.Count > 0 &&
                    ultraDockManager.ControlPanes[0].Control.Controls[0].Controls.Count > 2 &&
                    ultraDockManager.ControlPanes[0].Control.Controls[0].Controls[2].Controls.Count > 2 &&
                    ultraDockManager.ControlPanes[0].Control.Controls[0].Controls[2].Controls[2].Handle == m.HWnd &&
                    p.X >= 0 && p.Y >= 0 && p.X < newStrategy.grdProperties.Width && p.Y < newStrategy.grdProperties.Height &&
                    newStrategy.Strategy != null)
				{
					// The menu is shown only while the pane is flown out or floating. In other
					// dock states the message continues normally.
					if (ultraDockManager.ControlPanes[0].IsFlyoutPaneDisplayed || ultraDockManager.ControlPanes[0].DockedState == DockedState.Floating)
					{
						// The first menu item's text names the loaded strategy's type before the
						// menu opens at the cursor.
						mnuContext.Items[0].Text = "Set Default For " + newStrategy.Strategy.GetType().Name;
						mnuContext.Show(Cursor.Position);
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#region IWorkspacePersistance Member

		/// <summary>
		/// Restores the dock layout and then re-enters the saved run mode from a workspace XML
		/// element. Either child element may be absent.
		/// </summary>
		public void Restore(XmlDocument document, XmlElement element)
		{
			// Any failure while loading the layout is swallowed, so a bad or missing layout still
			// lets the run mode below be restored.
			try
			{
				if (element["DockManager"] != null)
				{
					// The layout is stored as element text. It is turned into Unicode bytes for
					// the dock manager's XML loader.
					using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(element["DockManager"].InnerText)))
					{
						ms.Seek(0, SeekOrigin.Begin);
						this.ultraDockManager.LoadFromXML(ms);
					}
				}
			}
			catch { }

			if (element["BackTestMode"] != null)
			{
				// "Backtest" and "Optimize" select those modes. Any other text selects
				// walk-forward. With no BackTestMode element, the mode is left as it is.
				if (element["BackTestMode"].InnerText == "Backtest")
					OnBackTestButton(this, new EventArgs());
				else if (element["BackTestMode"].InnerText == "Optimize")
					OnOptimizerButton(this, new EventArgs());
				else
					OnWalkForwardButton(this, new EventArgs());
			}
		}

		#endregion

		#region BackTest

		/// <summary>
		/// Runs on the UI thread. It fills the shared instrument queue, starts the workers, and
		/// keeps the UI responsive with DoEvents until they finish before summarising and
		/// displaying.
		/// </summary>
		private void RunBackTest()
		{
            pnlReport.Controls.Clear();
            pnlReport.Controls.Add(lblProcessing);
            lblProcessing.Text = "Backtest in process...\r\nPlease see the Control Center Status Bar for progress update.";

			// The edited strategy becomes the parent whose Strategies list collects each
			// per-instrument clone.
			strategy = newStrategy.Strategy;
			strategy.BackTestMode = BackTestMode.BackTest;

			// One progress step per instrument. Each worker calls PerformStep after finishing an
			// instrument.
			VeltaLia.Gui.Globals.Progress.Initialize(SelectedInstruments.Count, SelectedInstruments.Count > 1, this);
			Application.DoEvents();

			// The queue is refilled from the current selection. Workers remove items from its
			// front under a lock on the list.
			instruments2Backtest.Clear();
			foreach (Instrument instrument in SelectedInstruments)
				instruments2Backtest.Add(instrument);

			// Workers decrement this counter under lock(this) when the queue runs dry. The wait
			// loop below ends when it reaches zero.
			pendingThreads = VeltaLia.Cbi.Globals.ProcessorsEnabled;

			// Only a single-instrument backtest is tied to the performance viewer's chart. Workers
			// copy this chart control onto their clones.
			if (SelectedInstruments.Count == 1)
				strategy.chartControl = performanceViewerControl.chartControl;

			if (strategy.MultiThreadSupport)
			{
				// One work item per enabled processor. Each pulls instruments from the shared
				// queue, so the instruments are divided among them as they free up.
				for (int i = 0; i < VeltaLia.Cbi.Globals.ProcessorsEnabled; i++)
					ThreadPool.QueueUserWorkItem(new WaitCallback(RunBackTestInWorkerThread), i);

				// wait until all have finished their work
				while (pendingThreads > 0)
				{
					// Pumping messages keeps the form and progress display alive while polling the
					// counter every 100 ms.
					Application.DoEvents();
					Thread.Sleep(100);
				}
			}
			else RunBackTestInWorkerThread(null);

			// Done only after every worker has stopped, so the total covers all clones added to
			// instrumentStrategies.
			AddTotalStrategy();
			VeltaLia.Gui.Globals.Progress.Terminate();
			
			if (!IsDisposed)
				Display();

			GC.Collect();
			btnOk.Enabled = true;
		}

		/// <summary>
		/// Worker loop: takes one instrument at a time from the shared queue and backtests a fresh
		/// clone on it. It stops when the queue is empty, progress is aborted or the form is
		/// disposed. The state argument is not read.
		/// </summary>
		private void RunBackTestInWorkerThread(object state)
		{
			while (true)
			{
				try
				{
					Instrument instrument = null;
					// Checking and removing the head under one lock keeps two workers from taking
					// the same instrument.
					lock (instruments2Backtest)
					{
						if (instruments2Backtest.Count == 0)
							break;
						instrument = (Instrument)instruments2Backtest[0];
						instruments2Backtest.RemoveAt(0);
					}

					if (VeltaLia.Gui.Globals.Progress.Aborted)
						break;

					VeltaLia.Gui.Globals.Progress.Message = "Running backtest on " + instrument.FullName;

					// Each instrument gets its own clone, so concurrent runs do not share strategy
					// state. A null clone skips the run but still counts a progress step.
					StrategyBase strategyClone = (StrategyBase)strategy.Clone();
					if (strategyClone != null)
					{
						strategyClone.BackTestMode   = BackTestMode.BackTest;
						strategyClone.chartControl   = strategy.ChartControl;
						strategyClone.SetBarsPeriodInstrument(strategyClone.BarsPeriods[0], instrument);
						// Both lists are shared by all workers, so additions are serialised on the
						// form.
						lock (this)
						{
							strategy.Strategies.Add(strategyClone);
							instrumentStrategies.Add(strategyClone);
						}
						strategyClone.RunBackTest();
					
						if (IsDisposed)
							break;

						// dispose of cloned strategies after backtest, will save memory
						if (ultraDockManager.ControlPanes.Count > 0)
						{
                            // Clones are disposed after their run unless the first pane is titled
                            // "Backtest" and only one instrument is selected. In that case the
                            // clone is kept, and a dispose failure is only logged.
                            if (ultraDockManager.ControlPanes[0].Text != "Backtest" || selectedInstruments.Count > 1)
							{
								try
								{
									strategyClone.Dispose();
								}
								catch (Exception ex)
								{
                                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategyClone.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
								}
							}
						}
					}

					VeltaLia.Gui.Globals.Progress.PerformStep();

				}
				catch (Exception ex)
				{
					// A failure on one instrument is logged and the loop moves on to the next
					// queued instrument. Nothing is logged once the form is disposed.
					if (!isDisposed)
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on running backtest: " + ex.Message, LogLevel.Alert));
				}
			}

			// Signals RunBackTest that this worker is done.
			lock (this)
				pendingThreads--;
		}
		#endregion

		#region Optimizer
		/// <summary>
		/// Runs the optimization on one clone of the strategy per selected instrument through a
		/// cloned optimization method, then collects the results for the optimizer and instrument
		/// grids.
		/// </summary>
		private void RunOptimizer()
		{
            pnlReport.Controls.Clear();
            pnlReport.Controls.Add(lblProcessing);
            lblProcessing.Text = "Optimization in process...\r\nPlease see the Control Center Status Bar for progress update.";

			strategy = newStrategy.Strategy;
			strategy.BackTestMode = BackTestMode.Optimizer;

			try
			{
				// A failing Initialize ends the run at once, before the progress display is
				// started.
				strategy.OptimizationMethod.Initialize();
			}
			catch (Exception ex)
			{
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Initialize' method for optimization method '" + strategy.OptimizationMethod.GetType().Name + "': " + ex.Message, LogLevel.Alert, LogCategory.Strategy));
				return;
			}

			// The progress range is instruments × method iterations, multiplied by the bars-period
			// steps when the data series is also optimized. For example, 2 instruments × 50
			// iterations gives 100. With bars period min 1, max 5 and increment 2, the factor is 1
			// + round(4/2) = 3, giving 300.
			int maxStep = SelectedInstruments.Count;

			// The method and its parameters are cloned, so the run works on copies and the
			// strategy's own method and parameters are not changed.
			OptimizationMethod optimizationMethod = (OptimizationMethod)strategy.OptimizationMethod.Clone();
			StrategyCollection optimizationResults = new StrategyCollection();
			optimizationMethod.Parameters = (ParameterCollection)strategy.Parameters.Clone();
			try
			{
				maxStep *= optimizationMethod.Iterations;
			}
			catch (Exception ex)
			{
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Iterations' property for optimization method '" + strategy.OptimizationMethod.GetType().Name + "': " + ex.Message, LogLevel.Alert, LogCategory.Strategy));
				return;
			}

            // If Min exceeds Max, Math.Min yields Max, so the difference is 0 and the factor is 1.
            if (strategy.OptimizeDataSeries)
                maxStep *= 1 + (int)Math.Round((strategy.BarsPeriodParameter.Max - Math.Min(strategy.BarsPeriodParameter.Max, strategy.BarsPeriodParameter.Min)) / strategy.BarsPeriodParameter.Increment, 0);

			VeltaLia.Gui.Globals.Progress.Initialize(maxStep, true, this);
			VeltaLia.Gui.Globals.Progress.Message = "Running optimizer...";
			Application.DoEvents();

			try
			{
				// add all strategies to be optimized
				foreach (Instrument instrument in SelectedInstruments)
				{
					StrategyBase strategyClone = (StrategyBase)strategy.Clone();
					if (strategyClone != null)
					{
						strategyClone.BackTestMode = BackTestMode.Optimizer;
						strategyClone.SetBarsPeriodInstrument(strategyClone.BarsPeriods[0], instrument);
						optimizationMethod.Strategies.Add(strategyClone);
					}
				}

				// The method is expected to fill each clone's strategiesByPerformance, which is
				// read below.
				optimizationMethod.Run();

				foreach (StrategyBase strategyClone in optimizationMethod.Strategies)
				{
					// Every result goes to the optimizer grid list and to the local list that is
					// later attached to the parent strategy.
					foreach (StrategyBase optimizationResult in strategyClone.strategiesByPerformance)
					{
						optimizerStrategies.Add(optimizationResult);
						optimizationResults.Add(optimizationResult);
					}
					// Only the result at index 0 per instrument is switched to backtest mode and
					// listed for the instruments grid.
					if (strategyClone.strategiesByPerformance.Count > 0)
					{
						(strategyClone.strategiesByPerformance[0] as StrategyBase).BackTestMode = BackTestMode.BackTest;
						instrumentStrategies.Add(strategyClone.strategiesByPerformance[0] as StrategyBase);
					}
				}

				if (strategy != null)
				{
					foreach (StrategyBase s in optimizationResults)
						strategy.Strategies.Add(s);
				}
			}
			catch (Exception ex)
			{
				if (!isDisposed)
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on running optimizer: " + ex.Message, LogLevel.Alert));
			}

			AddTotalStrategy();
			VeltaLia.Gui.Globals.Progress.Terminate();

			// The notice appears only when nothing was produced and the method did not flag an
			// exception, so failed runs do not report "no parameters".
			if (!optimizationMethod.hadException && optimizerStrategies.Count == 0)
				MessageBox.Show("There are no optimization results available, since the strategy has no parameters to optimize.", "Optimization", MessageBoxButtons.OK);
			
			try
			{
				// The cloned method is disposed after its results have been copied out. A failure
				// is only logged, so the display below still runs.
				optimizationMethod.Dispose();
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for optimization method '" + strategy.OptimizationMethod.GetType().Name + "': " + ex.Message, LogLevel.Alert, LogCategory.Strategy));
			}
			
			Display();
			GC.Collect();
			btnOk.Enabled = true;
		}
		#endregion
	}
}
