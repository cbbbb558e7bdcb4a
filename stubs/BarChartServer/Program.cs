// Stand-in for the BarChart data server that 006's adapter (VeltaLia.BarChart) connects to, which
// can't be had here. Listens on 127.0.0.1 (port 8790, or the first argument); the connection's
// BarChartOptions.Server (or Config.xml Servers/BarChart) points the adapter at it.
// Prices come from its inputs: TRADE and QUOTE lines sent by any logged-in client, and, for each
// SYMBOL=PRICE[:TICK] argument, a trade every second that moves the price by one tick up or down.
// It keeps the trades it has seen and serves them as tick, minute and daily bars.
// Protocol: one tab-separated line per message, times in UTC as yyyyMMddHHmmss.
//   LOGIN user password         -> OK | ERROR text       (user and password must not be empty)
//   SUBSCRIBE symbol            -> the last LAST/BID/ASK known, then each new one as it comes
//   UNSUBSCRIBE symbol
//   BARS symbol Tick|Minute|Day value fromUtc toUtc -> BAR time open high low close volume ..., END
//   TRADE symbol price volume   -> OK  (sent to subscribers as LAST symbol price volume time)
//   QUOTE symbol bid ask size   -> OK  (sent to subscribers as BID/ASK symbol price size time)
//   QUIT
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

const string TimeFormat = "yyyyMMddHHmmss";
var port = args.Length > 0 && !args[0].Contains('=') ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8790;
var symbols = new Dictionary<string, SymbolData>();
var clients = new List<Client>();

foreach (var arg in args.Where(a => a.Contains('=')))
{
	var name = arg.Substring(0, arg.IndexOf('='));
	var values = arg.Substring(arg.IndexOf('=') + 1).Split(':');
	var price = Parse(values[0]);
	var tick = values.Length > 1 ? Parse(values[1]) : 0.01;
	var random = new Random(name.GetHashCode());
	new Thread(() =>
	{
		while (true)
		{
			price = Math.Max(tick, Math.Round((price + (random.Next(2) == 0 ? -tick : tick)) / tick) * tick);
			Quote(name, price - tick, price + tick, 1 + random.Next(10));
			Trade(name, price, 1 + random.Next(10));
			Thread.Sleep(1000);
		}
	}) { IsBackground = true }.Start();
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("BarChart server stand-in listening on 127.0.0.1:" + port);
while (true)
{
	var client = new Client(listener.AcceptTcpClient());
	lock (clients)
		clients.Add(client);
	new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

void Serve(Client client)
{
	var loggedIn = false;
	try
	{
		string line;
		while ((line = client.Reader.ReadLine()) != null)
		{
			var f = line.Split('\t');
			if (f[0] == "QUIT")
				break;
			if (f[0] == "LOGIN")
			{
				loggedIn = f.Length == 3 && f[1].Length > 0 && f[2].Length > 0;
				client.Send(loggedIn ? "OK" : "ERROR\tUser or password missing");
				continue;
			}
			if (!loggedIn)
			{
				client.Send("ERROR\tNot logged in");
				continue;
			}
			try
			{
			switch (f[0])
			{
				case "SUBSCRIBE":
					lock (symbols)
					{
						client.Symbols.Add(f[1]);
						if (symbols.TryGetValue(f[1], out var data))
							foreach (var message in data.Snapshot)
								client.Send(message);
					}
					break;
				case "UNSUBSCRIBE":
					lock (symbols)
						client.Symbols.Remove(f[1]);
					break;
				case "BARS":
					SendBars(client, f);
					break;
				case "TRADE":
					Trade(f[1], Parse(f[2]), long.Parse(f[3], CultureInfo.InvariantCulture));
					client.Send("OK");
					break;
				case "QUOTE":
					Quote(f[1], Parse(f[2]), Parse(f[3]), long.Parse(f[4], CultureInfo.InvariantCulture));
					client.Send("OK");
					break;
				default:
					client.Send("ERROR\tUnknown command " + f[0]);
					break;
			}
			}
			catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException)
			{
				client.Send("ERROR\tInvalid " + f[0] + ": " + ex.Message);
			}
		}
	}
	catch (Exception ex)
	{
		Console.WriteLine("client: " + ex.Message);
	}
	lock (clients)
		clients.Remove(client);
	client.Tcp.Close();
}

void SendBars(Client client, string[] f)
{
	var from = ParseTime(f[4]);
	var to = ParseTime(f[5]);
	var value = Math.Max(1, int.Parse(f[3], CultureInfo.InvariantCulture));
	Func<DateTime, DateTime> barTime;
	switch (f[2])
	{
		case "Tick":	barTime = t => t; break;
		// intraday bars are stamped at their end, daily ones with their date
		case "Minute":	barTime = t => t.Date.AddMinutes(((int) (t - t.Date).TotalMinutes / value + 1) * value); break;
		case "Day":		barTime = t => t.ToLocalTime().Date.ToUniversalTime(); break;
		default:		client.Send("ERROR\tPeriod not supported: " + f[2]); return;
	}
	List<(DateTime Time, double Price, long Volume)> trades;
	lock (symbols)
		trades = symbols.TryGetValue(f[1], out var data) ? data.Trades.Where(t => t.Time >= from && t.Time < to).ToList() : new();
	var lines = new List<string>();
	foreach (var bar in f[2] == "Tick" ? trades.Select(t => new[] { t }) : trades.GroupBy(t => barTime(t.Time)).Select(g => g.ToArray()))
		lines.Add(string.Join("\t", "BAR", barTime(bar[0].Time).ToString(TimeFormat, CultureInfo.InvariantCulture), Format(bar[0].Price),
			Format(bar.Max(t => t.Price)), Format(bar.Min(t => t.Price)), Format(bar[^1].Price), bar.Sum(t => t.Volume).ToString(CultureInfo.InvariantCulture)));
	lines.Add("END");
	foreach (var line in lines)
		client.Send(line);
}

void Trade(string symbol, double price, long volume)
{
	var time = DateTime.UtcNow;
	lock (symbols)
	{
		var data = Data(symbol);
		data.Trades.Add((time, price, volume));
		data.Last = Message("LAST", symbol, price, volume, time);
		Publish(symbol, data.Last);
	}
}

void Quote(string symbol, double bid, double ask, long size)
{
	var time = DateTime.UtcNow;
	lock (symbols)
	{
		var data = Data(symbol);
		data.Bid = Message("BID", symbol, bid, size, time);
		data.Ask = Message("ASK", symbol, ask, size, time);
		Publish(symbol, data.Bid);
		Publish(symbol, data.Ask);
	}
}

SymbolData Data(string symbol)
{
	if (!symbols.TryGetValue(symbol, out var data))
		symbols[symbol] = data = new SymbolData();
	return data;
}

void Publish(string symbol, string message)
{
	lock (clients)
		foreach (var client in clients.Where(c => c.Symbols.Contains(symbol)))
			try { client.Send(message); }
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { }
}

static string Message(string type, string symbol, double price, long volume, DateTime time) =>
	string.Join("\t", type, symbol, Format(price), volume.ToString(CultureInfo.InvariantCulture), time.ToString(TimeFormat, CultureInfo.InvariantCulture));

static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

static double Parse(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

static DateTime ParseTime(string value) =>
	DateTime.ParseExact(value, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

class SymbolData
{
	public List<(DateTime Time, double Price, long Volume)> Trades = new();
	public string Last, Bid, Ask;
	public IEnumerable<string> Snapshot => new[] { Last, Bid, Ask }.Where(m => m != null);
}

class Client
{
	public readonly TcpClient Tcp;
	public readonly StreamReader Reader;
	public readonly HashSet<string> Symbols = new();
	private readonly StreamWriter writer;

	public Client(TcpClient tcp)
	{
		Tcp = tcp;
		Reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
		writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
	}

	public void Send(string line)
	{
		lock (writer)
			writer.WriteLine(line);
	}
}
