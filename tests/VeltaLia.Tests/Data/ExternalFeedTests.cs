using System;
using System.IO;
using System.Net.Sockets;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Tests.Adapters;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class ExternalFeedTests
	{
		/// <summary>
		/// The external data feed connected as the Control Center connects it, with the automated
		/// trading interface's server taking its clients' calls on a free port of this machine.
		/// The caller disconnects it (Disconnect), so its Sim101 account leaves with it.
		/// </summary>
		internal static Connection Connect()
		{
			TestEnvironment.Start();
			new ConfigSerializer(new string[] { "Servers", "AtiPort" }, StandIn.FreePort().ToString()).Serialize();
			Globals.AtiServer.Close();
			Globals.AtiServer.Connect();
			ExternalOptions options = new ExternalOptions();
			options.Name = "External Data Feed";
			Connection connection = null;
			TestEnvironment.OnUiThread(delegate { connection = Connection.Connect(options); });
			Assert.True(TestEnvironment.WaitFor(() => connection.Status == ConnectionStatus.Connected));
			return connection;
		}

		internal static void Disconnect(Connection connection)
		{
			TestEnvironment.OnUiThread(delegate { connection.Disconnect(); });
			Assert.True(TestEnvironment.WaitFor(() => connection.Status == ConnectionStatus.Disconnected));
			Globals.AtiServer.Close();
		}

		/// <summary>
		/// Sends the lines to the ATI server as its DLL does, one reply a line.
		/// </summary>
		internal static string[] Ati(params string[] lines)
		{
			string[] replies = new string[lines.Length];
			int port = Convert.ToInt32(Globals.ConfigFile[Globals.ProductName]["Servers"]["AtiPort"].InnerText);
			using (TcpClient client = new TcpClient("127.0.0.1", port))
			using (StreamReader reader = new StreamReader(client.GetStream()))
			using (StreamWriter writer = new StreamWriter(client.GetStream()))
				for (int i = 0; i < lines.Length; i++)
				{
					writer.WriteLine(lines[i]);
					writer.Flush();
					replies[i] = reader.ReadLine();
				}
			return replies;
		}

		/// <summary>
		/// A price an ATI client pushes (LAST with its own time stamp) reaches the market data
		/// subscriber of the external connection, with its size and time.
		/// </summary>
		[Fact]
		public void PricesPushedThroughAtiReachSubscriber()
		{
			Connection connection	= Connect();
			Instrument instrument	= Instrument.GetObject("FDAX 03-27");
			MarketDataEventArgs last = null;
			MarketDataItemEventHandler handler = (sender, e) => { if (e.MarketDataType == MarketDataType.Last) last = e; };
			connection.MarketDataStreams[instrument].MarketDataItem += handler;
			try
			{
				Assert.Equal(new string[] { "0" }, Ati("LAST;FDAX 03-27;24001.5;3;20261211143000"));
				Assert.True(TestEnvironment.WaitFor(() => last != null, 15000));
				Assert.Equal(24001.5, last.Price);
				Assert.Equal(3, last.Volume);
				Assert.Equal(new DateTime(2026, 12, 11, 14, 30, 0), last.Time);
			}
			finally
			{
				connection.MarketDataStreams[instrument].MarketDataItem -= handler;
				Disconnect(connection);
			}
		}
	}
}
