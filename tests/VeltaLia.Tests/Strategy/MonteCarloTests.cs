using System;
using System.Collections;
using System.Reflection;
using VeltaLia.Cbi;
using VeltaLia.Strategy;
using Xunit;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// The Monte Carlo comparers (Strategy/MonteCarloCompare.cs) ordering the trades of a back-test
	/// and the optimizer's back-test results. Bars: StrategyTests.ImportDailyBars, opens rising
	/// 10 points (500 in currency) a day.
	/// </summary>
	public class MonteCarloTests
	{
		/// <summary>
		/// Long 2 x Size for a day (+1000 x Size), short Size (-500 x Size), long 1 (+500): the net
		/// profit rises with Size while the drawdown deepens.
		/// </summary>
		private const string Script = @"
namespace VeltaLia.Strategy
{
	public class T15Mc : Strategy
	{
		private int size = 1;
		public int Size { get { return size; } set { size = value; } }
		protected override void OnBarUpdate()
		{
			if (CurrentBar == 0) EnterLong(2 * Size, ""L"");
			else if (CurrentBar == 2) EnterShort(Size, ""S"");
			else if (CurrentBar == 4) EnterLong(1, ""L"");
			else { ExitLong(""L""); ExitShort(""S""); }
		}
	}
}";

		private static IComparer Comparer(string name)
		{
			return (IComparer) Activator.CreateInstance(typeof(StrategyBase).Assembly.GetType("VeltaLia.Strategy." + name, true), true);
		}

		private static IComparer ByPerformance(string compareType)
		{
			IComparer comparer = Comparer("MonteCarloCompare");
			PropertyInfo method = comparer.GetType().GetProperty("CompareMethod");
			method.SetValue(comparer, Enum.Parse(method.PropertyType, compareType), null);
			return comparer;
		}

		private static int[] Sizes(ArrayList performances, ArrayList runs)
		{
			int[] sizes = new int[performances.Count];
			for (int i = 0; i < sizes.Length; i++)
				foreach (StrategyBase run in runs)
					if (run.Performance == performances[i])
						sizes[i] = (int) run.GetType().GetProperty("Size").GetValue(run, null);
			return sizes;
		}

		[Fact]
		public void ComparersOrderTradesByProfitAndBacktestResultsByTheChosenFigure()
		{
			Instrument instrument	= StrategyTests.ImportDailyBars(20);
			StrategyBase strategy	= StrategyTests.Compile("T15Mc", Script);
			StrategyTests.SetUp(strategy, instrument, 20);
			Parameter size = new Parameter("Size", typeof(int), 1);
			size.Min = 1; size.Max = 3; size.Increment = 1;
			strategy.Parameters.Add(size);
			strategy.OptimizationMethod = (OptimizationMethod) Activator.CreateInstance(Cbi.Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultOptimizationMethod"));

			// as the Strategy Analyzer's optimizer runs it
			OptimizationMethod method	= (OptimizationMethod) strategy.OptimizationMethod.Clone();
			method.Parameters			= (ParameterCollection) strategy.Parameters.Clone();
			StrategyBase clone			= (StrategyBase) strategy.Clone();
			clone.BackTestMode			= BackTestMode.Optimizer;
			method.Strategies.Add(clone);
			TestEnvironment.OnUiThread(delegate { method.Run(); });
			ArrayList runs = (ArrayList) typeof(StrategyBase).GetField("strategiesByPerformance", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(clone);
			Assert.Equal(3, runs.Count);

			// the trades of the Size=1 run, in exit order +1000, -500, +500: the loser goes first
			StrategyBase one = null;
			foreach (StrategyBase run in runs)
				if ((int) run.GetType().GetProperty("Size").GetValue(run, null) == 1)
					one = run;
			TradeCollection trades = one.Performance.AllTrades;
			Assert.Equal(3, trades.Count);
			trades.Sort(Comparer("MonteCarloTradesCompare"));
			Assert.Equal(new double[] { -500, 500, 1000 }, new double[] { trades[0].ProfitCurrency, trades[1].ProfitCurrency, trades[2].ProfitCurrency });
			Assert.Equal(MarketPosition.Short, trades[0].EntryExecution.MarketPosition);

			ArrayList performances = new ArrayList();
			foreach (StrategyBase run in runs)
				performances.Add(run.Performance);
			performances.Sort(ByPerformance("CumulatedProfit"));
			Assert.Equal(new int[] { 1, 2, 3 }, Sizes(performances, runs));
			// drawdowns -500, -1000, -1500: the deepest first
			performances.Sort(ByPerformance("DrawDown"));
			Assert.Equal(new int[] { 3, 2, 1 }, Sizes(performances, runs));

			// anything but a Trade, or a SystemPerformance, on either side throws
			Exception error = Assert.ThrowsAny<Exception>(() => Comparer("MonteCarloTradesCompare").Compare(trades[0], one.Performance));
			Assert.Contains("must use Trade", error.Message);
			error = Assert.ThrowsAny<Exception>(() => ByPerformance("DrawDown").Compare(trades[0], one.Performance));
			Assert.Contains("must use SystemPerformance", error.Message);
		}
	}
}
