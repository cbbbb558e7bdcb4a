using System;
using System.IO;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// The BarChart feed (006) against its server's stand-in (stubs/BarChartServer), which makes
	/// a trade and a quote of MSFT every second; Config.xml Servers/BarChart points the adapter at it.
	/// </summary>
	public class BarChartTests
	{
		private static Connection Connect(string server, Action<ConnectionStatusEventArgs> status)
		{
			new ConfigSerializer(new string[] { "Servers", "BarChart" }, server).Serialize();
			BarChartOptions options = new BarChartOptions();
			options.User		= "demo";
			options.Password	= "demo";
			return AdapterConnection.Connect(options, status);
		}

		[Fact]
		public void PricesAndBarsFromTheServer()
		{
			int port = StandIn.FreePort();
			using (new StandIn("BarChartServer", port, port + " MSFT=400:0.01"))
				AdapterConnection.Run(() =>
				{
					Connection connection = Connect("127.0.0.1:" + port, e => {});
					Assert.Equal(ConnectionStatus.Connected, connection.Status);
					try
					{
						Instrument	instrument	= connection.CreateInstrument("MSFT", InstrumentType.Stock, Exchange.Default, Globals.MaxDate, 0, Right.Unknown);
						MarketData	marketData	= connection.MarketDataStreams[instrument];
						marketData.Start();
						Assert.True(AdapterConnection.Pump(5000, () => marketData.Last != null && marketData.Bid != null && marketData.Ask != null));
						Assert.True(marketData.Bid.Price < marketData.Ask.Price);

						Bars bars = new Bars(instrument, new Period(PeriodType.Tick, 1, MarketDataType.Last), DateTime.Today, DateTime.Today, false, false);
						connection.IBars.Request(bars);
						Assert.True(AdapterConnection.Pump(5000, () => bars.Count > 0));
						Assert.InRange(bars.GetClose(bars.Count - 1), 300, 500);
					}
					finally { connection.Disconnect(); }
				});
		}

		/// <summary>
		/// A future's bars asked for as a chart asks for them while the feed (which serves daily
		/// bars) is connected: the contract's rollover offsets are worked out first, from the
		/// feed's daily bars in the Default session, then the feed's bars and trades come in.
		/// </summary>
		[Fact]
		public void BarsOfAFutureWithTheFeedConnected()
		{
			int port = StandIn.FreePort();
			using (new StandIn("BarChartServer", port, port + " \"ES 03-27=6000:0.25\""))
				AdapterConnection.Run(() =>
				{
					Connection connection = Connect("127.0.0.1:" + port, e => {});
					Assert.Equal(ConnectionStatus.Connected, connection.Status);
					try
					{
						Instrument instrument = Instrument.GetObject("ES 03-27");
						Bars bars = Bars.GetBars(instrument, new Period(PeriodType.Minute, 1, MarketDataType.Last), DateTime.Today, DateTime.Today, instrument.MasterInstrument.Session, false, false);
						Assert.True(AdapterConnection.Pump(5000, () => bars.Count > 0));
						Assert.InRange(bars.GetClose(bars.Count - 1), 5000, 7000);
						foreach (RollOver rollover in instrument.MasterInstrument.RollOverCollection)
							if (rollover.Date <= DateTime.Today)
								Assert.False(double.IsNaN(rollover.Offset), "offset of " + rollover.Date);
						// the minute bars stored from the feed's trades leave with the series
						bars.Dispose();
						Assert.True(AdapterConnection.Pump(20000, () => bars.PoolSource == null));
					}
					finally
					{
						connection.Disconnect();
						foreach (string folder in Directory.GetDirectories(TestEnvironment.UserDataDir + "db", "ES 03-27", SearchOption.AllDirectories))
							Directory.Delete(folder, true);
					}
				});
		}

		[Fact]
		public void AWrongServerAddressGivesTheAdaptersError()
		{
			ConnectionStatusEventArgs last = null;
			AdapterConnection.Run(() =>
			{
				Connection connection = Connect("127.0.0.1:" + StandIn.FreePort(), e => last = e);
				Assert.Equal(ConnectionStatus.Disconnected, connection.Status);
				Assert.Equal(ErrorCode.ServerConnectionIsBroken, last.Error);
				Assert.Contains("Unable to connect to BarChart server", last.NativeError);
			});
		}
	}
}
