using System;
using VeltaLia.Cbi;
using VeltaLia.Strategy;
using VeltaLia.Tests.Core;
using Xunit;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// ATM strategies and their stop strategies on the simulated feed's Sim101 account.
	/// </summary>
	public class AtmTests
	{
		[Fact]
		public void AtmStrategyPlacesItsStopAndTargetOnTheEntryFill()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("NQ 06-27", 20000);
			AtmStrategy atm			= new AtmStrategy();
			Order entry				= null;
			TestEnvironment.OnUiThread(delegate
			{
				atm.Account		= account;
				atm.Instrument	= instrument;
				atm.Brackets.Add(new Bracket(1, 8, 16));
				entry = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, "Entry");
				atm.Orders.Add(entry);
				atm.Running = true;
			});
			Assert.True(TestEnvironment.WaitFor(() => entry.OrderState == OrderState.Filled), "entry " + entry.OrderState);
			Assert.True(TestEnvironment.WaitFor(() => atm.ExitOrders.Count == 2 && atm.ExitOrders[0].OrderState == OrderState.Working && atm.ExitOrders[1].OrderState == OrderState.Working), "exits " + atm.ExitOrders.Count + ", running " + atm.Running);

			Order stop		= atm.GetStopOrders(0)[0];
			Order target	= atm.GetTargetOrders(0)[0];
			Assert.Equal(OrderAction.Sell, stop.OrderAction);
			Assert.Equal(entry.AvgFillPrice - 8 * 0.25, stop.StopPrice, 6);
			Assert.Equal(entry.AvgFillPrice + 16 * 0.25, target.LimitPrice, 6);
			Assert.Equal(stop.Oco, target.Oco);

			// the job thread keeps the running strategy with its orders
			Assert.True(TestEnvironment.WaitFor(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy2order where strategy = '" + atm.Id + "'")) == 3), "strategy orders in the database");
			Assert.Equal(1, Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select running from nt_strategy where id = '" + atm.Id + "'")));

			TestEnvironment.OnUiThread(delegate { atm.CloseStrategy(); });
			Assert.True(TestEnvironment.WaitFor(() => stop.OrderState == OrderState.Cancelled && target.OrderState == OrderState.Cancelled), "after close " + stop.OrderState + " " + target.OrderState);
		}
	}
}
