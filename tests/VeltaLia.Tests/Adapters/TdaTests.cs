/*
 * Tests the Tda adapter with the user demo. It covers login, level one and depth for the MSFT
 * stock, and minute and daily history. It also covers account values right after connecting, and
 * orders with their position and account values on account demo-1. Each test runs inside
 * AdapterConnection.Run and disconnects in a finally block; Connect returns as soon as
 * AdapterConnection.Connect does, so status is read at once.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// The Tda adapter (012) over the stand-in of TDADLL.dll (stubs/TdaDll), whose user is
	/// demo/demo with the account demo-1.
	/// </summary>
	public class TdaTests
	{
		private static Connection Connect(string password, Action<ConnectionStatusEventArgs> status)
		{
			TdaOptions options = new TdaOptions();
			options.User		= "demo";
			options.Password	= password;
			return AdapterConnection.Connect(options, status);
		}

		/// <summary>
		/// A stock on the default exchange, with Globals.MaxDate as expiry, strike 0 and no right.
		/// </summary>
		private static Instrument Msft(Connection connection)
		{
			return connection.CreateInstrument("MSFT", InstrumentType.Stock, Exchange.Default, Globals.MaxDate, 0, Right.Unknown);
		}

		[Fact]
		public void WrongPasswordIsRefusedAndTheRightOneConnectsAndDisconnects()
		{
			AdapterConnection.Run(() =>
			{
				ConnectionStatusEventArgs last = null;
				Connection refused = Connect("wrong", e => last = e);
				Assert.Equal(ConnectionStatus.Disconnected, refused.Status);
				Assert.Equal(ErrorCode.LoginFailed, last.Error);
				Assert.Contains("Unable to log in to TDA", last.NativeError);

				Connection connection = Connect("demo", e => last = e);
				Assert.Equal(ConnectionStatus.Connected, connection.Status);
				Assert.NotNull(connection.Accounts.FindByName("demo-1"));
				connection.Disconnect();
				Assert.True(AdapterConnection.Pump(2000, () => connection.Status == ConnectionStatus.Disconnected));
			});
		}

		[Fact]
		public void LevelOnePricesAndDepthOfAStock()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Instrument	instrument	= Msft(connection);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					MarketDepth	marketDepth	= connection.MarketDepthStreams[instrument];
					marketData.Start();
					marketDepth.Start();
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null && marketData.Bid != null && marketData.Ask != null && marketDepth.Bid.Count == 5 && marketDepth.Ask.Count == 5));
					Assert.True(marketData.Bid.Price < marketData.Ask.Price);
					// Each depth row carries a market maker, which for the top bid must be "STUB".
					Assert.Equal("STUB", marketDepth.Bid[0].MarketMaker);
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void HistoricalMinuteAndDailyBars()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					// Monday to Friday: 390 one-minute bars a day, and five daily bars
					Bars minutes = new Bars(Msft(connection), new Period(PeriodType.Minute, 1, MarketDataType.Last), new DateTime(2026, 12, 7), new DateTime(2026, 12, 11), false, false);
					connection.IBars.Request(minutes);
					// Five weekdays of 390 bars each give 5 × 390 = 1950 bars, checked as an exact
					// count.
					Assert.True(AdapterConnection.Pump(5000, () => minutes.Count == 5 * 390));

					// This range ends two days after the minute range does, yet five daily bars
					// are expected, so those two days must add none.
					Bars days = new Bars(Msft(connection), new Period(PeriodType.Day, 1, MarketDataType.Last), new DateTime(2026, 12, 7), new DateTime(2026, 12, 13), false, false);
					connection.IBars.Request(days);
					Assert.True(AdapterConnection.Pump(5000, () => days.Count == 5));
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void AccountValuesAfterConnecting()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Account account = connection.Accounts.FindByName("demo-1");
					// Pumps until net liquidation is nonzero, then reads cash and buying power
					// once.
					Assert.True(AdapterConnection.Pump(3000, () => account.GetAccountValue(AccountItem.NetLiquidation, Currency.UsDollar).Value != 0));
					Assert.Equal(100000, account.GetAccountValue(AccountItem.CashValue, Currency.UsDollar).Value);
					// Buying power is expected at twice the 100000 cash.
					Assert.Equal(200000, account.GetAccountValue(AccountItem.BuyingPower, Currency.UsDollar).Value);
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
					Account		account		= connection.Accounts.FindByName("demo-1");
					Instrument	instrument	= Msft(connection);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					marketData.Start();
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null));

					// A market buy of 100 shares; the price argument is 0 for a market order.
					Order market = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Market, 100, 0);
					Assert.True(AdapterConnection.Pump(5000, () => market.OrderState == OrderState.Filled && account.Positions.FindByInstrument(instrument) != null));
					Assert.Equal(100, market.Filled);
					// The first execution of the session is expected under the ID "1".
					Assert.NotNull(account.Executions.FindByExecId("1"));
					Position position = account.Positions.FindByInstrument(instrument);
					Assert.Equal(MarketPosition.Long, position.MarketPosition);
					Assert.Equal(100, position.Quantity);
					// Polled until the buy has brought cash below 100000.
					Assert.True(AdapterConnection.Pump(5000, () => account.GetAccountValue(AccountItem.CashValue, Currency.UsDollar).Value < 100000));

					double tick = instrument.MasterInstrument.TickSize;
					// Fifty ticks under the last trade keeps the buy working: with a last of
					// 300.00 and a tick of 0.01 the limit is 299.50.
					Order limit = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Limit, 1, marketData.Last.Price - 50 * tick);
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working));
					// The change moves the limit ten ticks closer, to 299.60 in the example, and
					// raises the quantity from 1 to 3 in one change.
					limit.LimitPrice	= marketData.Last.Price - 40 * tick;
					limit.Quantity		= 3;
					limit.Change();
					// The change is confirmed once the last history entry shows quantity 3.
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working && ((OrderStatusEventArgs) limit.History[limit.History.Count - 1]).Quantity == 3));
					limit.Cancel();
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Cancelled));
					Assert.Equal(0, limit.Filled);
				}
				finally { connection.Disconnect(); }
			});
		}
	}
}
