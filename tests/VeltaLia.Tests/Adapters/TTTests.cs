/*
 * Tests the TT adapter over FIX. For each test, Run starts a fresh StandIn named FixCounterparty
 * on a free port and runs the test inside AdapterConnection.Run with that port. It disposes the
 * StandIn afterwards, so no order or position carries over between tests. Connect builds TTOptions
 * whose sender ID and password must match the logon the StandIn was started with.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// The TT adapter (013) over FIX against the counterparty stand-in (stubs/FixCounterparty),
	/// started for each test on a free port, taking the logon VELTA/secret; one session carries
	/// orders and prices, for the account TT1.
	/// </summary>
	public class TTTests
	{
		/// <summary>
		/// The StandIn lives for the duration of the AdapterConnection.Run call and is disposed
		/// when that call returns, even if the test throws.
		/// </summary>
		private static void Run(Action<int> test)
		{
			int port = StandIn.FreePort();
			// The arguments read, for example, "--port 50123 --logon VELTA=secret", which are the
			// sender ID and password the Connect helper sends.
			using (new StandIn("FixCounterparty", port, "--port " + port + " --logon VELTA=secret"))
				AdapterConnection.Run(() => test(port));
		}

		/// <summary>
		/// Sets the port, the sender and target IDs, the password and the single account TT1; the
		/// password is the only value the tests vary.
		/// </summary>
		private static Connection Connect(int port, string password, Action<ConnectionStatusEventArgs> status)
		{
			TTOptions options = new TTOptions();
			options.Accounts			= new string[] { "TT1" };
			options.OrdersPort			= port;
			options.OrdersSenderCompId	= "VELTA";
			options.OrdersTargetCompId	= "TTGW";
			options.OrdersPassword		= password;
			return AdapterConnection.Connect(options, status);
		}

		private static Instrument Es(Connection connection)
		{
			return connection.CreateInstrument("ES", InstrumentType.Future, Exchange.Globex, new DateTime(2027, 3, 1), 0, Right.Unknown);
		}

		[Fact]
		public void WrongPasswordIsRefusedAndTheRightOneConnectsAndDisconnects()
		{
			Run(port =>
			{
				ConnectionStatusEventArgs last = null;
				Connection refused = Connect(port, "wrong", e => last = e);
				Assert.Equal(ConnectionStatus.Disconnected, refused.Status);
				Assert.Equal(ErrorCode.LoginFailed, last.Error);
				Assert.Contains("TT FIX logon refused: Invalid password", last.NativeError);

				Connection connection = Connect(port, "secret", e => last = e);
				Assert.Equal(ConnectionStatus.Connected, connection.Status);
				Assert.NotNull(connection.Accounts.FindByName("TT1"));
				connection.Disconnect();
				Assert.True(AdapterConnection.Pump(2000, () => connection.Status == ConnectionStatus.Disconnected));
			});
		}

		[Fact]
		public void LevelOnePricesAndDepth()
		{
			Run(port =>
			{
				Connection connection = Connect(port, "secret", e => {});
				try
				{
					Instrument	instrument	= Es(connection);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					MarketDepth	marketDepth	= connection.MarketDepthStreams[instrument];
					marketData.Start();
					marketDepth.Start();
					// Waits for last, bid and ask, and for five depth levels on each side.
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null && marketData.Bid != null && marketData.Ask != null && marketDepth.Bid.Count == 5 && marketDepth.Ask.Count == 5));
					Assert.True(marketData.Bid.Price < marketData.Ask.Price);
					// Bids fall from the best at level 0 to level 4.
					Assert.True(marketDepth.Bid[0].Price > marketDepth.Bid[4].Price);
				}
				finally { connection.Disconnect(); }
			});
		}

		[Fact]
		public void OrdersPlacedChangedCancelledAndFilledWithPosition()
		{
			Run(port =>
			{
				Connection connection = Connect(port, "secret", e => {});
				try
				{
					Account		account		= connection.Accounts.FindByName("TT1");
					Instrument	instrument	= Es(connection);
					MarketData	marketData	= connection.MarketDataStreams[instrument];
					marketData.Start();
					Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null));

					Order market = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Market, 2, 0);
					// A fill alone is not enough: the position must also be listed before it is
					// read.
					Assert.True(AdapterConnection.Pump(5000, () => market.OrderState == OrderState.Filled && account.Positions.FindByInstrument(instrument) != null));
					Assert.Equal(2, market.Filled);
					Position position = account.Positions.FindByInstrument(instrument);
					Assert.Equal(MarketPosition.Long, position.MarketPosition);
					Assert.Equal(2, position.Quantity);
					// With a fresh counterparty per test this fill is the position's only one, so
					// its average price equals the order's.
					Assert.Equal(market.AvgFillPrice, position.AvgPrice);

					double tick = instrument.MasterInstrument.TickSize;
					// Fifty ticks under the last trade keeps the buy working: with a last of
					// 5000.00 and a tick of 0.25 the limit is 4987.50. The change then moves it to
					// 4990.00 and the quantity to 3.
					Order limit = AdapterConnection.Submit(account, instrument, OrderAction.Buy, OrderType.Limit, 1, marketData.Last.Price - 50 * tick);
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working));
					limit.LimitPrice	= marketData.Last.Price - 40 * tick;
					limit.Quantity		= 3;
					limit.Change();
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Working && ((OrderStatusEventArgs) limit.History[limit.History.Count - 1]).Quantity == 3));
					// Besides the quantity, the confirmed status must echo the new limit price.
					Assert.Equal(limit.LimitPrice, ((OrderStatusEventArgs) limit.History[limit.History.Count - 1]).LimitPrice);
					limit.Cancel();
					Assert.True(AdapterConnection.Pump(5000, () => limit.OrderState == OrderState.Cancelled));
					// A cancelled order that never filled must report 0 filled.
					Assert.Equal(0, limit.Filled);
				}
				finally { connection.Disconnect(); }
			});
		}
	}
}
