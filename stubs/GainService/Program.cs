// Stand-in for the Gain FX service that 008_VeltaLiaGain's proxy (com/efxnow/api/Service.cs) and
// rate stream (RateHandler.cs) talk to, which can't be had here. Runs on 127.0.0.1; the program
// reaches it through Config.xml Servers/GainUrl, GainRatesHost, GainRatesPort.
// Usage: GainService [soapPort=8480] [ratesPort=8481] [user=password ...]   (default user demo=demo)
// - POST (any path): SOAP 1.1, document/literal, namespace https://api.efxnow.com/webservices2.3,
//   the web methods the proxy calls: GetAccountObject, GetRatesServerAuth (login: a wrong password
//   is refused), GetAccount, GetAccountServices, GetMarginBlotter, GetSymbolBlotter,
//   GetOrderBlotter, GetDealBlotter, GetPositionBlotter, PlaceSingleOrder, ModifySingleOrder, CancelOrderByOrderID,
//   DealRequestAtBest. Others answer with a SOAP fault.
// - Rates: it moves each symbol's rate by a random walk twice a second; a deal is done at the ask
//   (buy) or bid (sell), a working LIMIT or STOP order is filled when the rates cross its rate.
// - Rate stream (TCP, lines): client "AUTH key" -> "OK" | "ERR text"; "SUBSCRIBE symbol"; server
//   "RATE symbol bid ask" for the subscribed symbols, "DEAL dealRef orderRef" on the account's deals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using System.Xml.Linq;

var soapPort = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8480;
var ratesPort = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 8481;
var users = args.Skip(2).Select(a => a.Split('=', 2)).Where(a => a.Length == 2).ToList();
if (users.Count == 0)
	users.Add(new[] { "demo", "demo" });
var broker = new Broker(users.Select(u => new Account(u[0], u[1])));

new Thread(() => broker.Tick()) { IsBackground = true }.Start();
var listener = new TcpListener(IPAddress.Loopback, ratesPort);
listener.Start();
new Thread(() => { while (true) { var client = listener.AcceptTcpClient(); new Thread(() => broker.Serve(client)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{soapPort}");
var app = builder.Build();
app.MapPost("/{**path}", async (HttpContext context) =>
{
	string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
	context.Response.ContentType = "text/xml; charset=utf-8";
	try
	{
		var call = XDocument.Parse(body).Root.Element(Soap.Env + "Body").Elements().First();
		if (call.Name.Namespace != Soap.Ns)
			throw new SoapFault("Client", "unknown namespace " + call.Name.Namespace);
		var result = broker.Call(call.Name.LocalName, name => (string) call.Element(Soap.Ns + name) ?? string.Empty);
		await context.Response.WriteAsync(Soap.Envelope(new XElement(Soap.Ns + (call.Name.LocalName + "Response"),
			new XElement(Soap.Ns + (call.Name.LocalName + "Result"), result))).ToString(SaveOptions.DisableFormatting));
	}
	catch (Exception e)
	{
		context.Response.StatusCode = 500;
		await context.Response.WriteAsync(Soap.Envelope(new XElement(Soap.Env + "Fault",
			new XElement("faultcode", "soap:" + (e is SoapFault f ? f.Code : "Client")),
			new XElement("faultstring", e.Message))).ToString(SaveOptions.DisableFormatting));
	}
});
app.Run();

static class Soap
{
	public static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";
	public static readonly XNamespace Ns = "https://api.efxnow.com/webservices2.3";

	public static XDocument Envelope(XElement content) =>
		new XDocument(new XElement(Env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Env.NamespaceName), new XElement(Env + "Body", content)));

	// the members of a result object, in the service's namespace
	public static object[] Members(params (string Name, object Value)[] members) =>
		members.Select(m => (object) new XElement(Ns + m.Name, Format(m.Value))).ToArray();

	public static string Format(object value) => value switch
	{
		bool b => b ? "true" : "false",
		double d => d.ToString("R", CultureInfo.InvariantCulture),
		DateTime t => t.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
		null => string.Empty,
		_ => Convert.ToString(value, CultureInfo.InvariantCulture),
	};

	// a blotter: an XML text of rows, each a list of named values
	public static string Blotter(string name, string row, IEnumerable<(string Name, object Value)[]> rows) =>
		new XElement(name, rows.Select(r => new XElement(row, r.Select(v => new XElement(v.Name, Format(v.Value)))))).ToString(SaveOptions.DisableFormatting);
}

class SoapFault : Exception
{
	public string Code { get; }
	public SoapFault(string code, string message) : base(message) { Code = code; }
}

class Symbol
{
	public string Name; public double Pip; public double Mid;
	public double Bid => Math.Round(Mid - Pip, 6);
	public double Ask => Math.Round(Mid + Pip, 6);
}

class Order
{
	public string Ref, Pair, BuySell, Expiry, Basis, Status = "Working"; public int Amount; public double Rate; public DateTime Time;
}

class Deal
{
	public string Ref, Pair, BuySell, OrderRef; public int Amount; public double Rate; public DateTime Time;
}

class Account
{
	public string User, Password, Key = Guid.NewGuid().ToString("N");
	public double Balance = 50000; public int LotSize = 100000, MaxTradeLots = 100;
	public List<Order> Orders = new(); public List<Deal> Deals = new();
	public Account(string user, string password) { User = user; Password = password; }
}

class Broker
{
	readonly object sync = new();
	readonly List<Account> accounts;
	readonly Dictionary<string, Symbol> symbols = new[]
	{
		new Symbol { Name = "EURUSD", Pip = 0.0001, Mid = 1.1000 },
		new Symbol { Name = "GBPUSD", Pip = 0.0001, Mid = 1.2700 },
		new Symbol { Name = "USDJPY", Pip = 0.01, Mid = 150.00 },
		new Symbol { Name = "USDCHF", Pip = 0.0001, Mid = 0.8800 },
	}.ToDictionary(s => s.Name);
	readonly List<(Account Account, HashSet<string> Symbols, StreamWriter Writer)> streams = new();
	readonly Random random = new();
	int nextRef;

	public Broker(IEnumerable<Account> accounts) { this.accounts = accounts.ToList(); }

	Account Login(Func<string, string> arg)
	{
		var account = accounts.FirstOrDefault(a => a.User == arg("UserID"));
		return account != null && account.Password == arg("PWD") ? account : null;
	}

	Account ByLogin(Func<string, string> arg) => Login(arg) ?? throw new SoapFault("Client", "Invalid user ID or password");

	Account ByKey(Func<string, string> arg) => accounts.FirstOrDefault(a => a.Key == arg("Key")) ?? throw new SoapFault("Client", "Invalid key");

	Symbol SymbolOf(string pair) => symbols.TryGetValue(pair, out var symbol) ? symbol : throw new SoapFault("Client", "Unknown pair " + pair);

	public object Call(string method, Func<string, string> arg)
	{
		lock (sync)
		{
			switch (method)
			{
				case "GetAccountObject":
				{
					var a = Login(arg);
					if (a == null)
						return Soap.Members(("Success", false), ("ErrorDescription", "Invalid user ID or password"));
					return Soap.Members(("Success", true), ("ErrorDescription", ""), ("CustCode", a.User), ("GUID", a.Key), ("Features", 0), ("BaseCCY", "USD"),
						("OrderLotSize", a.LotSize), ("TradeLotSize", a.LotSize), ("MaxTradeLots", a.MaxTradeLots));
				}
				case "GetRatesServerAuth":
					return Login(arg)?.Key ?? string.Empty;
				case "GetAccount":
				{
					var a = ByLogin(arg);
					return Soap.Blotter("Accounts", "Account", new[] { new (string, object)[] { ("CustCode", a.User), ("BaseCCY", "USD"), ("Balance", a.Balance), ("TradeLotSize", a.LotSize), ("MaxTradeLots", a.MaxTradeLots) } });
				}
				case "GetAccountServices":
					ByLogin(arg);
					return Soap.Blotter("Services", "Service", new[] { new (string, object)[] { ("Name", "Trading") }, new (string, object)[] { ("Name", "Rates") } });
				case "GetMarginBlotter":
				{
					var a = ByKey(arg);
					double profitLoss = a.Deals.Sum(ProfitLoss);
					return Soap.Blotter("Margin", "Row", new[] { new (string, object)[] { ("Currency", "USD"), ("Balance", a.Balance), ("ProfitLoss", Math.Round(profitLoss, 2)), ("Equity", Math.Round(a.Balance + profitLoss, 2)) } });
				}
				case "GetSymbolBlotter":
					ByKey(arg);
					return Soap.Blotter("Symbols", "Symbol", symbols.Values.Select(s => new (string, object)[] { ("Name", s.Name), ("Pip", s.Pip), ("Bid", s.Bid), ("Ask", s.Ask) }));
				case "GetOrderBlotter":
					return Soap.Blotter("Orders", "Order", ByKey(arg).Orders.Select(o => new (string, object)[] { ("OrderConfirmation", o.Ref), ("Pair", o.Pair), ("BuySell", o.BuySell),
						("Amount", o.Amount), ("Rate", o.Rate), ("OrderBasis", o.Basis), ("Expiry", o.Expiry), ("Status", o.Status), ("Time", o.Time) }));
				case "GetPositionBlotter":
					// each pair's net amount from the account's deals, at the average rate of the deals that opened it
					return Soap.Blotter("Positions", "Position", ByKey(arg).Deals.GroupBy(d => d.Pair).Select(g => Position(g)).Where(p => p.Net != 0)
						.Select(p => new (string, object)[] { ("Pair", p.Pair), ("BuySell", p.Net > 0 ? "B" : "S"), ("Amount", Math.Abs(p.Net)), ("Rate", Math.Round(p.Rate, 6)) }));
				case "GetDealBlotter":
					return Soap.Blotter("Deals", "Deal", ByKey(arg).Deals.Select(d => new (string, object)[] { ("DealReference", d.Ref), ("Pair", d.Pair), ("BuySell", d.BuySell),
						("Amount", d.Amount), ("Rate", d.Rate), ("OrderConfirmation", d.OrderRef), ("Time", d.Time) }));
				case "PlaceSingleOrder":
				case "ModifySingleOrder":
				case "CancelOrderByOrderID":
					return OrderCall(method, arg);
				case "DealRequestAtBest":
				{
					var a = Login(arg);
					if (a == null)
						return Soap.Members(("Success", false), ("ErrorDescription", "Invalid user ID or password"), ("ErrorNumber", 1));
					var error = CheckDeal(a, arg("Pair"), arg("BuySell"), arg("Amount"));
					if (error != null)
						return Soap.Members(("Success", false), ("ErrorDescription", error), ("ErrorNumber", 2));
					var deal = DoDeal(a, arg("Pair"), arg("BuySell"), int.Parse(arg("Amount"), CultureInfo.InvariantCulture), "");
					return Soap.Members(("Success", true), ("ErrorDescription", ""), ("ErrorNumber", 0), ("CustomerDealRef", deal.Ref), ("Rate", deal.Rate));
				}
				default:
					throw new SoapFault("Client", "Web method " + method + " is not served by this stand-in");
			}
		}
	}

	object OrderCall(string method, Func<string, string> arg)
	{
		object Answer(string error, Order order) => Soap.Members(("Success", error == null), ("ErrorDescription", error ?? ""), ("ErrorNumber", error == null ? 0 : 1),
			("CustomerOrderReference", 0), ("OrderConfirmation", order?.Ref ?? ""), ("CustomerDealRef", ""));
		var a = Login(arg);
		if (a == null)
			return Answer("Invalid user ID or password", null);
		if (method == "PlaceSingleOrder")
		{
			var error = CheckDeal(a, arg("Pair"), arg("BuySell"), arg("Amount")) ?? CheckOrder(arg("Rate"), arg("OrderBasis"));
			if (error != null)
				return Answer(error, null);
			var order = new Order { Ref = "O" + ++nextRef, Pair = arg("Pair"), BuySell = arg("BuySell"), Amount = int.Parse(arg("Amount"), CultureInfo.InvariantCulture),
				Rate = double.Parse(arg("Rate"), CultureInfo.InvariantCulture), Basis = arg("OrderBasis"), Expiry = arg("Expiry") == "" ? "GTC" : arg("Expiry"), Time = DateTime.UtcNow };
			a.Orders.Add(order);
			Fill(a, order);
			return Answer(null, order);
		}
		var existing = a.Orders.FirstOrDefault(o => o.Ref == arg("OrderReference"));
		if (existing == null || existing.Status != "Working")
			return Answer(existing == null ? "Unknown order " + arg("OrderReference") : "Order " + existing.Ref + " is " + existing.Status, existing);
		if (method == "CancelOrderByOrderID")
		{
			existing.Status = "Cancelled";
			return Answer(null, existing);
		}
		// ModifySingleOrder: the fields given replace the order's
		string pair = existing.Pair, buySell = arg("BuySell") == "" ? existing.BuySell : arg("BuySell");
		string amount = arg("Amount") == "" ? existing.Amount.ToString(CultureInfo.InvariantCulture) : arg("Amount");
		string rate = arg("Rate") == "" ? existing.Rate.ToString("R", CultureInfo.InvariantCulture) : arg("Rate");
		string basis = arg("OrderBasis") == "" ? existing.Basis : arg("OrderBasis");
		var modifyError = CheckDeal(a, pair, buySell, amount) ?? CheckOrder(rate, basis);
		if (modifyError != null)
			return Answer(modifyError, existing);
		existing.BuySell = buySell; existing.Amount = int.Parse(amount, CultureInfo.InvariantCulture);
		existing.Rate = double.Parse(rate, CultureInfo.InvariantCulture); existing.Basis = basis;
		if (arg("Expiry") != "")
			existing.Expiry = arg("Expiry");
		Fill(a, existing);
		return Answer(null, existing);
	}

	string CheckDeal(Account a, string pair, string buySell, string amount)
	{
		if (!symbols.ContainsKey(pair))
			return "Unknown pair " + pair;
		if (buySell != "B" && buySell != "S")
			return "BuySell must be B or S";
		if (!int.TryParse(amount, NumberStyles.Integer, CultureInfo.InvariantCulture, out int lots) || lots < 1)
			return "Amount must be a whole number of lots above zero";
		return lots > a.MaxTradeLots ? "Amount above the maximum of " + a.MaxTradeLots + " lots" : null;
	}

	static string CheckOrder(string rate, string basis)
	{
		if (basis != "LIMIT" && basis != "STOP")
			return "OrderBasis must be LIMIT or STOP";
		return double.TryParse(rate, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) && r > 0 ? null : "Rate must be a number above zero";
	}

	Deal DoDeal(Account a, string pair, string buySell, int amount, string orderRef)
	{
		var symbol = SymbolOf(pair);
		var deal = new Deal { Ref = "D" + ++nextRef, Pair = pair, BuySell = buySell, Amount = amount, Rate = buySell == "B" ? symbol.Ask : symbol.Bid, OrderRef = orderRef, Time = DateTime.UtcNow };
		a.Deals.Add(deal);
		Send(a, null, "DEAL " + deal.Ref + " " + (orderRef == "" ? "-" : orderRef));
		return deal;
	}

	// Deals in turn: one on the side of the position adds to it at the average rate, one against it
	// reduces it, and one beyond it opens the other side at its own rate.
	static (string Pair, int Net, double Rate) Position(IEnumerable<Deal> deals)
	{
		int net = 0; double rate = 0; string pair = null;
		foreach (var deal in deals)
		{
			pair = deal.Pair;
			int signed = deal.BuySell == "B" ? deal.Amount : -deal.Amount;
			if (net == 0 || Math.Sign(net) == Math.Sign(signed))
				rate = (rate * Math.Abs(net) + deal.Rate * deal.Amount) / (Math.Abs(net) + deal.Amount);
			else if (Math.Abs(signed) > Math.Abs(net))
				rate = deal.Rate;
			net += signed;
		}
		return (pair, net, rate);
	}

	// A buy limit fills when the ask is at or below its rate, a buy stop when the ask is at or
	// above it; sells likewise against the bid.
	void Fill(Account a, Order order)
	{
		if (order.Status != "Working")
			return;
		var symbol = SymbolOf(order.Pair);
		double price = order.BuySell == "B" ? symbol.Ask : symbol.Bid;
		bool buy = order.BuySell == "B", limit = order.Basis == "LIMIT";
		if (limit == buy ? price <= order.Rate : price >= order.Rate)
		{
			order.Status = "Filled";
			DoDeal(a, order.Pair, order.BuySell, order.Amount, order.Ref);
		}
	}

	// a deal's profit or loss at the current rates, in dollars
	double ProfitLoss(Deal deal)
	{
		var symbol = symbols[deal.Pair];
		var a = accounts.First(x => x.Deals.Contains(deal));
		double units = deal.Amount * a.LotSize * (deal.BuySell == "B" ? 1 : -1);
		double mark = deal.BuySell == "B" ? symbol.Bid : symbol.Ask;
		double pl = units * (mark - deal.Rate);
		return deal.Pair.StartsWith("USD") ? pl / mark : pl;
	}

	public void Tick()
	{
		while (true)
		{
			Thread.Sleep(500);
			lock (sync)
			{
				foreach (var symbol in symbols.Values)
					symbol.Mid = Math.Round(symbol.Mid + symbol.Pip * (random.Next(5) - 2), 6);
				foreach (var a in accounts)
					foreach (var order in a.Orders.ToList())
						Fill(a, order);
				foreach (var symbol in symbols.Values)
					Send(null, symbol.Name, string.Format(CultureInfo.InvariantCulture, "RATE {0} {1} {2}", symbol.Name, symbol.Bid, symbol.Ask));
			}
		}
	}

	// to the streams of an account, or to those subscribed to a symbol
	void Send(Account account, string symbol, string line)
	{
		foreach (var stream in streams.ToList())
			if ((account != null && stream.Account == account) || (symbol != null && stream.Symbols.Contains(symbol)))
				try { stream.Writer.WriteLine(line); }
				catch (IOException) { streams.Remove(stream); }
	}

	public void Serve(TcpClient client)
	{
		using (client)
		{
			var reader = new StreamReader(client.GetStream());
			var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			var auth = reader.ReadLine()?.Split(' ');
			Account account;
			lock (sync)
				account = auth != null && auth.Length == 2 && auth[0] == "AUTH" ? accounts.FirstOrDefault(a => a.Key == auth[1]) : null;
			if (account == null)
			{
				writer.WriteLine("ERR invalid key");
				return;
			}
			var subscribed = new HashSet<string>();
			lock (sync)
			{
				writer.WriteLine("OK");
				streams.Add((account, subscribed, writer));
			}
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var parts = line.Split(' ');
					lock (sync)
						if (parts.Length == 2 && parts[0] == "SUBSCRIBE" && symbols.ContainsKey(parts[1]))
							subscribed.Add(parts[1]);
						else
							writer.WriteLine("ERR unknown request or symbol: " + line);
				}
			}
			catch (IOException) { }
			lock (sync)
				streams.RemoveAll(s => s.Writer == writer);
		}
	}
}
