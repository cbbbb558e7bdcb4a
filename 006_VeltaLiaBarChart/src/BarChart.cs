#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.BarChart
{
	/// <summary>
	/// BarChart data feed: real-time prices and historical tick, minute and daily bars from the
	/// BarChart server named by BarChartOptions.Server ("host:port"; when empty, Config.xml's
	/// Servers/BarChart, else this machine). The server speaks one tab-separated line per message:
	/// LOGIN, SUBSCRIBE, UNSUBSCRIBE, BARS and QUIT go out; OK, ERROR, LAST, BID, ASK, BAR and END
	/// come back, times in UTC as yyyyMMddHHmmss.
	/// </summary>
	public class BarChart : IAdapter, IMarketData, IBars
	{
		#region Variables
		internal const int			DefaultPort		= 8790;
		private const string		TimeFormat		= "yyyyMMddHHmmss";

		private TcpClient			client;
		private Connection			connection;
		private Hashtable			marketDataBySymbol	= new Hashtable();
		private StreamReader		reader;
		private Bars				requestedBars;
		private StreamWriter		writer;
		#endregion

		internal BarChart(Connection connection)
		{
			this.connection = connection;
		}

		#region IAdapter Members
		/// <summary>
		/// Connects to the BarChart server and logs in with the connection's user and password.
		/// </summary>
		public void Connect()
		{
			BarChartOptions	options	= (BarChartOptions) connection.Options;
			string			server	= Server;

			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.Connect: user='" + options.User + "' server='" + server + "'");

			string	host	= server;
			int		port	= DefaultPort;
			if (server.LastIndexOf(':') > 0)
			{
				host = server.Substring(0, server.LastIndexOf(':'));
				if (!int.TryParse(server.Substring(server.LastIndexOf(':') + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
				{
					connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "Invalid BarChart server address '" + server + "'", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
					return;
				}
			}

			string reply;
			try
			{
				client	= new TcpClient();
				client.Connect(host, port);
				reader	= new StreamReader(client.GetStream(), Encoding.UTF8);
				writer	= new StreamWriter(client.GetStream(), new UTF8Encoding(false));
				writer.NewLine		= "\n";
				writer.AutoFlush	= true;
				Send("LOGIN", options.User, options.Password);
				reply	= reader.ReadLine();
			}
			catch (Exception ex)
			{
				Close();
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.ServerConnectionIsBroken, "Unable to connect to BarChart server '" + server + "': " + ex.Message, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}

			if (reply != "OK")
			{
				Close();
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.LoginFailed, "Unable to login to BarChart server '" + server + "'" + (reply != null && reply.StartsWith("ERROR\t") ? ": " + reply.Substring(6) : string.Empty), ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}

			// a data feed: no accounts and no orders
			connection.Features			= new Feature[4] {Feature.Bars1Minute, Feature.BarsDaily, Feature.BarsTick, Feature.MarketData};
			connection.InstrumentTypes	= new InstrumentType[3] {InstrumentType.Future, InstrumentType.Index, InstrumentType.Stock};
			connection.MarketDataTypes	= new MarketDataType[3] {MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last};

			Thread readerThread			= new Thread(new ThreadStart(ReadLoop));
			readerThread.IsBackground	= true;
			readerThread.Name			= "BarChart";
			readerThread.Start();

			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Connected, ConnectionStatus.Connected));
		}

		public void Disconnect()
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.Disconnect");

			try { Send("QUIT"); }
			catch {}
			Close();
			lock (marketDataBySymbol)
				marketDataBySymbol.Clear();

			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
		}

		/// <summary>
		/// The feed has no instrument look-up (Feature.InstrumentLookup is not listed); a caller
		/// that still asks is released at once.
		/// </summary>
		public void InstrumentLookup(Instrument instrumentTemplate)
		{
			connection.Pulse();
		}
		#endregion

		#region IBars Members
		/// <summary>
		/// Requests historical bars of the bars' period (tick, minute or day) between the bars'
		/// From and To dates; one request at a time.
		/// </summary>
		public void Request(Bars bars)
		{
			if (Globals.TraceSwitch.Bars)
				Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.Request: " + bars.ToString());

			requestedBars = bars;
			try
			{
				Send("BARS", Symbol(bars.Instrument), bars.Period.Id.ToString(), bars.Period.Value.ToString(CultureInfo.InvariantCulture),
					bars.From.Date.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture),
					bars.To.Date.AddDays(1).ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture));
			}
			catch (Exception ex)
			{
				requestedBars = null;
				Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.ServerConnectionIsBroken, "Unable to request bars from BarChart: " + ex.Message, Operation.Insert, bars, 0, bars.Count - 1));
			}
		}
		#endregion

		#region IMarketData Members
		public void Subscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.Subscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			lock (marketDataBySymbol)
				marketDataBySymbol[Symbol(marketData.Instrument)] = marketData;
			try { Send("SUBSCRIBE", Symbol(marketData.Instrument)); }
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market data for instrument '" + marketData.Instrument.FullName + "': " + ex.Message, LogLevel.Error)); }
		}

		public void Unsubscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.Unsubscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			lock (marketDataBySymbol)
				marketDataBySymbol.Remove(Symbol(marketData.Instrument));
			try { Send("UNSUBSCRIBE", Symbol(marketData.Instrument)); }
			catch {}
		}
		#endregion

		#region Implementation
		private void Close()
		{
			// cleared first, so the reader thread sees a closing connection as asked for
			TcpClient myClient = client;
			client = null;
			if (myClient != null)
				myClient.Close();
		}

		/// <summary>
		/// Reads the server's messages until the connection closes; a connection lost while
		/// connected is reported as such.
		/// </summary>
		private void ReadLoop()
		{
			StreamReader	myReader	= reader;
			string			line;
			try
			{
				while ((line = myReader.ReadLine()) != null)
				{
					string[] fields = line.Split('\t');
					switch (fields[0])
					{
						case "LAST":	OnMarketData(fields, MarketDataType.Last);	break;
						case "BID":		OnMarketData(fields, MarketDataType.Bid);	break;
						case "ASK":		OnMarketData(fields, MarketDataType.Ask);	break;
						case "BAR":		OnBar(fields);								break;
						case "END":		OnBarsEnd(ErrorCode.NoError, string.Empty);	break;
						case "ERROR":	OnError(fields.Length > 1 ? fields[1] : string.Empty);	break;
					}
				}
			}
			catch (Exception ex)
			{
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.ReadLoop: " + ex.Message);
			}

			if (client != null && connection.Status == ConnectionStatus.Connected)
			{
				Close();
				OnBarsEnd(ErrorCode.ServerConnectionIsBroken, "BarChart server closed the connection");
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.ServerConnectionIsBroken, "BarChart server closed the connection", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
			}
		}

		/// <summary>
		/// BAR time open high low close volume: one bar of the current request.
		/// </summary>
		private void OnBar(string[] fields)
		{
			try
			{
				if (requestedBars == null || fields.Length < 7)
					return;

				DateTime	time	= ParseTime(fields[1]);
				double		open	= ParseDouble(fields[2]);
				double		high	= ParseDouble(fields[3]);
				double		low		= ParseDouble(fields[4]);
				double		close	= ParseDouble(fields[5]);
				long		volume	= long.Parse(fields[6], CultureInfo.InvariantCulture);

				if (Globals.TraceSwitch.Bars)
					Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.OnBar: " + requestedBars.ToString() + " open=" + open + " high=" + high + " low=" + low + " close=" + close + " time=" + time + " volume=" + volume);

				if (volume <= 0)
					volume = 1;
				if (low <= open && low <= close && low <= high && high >= open && high >= close)
					requestedBars.Add(open, high, low, close, time, volume, 0, false);
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("BarChart.OnBar: " + ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Ends the current bars request with the bars received so far.
		/// </summary>
		private void OnBarsEnd(ErrorCode errorCode, string message)
		{
			Bars bars = requestedBars;
			if (bars == null)
				return;
			requestedBars = null;
			Bars.ProcessEventArgs(new BarUpdateEventArgs(errorCode, message, Operation.Insert, bars, 0, bars.Count - 1));
		}

		/// <summary>
		/// An error of the server ends a pending bars request; otherwise it is logged.
		/// </summary>
		private void OnError(string message)
		{
			if (requestedBars != null)
				OnBarsEnd(ErrorCode.Panic, "BarChart: " + message);
			else
				LogEventArgs.ProcessEventArgs(new LogEventArgs("BarChart: " + message, LogLevel.Error));
		}

		/// <summary>
		/// LAST/BID/ASK symbol price volume time.
		/// </summary>
		private void OnMarketData(string[] fields, MarketDataType marketDataType)
		{
			try
			{
				MarketData marketData;
				lock (marketDataBySymbol)
					marketData = (MarketData) marketDataBySymbol[fields[1]];
				if (marketData == null || fields.Length < 5)
					return;

				double		price	= marketData.Instrument.MasterInstrument.Round2TickSize(ParseDouble(fields[2]));
				long		volume	= long.Parse(fields[3], CultureInfo.InvariantCulture);
				DateTime	time	= ParseTime(fields[4]);

				if (Globals.TraceSwitch.MarketData)
					Trace.WriteLine("(" + connection.Name + ") BarChart.Adapter.OnMarketData: '" + marketData.Instrument.FullName + "' marketDataType=" + marketDataType + " price=" + price + " volume=" + volume + " time=" + time);

				if (price <= 0 || (volume <= 0 && marketData.Instrument.MasterInstrument.InstrumentType != InstrumentType.Index))
					return;

				connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, marketDataType, price, volume, time));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("BarChart.OnMarketData: " + ex.Message, LogLevel.Error)); }
		}

		private static double ParseDouble(string value)
		{
			return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static DateTime ParseTime(string value)
		{
			return DateTime.ParseExact(value, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
		}

		private void Send(params string[] fields)
		{
			lock (this)
			{
				if (writer == null || client == null)
					throw new IOException("not connected");
				writer.WriteLine(string.Join("\t", fields));
			}
		}

		/// <summary>
		/// The server address: the connection's option, else Config.xml's Servers/BarChart, else
		/// this machine on the default port.
		/// </summary>
		private string Server
		{
			get
			{
				string server = ((BarChartOptions) connection.Options).Server;
				if (server != null && server.Trim().Length > 0)
					return server.Trim();
				XmlElement servers = Globals.ConfigFile[Globals.ProductName] == null ? null : Globals.ConfigFile[Globals.ProductName]["Servers"];
				if (servers != null && servers["BarChart"] != null && servers["BarChart"].InnerText.Trim().Length > 0)
					return servers["BarChart"].InnerText.Trim();
				return "127.0.0.1:" + DefaultPort;
			}
		}

		private static string Symbol(Instrument instrument)
		{
			return instrument.FullName;
		}
		#endregion
	}
}
