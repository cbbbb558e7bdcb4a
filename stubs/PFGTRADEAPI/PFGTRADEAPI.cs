// Stand-in for PFGTRADEAPI, the Teltabex broker's COM trading API, which Mono cannot load.
// It plays the broker in process: it logs the account on, publishes its commodity list, quotes
// and five-level books from a random walk per commodity, answers history requests from the same
// walk, and works, changes, cancels and fills orders against its quotes. Everything is raised
// through the API's events, on the API's own thread, in the text records the adapter's Callback
// parses. Members are the ones the adapter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace PFGTRADEAPI
{
	/// <summary>
	/// Public calls mostly capture their arguments and enqueue a closure. One background thread
	/// takes these closures off the queue in order under a monitor and runs them, turning any
	/// exception into a LastError event, so results reach handlers after the call has returned. A
	/// timer posts a price step every 500 ms for each subscribed symbol while quotes are connected,
	/// then checks that symbol's working orders for fills. Cash, last prices, orders, fills,
	/// positions and the order counter are static, so separate instances share one set of books,
	/// while logon and subscription state belong to each instance.
	/// </summary>
	public enum teltabexConnectionState { teltabexDisconnected, teltabexConnected }

	public enum teltabexAckBackType { teltabexBrokerAccept, teltabexBrokerComplete, teltabexBrokerModify, teltabexBrokerCancel, teltabexBrokerReject, teltabexBrokerModifyReject, teltabexErrorRejectedtoexchange }

	public enum teltabexTradeSide { teltabexBuy, teltabexSell }

	public delegate void CancelStatusEventHandler(ref teltabexAckBackType msgType, ref string exchangeOrderNumber, ref string userOrderNumber, ref string modifyOrderNumber, ref string description, ref string accountNumber, ref string quantity, ref teltabexTradeSide tradeSide, ref string price, ref string tradeTime, ref string message, ref string oType);
	public delegate void ConnectionStatusEventHandler(ref teltabexConnectionState status);
	public delegate void FillMessageEventHandler(ref string fillID, ref string fillQuantity, ref string price, ref string orderNumber, ref string account);
	public delegate void TextEventHandler(ref string msg);
	public delegate void LastErrorEventHandler(ref short errorNumber, ref string errorMessage);
	public delegate void OrderStatusEventHandler(ref teltabexAckBackType msgType, ref string exchangeOrderNumber, ref string userOrderNumber, ref teltabexTradeSide tradeSide, ref string quantity, ref string description, ref string price, ref string accountNumber, ref string quantityRemaining, ref string tradeTime, ref string oType, ref string message, ref string timeInForce);
	public delegate void QuotesServerConnectedEventHandler();

	public interface _PFGAPI
	{
		bool IsQuoteConnectionInProcess { get; }
		teltabexConnectionState QuotesConnectionStatus { get; }

		void CancelOrder(string accountNumber, string exchangeOrderNumber);
		void GetUserServerIP();
		void LogInToUserServer(ref string ipAddress, ref string sessionID);
		void LogOff();
		void LogOn(ref string ipAddress, ref string port, ref string accountNumber, ref string password, ref string blockId);
		void ModifyOrder(string accountNumber, string exchangeOrderNumber, string quantity, string price);
		void QuotesLogOff();
		void QuotesLogOn(ref string ipAddress, ref string port);
		void RefreshAccountBalance(string accountNumber);
		void RefreshAccounts();
		void RefreshAllOrders(string accountNumber, string fromDate, string toDate);
		teltabexConnectionState RefreshConnectionStatus();
		void RefreshCommodities(ref string exchange);
		void RefreshFills(string accountNumber, string fromDate, string toDate);
		void RefreshPositions(string accountNumber);
		void RequestHistoricQuotes(string description, string period, string fromDate, string toDate, string tickFileName);
		void RequestQuotes(string description);
		void SendOrder(string accountNumber, string userOrderNumber, teltabexTradeSide tradeSide, string quantity, string description, string oType, string price, string timeInForce);
		bool SocketIsConnected();
		void StopQuotes(string description);
	}

	public class PFGAPIClass : _PFGAPI
	{
		public event CancelStatusEventHandler			CancelStatus;
		public event ConnectionStatusEventHandler		ConnectionStatusChanged;
		public event FillMessageEventHandler			FillMessage;
		public event TextEventHandler					HistoricQuotes;
		public event LastErrorEventHandler				LastError;
		public event OrderStatusEventHandler			OrderStatus;
		public event ConnectionStatusEventHandler		QuotesConnectionStatusChanged;
		public event TextEventHandler					QuotesRecievedData;
		public event TextEventHandler					QuotesRecievedQuote;
		public event QuotesServerConnectedEventHandler	QuotesServerConnected;
		public event TextEventHandler					ReceivedData;
		public event TextEventHandler					RefreshAddressRecieved;
		public event ConnectionStatusEventHandler		RefreshConnectionStatusChanged;
		public event TextEventHandler					RefreshData;
		public event TextEventHandler					StatusMessage;

		// the broker's own accounts: name (five characters, as the desk messages carry it), password, opening cash
		private static readonly string[,]	users		= { { "DEMO1", "demo", "100000" }, { "DEMO2", "demo", "50000" } };
		// the broker's commodities: symbol, name, value of a point, multiplier, key, tick, exchange, price format, first price
		private static readonly string[,]	contracts	= {
			{ "ES", "S&P 500 E-MINI", "50", "1", "ES", "0.25", "GLOBEX", "D", "6000" },
			{ "NQ", "NASDAQ 100 E-MINI", "20", "1", "NQ", "0.25", "GLOBEX", "D", "21000" },
			{ "YM", "DOW E-MINI", "5", "1", "YM", "1", "ECBOT", "D", "44000" },
			{ "ZB", "30 YEAR T-BOND", "1000", "1", "ZB", "0.03125", "ECBOT", "D", "117" },
			{ "TF", "RUSSELL 2000", "100", "1", "TF", "0.1", "NYBOT", "D", "2400" },
			{ "FDAX", "DAX", "25", "1", "FDAX", "0.5", "EUREX", "D", "19000" },
			{ "EURUSD", "EURO / US DOLLAR", "10000", "1", "EURUSD", "0.0001", "FOREX", "D", "1.0500" } };

		private string						account			= null;
		// the broker's books, which outlive a logon and the API object
		private static Dictionary<string, double>	cash		= new Dictionary<string, double>();
		private static List<string[]>				fills		= new List<string[]>();
		private static Dictionary<string, double>	last		= new Dictionary<string, double>();
		private static int							nextId		= 1000;
		private static List<Order>					orders		= new List<Order>();
		private static Dictionary<string, double[]>	positions	= new Dictionary<string, double[]>();	// account|description → quantity (signed), average price
		private static Random						random		= new Random(17);
		private teltabexConnectionState		quotesStatus	= teltabexConnectionState.teltabexDisconnected;
		private teltabexConnectionState		refreshStatus	= teltabexConnectionState.teltabexDisconnected;
		private List<string>				subscribed		= new List<string>();
		private Queue<ThreadStart>			work			= new Queue<ThreadStart>();
		private Timer						timer;

		private class Order
		{
			public string	Account, Id, UserId, Description, Type, Tif, Price;
			public teltabexTradeSide Side;
			public double	Quantity, Filled, AvgPrice;
			public string	State;	// W working, F filled, C cancelled, R rejected
		}

		public PFGAPIClass()
		{
			lock (cash)
				if (cash.Count == 0)
				{
					for (int i = 0; i < users.GetLength(0); i++)
						cash[users[i, 0]] = Convert.ToDouble(users[i, 2], CultureInfo.InvariantCulture);
					for (int i = 0; i < contracts.GetLength(0); i++)
						last[contracts[i, 0]] = Convert.ToDouble(contracts[i, 8], CultureInfo.InvariantCulture);
				}
			Thread thread		= new Thread(new ThreadStart(Run));
			thread.IsBackground	= true;
			thread.Name			= "PFGTRADEAPI";
			thread.Start();
			timer = new Timer(new TimerCallback(OnQuoteTimer), null, 500, 500);
		}

		#region the API's own thread
		private void Post(ThreadStart job)
		{
			lock (work) { work.Enqueue(job); Monitor.Pulse(work); }
		}

		private void Run()
		{
			while (true)
			{
				ThreadStart job;
				lock (work)
				{
					while (work.Count == 0)
						Monitor.Wait(work);
					job = work.Dequeue();
				}
				try { job(); }
				catch (Exception exception) { RaiseError(-1, exception.Message); }
			}
		}

		private void RaiseText(TextEventHandler handler, string msg)
		{
			if (handler != null) handler(ref msg);
		}

		private void RaiseStatus(ConnectionStatusEventHandler handler, teltabexConnectionState status)
		{
			if (handler != null) handler(ref status);
		}

		private void RaiseError(short number, string message)
		{
			if (LastError != null) LastError(ref number, ref message);
		}
		#endregion

		#region logon
		public bool IsQuoteConnectionInProcess { get { return false; } }

		public teltabexConnectionState QuotesConnectionStatus { get { return quotesStatus; } }

		public void LogOn(ref string ipAddress, ref string port, ref string accountNumber, ref string password, ref string blockId)
		{
			string user = accountNumber, pass = password, host = ipAddress;
			Post(delegate
			{
				if (host != null && host.Length > 0 && host != "127.0.0.1" && host != "localhost")
				{
					RaiseError(11001, "Host '" + host + "' not found");
					return;
				}
				for (int i = 0; i < users.GetLength(0); i++)
					if (users[i, 0] == user && users[i, 1] == pass)
					{
						account = user;
						RaiseStatus(ConnectionStatusChanged, teltabexConnectionState.teltabexConnected);
						RaiseText(RefreshAddressRecieved, "127.0.0.1");
						refreshStatus = teltabexConnectionState.teltabexConnected;
						RaiseStatus(RefreshConnectionStatusChanged, refreshStatus);
						return;
					}
				RaiseText(ReceivedData, "#MESSAGE:Invalid account or password.\r\n");
			});
		}

		public void LogOff()
		{
			Post(delegate
			{
				account			= null;
				refreshStatus	= teltabexConnectionState.teltabexDisconnected;
				RaiseStatus(RefreshConnectionStatusChanged, refreshStatus);
				RaiseStatus(ConnectionStatusChanged, teltabexConnectionState.teltabexDisconnected);
			});
		}

		public void QuotesLogOn(ref string ipAddress, ref string port)
		{
			string host = ipAddress;
			Post(delegate
			{
				if (host != null && host.Length > 0 && host != "127.0.0.1" && host != "localhost")
				{
					RaiseError(10061, "Quotes server '" + host + "' refused the connection");
					return;
				}
				quotesStatus = teltabexConnectionState.teltabexConnected;
				if (QuotesServerConnected != null) QuotesServerConnected();
				RaiseStatus(QuotesConnectionStatusChanged, quotesStatus);
			});
		}

		public void QuotesLogOff()
		{
			Post(delegate
			{
				lock (subscribed) subscribed.Clear();
				quotesStatus = teltabexConnectionState.teltabexDisconnected;
				RaiseStatus(QuotesConnectionStatusChanged, quotesStatus);
			});
		}

		public void GetUserServerIP()
		{
			Post(delegate { if (account != null) RaiseText(RefreshAddressRecieved, "127.0.0.1"); });
		}

		public void LogInToUserServer(ref string ipAddress, ref string sessionID)
		{
			Post(delegate
			{
				if (account == null) return;
				refreshStatus = teltabexConnectionState.teltabexConnected;
				RaiseStatus(RefreshConnectionStatusChanged, refreshStatus);
			});
		}

		public teltabexConnectionState RefreshConnectionStatus() { return refreshStatus; }

		public bool SocketIsConnected() { return account != null; }
		#endregion

		#region refresh snapshots
		public void RefreshAccounts()
		{
			Post(delegate
			{
				StringBuilder msg = new StringBuilder("^B^!START!\n");
				for (int i = 0; i < users.GetLength(0); i++)
					if (users[i, 0] == account)
						msg.Append("^B^," + users[i, 0] + "\n");
				msg.Append("^B^!END!\n");
				RaiseText(RefreshData, msg.ToString());
			});
		}

		public void RefreshCommodities(ref string exchange)
		{
			Post(delegate
			{
				StringBuilder msg = new StringBuilder("0,^RC^,!START!\n");
				for (int i = 0; i < contracts.GetLength(0); i++)
					msg.Append("^RC^," + contracts[i, 0] + "," + contracts[i, 1] + "," + contracts[i, 2] + "," + contracts[i, 3] + "," + contracts[i, 4] + "," + contracts[i, 5] + ",,," + contracts[i, 6] + ",,," + contracts[i, 7] + "\n");
				msg.Append("0,^RC^,!END!\n");
				RaiseText(RefreshData, msg.ToString());
			});
		}

		public void RefreshAccountBalance(string accountNumber)
		{
			Post(delegate
			{
				if (!cash.ContainsKey(accountNumber)) return;
				// value with open positions at the last prices, four unused, cash, one unused, account
				RaiseText(RefreshData, "^ts^" + Text(cash[accountNumber] + OpenValue(accountNumber)) + ",,,,," + Text(cash[accountNumber]) + ",," + accountNumber + "|\n");
			});
		}

		public void RefreshPositions(string accountNumber)
		{
			// positions carried over from an earlier session: this broker starts each one flat
			Post(delegate { RaiseText(RefreshData, "^C^,!START!\n^C^,!END!\n"); });
		}

		public void RefreshAllOrders(string accountNumber, string fromDate, string toDate)
		{
			Post(delegate
			{
				StringBuilder msg = new StringBuilder("^R^!START!\n");
				lock (orders)
					foreach (Order order in orders)
						if (order.Account == accountNumber)
						{
							string[] f = new string[21];
							for (int i = 0; i < f.Length; i++) f[i] = string.Empty;
							f[0] = "^R^"; f[1] = order.Id; f[4] = order.Description; f[5] = order.Price; f[6] = order.Type; f[7] = order.Tif;
							f[12] = order.State; f[13] = order.Filled > 0 ? Text(order.AvgPrice) : "."; f[17] = Text(order.Filled);
							f[18] = order.Side == teltabexTradeSide.teltabexBuy ? "BUY" : "SELL"; f[19] = Text(order.Quantity); f[20] = order.Account + "-" + order.Id;
							msg.Append(string.Join(",", f) + "\n");
						}
				msg.Append("^R^:" + accountNumber + ",^R^!END!\n");
				RaiseText(RefreshData, msg.ToString());
			});
		}

		public void RefreshFills(string accountNumber, string fromDate, string toDate)
		{
			Post(delegate
			{
				StringBuilder msg = new StringBuilder("^F^!START!\n");
				lock (fills)
					foreach (string[] fill in fills)
						if (fill[0] == accountNumber)
							msg.Append("^F^," + fill[1] + "," + fill[2] + "," + fill[3] + "," + fill[4] + ",,\n");
				msg.Append("^F^!END!\n");
				RaiseText(RefreshData, msg.ToString());
			});
		}
		#endregion

		#region quotes and history
		public void RequestQuotes(string description)
		{
			Post(delegate
			{
				if (Contract(description) < 0) { RaiseText(StatusMessage, "Unknown symbol '" + description + "'"); return; }
				lock (subscribed) if (!subscribed.Contains(description)) subscribed.Add(description);
				double price = last[Symbol(description)];
				RaiseText(QuotesRecievedData, QuoteRecord(description, price, 0, "SNAP"));
			});
		}

		public void StopQuotes(string description)
		{
			Post(delegate { lock (subscribed) subscribed.Remove(description); });
		}

		private void OnQuoteTimer(object state)
		{
			Post(delegate
			{
				if (quotesStatus != teltabexConnectionState.teltabexConnected) return;
				string[] symbols;
				lock (subscribed) symbols = subscribed.ToArray();
				foreach (string description in symbols)
				{
					int		c		= Contract(description);
					double	tick	= Convert.ToDouble(contracts[c, 5], CultureInfo.InvariantCulture);
					double	price	= last[contracts[c, 0]] + tick * (random.Next(3) - 1);
					last[contracts[c, 0]] = price;
					RaiseText(QuotesRecievedData, QuoteRecord(description, price, 1 + random.Next(9), "LAST"));
					MatchOrders(description, price, tick);
				}
			});
		}

		// key, open, high, low, last, five bid/size/ask/size levels, symbol, kind, time (Central, no DST), prior close, last size
		private string QuoteRecord(string description, double price, int size, string kind)
		{
			int			c		= Contract(description);
			double		tick	= Convert.ToDouble(contracts[c, 5], CultureInfo.InvariantCulture);
			double		first	= Convert.ToDouble(contracts[c, 8], CultureInfo.InvariantCulture);
			string[]	f		= new string[30];
			f[0] = description; f[1] = Text(first); f[2] = Text(Math.Max(first, price)); f[3] = Text(Math.Min(first, price)); f[4] = Text(price);
			for (int level = 0; level < 5; level++)
			{
				f[5 + level * 4]	= Text(price - tick * (level + 1));
				f[6 + level * 4]	= (10 + 5 * level).ToString(CultureInfo.InvariantCulture);
				f[7 + level * 4]	= Text(price + tick * (level + 1));
				f[8 + level * 4]	= (12 + 5 * level).ToString(CultureInfo.InvariantCulture);
			}
			f[25] = contracts[c, 0]; f[26] = kind;
			f[27] = DateTime.UtcNow.AddHours(-6).ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
			f[28] = Text(first); f[29] = size.ToString(CultureInfo.InvariantCulture) + "|";
			return string.Join(",", f);
		}

		/// <summary>
		/// period: "D" daily, "M" one-minute, "T" ticks (written to tickFileName); dates yyyyMMdd.
		/// Bars and ticks come from a walk seeded by the symbol and day, so a request repeats.
		/// </summary>
		public void RequestHistoricQuotes(string description, string period, string fromDate, string toDate, string tickFileName)
		{
			Post(delegate
			{
				int c = Contract(description);
				if (c < 0) { RaiseText(StatusMessage, "Disconnected from historic data server: unknown symbol '" + description + "'"); return; }
				DateTime	from	= DateTime.ParseExact(fromDate, "yyyyMMdd", CultureInfo.InvariantCulture);
				DateTime	to		= DateTime.ParseExact(toDate, "yyyyMMdd", CultureInfo.InvariantCulture);
				double		tick	= Convert.ToDouble(contracts[c, 5], CultureInfo.InvariantCulture);
				double		price	= Convert.ToDouble(contracts[c, 8], CultureInfo.InvariantCulture);
				StringBuilder	msg		= new StringBuilder("!START!\n");
				StringBuilder	ticks	= new StringBuilder();
				for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1))
				{
					if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) continue;
					Random	walk	= new Random(contracts[c, 0].GetHashCode() ^ day.GetHashCode());
					double	open	= price, high = price, low = price;
					long	volume	= 0;
					// one session a day, 08:30-15:15 Central, one step a minute
					for (DateTime time = day.AddHours(8.5); time < day.AddHours(15.25); time = time.AddMinutes(1))
					{
						double	mOpen	= price;
						int		mVolume	= 1 + walk.Next(50);
						price	= Math.Max(tick, price + tick * (walk.Next(5) - 2));
						high	= Math.Max(high, Math.Max(mOpen, price));
						low		= Math.Min(low, Math.Min(mOpen, price));
						volume	+= mVolume;
						if (period == "M")
							msg.Append("M" + time.ToString("yyyyMMdd HHmm", CultureInfo.InvariantCulture) + "," + Text(mOpen) + "," + Text(Math.Max(mOpen, price)) + "," + Text(Math.Min(mOpen, price)) + "," + Text(price) + "," + mVolume + "\n");
						else if (period == "T")
							ticks.Append("T," + Text(price) + "," + mVolume + "," + time.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "\u0001");
					}
					if (period == "D")
						msg.Append("D" + day.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + " 1515," + Text(open) + "," + Text(high) + "," + Text(low) + "," + Text(price) + "," + volume + "\n");
					if (period == "T")
						ticks.Append("\n");
				}
				if (period == "T")
					File.WriteAllText(tickFileName, ticks.ToString());
				msg.Append("!END!\n");
				// sent in chunks, as the server does
				string text = msg.ToString();
				for (int i = 0; i < text.Length; i += 4096)
					RaiseText(HistoricQuotes, text.Substring(i, Math.Min(4096, text.Length - i)));
			});
		}
		#endregion

		#region orders
		/// <summary>
		/// oType: MARKET, LIMIT, STOP or "STOP / LIMIT"; price: the limit price, or "stop/limit".
		/// </summary>
		public void SendOrder(string accountNumber, string userOrderNumber, teltabexTradeSide tradeSide, string quantity, string description, string oType, string price, string timeInForce)
		{
			Post(delegate
			{
				Order order = new Order();
				order.Account = accountNumber; order.UserId = userOrderNumber; order.Side = tradeSide; order.Quantity = Convert.ToDouble(quantity, CultureInfo.InvariantCulture);
				order.Description = description; order.Type = oType; order.Price = price; order.Tif = timeInForce; order.State = "W";
				order.Id = (nextId++).ToString(CultureInfo.InvariantCulture);
				Ack(teltabexAckBackType.teltabexBrokerAccept, order, string.Empty);
				if (accountNumber != account || Contract(description) < 0 || order.Quantity <= 0)
				{
					order.State = "R";
					Ack(teltabexAckBackType.teltabexBrokerReject, order, accountNumber != account ? "Account not logged on" : order.Quantity <= 0 ? "Invalid quantity" : "Unknown symbol '" + description + "'");
					return;
				}
				lock (orders) orders.Add(order);
				Ack(teltabexAckBackType.teltabexBrokerComplete, order, string.Empty);
				// in the market
				Ack(teltabexAckBackType.teltabexBrokerModify, order, string.Empty);
				double	tick	= Convert.ToDouble(contracts[Contract(description), 5], CultureInfo.InvariantCulture);
				MatchOrders(description, last[Symbol(description)], tick);
			});
		}

		public void ModifyOrder(string accountNumber, string exchangeOrderNumber, string quantity, string price)
		{
			Post(delegate
			{
				Order order = Find(exchangeOrderNumber);
				if (order == null || order.State != "W")
				{
					if (order != null) Ack(teltabexAckBackType.teltabexBrokerModifyReject, order, "Order is not working");
					return;
				}
				order.Quantity	= Convert.ToDouble(quantity, CultureInfo.InvariantCulture);
				order.Price		= price;
				Ack(teltabexAckBackType.teltabexBrokerModify, order, string.Empty);
				MatchOrders(order.Description, last[Symbol(order.Description)], Convert.ToDouble(contracts[Contract(order.Description), 5], CultureInfo.InvariantCulture));
			});
		}

		public void CancelOrder(string accountNumber, string exchangeOrderNumber)
		{
			Post(delegate
			{
				Order order = Find(exchangeOrderNumber);
				if (order == null) return;
				if (order.State != "W")
				{
					Ack(teltabexAckBackType.teltabexBrokerReject, order, "Order is not working");
					return;
				}
				order.State = "C";
				teltabexAckBackType	type	= teltabexAckBackType.teltabexBrokerCancel;
				string				exch	= order.Account + "-" + order.Id, user = order.UserId, modify = string.Empty, desc = order.Description, acct = order.Account, qty = Text(order.Quantity), prc = order.Price, time = DateTime.Now.ToString("HH:mm:ss"), msg = "Cancelled", oType = order.Type;
				teltabexTradeSide	side	= order.Side;
				if (CancelStatus != null)
					CancelStatus(ref type, ref exch, ref user, ref modify, ref desc, ref acct, ref qty, ref side, ref prc, ref time, ref msg, ref oType);
			});
		}

		private Order Find(string exchangeOrderNumber)
		{
			lock (orders)
				foreach (Order order in orders)
					if (order.Id == exchangeOrderNumber || order.Account + "-" + order.Id == exchangeOrderNumber)
						return order;
			return null;
		}

		private void Ack(teltabexAckBackType type, Order order, string message)
		{
			string	exch	= order.Account + "-" + order.Id, user = order.UserId, qty = Text(order.Quantity), desc = order.Description, prc = order.Price, acct = order.Account;
			string	remaining	= Text(order.Quantity - order.Filled), time = DateTime.Now.ToString("HH:mm:ss"), oType = order.Type, tif = order.Tif;
			teltabexTradeSide side = order.Side;
			if (OrderStatus != null)
				OrderStatus(ref type, ref exch, ref user, ref side, ref qty, ref desc, ref prc, ref acct, ref remaining, ref time, ref oType, ref message, ref tif);
		}

		/// <summary>
		/// Fills the working orders of a commodity that the price reaches: buys at the ask
		/// (one tick above), sells at the bid.
		/// </summary>
		private void MatchOrders(string description, double price, double tick)
		{
			List<Order> working = new List<Order>();
			lock (orders)
				foreach (Order order in orders)
					if (order.State == "W" && order.Description == description)
						working.Add(order);
			foreach (Order order in working)
			{
				bool		buy		= order.Side == teltabexTradeSide.teltabexBuy;
				double		fill	= buy ? price + tick : price - tick;
				string[]	prices	= (order.Price ?? string.Empty).Split('/');
				double		first	= prices[0].Trim().Length > 0 ? Convert.ToDouble(prices[0], CultureInfo.InvariantCulture) : 0;
				if (order.Type == "LIMIT" && (buy ? fill > first : fill < first))
					continue;
				if ((order.Type == "STOP" || order.Type == "STOP / LIMIT") && (buy ? fill < first : fill > first))
					continue;
				if (order.Type == "STOP / LIMIT")
				{
					double limit = Convert.ToDouble(prices[1], CultureInfo.InvariantCulture);
					if (buy ? fill > limit : fill < limit)
						continue;
				}
				else if (order.Type == "LIMIT")
					fill = first;

				double quantity = order.Quantity - order.Filled;
				order.AvgPrice	= (order.AvgPrice * order.Filled + fill * quantity) / order.Quantity;
				order.Filled	= order.Quantity;
				order.State		= "F";
				Book(order.Account, description, buy ? quantity : -quantity, fill);

				string fillId = "F" + (nextId++).ToString(CultureInfo.InvariantCulture), qty = Text(quantity), prc = Text(fill), orderNumber = order.Account + "-" + order.Id, acct = order.Account;
				lock (fills) fills.Add(new string[] { order.Account, order.Id, qty, prc, fillId });
				if (FillMessage != null)
					FillMessage(ref fillId, ref qty, ref prc, ref orderNumber, ref acct);
				// the desk tells the account's balance has moved
				RaiseText(ReceivedData, "!DESK" + order.Account + "^P^");
			}
		}

		// keeps the net position and books realized profit into the account's cash
		private void Book(string accountNumber, string description, double quantity, double price)
		{
			string		key		= accountNumber + "|" + description;
			double[]	pos		= positions.ContainsKey(key) ? positions[key] : new double[2];
			double		value	= Convert.ToDouble(contracts[Contract(description), 2], CultureInfo.InvariantCulture);
			if (pos[0] != 0 && Math.Sign(pos[0]) != Math.Sign(quantity))
			{
				double closed = Math.Min(Math.Abs(pos[0]), Math.Abs(quantity));
				cash[accountNumber] += closed * (price - pos[1]) * Math.Sign(pos[0]) * value;
				pos[0] += Math.Sign(quantity) * closed;
				quantity -= Math.Sign(quantity) * closed;
				if (pos[0] == 0) pos[1] = 0;
			}
			if (quantity != 0)
			{
				pos[1] = (pos[1] * Math.Abs(pos[0]) + price * Math.Abs(quantity)) / (Math.Abs(pos[0]) + Math.Abs(quantity));
				pos[0] += quantity;
			}
			positions[key] = pos;
		}

		// the open positions' value at the last prices
		private double OpenValue(string accountNumber)
		{
			double result = 0;
			foreach (KeyValuePair<string, double[]> entry in positions)
				if (entry.Key.StartsWith(accountNumber + "|") && entry.Value[0] != 0)
				{
					string description = entry.Key.Substring(accountNumber.Length + 1);
					result += entry.Value[0] * (last[Symbol(description)] - entry.Value[1]) * Convert.ToDouble(contracts[Contract(description), 2], CultureInfo.InvariantCulture);
				}
			return result;
		}
		#endregion

		// a description is the symbol, then for futures a space and the contract month as MM-yy
		private static string Symbol(string description)
		{
			return description.Split(' ')[0];
		}

		private static int Contract(string description)
		{
			string symbol = Symbol(description ?? string.Empty);
			for (int i = 0; i < contracts.GetLength(0); i++)
				if (contracts[i, 0] == symbol)
					return i;
			return -1;
		}

		private static string Text(double value)
		{
			return value.ToString("0.########", CultureInfo.InvariantCulture);
		}
	}
}
