using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Strategy;
using VeltaLia.Tests.Gui;
using Xunit;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// The Strategy Analyzer window driven as the user does: a strategy compiled from the script
	/// folder chosen in its strategy pane, the instrument given "on the fly", a toolbar button
	/// (backtest, optimize, walk forward) and the pane's run button; the results read from its
	/// grids. Bars: StrategyTests.ImportDailyBars, opens rising 10 points (500 in currency) a day.
	/// </summary>
	public class StrategyAnalyzerTests
	{
		/// <summary>
		/// Buys Size contracts on every even bar and sells them on the next, Size being its one
		/// parameter: each trade wins 500 a contract.
		/// </summary>
		private const string SizeScript = @"
namespace VeltaLia.Strategy
{
	public class T15Size : Strategy
	{
		private int size = 1;
		[System.ComponentModel.Category(""Parameters"")]
		public int Size { get { return size; } set { size = value; } }
		protected override void OnBarUpdate()
		{
			if (CurrentBar % 2 == 0)
				EnterLong(Size, ""L"");
			else
				ExitLong(""L"");
		}
	}
}";

		private const int Days = 20;

		/// <summary>
		/// Opens the analyzer (after the program's start has made the chart data box), chooses
		/// T15Size after clicking the toolbar button, sets ES 12-26, daily bars and the dates in its
		/// grid, lets the test set the strategy's other properties, and clicks the run button.
		/// </summary>
		private static void Run(string toolbarButton, Action<StrategyBase> properties, Action<StrategyAnalyzer> check)
		{
			Instrument instrument = StrategyTests.ImportDailyBars(Days);
			StrategyTests.Compile("T15Size", SizeScript);
			Ui.Run(() =>
			{
				if (typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
					Activator.CreateInstance(typeof(StrategyAnalyzer).Assembly.GetType("VeltaLia.Gui.Chart.ChartDataBox"), true);
				StrategyAnalyzer analyzer = new StrategyAnalyzer();
				try
				{
					analyzer.Show();
					Application.DoEvents();

					TreeView tree = Ui.Field<TreeView>(analyzer, "trvItems");
					tree.SelectedNode = tree.Nodes[0];
					Assert.Equal("<On the fly>", tree.SelectedNode.Text);
					// the button flies the strategy pane out: the strategies load as it shows
					Ui.Field<ToolStripButton>(analyzer, toolbarButton).PerformClick();
					Application.DoEvents();
					object newStrategy = Ui.Field<object>(analyzer, "newStrategy");
					Ui.Field<ComboBox>(newStrategy, "cboStrategies").SelectedItem = "T15Size";
					StrategyBase strategy = (StrategyBase) newStrategy.GetType().GetProperty("Strategy").GetValue(newStrategy, null);
					Assert.Equal("T15Size", strategy.GetType().Name);
					// daily bars of the instrument over the dates chosen in the pane's grid
					StrategyTests.Set(strategy, "Id", PeriodType.Day);
					StrategyTests.Set(strategy, "InstrumentOrInstrumentList", instrument.FullName);
					StrategyTests.Set(strategy, "BackTestFrom", StrategyTests.First);
					StrategyTests.Set(strategy, "BackTestTo", StrategyTests.First.AddDays(Days));
					strategy.OptimizationType = (OptimizationType) Activator.CreateInstance(Cbi.Globals.Assemblies.GetType("VeltaLia.Strategy.MaxNetProfit"));
					properties(strategy);

					Button run = Ui.Field<Button>(analyzer, "btnOk");
					run.PerformClick();
					Assert.True(Ui.Until(() => run.Enabled, 60000), "the run ends");
					check(analyzer);
				}
				finally
				{
					analyzer.Close();
				}
			});
		}

		private static object Cell(UltraGrid grid, int row, string column)
		{
			return grid.Rows[row].Cells[column].Value;
		}

		/// <summary>The rows of a performance grid (summary, trades...) as "name|value|...".</summary>
		private static string Rows(Control display)
		{
			DataGridView grid = Ui.Field<DataGridView>(display, "grid");
			System.Text.StringBuilder rows = new System.Text.StringBuilder();
			foreach (DataGridViewRow row in grid.Rows)
			{
				foreach (DataGridViewCell cell in row.Cells)
					rows.Append(cell.Value).Append('|');
				rows.AppendLine();
			}
			return rows.ToString();
		}

		[Fact]
		public void BacktestShowsItsResultInTheInstrumentsGridAndThePerformanceSummary()
		{
			Run("btnRunBackTest", strategy => { }, analyzer =>
			{
				UltraGrid instruments = Ui.Field<UltraGrid>(analyzer, "grdInstruments");
				Assert.Equal(1, instruments.Rows.Count);
				// entries on bars 0, 2 ... 18 fill at the next open and exit one open later
				Assert.Equal(9, Cell(instruments, 0, "Total # of Trades"));
				Assert.Equal(9 * 500.0, (double) Cell(instruments, 0, "Total Net Profit"), 6);

				object viewer = Ui.Field<object>(analyzer, "performanceViewerControl");
				string summary = Rows(Ui.Field<Control>(viewer, "summariesGridDisplay"));
				Assert.Contains("Total # of trades|9|9|0|", summary);
				Assert.Contains("Total net profit|4500.00|", summary.Replace(",", string.Empty));
			});
		}

		private static void Range(StrategyBase strategy, int min, int max)
		{
			Parameter size = strategy.Parameters.Find("Size");
			size.Min = min; size.Max = max; size.Increment = 1;
		}

		private static UltraGrid ShowTab(StrategyAnalyzer analyzer, string tab, string grid)
		{
			Ui.Field<TabControl>(analyzer, "tbcSummary").SelectedTab = Ui.Field<TabPage>(analyzer, tab);
			Application.DoEvents();
			return Ui.Field<UltraGrid>(analyzer, grid);
		}

		[Fact]
		public void OptimizerRunsTheParameterRangeAndListsTheRunsBestFirst()
		{
			Run("btnRunOptimizer", strategy => Range(strategy, 1, 3), analyzer =>
			{
				UltraGrid optimizer = ShowTab(analyzer, "tbpOptimzer", "grdOptimizer");
				Assert.Equal(3, optimizer.Rows.Count);
				Assert.Equal("Size=3", Cell(optimizer, 0, "Parameters"));
				Assert.Equal(9 * 3 * 500.0, (double) Cell(optimizer, 0, "Performance"), 6);
				Assert.Equal("Size=1", Cell(optimizer, 2, "Parameters"));
				Assert.Equal(9 * 500.0, (double) Cell(optimizer, 2, "Total Net Profit"), 6);

				// the best run's row selected, the grid's "Performance Viewer..." opens it in its own window
				optimizer.Rows[0].Activated = true;
				Assert.Equal("Performance Viewer...", optimizer.ContextMenuStrip.Items[0].Text);
				optimizer.ContextMenuStrip.Items[0].PerformClick();
				Form form = Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "PerformanceForm");
				Application.DoEvents();
				string summary = Rows(Ui.Field<Control>(Ui.Field<object>(form, "performanceViewerControl"), "summariesGridDisplay"));
				form.Close();
				Assert.Contains("Total net profit|13500.00|", summary.Replace(",", string.Empty));
			});
		}

		/// <summary>
		/// Windows of 10 days optimized on days 0 and 5 of 20, each window's best run then trading
		/// the 5 days that follow it.
		/// </summary>
		[Fact]
		public void WalkForwardTradesEachWindowsBestParameterOnTheFollowingDaysOnly()
		{
			Run("btnWalkForward", strategy => { Range(strategy, 1, 3); strategy.OptimizationPeriod = 10; strategy.TestPeriod = 5; }, analyzer =>
			{
				Assert.Empty(Ui.Messages);
				UltraGrid walkForward = ShowTab(analyzer, "tbpWalkForward", "grdWalkForward");
				Assert.Equal(2, walkForward.Rows.Count);
				for (int i = 0; i < 2; i++)
				{
					Assert.Equal(new DateTime(2026, 11, 2).AddDays(10 + 5 * i), Cell(walkForward, i, "From"));
					Assert.Equal("Size=3", Cell(walkForward, i, "Parameters"));
					// entries on days 10 and 12 of the window, none before
					Assert.Equal(2, Cell(walkForward, i, "Total # of Trades"));
					Assert.Equal(2 * 3 * 500.0, (double) Cell(walkForward, i, "Total Net Profit"), 6);
				}
				// the instrument's result sums the windows' runs
				UltraGrid instruments = ShowTab(analyzer, "tbpInstruments", "grdInstruments");
				Assert.Equal(4, Cell(instruments, 0, "Total # of Trades"));
			});
		}
	}
}
