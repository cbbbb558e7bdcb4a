using System;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// The Gain service with its rate stream (stubs/GainService, user demo/demo), started once on
	/// free ports that Config.xml Servers/GainUrl, GainRatesHost and GainRatesPort name: the adapter
	/// reads them once.
	/// </summary>
	public sealed class GainService : IDisposable
	{
		private readonly StandIn standIn;

		public GainService()
		{
			TestEnvironment.Start();
			int soapPort = StandIn.FreePort(), ratesPort = StandIn.FreePort();
			// The adapter reads these settings once, so they are written before any connection is
			// made.
			new ConfigSerializer(new string[] { "Servers", "GainUrl" }, "http://127.0.0.1:" + soapPort + "/Service.asmx").Serialize();
			new ConfigSerializer(new string[] { "Servers", "GainRatesHost" }, "127.0.0.1").Serialize();
			new ConfigSerializer(new string[] { "Servers", "GainRatesPort" }, ratesPort.ToString()).Serialize();
			standIn = new StandIn("GainService", soapPort, soapPort + " " + ratesPort);
		}

		public void Dispose()
		{
			standIn.Dispose();
		}
	}

	public class GainTests : IClassFixture<GainService>
	{
		/// <summary>
		/// The account arrives after the connection is established, so this waits up to 5 s for
		/// "demo". On a refused login the wait times out and the connection comes back
		/// Disconnected, which callers check.
		/// </summary>
		private static Connection Connect(string password, Action<ConnectionStatusEventArgs> status, Mode mode = Mode.Live)
		{
			GainOptions options = new GainOptions();
			options.User		= "demo";
			options.Password	= password;
			options.Mode		= mode;
			Connection connection = AdapterConnection.Connect(options, status);
			AdapterConnection.Pump(5000, () => connection.Accounts.FindByName("demo") != null);
			return connection;
		}

		private static Instrument Currency(Connection connection, string name)
		{
			// As a currency, the instrument has no expiry (Globals.MaxDate), a strike of 0 and
			// Right.Unknown.
			return connection.CreateInstrument(name, InstrumentType.Currency, Exchange.Default, Globals.MaxDate, 0, Right.Unknown);
		}

		[Fact]
		public void WrongPasswordIsRefusedAndTheRightOneConnectsAndDisconnects()
		{
			AdapterConnection.Run(() =>
			{
				ConnectionStatusEventArgs last = null;
				// The status callback keeps the last event, so its error code and native message
				// can be checked after the refusal.
				Connection refused = Connect("wrong", e => last = e);
				Assert.Equal(ConnectionStatus.Disconnected, refused.Status);
				Assert.Equal(ErrorCode.LoginFailed, last.Error);
				Assert.Contains("Gain refused the login of user 'demo'", last.NativeError);

				Connection connection = Connect("demo", e => last = e);
				Assert.Equal(ConnectionStatus.Connected, connection.Status);
				Assert.NotNull(connection.Accounts.FindByName("demo"));
				connection.Disconnect();
				// The Disconnected status arrives as an event, so it is pumped for rather than
				// read at once.
				Assert.True(AdapterConnection.Pump(2000, () => connection.Status == ConnectionStatus.Disconnected));
			});
		}

		[Fact]
		public void RatesForTwoSymbols()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					MarketData eurusd = connection.MarketDataStreams[Currency(connection, "EURUSD")];
					MarketData usdjpy = connection.MarketDataStreams[Currency(connection, "USDJPY")];
					eurusd.Start();
					usdjpy.Start();
					Assert.True(AdapterConnection.Pump(5000, () => eurusd.Bid != null && eurusd.Ask != null && usdjpy.Bid != null && usdjpy.Ask != null));
					// InRange checks both that the bid is at least 0.5 and that it is no higher
					// than the ask.
					Assert.InRange(eurusd.Bid.Price, 0.5, eurusd.Ask.Price);
					Assert.InRange(usdjpy.Bid.Price, 100, usdjpy.Ask.Price);
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void AccountValues()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Account	account	= connection.Accounts.FindByName("demo");
					double	cash	= 0;
					// read once: the values are replaced on the program's thread
					Assert.True(AdapterConnection.Pump(5000, () =>
					{
						// Account values are replaced on the program's thread, so they are read
						// inside the pump and the last read is kept in cash.
						AccountValue value = account.GetAccountValue(AccountItem.CashValue, Cbi.Currency.UsDollar);
						cash = value == null ? 0 : value.Value;
						return cash == 50000 && account.GetAccountValue(AccountItem.NetLiquidation, Cbi.Currency.UsDollar) != null;
					}));
					Assert.Equal(50000, cash);
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void UnnamedMarketOrderFilledAndLimitOrderPlacedChangedCancelled()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Account		account		= connection.Accounts.FindByName("demo");
					Instrument	instrument	= Currency(connection, "EURUSD");
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					marketData.Start();
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Ask != null));

					// The limit price of 0 plays no part in a market order.
					Order market = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Market, 200000, 0);
					Assert.True(AdapterConnection.Pump(5000, () => market.OrderState == OrderState.Filled));
					Assert.Equal(200000, market.Filled);
					Assert.InRange(market.AvgFillPrice, 0.5, 2);
					// the broker reports a live account's position
					Assert.True(AdapterConnection.Pump(5000, () => account.Positions.FindByInstrument(instrument) != null && account.Positions.FindByInstrument(instrument).Quantity == 200000));

					double	pip		= instrument.MasterInstrument.TickSize;
					// Placing the order 200 pips below the bid keeps it working. For example, with
					// a bid of 1.1000 and a tick of 0.0001 it sits at 1.0800.
					Order	limit	= AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Limit, 100000, marketData.Bid.Price - 200 * pip);
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working));
					// The change moves it to 100 pips below, rounded to 4 places (1.0900 in the
					// example), so it still does not fill.
					limit.LimitPrice = Math.Round(marketData.Bid.Price - 100 * pip, 4);
					limit.Change();
					// The change counts as confirmed only when the newest history entry carries
					// the new limit price.
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working && ((OrderStatusEventArgs) limit.History[limit.History.Count - 1]).LimitPrice == limit.LimitPrice));
					limit.Cancel();
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Cancelled));
					Assert.Equal(0, limit.Filled);
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void ASecondMarketOrderSentWhileTheFirstIsPendingIsFilledToo()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Account		account		= connection.Accounts.FindByName("demo");
					Instrument	instrument	= Currency(connection, "EURUSD");
					// sent at once, so the buy is still pending; the sell brings the position back
					Order buy	= AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Market, 100000, 0, send: false);
					// Both orders are made first and then sent back to back, so the sell reaches
					// the adapter while the buy is still pending.
					Order sell	= AdapterConnection.Submit(account, instrument, OrderAction.Sell, OrderType.Market, 100000, 0, send: false);
					AdapterConnection.Send(buy);
					AdapterConnection.Send(sell);
					Assert.True(AdapterConnection.Pump(5000, () => buy.OrderState == OrderState.Filled && sell.OrderState == OrderState.Filled));
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void AWorkingOrderIsBackAfterAReconnect()
		{
			AdapterConnection.Run(() =>
			{
				// Gain's demo: the default licence makes orders on simulation accounts only
				Connection connection = Connect("demo", e => {}, Mode.Simulation);
				Instrument instrument = Currency(connection, "EURUSD");
				// A sell limit at 2 stays working, since the test above expects EURUSD fills to
				// come in between 0.5 and 2.
				Order limit = AdapterConnection.Submit(connection.Accounts.FindByName("demo"), instrument, OrderAction.Sell, OrderType.Limit, 100000, 2);
				Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working));
				connection.Disconnect();

				// The new connection has its own account objects, so the order is looked up again
				// by its OrderId.
				connection = Connect("demo", e => {}, Mode.Simulation);
				try
				{
					Account account = connection.Accounts.FindByName("demo");
					Order order = null;
					// The order is assigned inside the lambda so the later assertions use the copy
					// the reconnect restored.
					Assert.True(AdapterConnection.Pump(5000, () => (order = account.Orders.FindByOrderId(limit.OrderId)) != null && order.OrderState == OrderState.Working));
					Assert.Equal(2, order.LimitPrice);
					Assert.Equal(OrderAction.Sell, order.OrderAction);
					order.Cancel();
					Assert.True(AdapterConnection.Pump(5000, () => order.OrderState == OrderState.Cancelled));
				}
				finally { connection.Disconnect(); }
			});
		}
	}
}
