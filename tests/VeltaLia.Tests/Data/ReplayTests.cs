using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class ReplayTests
	{
		/// <summary>
		/// Prices of a connection the code records (the external feed; the simulated feed and
		/// replay itself are never recorded) are recorded by the Recorder window and played back,
		/// in order and at their times, through the market replay connection; the Recorder's export
		/// of their day holds them. They are recorded between local midnight and Eastern midnight
		/// (this machine's clock runs on UTC), so their day, the Eastern date that names their
		/// folder, is yesterday: the replay's default dates.
		/// </summary>
		[Fact]
		public void RecordedPricesPlayBackThroughReplayConnection()
		{
			Connection external	= ExternalFeedTests.Connect();
			Instrument instrument	= Instrument.GetObject("FDAX 06-27");
			DateTime start			= DateTime.Now.Date.AddHours(2);
			double[] prices = { 24000.5, 24001, 23999.5 };
			MarketDataItemEventHandler ignore = (sender, e) => {};
			external.MarketDataStreams[instrument].MarketDataItem += ignore;
			try
			{
				global::VeltaLia.Server.Recorder window = StartRecorder(external, instrument, start);
				for (int i = 0; i < prices.Length; i++)
					ExternalFeedTests.Ati("LAST;FDAX 06-27;" + prices[i].ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + (i + 2) + ";" + start.AddSeconds(i + 1).ToString("yyyyMMddHHmmss"));
				Assert.True(TestEnvironment.WaitFor(() => external.MarketDataStreams[instrument].Last != null && external.MarketDataStreams[instrument].Last.Price == prices[2]));
				TestEnvironment.OnUiThread(delegate { window.Close(); });
				Assert.False(external.MarketDataStreams[instrument].RecordingReplayData);
				Assert.Equal(prices, Exported(external, instrument, start));
			}
			finally
			{
				external.MarketDataStreams[instrument].MarketDataItem -= ignore;
				ExternalFeedTests.Disconnect(external);
			}

			// played back through market replay, from the start of the recorded data
			ReplayOptions options = new ReplayOptions();
			options.Name = "Market Replay";
			Connection replay = null;
			List<MarketDataEventArgs> played = new List<MarketDataEventArgs>();
			MarketDataItemEventHandler handler = (sender, e) => { if (e.MarketDataType == MarketDataType.Last) played.Add(e); };
			TestEnvironment.OnUiThread(delegate { replay = Connection.Connect(options); });
			try
			{
				Assert.True(TestEnvironment.WaitFor(() => replay.Status == ConnectionStatus.Connected), "replay " + replay.Status);
				replay.MarketDataStreams[instrument].MarketDataItem += handler;
				// played at 1x, as the replay control center's play button sets it
				object controlCenter = typeof(global::VeltaLia.Gui.Globals).GetField("ReplayControlCenter", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				TestEnvironment.OnUiThread(delegate { controlCenter.GetType().GetProperty("ReplaySpeed").SetValue(controlCenter, 1, null); });
				Assert.True(TestEnvironment.WaitFor(() => played.Count >= prices.Length, 30000), "played " + played.Count);
				// each recorded trade once: none comes again in the replay's next seconds
				TestEnvironment.WaitFor(() => played.Count > prices.Length, 2000);
				Assert.Equal(prices, played.Select(e => e.Price).ToArray());
				Assert.Equal(new long[] { 2, 3, 4 }, played.Select(e => e.Volume).ToArray());
				Assert.Equal(start.AddSeconds(3), played[2].Time);
			}
			finally
			{
				replay.MarketDataStreams[instrument].MarketDataItem -= handler;
				TestEnvironment.OnUiThread(delegate { replay.Disconnect(); });
			}
		}

		/// <summary>
		/// The Recorder window started on the instrument, recording on the external feed (the
		/// Recorder records on the first connected connection that serves the instrument, so the
		/// simulated feed is disconnected) once its client's time stamp set the feed's clock to
		/// start. The caller subscribes to the instrument first, so the time stamp comes through.
		/// </summary>
		private static global::VeltaLia.Server.Recorder StartRecorder(Connection external, Instrument instrument, DateTime start)
		{
			TestEnvironment.OnUiThread(delegate
			{
				foreach (Connection connection in Globals.Connections.Cast<Connection>().ToArray())
					if (connection.Options.Provider == Provider.Simulator)
						connection.Disconnect();
			});
			ExternalFeedTests.Ati("LAST;" + instrument.FullName + ";24000;1;" + start.ToString("yyyyMMddHHmmss"));
			Assert.True(TestEnvironment.WaitFor(() => external.Now == start));
			XmlElement root		= Globals.ConfigFile[Globals.ProductName];
			XmlElement recorder	= root["Recorder"] ?? (XmlElement) root.AppendChild(Globals.ConfigFile.CreateElement("Recorder"));
			recorder.RemoveAll();
			recorder.AppendChild(Globals.ConfigFile.CreateElement("Instruments")).AppendChild(Globals.ConfigFile.CreateElement("Instrument")).InnerText = instrument.ToString();
			global::VeltaLia.Server.Recorder window = null;
			TestEnvironment.OnUiThread(delegate { window = new global::VeltaLia.Server.Recorder(); window.Show(); });
			Assert.True(TestEnvironment.WaitFor(() => external.MarketDataStreams[instrument].RecordingReplayData));
			return window;
		}

		/// <summary>
		/// The last prices that Recorder > Export... of the recording's day (From and To that day,
		/// the Eastern date before start's) holds.
		/// </summary>
		private static double[] Exported(Connection connection, Instrument instrument, DateTime start)
		{
			string export = Path.Combine(Path.GetTempPath(), "replay-export.txt");
			connection.MarketDataStreams[instrument].Dump(start.Date.AddDays(-1), start.Date.AddDays(-1), export);
			return File.ReadAllLines(export).Select(line => line.Split(';')).Where(field => field[0] == ((int) MarketDataType.Last).ToString())
				.Select(field => double.Parse(field[2], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>
		/// Trades recorded since the Recorder's last write (its connection's timer writes every
		/// half minute) are written when their connection is disconnected, the Recorder still
		/// open: the export of their day holds them all.
		/// </summary>
		[Fact]
		public void TradesRecordedBeforeDisconnectAreWritten()
		{
			Connection external	= ExternalFeedTests.Connect();
			Instrument instrument	= Instrument.GetObject("FDAX 09-27");
			DateTime start			= DateTime.Now.Date.AddHours(2);
			global::VeltaLia.Server.Recorder window = null;
			MarketDataItemEventHandler ignore = (sender, e) => {};
			external.MarketDataStreams[instrument].MarketDataItem += ignore;
			try
			{
				window = StartRecorder(external, instrument, start);
				ExternalFeedTests.Ati("LAST;FDAX 09-27;24100;2;" + start.AddSeconds(1).ToString("yyyyMMddHHmmss"), "LAST;FDAX 09-27;24100.5;3;" + start.AddSeconds(2).ToString("yyyyMMddHHmmss"));
				Assert.True(TestEnvironment.WaitFor(() => external.MarketDataStreams[instrument].Last != null && external.MarketDataStreams[instrument].Last.Price == 24100.5));
				// File > Disconnect, well before the timer's next write
				TestEnvironment.OnUiThread(delegate { external.Disconnect(); });
				Assert.Equal(new double[] { 24100, 24100.5 }, Exported(external, instrument, start));
			}
			finally
			{
				external.MarketDataStreams[instrument].MarketDataItem -= ignore;
				ExternalFeedTests.Disconnect(external);
				TestEnvironment.OnUiThread(delegate { if (window != null) window.Close(); });
			}
		}
	}
}
