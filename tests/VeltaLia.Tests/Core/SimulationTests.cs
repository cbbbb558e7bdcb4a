/*
 * Connects the simulated data feed and trades its Sim101 account. Connect keeps one static
 * connection for every test and connects again only when there is none or it is no longer
 * Connected. Instrument sets an instrument's PriceLevel, which the simulated prices start from.
 * Submit creates and submits a one-contract Day order on the UI thread. The tests then wait with
 * TestEnvironment.WaitFor for fills, working and cancelled states, positions, realized profit,
 * prices and depth.
 */
using System.Reflection;
using VeltaLia.Cbi;
using Xunit;

namespace VeltaLia.Tests.Core
{
	/// <summary>
	/// The simulated data feed connected as the Control Center connects it, and orders on its
	/// Sim101 account filled from the simulated prices.
	/// </summary>
	public class SimulationTests
	{
		/// <summary>
		/// Shared by the tests in this class, so what one test leaves on Sim101 is seen by the
		/// next.
		/// </summary>
		private static Connection connection;

		internal static Connection Connect()
		{
			TestEnvironment.Start();
			// Returns the existing connection while it is Connected.
			if (connection == null || connection.Status != ConnectionStatus.Connected)
			{
				SimulatorOptions options = new SimulatorOptions();
				options.Name = "Simulated Data Feed";
				// Connection.Connect runs on the UI thread. The wait afterwards also requires
				// Sim101 to appear among the accounts.
				TestEnvironment.OnUiThread(delegate { connection = Connection.Connect(options); });
				Assert.True(TestEnvironment.WaitFor(() => connection.Status == ConnectionStatus.Connected && connection.Accounts.FindByName(Connection.SimulationAccountName) != null));
			}
			return connection;
		}

		/// <summary>
		/// An instrument with a start price, set as the instrument manager sets it.
		/// </summary>
		internal static Instrument Instrument(string name, double priceLevel)
		{
			TestEnvironment.Start();
			// Looks the instrument up by name, such as "NQ 03-27", and the assert fails for an
			// unknown name.
			Instrument instrument = Cbi.Instrument.GetObject(name);
			Assert.NotNull(instrument);
			// Sets the level that simulated prices start from. For ZB it is set before Connect,
			// since recovered positions start their prices at connect.
			instrument.MasterInstrument.PriceLevel = priceLevel;
			return instrument;
		}

		internal static Order Submit(Account account, Instrument instrument, OrderAction action, OrderType orderType, double limitPrice)
		{
			Order order = null;
			TestEnvironment.OnUiThread(delegate
			{
				// Always one contract, Day. limitPrice is passed through, with 0 after it and
				// empty strings for the last two arguments.
				order = account.CreateOrder(instrument, action, orderType, TimeInForce.Day, 1, limitPrice, 0, string.Empty, string.Empty);
				order.Submit();
			});
			return order;
		}

		[Fact]
		public void Sim101MarketOrderFillsAtSimulatedPriceAndLimitOrderWaits()
		{
			Instrument instrument	= Instrument("NQ 03-27", 20000);
			Connection connection	= Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);

			Order market = Submit(account, instrument, OrderAction.Buy, OrderType.Market, 0);
			Assert.True(TestEnvironment.WaitFor(() => market.OrderState == OrderState.Filled), "market order " + market.OrderState);
			Assert.Equal(1, market.Filled);
			// With a start price of 20000, the fill may land up to 10 points either way.
			Assert.InRange(market.AvgFillPrice, 19990, 20010);

			// A buy limit at 10000, half the start price, should stay Working until it is
			// cancelled.
			Order limit = Submit(account, instrument, OrderAction.Buy, OrderType.Limit, 10000);
			Assert.True(TestEnvironment.WaitFor(() => limit.OrderState == OrderState.Working), "limit order " + limit.OrderState);
			TestEnvironment.OnUiThread(delegate { limit.Cancel(); });
			Assert.True(TestEnvironment.WaitFor(() => limit.OrderState == OrderState.Cancelled), "limit order " + limit.OrderState);
			Assert.Equal(0, limit.Filled);
		}

		[Fact]
		public void PositionAndRealizedProfitFollowExecutions()
		{
			// an instrument no other test trades, priced before the connect: Sim101's positions are
			// kept from one connect to the next and start their prices there
			Instrument instrument	= Instrument("ZB 09-27", 110);
			Connection connection	= Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);

			Order buy = Submit(account, instrument, OrderAction.Buy, OrderType.Market, 0);
			Assert.True(TestEnvironment.WaitFor(() => buy.OrderState == OrderState.Filled), "buy " + buy.OrderState);
			// The position can appear after the fill, so it is waited for separately.
			Assert.True(TestEnvironment.WaitFor(() => account.Positions.FindByInstrument(instrument) != null));
			Position position = account.Positions.FindByInstrument(instrument);
			Assert.Equal(MarketPosition.Long, position.MarketPosition);
			Assert.Equal(1, position.Quantity);
			Assert.Equal(buy.AvgFillPrice, position.AvgPrice);

			// Realized profit is read before the round trip, so only this trade's change is
			// checked.
			double realized = account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value;
			Order sell = Submit(account, instrument, OrderAction.Sell, OrderType.Market, 0);
			Assert.True(TestEnvironment.WaitFor(() => sell.OrderState == OrderState.Filled), "sell " + sell.OrderState);
			Assert.True(TestEnvironment.WaitFor(() => account.Positions.FindByInstrument(instrument) == null || account.Positions.FindByInstrument(instrument).MarketPosition == MarketPosition.Flat));
			// For example, a buy at 110 and a sell at 110.5 with a point value of 1000 should add
			// 500.
			double expected = (sell.AvgFillPrice - buy.AvgFillPrice) * instrument.MasterInstrument.PointValue;
			Assert.True(TestEnvironment.WaitFor(() => System.Math.Abs(account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value - realized - expected) < 1e-6),
				"realized " + account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value + ", expected " + (realized + expected));
		}

		/// <summary>
		/// A position loaded from the broker with a size keeps it when its first fill comes: a sell
		/// of 3 on a loaded long 5 at 100 leaves long 2 at 100.
		/// </summary>
		[Fact]
		public void FirstFillOnALoadedPositionBuildsOnItsSize()
		{
			Instrument instrument	= Instrument("ZB 09-27", 110);
			// Long 5 at 100 with no account, built directly as a position loaded from the broker.
			Position position		= new Position(null, instrument, MarketPosition.Long, 5, Currency.UsDollar, 100);
			Execution sell			= new Execution("t-p1", null, instrument, instrument.Exchange, System.DateTime.Now, MarketPosition.Short, "t-po1", 3, 101);
			// AddExecution is private, so reflection picks the overload that takes a single
			// Execution.
			typeof(Position).GetMethod("AddExecution", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Execution) }, null).Invoke(position, new object[] { sell });
			Assert.Equal(MarketPosition.Long, position.MarketPosition);
			Assert.Equal(2, position.Quantity);
			// Selling 3 of 5 leaves 2 long, and the average stays 100 because the sell at 101 only
			// reduces the position.
			Assert.Equal(100, position.AvgPrice);
		}

		[Fact]
		public void SimulatedFeedGivesPricesAndTenDepthRowsPerSide()
		{
			// an instrument that other tests price alike: a connection kept from an earlier test
			// started the prices of Sim101's recovered positions at its connect
			Instrument instrument	= Instrument("TF 06-27", 2000);
			Connection connection	= Connect();
			VeltaLia.Data.MarketData	data	= connection.MarketDataStreams[instrument];
			VeltaLia.Data.MarketDepth	depth	= connection.MarketDepthStreams[instrument];
			// Empty handlers hold subscriptions on both streams during the wait, and finally
			// removes them.
			VeltaLia.Data.MarketDataItemEventHandler	onData	= delegate { };
			VeltaLia.Data.MarketDepthItemEventHandler	onDepth	= delegate { };
			data.MarketDataItem		+= onData;
			depth.MarketDepthItem	+= onDepth;
			try
			{
				// Ten depth rows are expected on each side.
				Assert.True(TestEnvironment.WaitFor(() => data.Last != null && data.Ask != null && data.Bid != null && depth.Ask.Count == 10 && depth.Bid.Count == 10));
				TestEnvironment.OnUiThread(delegate
				{
					Assert.InRange(data.Last.Price, 1990, 2010);
					// Bid sits one 0.1 step below ask, compared to 6 decimal places.
					Assert.Equal(data.Ask.Price - 0.1, data.Bid.Price, 6);
					Assert.Equal(depth.Ask[0].Price, data.Ask.Price, 6);
					for (int i = 1; i < 10; i++)
					{
						// Each ask row is 0.1 above the row before it and each bid row 0.1 below.
						// For example, asks of 2000.1 and 2000.2 pair with bids of 2000.0 and
						// 1999.9.
						Assert.Equal(depth.Ask[i - 1].Price + 0.1, depth.Ask[i].Price, 6);
						Assert.Equal(depth.Bid[i - 1].Price - 0.1, depth.Bid[i].Price, 6);
					}
				});
			}
			finally
			{
				data.MarketDataItem		-= onData;
				depth.MarketDepthItem	-= onDepth;
			}
		}
	}
}
