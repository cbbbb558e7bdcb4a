/*
 * Runs ATM strategies on Sim101 and checks the stop strategies they start: Auto Chase raising a
 * resting limit entry, and Auto Trail raising the bracket stop. Start builds the strategy and its
 * one-lot buy entry on the UI thread and hands the entry back. Trend moves the simulation's trend
 * slider. Each test sets the slider back to 50 and closes the strategy in finally, so later tests
 * don't inherit a rising feed or open orders.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Strategy;
using VeltaLia.Tests.Core;
using Xunit;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// The stop strategies an ATM strategy starts on its orders, on the simulated feed's Sim101
	/// account with the feed's trend slider all the way up (prices only rise).
	/// </summary>
	public class AutoChaseTests
	{
		/// <summary>
		/// Everything on the strategy is set on the UI thread before Running is set to true; the
		/// entry is taken from the captured variable afterwards.
		/// </summary>
		private static AtmStrategy Start(Account account, Instrument instrument, Bracket bracket, OrderType entryType, double limitPrice, out Order entry)
		{
			AtmStrategy atm	= new AtmStrategy();
			Order order		= null;
			TestEnvironment.OnUiThread(delegate
			{
				atm.Account		= account;
				atm.Instrument	= instrument;
				atm.Brackets.Add(bracket);
				order = account.CreateOrder(instrument, OrderAction.Buy, entryType, TimeInForce.Day, 1, limitPrice, 0, string.Empty, "Entry");
				atm.Orders.Add(order);
				atm.Running = true;
			});
			entry = order;
			return atm;
		}

		private static void Trend(int value)
		{
			TestEnvironment.OnUiThread(delegate { VeltaLia.Gui.Globals.SimulationControlCenter.Value = value; });
		}

		[Fact]
		public void EnabledAutoChaseMovesTheLimitEntryUpWithTheBid()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("NQ 09-27", 20000);
			Order entry;
			// The limit sits 20 ticks of 0.25 under the 20000 start, at 19995, so the buy rests
			// Working instead of filling.
			AtmStrategy atm = Start(account, instrument, new Bracket(1, 10, 20), OrderType.Limit, 20000 - 20 * 0.25, out entry);
			double start = entry.LimitPrice;
			Assert.True(TestEnvironment.WaitFor(() => entry.OrderState == OrderState.Working), "entry " + entry.OrderState);
			try
			{
				// the order's Auto Chase menu item finds the strategy by the order and enables it
				AutoChase autoChase = null;
				// FindByOrder can return several strategies for the entry; only a running
				// AutoChase counts.
				foreach (StrategyBase strategy in account.Strategies.FindByOrder(entry))
					if (strategy is AutoChase && strategy.Running)
						autoChase = (AutoChase) strategy;
				Assert.NotNull(autoChase);
				// Auto Chase starts disabled, so the limit moves only after it is enabled.
				Assert.False(autoChase.Enabled);
				TestEnvironment.OnUiThread(delegate { autoChase.Enabled = true; });
				Trend(100);
				// 8 ticks, 2.0 points, above the start shows the chase following the rising bid.
				Assert.True(TestEnvironment.WaitFor(() => entry.LimitPrice >= start + 8 * 0.25, 60000), "limit " + entry.LimitPrice + ", " + autoChase);
				Assert.True(TestEnvironment.WaitFor(() => entry.OrderState == OrderState.Working), "entry " + entry.OrderState);
				// it keeps the distance to the bid it had at the first bid seen
				Assert.True(autoChase.StartPrice - start > 0 && entry.LimitPrice < connection.MarketDataStreams[instrument].Bid.Price, autoChase.ToString());
			}
			finally
			{
				Trend(50);
				TestEnvironment.OnUiThread(delegate { atm.CloseStrategy(); });
			}
			// Closing the strategy must cancel the still-working entry.
			Assert.True(TestEnvironment.WaitFor(() => entry.OrderState == OrderState.Cancelled), "after close " + entry.OrderState);
		}

		[Fact]
		public void AutoTrailMovesTheBracketStopUpAsPricesRise()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("ES 09-27", 5000);
			Bracket bracket			= new Bracket(1, 8, 400);
			// from 4 ticks profit on, the stop trails 2 ticks behind, moving every tick
			bracket.AutoTrailSteps.Add(new AutoTrailStep(4, 2, 1));
			Order entry;
			AtmStrategy atm = Start(account, instrument, bracket, OrderType.Market, 0, out entry);
			try
			{
				Assert.True(TestEnvironment.WaitFor(() => atm.GetStopOrders(0).Count == 1 && atm.GetStopOrders(0)[0].OrderState == OrderState.Working), "stop, running " + atm.Running);
				Order stop = atm.GetStopOrders(0)[0];
				double fill = entry.AvgFillPrice;
				// The stop starts 8 ticks, 2.0 points, under the fill: a fill of 5000 gives 4998.
				Assert.Equal(fill - 8 * 0.25, stop.StopPrice, 6);
				Trend(100);
				// From 4 ticks of profit the stop trails 2 behind, so a last of 5001 brings it to
				// 5000.5, which is fill + 0.5.
				Assert.True(TestEnvironment.WaitFor(() => stop.StopPrice >= fill + 2 * 0.25, 30000), "stop " + stop.StopPrice + ", fill " + fill + ", last " + connection.MarketDataStreams[instrument].Last.Price);
				Assert.True(TestEnvironment.WaitFor(() => stop.OrderState == OrderState.Working), "stop " + stop.OrderState);
				// The stop may lag, but it must never sit closer than 2 ticks to the last price;
				// 1e-9 allows for floating-point error.
				Assert.True(stop.StopPrice <= connection.MarketDataStreams[instrument].Last.Price - 2 * 0.25 + 1e-9);
			}
			finally
			{
				Trend(50);
				TestEnvironment.OnUiThread(delegate { atm.CloseStrategy(); });
			}
		}
	}
}
