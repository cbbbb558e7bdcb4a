/*
 * Tests the adapter's login, level one and depth data, bar history, and order handling against the
 * PFGTRADEAPI stub. Each test runs inside AdapterConnection.Run and makes its Connection through
 * Connect. Results arrive asynchronously, so each one is awaited with AdapterConnection.Pump,
 * given a timeout in milliseconds and a condition, and its boolean result is asserted. Tests that
 * connect with the right password disconnect in finally. One test reaches into private fields by
 * reflection so it can raise the stub's events itself.
 */
using System;
using System.Reflection;
using System.Threading;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// The Teltabex adapter (011) over the stand-in of its broker's COM API (stubs/PFGTRADEAPI, in
	/// process), whose account DEMO1 has the password demo and 100000 in cash.
	/// </summary>
	public class TeltabexTests
	{
		/// <summary>
		/// Points both the trade and the quote addresses at loopback. The status callback goes to
		/// AdapterConnection.Connect, and the first test uses it to keep the last status event.
		/// </summary>
		private static Connection Connect(string password, Action<ConnectionStatusEventArgs> status)
		{
			TeltabexOptions options = new TeltabexOptions();
			options.Account		= "DEMO1";
			options.Password	= password;
			options.TradeIPAddress	= "127.0.0.1";
			options.QuotesIPAddress	= "127.0.0.1";
			return AdapterConnection.Connect(options, status);
		}

		private static Instrument Es(Connection connection)
		{
			// A Globex future with a fixed expiry. The strike is 0 and the right is Unknown
			// because it is not an option.
			return connection.CreateInstrument("ES", InstrumentType.Future, Exchange.Globex, new DateTime(2027, 3, 1), 0, Right.Unknown);
		}

		[Fact]
		public void WrongPasswordIsRefusedAndTheRightOneConnectsAndDisconnects()
		{
			AdapterConnection.Run(() =>
			{
				ConnectionStatusEventArgs last = null;
				// A wrong password leaves the connection Disconnected, and the last status event
				// carries LoginFailed together with the stub's native message text.
				Connection refused = Connect("wrong", e => last = e);
				Assert.Equal(ConnectionStatus.Disconnected, refused.Status);
				Assert.Equal(ErrorCode.LoginFailed, last.Error);
				Assert.Contains("Invalid account or password", last.NativeError);

				Connection connection = Connect("demo", e => last = e);
				Assert.Equal(ConnectionStatus.Connected, connection.Status);
				Assert.NotNull(connection.Accounts.FindByName("DEMO1"));
				connection.Disconnect();
				// Disconnect finishes asynchronously, so the status is polled for up to 2000 ms.
				Assert.True(AdapterConnection.Pump(2000, () => connection.Status == ConnectionStatus.Disconnected));
			});
		}

		[Fact]
		public void LevelOnePricesAndDepth()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Instrument	instrument	= Es(connection);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					MarketDepth	marketDepth	= connection.MarketDepthStreams[instrument];
					marketData.Start();
					marketDepth.Start();
					// Waits until last, bid and ask are present and both depth sides hold five
					// rows.
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null && marketData.Bid != null && marketData.Ask != null && marketDepth.Bid.Count == 5 && marketDepth.Ask.Count == 5));
					Assert.True(marketData.Bid.Price < marketData.Ask.Price);
					// Row 0 is the best bid, so prices fall from row 0 to row 4.
					Assert.True(marketDepth.Bid[0].Price > marketDepth.Bid[4].Price);
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void MinuteDayAndTickHistory()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					// Monday to Friday, one session of 405 minutes a day
					Bars minutes = new Bars(Es(connection), new Period(PeriodType.Minute, 1, MarketDataType.Last), new DateTime(2026, 12, 7), new DateTime(2026, 12, 11), false, false);
					// Five weekdays of one 405-minute session give 5 × 405 = 2025 minute bars.
					connection.IBars.Request(minutes);
					Assert.True(AdapterConnection.Pump(5000, () => minutes.Count == 5 * 405));

					// The range runs two days longer than the minute request, yet exactly five day
					// bars are expected.
					Bars days = new Bars(Es(connection), new Period(PeriodType.Day, 1, MarketDataType.Last), new DateTime(2026, 12, 7), new DateTime(2026, 12, 13), false, false);
					connection.IBars.Request(days);
					Assert.True(AdapterConnection.Pump(5000, () => days.Count == 5));
					// The Friday day bar closes where the last minute bar closes, which ties the
					// two histories together.
					Assert.Equal(minutes.GetClose(minutes.Count - 1), days.GetClose(4));

					Bars ticks = new Bars(Es(connection), new Period(PeriodType.Tick, 1, MarketDataType.Last), new DateTime(2026, 12, 11), new DateTime(2026, 12, 11), false, false);
					connection.IBars.Request(ticks);
					// One day of ticks is expected to give 405 bars, as many as that day's minute
					// bars.
					Assert.True(AdapterConnection.Pump(5000, () => ticks.Count == 405));
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void ARequestAfterTheHistoryServerDroppedMidRequestGetsOnlyItsOwnBars()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					// Reads the connection's private adapter, then that adapter's static
					// teltabexServer field, so the test can invoke the stub's HistoricQuotes and
					// StatusMessage handlers directly.
					object adapter = typeof(Connection).GetField("adapter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connection);
					PFGTRADEAPI.PFGAPIClass server = (PFGTRADEAPI.PFGAPIClass) adapter.GetType().GetField("teltabexServer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
					Bars dropped = new Bars(Es(connection), new Period(PeriodType.Minute, 1, MarketDataType.Last), new DateTime(2026, 12, 7), new DateTime(2026, 12, 11), false, false);
					// This request is the one the simulated drop cuts off.
					connection.IBars.Request(dropped);
					// the server sends a first chunk and then drops the historic data connection
					string chunk = "!START!\nM20261207 0700,6000,6000.25,6000,6000.25,10\n", status = "Disconnected from historic data server";
					((PFGTRADEAPI.TextEventHandler) typeof(PFGTRADEAPI.PFGAPIClass).GetField("HistoricQuotes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server))(ref chunk);
					((PFGTRADEAPI.TextEventHandler) typeof(PFGTRADEAPI.PFGAPIClass).GetField("StatusMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server))(ref status);
					// The callback passed to the stub's private Post sets sent. The pump waits for
					// that before the dropped request's count is checked.
					ManualResetEvent sent = new ManualResetEvent(false);
					typeof(PFGTRADEAPI.PFGAPIClass).GetMethod("Post", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(server, new object[] {(ThreadStart) (() => sent.Set())});
					Assert.True(AdapterConnection.Pump(5000, () => sent.WaitOne(0)));
					// The one bar in the partial chunk is never delivered: a request cut off by
					// the disconnect status gets no bars.
					Assert.Equal(0, dropped.Count);

					Bars minutes = new Bars(Es(connection), new Period(PeriodType.Minute, 1, MarketDataType.Last), new DateTime(2026, 12, 7), new DateTime(2026, 12, 11), false, false);
					connection.IBars.Request(minutes);
					// Waits for at least the full count, then requires exactly 2025. One bar left
					// over from the dropped chunk would make the count 2026.
					Assert.True(AdapterConnection.Pump(5000, () => minutes.Count >= 5 * 405));
					Assert.Equal(5 * 405, minutes.Count);
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void OrdersPlacedChangedCancelledAndFilledWithPositionAndAccountValues()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Account		account		= connection.Accounts.FindByName("DEMO1");
					Instrument	instrument	= Es(connection);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					marketData.Start();
					// Needs a last price, which the limit prices below build on, and the cash
					// value, which shows that account values have arrived.
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null && account.GetAccountValue(AccountItem.CashValue, Currency.UsDollar) != null));
					Position before = account.Positions.FindByInstrument(instrument);
					// Signed starting size: long counts as positive, short as negative, none as 0.
					// After a buy of 2 the size is |quantity + 2|, so short 1 becomes long 1.
					int quantity = before == null ? 0 : before.MarketPosition == MarketPosition.Long ? before.Quantity : -before.Quantity;

					// Quantity 2 with price 0, as a market order needs no limit.
					Order market = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Market, 2, 0);
					Assert.True(AdapterConnection.Pump(5000, () => market.OrderState == OrderState.Filled));
					Assert.Equal(2, market.Filled);
					Assert.True(AdapterConnection.Pump(5000, () => account.Positions.FindByInstrument(instrument) != null && account.Positions.FindByInstrument(instrument).Quantity == Math.Abs(quantity + 2)));
					Assert.NotNull(account.GetAccountValue(AccountItem.NetLiquidation, Currency.UsDollar));

					double tick = instrument.MasterInstrument.TickSize;
					// A buy limit 50 ticks under last should stay Working. With a tick of 0.25 it
					// sits 12.5 points below.
					Order limit = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Limit, 1, marketData.Last.Price - 50 * tick);
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working));
					limit.LimitPrice	= marketData.Last.Price - 40 * tick;
					limit.Quantity		= 3;
					// Sends the new price and quantity together. The newest history entry must
					// then show quantity 3 and the new limit price.
					limit.Change();
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working && ((OrderStatusEventArgs) limit.History[limit.History.Count - 1]).Quantity == 3));
					Assert.Equal(limit.LimitPrice, ((OrderStatusEventArgs) limit.History[limit.History.Count - 1]).LimitPrice);
					limit.Cancel();
					// Cancelling the order must leave it with nothing filled.
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Cancelled));
					Assert.Equal(0, limit.Filled);
				}
				finally { connection.Disconnect(); }
			});
		}
	}
}
