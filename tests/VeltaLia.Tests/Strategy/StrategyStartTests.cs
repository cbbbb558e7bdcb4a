using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Strategy;
using VeltaLia.Tests.Core;
using VeltaLia.Tests.Gui;
using VeltaLia.Tests.Start;
using Wilson.ORMapper;
using Xunit;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// Strategies added from the Control Center's Strategies tab (New Strategy...) on one-tick bars
	/// and started there (Enable) on Sim101 of the simulated feed.
	/// </summary>
	public class StrategyStartTests
	{
		/// <summary>Prints each bar; historically it holds one contract from bar 2 to bar 4.</summary>
		private const string HistoricalScript = @"
namespace VeltaLia.Strategy
{
	public class T49Hist : Strategy
	{
		protected override void OnBarUpdate()
		{
			Print(""T49 bar "" + CurrentBar + "" "" + Historical + "" "" + Position.MarketPosition);
			if (CurrentBar == 1) EnterLong(1, ""L"");
			else if (CurrentBar == 3) ExitLong(""L"");
		}
	}
}";

		/// <summary>In real time it buys 2 on its first bar and sells them on a bar once long.</summary>
		private const string FillScript = @"
namespace VeltaLia.Strategy
{
	public class T49Fill : Strategy
	{
		private int step;
		protected override void OnBarUpdate()
		{
			if (Historical) return;
			if (step == 0) { step = 1; EnterLong(2, ""L""); }
			else if (step == 1 && Position.MarketPosition == Cbi.MarketPosition.Long) { step = 2; ExitLong(""L""); }
		}
	}
}";

		/// <summary>The Strategies tab shown; its grid display.</summary>
		internal static Control StrategiesTab()
		{
			TabControl tabs = Ui.Field<TabControl>(ProgramStart.ControlCenter, "tabControl");
			tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Strategies");
			Control display = tabs.SelectedTab.Controls[0];
			Assert.True(Ui.Until(() => Ui.Field<UltraGrid>(display, "grdStrategies").Visible));
			return display;
		}

		/// <summary>New Strategy... with the strategy, instrument, bars of the period type (one tick unless given) and Sim101 set in its grid, then OK.</summary>
		internal static void NewStrategy(Control display, string className, string instrument, PeriodType period = PeriodType.Tick)
		{
			Exception failed = null;
			display.BeginInvoke(new MethodInvoker(delegate
			{
				try
				{
					Form form = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "NewStrategyForm" && f.Modal);
					Ui.Field<ComboBox>(Ui.Field<Control>(form, "newStrategy"), "cboStrategies").SelectedItem = className;
					StrategyBase chosen = (StrategyBase) form.GetType().GetProperty("Strategy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form, null);
					StrategyTests.Set(chosen, "InstrumentOrInstrumentList", instrument);
					StrategyTests.Set(chosen, "Id", period);
					StrategyTests.Set(chosen, "Account", Connection.SimulationAccountName);
					Ui.Field<Button>(form, "btnOk").PerformClick();
				}
				catch (Exception ex) { failed = ex; }
			}));
			Ui.Field<ToolStripMenuItem>(display, "newStrategyMenu").PerformClick();
			Assert.Null(failed);
		}

		/// <summary>The strategy of the tab's only row enabled.</summary>
		internal static StrategyBase Enable(Control display)
		{
			UltraGrid grid = Ui.Field<UltraGrid>(display, "grdStrategies");
			Assert.Equal(1, grid.Rows.Count);
			grid.Selected.Rows.Add(grid.Rows[0]);
			Ui.Field<ToolStripMenuItem>(display, "enableMenu").PerformClick();
			StrategyBase strategy = (StrategyBase) grid.Rows[0].Cells["ActualStrategy"].Value;
			Assert.True(strategy.Running);
			return strategy;
		}

		internal static void DisableAndRemove(Control display)
		{
			Ui.Field<ToolStripMenuItem>(display, "disableMenu").PerformClick();
			Ui.Field<ToolStripMenuItem>(display, "removeMenu").PerformClick();
			Assert.Equal(0, Ui.Field<UltraGrid>(display, "grdStrategies").Rows.Count);
		}

		/// <summary>
		/// Ticks of $USDJPY stored today (bars 0-7) before the start: the strategy's historical
		/// run gets them all with Historical true (the last one too, closed before the start),
		/// its historical trade is under Strategy Performance > Historical, and the feed's ticks
		/// then reach it in real time.
		/// </summary>
		[Fact]
		public void StartedStrategyRunsItsLoadedBarsHistoricallyThenInRealTime()
		{
			StrategyTests.Compile("T49Hist", HistoricalScript);
			Instrument instrument = SimulationTests.Instrument("$USDJPY", 150);
			string file = TestEnvironment.UserDataDir + "$USDJPY.Last.txt";
			StringBuilder ticks = new StringBuilder();
			DateTime first = DateTime.Now.AddMinutes(-10);
			for (int i = 0; i < 8; i++)
				ticks.AppendLine(first.AddSeconds(i).ToString("yyyyMMdd HHmmss", CultureInfo.InvariantCulture) + ";" + (150 + i / 100.0).ToString(CultureInfo.InvariantCulture) + ";1");
			File.WriteAllText(file, ticks.ToString());
			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, null, false, false);
			File.Delete(file);

			string output = string.Empty;
			Code.OutputEventHandler onOutput = (sender, e) => output += e.Message;
			try
			{
				ProgramStart.Run(() =>
				{
					ProgramStart.ConnectSimulator();
					Control display = StrategiesTab();
					NewStrategy(display, "T49Hist", "$USDJPY");
					Code.OutputEventArgs.OutputEvent += onOutput;
					try
					{
						Enable(display);
						Assert.True(Ui.Until(() => output.Contains("T49 bar 8 False"), 30000), output);
						Assert.StartsWith("T49 bar 0 True Flat\r\nT49 bar 1 True Flat\r\nT49 bar 2 True Long\r\nT49 bar 3 True Long\r\nT49 bar 4 True Flat\r\n"
							+ "T49 bar 5 True Flat\r\nT49 bar 6 True Flat\r\nT49 bar 7 True Flat\r\nT49 bar 8 False Flat\r\n", output);

						ToolStripMenuItem performance = Ui.Field<ToolStripMenuItem>(display, "strategyPerformanceMenu");
						performance.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Historical").PerformClick();
						Form form = Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "PerformanceForm");
						Application.DoEvents();
						DataGridView summary = Ui.Field<DataGridView>(Ui.Field<Control>(Ui.Field<object>(form, "performanceViewerControl"), "summariesGridDisplay"), "grid");
						string rows = string.Join("\n", summary.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))));
						form.Close();
						// bought at bar 2's open, sold at bar 4's
						Assert.True(rows.Contains("Total # of trades|1|1|0"), rows);
					}
					finally
					{
						Code.OutputEventArgs.OutputEvent -= onOutput;
						DisableAndRemove(display);
					}
				});
			}
			finally { Directory.Delete(Cbi.Core.DbDir.Replace('\\', '/') + "tick/$USDJPY", true); }
		}

		/// <summary>
		/// Sim101 long 1 TF 12-27, the strategy buys 2 and sells them: the account's fills keep the
		/// account's running position (3 long, then 1 long) and entry/exit, not the strategy's.
		/// </summary>
		[Fact]
		public void StrategysFillsKeepTheAccountsPositionAndEntryExit()
		{
			StrategyTests.Compile("T49Fill", FillScript);
			Instrument instrument = SimulationTests.Instrument("TF 12-27", 2000);
			ProgramStart.Run(() =>
			{
				Connection connection = ProgramStart.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				Order buy = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
				buy.Submit();
				Assert.True(Ui.Until(() => account.Positions.FindByInstrument(instrument) != null, 10000), "long 1");
				Control display = StrategiesTab();
				try
				{
					NewStrategy(display, "T49Fill", "TF 12-27");
					StrategyBase strategy = Enable(display);
					Assert.True(Ui.Until(() => strategy.Executions.Count == 2, 30000), "the strategy's fills");
					Execution entry = strategy.Executions[0], exit = strategy.Executions[1];
					Assert.Same(entry, account.Executions.FindByExecId(entry.ExecutionId));
					Assert.Equal(new object[] { 3, true, false }, new object[] { entry.Position, entry.Entry, entry.Exit });
					Assert.Equal(new object[] { 1, false, true }, new object[] { exit.Position, exit.Entry, exit.Exit });
				}
				finally
				{
					DisableAndRemove(display);
					Order sell = account.CreateOrder(instrument, OrderAction.Sell, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
					sell.Submit();
					Assert.True(Ui.Until(() => account.Positions.FindByInstrument(instrument) == null, 10000), "flat");
				}
			});
		}

		/// <summary>
		/// Enabling starts a clone that takes over the strategy's database row: the row it writes
		/// keeps the workspace the next start loads the Strategies tab by.
		/// </summary>
		[Fact]
		public void EnabledStrategyKeepsItsWorkspace()
		{
			StrategyTests.Compile("T55Idle", "namespace VeltaLia.Strategy { public class T55Idle : Strategy { protected override void OnBarUpdate() {} } }");
			SimulationTests.Instrument("YM 12-27", 45000);
			ProgramStart.Run(() =>
			{
				ProgramStart.ConnectSimulator();
				Control display = StrategiesTab();
				NewStrategy(display, "T55Idle", "YM 12-27");
				try
				{
					SelectProcedure row = new SelectProcedure(typeof(StrategyData), "select workspace from nt_strategy where id = @id and running = 1");
					row.AddParameter("@id", Enable(display).Id);
					DataRowCollection saved = null;
					Assert.True(Ui.Until(() => (saved = global::VeltaLia.Db.Globals.Engine.GetDataSet(row).Tables[0].Rows).Count == 1, 10000), "saved running");
					Assert.Equal(Path.GetFileNameWithoutExtension(WorkspaceOptions.GetCurrentFilename().Replace('\\', '/')), saved[0][0]);
				}
				finally { DisableAndRemove(display); }
			});
		}

		/// <summary>
		/// A name Instrument.GetObject refuses (bad expiry, unknown future) is no instrument: New
		/// Strategy adds no strategy and the Strategy Analyzer's run on the fly has none to test.
		/// </summary>
		[Fact]
		public void WrongInstrumentNameIsNoInstrument()
		{
			StrategyTests.Compile("T49Hist", HistoricalScript);
			ProgramStart.Run(() =>
			{
				ProgramStart.ConnectSimulator();
				Control display = StrategiesTab();
				NewStrategy(display, "T49Hist", "XX 99-99");
				NewStrategy(display, "T49Hist", "ZZ 12-26");
				Assert.Equal(0, Ui.Field<UltraGrid>(display, "grdStrategies").Rows.Count);

				if (typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
					Activator.CreateInstance(typeof(StrategyAnalyzer).Assembly.GetType("VeltaLia.Gui.Chart.ChartDataBox"), true);
				StrategyAnalyzer analyzer = new StrategyAnalyzer();
				try
				{
					analyzer.Show();
					Application.DoEvents();
					TreeView tree = Ui.Field<TreeView>(analyzer, "trvItems");
					tree.SelectedNode = tree.Nodes[0];
					Ui.Field<ToolStripButton>(analyzer, "btnRunBackTest").PerformClick();
					Application.DoEvents();
					object newStrategy = Ui.Field<object>(analyzer, "newStrategy");
					Ui.Field<ComboBox>(newStrategy, "cboStrategies").SelectedItem = "T49Hist";
					StrategyBase strategy = (StrategyBase) newStrategy.GetType().GetProperty("Strategy").GetValue(newStrategy, null);
					StrategyTests.Set(strategy, "InstrumentOrInstrumentList", "XX 99-99");
					Button run = Ui.Field<Button>(analyzer, "btnOk");
					run.PerformClick();
					Assert.True(Ui.Until(() => run.Enabled, 30000), "the run ends");
					Assert.Equal(0, Ui.Field<UltraGrid>(analyzer, "grdInstruments").Rows.Count);
				}
				finally { analyzer.Close(); }
			});
		}
	}
}
