/*
 * Tests the Hosted adapter. Each test runs inside AdapterConnection.Run and connects as demo with
 * HostedOptions. It then checks login, prices and depth of an ES future, or orders with the
 * resulting position and account values on the demo!Demo!Demo account. Every test disconnects in a
 * finally block, so a failed assertion still ends the connection.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// The Hosted adapter (009) over the stand-in of its unmanaged library (stubs/HostedUnmanaged),
	/// whose user is demo/demo.
	/// </summary>
	public class HostedTests
	{
		/// <summary>
		/// Unlike the Gain helper it does not pump; callers read the status right away, so Connect
		/// must have finished the login by the time it returns.
		/// </summary>
		private static Connection Connect(string password, Action<ConnectionStatusEventArgs> status)
		{
			HostedOptions options = new HostedOptions();
			options.User		= "demo";
			options.Password	= password;
			return AdapterConnection.Connect(options, status);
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
				Assert.Contains("Unable to log in to Hosted", last.NativeError);

				Connection connection = Connect("demo", e => last = e);
				Assert.Equal(ConnectionStatus.Connected, connection.Status);
				// The account is listed under a three-part name joined with "!", not under the
				// user name alone.
				Assert.NotNull(connection.Accounts.FindByName("demo!Demo!Demo"));
				connection.Disconnect();
				Assert.True(AdapterConnection.Pump(2000, () => connection.Status == ConnectionStatus.Disconnected));
			});
		}

		[Fact]
		public void LevelOnePricesAndDepthOfAFuture()
		{
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("demo", e => {});
				try
				{
					Instrument	instrument	= connection.CreateInstrument("ES", InstrumentType.Future, Exchange.Globex, new DateTime(2026, 12, 1), 0, Right.Unknown);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					MarketDepth	marketDepth	= connection.MarketDepthStreams[instrument];
					marketData.Start();
					marketDepth.Start();
					// Waits for last, bid and ask, and for five levels on each side of the book.
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null && marketData.Bid != null && marketData.Ask != null && marketDepth.Bid.Count == 5 && marketDepth.Ask.Count == 5));
					Assert.True(marketData.Bid.Price < marketData.Ask.Price);
					// Level 0 is the best price: bids fall and asks rise from level 0 to level 4.
					Assert.True(marketDepth.Bid[0].Price > marketDepth.Bid[4].Price && marketDepth.Ask[0].Price < marketDepth.Ask[4].Price);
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
					Account		account		= connection.Accounts.FindByName("demo!Demo!Demo");
					Instrument	instrument	= connection.CreateInstrument("ES", InstrumentType.Future, Exchange.Globex, new DateTime(2026, 12, 1), 0, Right.Unknown);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					marketData.Start();
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null));

					Order market = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Market, 2, 0);
					Assert.True(AdapterConnection.Pump(5000, () => market.OrderState == OrderState.Filled && account.Positions.FindByInstrument(instrument) != null));
					Assert.Equal(2, market.Filled);
					// The first execution of the session is expected under the ID "1".
					Assert.NotNull(account.Executions.FindByExecId("1"));
					Position position = account.Positions.FindByInstrument(instrument);
					Assert.Equal(MarketPosition.Long, position.MarketPosition);
					Assert.Equal(2, position.Quantity);
					// The cash value is polled until the buy has brought it below 100000.
					Assert.True(AdapterConnection.Pump(5000, () => account.GetAccountValue(AccountItem.CashValue, Currency.UsDollar).Value < 100000));

					double tick = instrument.MasterInstrument.TickSize;
					// Fifty ticks under the last trade keeps the order working: with a last of
					// 5000.00 and a tick of 0.25 the limit is 4987.50.
					Order limit = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Limit, 1, marketData.Last.Price - 50 * tick);
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working));
					// The change moves the limit ten ticks closer, to 4990.00 in the example, and
					// raises the quantity from 1 to 3 in the same change.
					limit.LimitPrice	= marketData.Last.Price - 40 * tick;
					limit.Quantity		= 3;
					limit.Change();
					// The change is confirmed once the last history entry carries quantity 3.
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
