// Stand-in for TT's FIX gateway, the counterparty of the TT adapter's orders and price sessions:
// listens on 127.0.0.1, takes a FIX 4.2 logon whose SenderCompID and password (554) it was given
// (any other is refused with a Logout saying why), works, changes, cancels and fills orders
// against its own prices, and sends subscribers five-level snapshots with the last trade from a
// random walk per contract.
//   mono FixCounterparty.exe [--port N] --logon SENDER=password [--logon ...]
// With port 0 (the default) it takes a free one; it prints "listening on 127.0.0.1:<port>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using QuickFix;

namespace FixCounterparty
{
	internal class Program : Application
	{
		// the contracts it makes prices in: symbol, first price, tick size
		private static readonly object[,]	contracts	= { { "ES", 6000.0, 0.25 }, { "NQ", 21000.0, 0.25 }, { "YM", 44000.0, 1.0 }, { "ZB", 117.0, 0.03125 }, { "TF", 2400.0, 0.1 }, { "FDAX", 19000.0, 0.5 }, { "CL", 70.0, 0.01 } };

		private Dictionary<string, string>	logons		= new Dictionary<string, string>();
		private Dictionary<string, double>	last		= new Dictionary<string, double>();
		private int							nextId		= 1;
		private List<Order>					orders		= new List<Order>();
		private Random						random		= new Random(7);
		private List<object[]>				subscribers	= new List<object[]>();	// session, MDReqID, symbol

		private class Order
		{
			public SessionID	Session;
			public string		ClOrdId, OrderId, Account, Symbol, Side, OrdType, MaturityMonthYear;
			public double		Quantity, CumQty, AvgPx, Price, StopPx;
			public string		Status	= "0";
		}

		private static void Main(string[] args)
		{
			Program		program	= new Program();
			string		port	= "0";
			for (int i = 0; i + 1 < args.Length; i += 2)
				if (args[i] == "--port")
					port = args[i + 1];
				else if (args[i] == "--logon" && args[i + 1].IndexOf('=') > 0)
					program.logons[args[i + 1].Substring(0, args[i + 1].IndexOf('='))] = args[i + 1].Substring(args[i + 1].IndexOf('=') + 1);

			SessionSettings				settings	= new SessionSettings();
			Dictionary<string, string>	setting		= new Dictionary<string, string>();
			setting["SocketAcceptPort"] = port;
			settings.add(setting);
			SocketAcceptor acceptor = new SocketAcceptor(program, settings);
			acceptor.start();
			Console.WriteLine("listening on 127.0.0.1:" + acceptor.getPort());
			Console.Out.Flush();
			using (Timer timer = new Timer(new TimerCallback(program.OnTimer), null, 500, 500))
				Thread.Sleep(Timeout.Infinite);
		}

		public void onCreate(SessionID sessionID) {}

		public void onLogon(SessionID sessionID) { Console.WriteLine("logon " + sessionID); }

		public void onLogout(SessionID sessionID)
		{
			Console.WriteLine("logout " + sessionID);
			lock (this)
				subscribers.RemoveAll(delegate(object[] s) { return s[0].ToString() == sessionID.ToString(); });
		}

		public void toAdmin(Message message, SessionID sessionID) {}

		public void toApp(Message message, SessionID sessionID) {}

		public void fromAdmin(Message message, SessionID sessionID)
		{
			if (message.getMsgType() != "A")
				return;
			string password;
			if (!logons.TryGetValue(sessionID.getTargetCompID(), out password))
				throw new RejectLogon("Unknown SenderCompID '" + sessionID.getTargetCompID() + "'");
			if (message.getField(554) != password)
				throw new RejectLogon("Invalid password for '" + sessionID.getTargetCompID() + "'");
		}

		public void fromApp(Message message, SessionID sessionID)
		{
			lock (this)
				switch (message.getMsgType())
				{
					case "V": OnMarketDataRequest(message, sessionID);	break;
					case "D": OnNewOrder(message, sessionID);			break;
					case "G": OnReplace(message, sessionID);			break;
					case "F": OnCancel(message, sessionID);				break;
				}
		}

		private void OnMarketDataRequest(Message message, SessionID sessionID)
		{
			string symbol = message.getField(55);
			subscribers.RemoveAll(delegate(object[] s) { return s[0].ToString() == sessionID.ToString() && (string) s[1] == message.getField(262); });
			if (message.getField(263) == "2")
				return;
			if (Contract(symbol) < 0)
			{
				Message reject = new Message("Y");
				reject.setField(262, message.getField(262));
				reject.setField(58, "Unknown symbol '" + symbol + "'");
				Session.sendToTarget(reject, sessionID);
				return;
			}
			subscribers.Add(new object[] { sessionID, message.getField(262), symbol });
		}

		private void OnNewOrder(Message message, SessionID sessionID)
		{
			Order order = new Order();
			order.Session = sessionID; order.ClOrdId = message.getField(11); order.OrderId = (nextId++).ToString(CultureInfo.InvariantCulture);
			order.Account = message.getField(1); order.Symbol = message.getField(55); order.Side = message.getField(54); order.OrdType = message.getField(40);
			order.MaturityMonthYear = message.getField(200); order.Quantity = message.getDouble(38);
			order.Price = message.isSetField(44) ? message.getDouble(44) : 0; order.StopPx = message.isSetField(99) ? message.getDouble(99) : 0;
			if (Contract(order.Symbol) < 0 || order.Quantity <= 0)
			{
				order.Status = "8";
				Report(order, "8", Contract(order.Symbol) < 0 ? "Unknown symbol '" + order.Symbol + "'" : "Invalid quantity", 0, 0);
				return;
			}
			orders.Add(order);
			Report(order, "0", null, 0, 0);
			Match(order.Symbol);
		}

		private void OnReplace(Message message, SessionID sessionID)
		{
			Order order = Find(message.getField(41));
			if (order == null || order.Status != "0" && order.Status != "1" && order.Status != "5")
			{
				CancelReject(message, sessionID, "2");
				return;
			}
			order.ClOrdId	= message.getField(11);
			order.Quantity	= message.getDouble(38);
			order.Price		= message.isSetField(44) ? message.getDouble(44) : order.Price;
			order.StopPx	= message.isSetField(99) ? message.getDouble(99) : order.StopPx;
			order.Status	= "5";
			Report(order, "5", null, 0, 0);
			Match(order.Symbol);
		}

		private void OnCancel(Message message, SessionID sessionID)
		{
			Order order = Find(message.getField(41));
			if (order == null || order.Status != "0" && order.Status != "1" && order.Status != "5")
			{
				CancelReject(message, sessionID, "1");
				return;
			}
			order.ClOrdId	= message.getField(11);
			order.Status	= "4";
			Report(order, "4", null, 0, 0);
		}

		private void CancelReject(Message request, SessionID sessionID, string responseTo)
		{
			Message reject = new Message("9");
			reject.setField(11, request.getField(11));
			reject.setField(41, request.getField(41));
			reject.setField(37, request.getField(37) ?? "NONE");
			reject.setField(39, "8");
			reject.setField(434, responseTo);
			reject.setField(58, "Order is not working");
			Session.sendToTarget(reject, sessionID);
		}

		private Order Find(string clOrdId)
		{
			foreach (Order order in orders)
				if (order.ClOrdId == clOrdId)
					return order;
			return null;
		}

		// execution type and order status are the same here
		private void Report(Order order, string status, string text, double lastQty, double lastPx)
		{
			Message report = new Message("8");
			report.setField(37, order.OrderId);
			report.setField(11, order.ClOrdId);
			report.setField(17, "E" + (nextId++).ToString(CultureInfo.InvariantCulture));
			report.setField(150, status);
			report.setField(39, status);
			report.setField(1, order.Account);
			report.setField(55, order.Symbol);
			report.setField(54, order.Side);
			report.setField(38, order.Quantity);
			report.setField(40, order.OrdType);
			if (order.Price != 0) report.setField(44, order.Price);
			if (order.StopPx != 0) report.setField(99, order.StopPx);
			report.setField(14, order.CumQty);
			report.setField(151, status == "4" || status == "8" ? 0 : order.Quantity - order.CumQty);
			report.setField(6, order.AvgPx);
			if (lastQty > 0)
			{
				report.setField(32, lastQty);
				report.setField(31, lastPx);
			}
			if (text != null)
				report.setField(58, text);
			Session.sendToTarget(report, order.Session);
		}

		private void OnTimer(object state)
		{
			lock (this)
			{
				List<string> moved = new List<string>();
				foreach (object[] subscriber in subscribers)
				{
					string	symbol	= (string) subscriber[2];
					int		c		= Contract(symbol);
					double	tick	= (double) contracts[c, 2];
					if (!moved.Contains(symbol))
					{
						// Prices here come from a random walk that moves each subscribed symbol by
						// at most one tick per half second from a fixed first price, and the
						// Random is seeded with 7, so every run repeats the same path; a real
						// gateway passes on the exchange's own market data instead.
						last[symbol] = Last(symbol) + tick * (random.Next(3) - 1);
						moved.Add(symbol);
					}
					Message snapshot = new Message("W");
					snapshot.setField(262, (string) subscriber[1]);
					snapshot.setField(55, symbol);
					snapshot.setField(268, "11");
					for (int level = 1; level <= 5; level++)
					{
						snapshot.addField(269, "0"); snapshot.addField(270, Text(last[symbol] - tick * level)); snapshot.addField(271, (5 + 3 * level).ToString(CultureInfo.InvariantCulture)); snapshot.addField(290, level.ToString(CultureInfo.InvariantCulture));
						snapshot.addField(269, "1"); snapshot.addField(270, Text(last[symbol] + tick * level)); snapshot.addField(271, (6 + 3 * level).ToString(CultureInfo.InvariantCulture)); snapshot.addField(290, level.ToString(CultureInfo.InvariantCulture));
					}
					snapshot.addField(269, "2"); snapshot.addField(270, Text(last[symbol])); snapshot.addField(271, (1 + random.Next(9)).ToString(CultureInfo.InvariantCulture));
					Session.sendToTarget(snapshot, (SessionID) subscriber[0]);
				}
				foreach (string symbol in moved)
					Match(symbol);
			}
		}

		/// <summary>
		/// Fills the working orders the price reaches: buys at the ask (a tick above the last),
		/// sells at the bid; a limit order at its limit.
		/// </summary>
		private void Match(string symbol)
		{
			double tick = (double) contracts[Contract(symbol), 2];
			foreach (Order order in orders)
			{
				if (order.Symbol != symbol || order.Status != "0" && order.Status != "1" && order.Status != "5")
					continue;
				bool	buy		= order.Side == "1";
				double	fill	= buy ? Last(symbol) + tick : Last(symbol) - tick;
				if ((order.OrdType == "3" || order.OrdType == "4") && (buy ? fill < order.StopPx : fill > order.StopPx))
					continue;
				if (order.OrdType == "2" || order.OrdType == "4")
				{
					if (buy ? fill > order.Price : fill < order.Price)
						continue;
					fill = order.Price;
				}
				// This always fills the whole open quantity in one report at a single price, so
				// status 1 (partially filled) is never set here, while a real gateway can report
				// partial fills.
				double quantity	= order.Quantity - order.CumQty;
				order.AvgPx		= (order.AvgPx * order.CumQty + fill * quantity) / order.Quantity;
				order.CumQty	= order.Quantity;
				order.Status	= "2";
				Report(order, "2", null, quantity, fill);
			}
		}

		private double Last(string symbol)
		{
			if (!last.ContainsKey(symbol))
				last[symbol] = (double) contracts[Contract(symbol), 1];
			return last[symbol];
		}

		private static int Contract(string symbol)
		{
			for (int i = 0; i < contracts.GetLength(0); i++)
				if ((string) contracts[i, 0] == symbol)
					return i;
			return -1;
		}

		private static string Text(double value)
		{
			return value.ToString("0.########", CultureInfo.InvariantCulture);
		}
	}
}
