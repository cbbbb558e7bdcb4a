/*
 * Carries the adapter's orders and prices over one or two QuickFix initiator sessions. Connect
 * builds the session settings and starts the initiator. From then on, QuickFix calls the
 * Application methods on its own threads: they track each session's logon, add the logon password,
 * log every message and route incoming reports and snapshots into the adapter. Every outgoing
 * order request gets a fresh ClOrdID that is kept in clOrdId2Order, so a later report under any of
 * the order's ids finds it. Connect must run before any order or price call, because those send on
 * the session ids it sets.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.TT
{
	/// <summary>
	/// The FIX side of the TT adapter: an orders session and a price session (one session when
	/// both options name the same counterparty), logged on with the options' passwords. Orders go
	/// out as NewOrderSingle, OrderCancelReplaceRequest and OrderCancelRequest and come back as
	/// ExecutionReports and OrderCancelRejects; prices are asked for with MarketDataRequest and
	/// come back as full snapshots of five levels a side and the last trade. Every message is
	/// logged to the adapter's fixFolder.
	/// </summary>
	internal class FixApi : QuickFix.Application
	{
		private Adapter						adapter;
		/// <summary>
		/// Maps every ClOrdID ever issued to its Order and never drops one; its lock also guards
		/// writes to Order.AdapterLink.
		/// </summary>
		private Hashtable					clOrdId2Order		= new Hashtable();
		/// <summary>
		/// Set on Disconnect or a refused logon, so the Logout callbacks that follow report
		/// nothing.
		/// </summary>
		private bool						disconnecting		= false;
		private QuickFix.SocketInitiator	initiator;
		/// <summary>
		/// Keyed by the instrument's FullName, which is sent as the MDReqID; guarded by the
		/// subscriptions lock, not its own.
		/// </summary>
		private Hashtable					mdReqId2Instrument	= new Hashtable();
		private TTOptions					options;
		private QuickFix.SessionID			ordersSession;
		private QuickFix.SessionID			priceSession;
		/// <summary>
		/// True once a Disconnected status has been passed on; any other status clears it.
		/// </summary>
		private bool						reported			= false;
		private ConnectionStatus			ordersStatus		= ConnectionStatus.Disconnected;
		private ConnectionStatus			priceStatus			= ConnectionStatus.Disconnected;
		/// <summary>
		/// Instrument to its count of active Subscribe calls.
		/// </summary>
		private Hashtable					subscriptions		= new Hashtable();
		private System.Threading.Timer		timer;

		internal FixApi(Adapter adapter, TTOptions options)
		{
			this.adapter	= adapter;
			this.options	= options;
		}

		#region Connect
		internal void Connect()
		{
			QuickFix.SessionSettings settings = new QuickFix.SessionSettings();
			// Session ids exist before start because the callbacks compare against them as soon as
			// the initiator runs.
			ordersSession = new QuickFix.SessionID(options.OrdersSenderCompId, options.OrdersTargetCompId);
			settings.add(Settings(options.OrdersHost, options.OrdersPort, options.OrdersSenderCompId, options.OrdersTargetCompId));
			// A shared session gets no second settings entry and priceSession is the same object,
			// so price messages go out on the orders connection.
			if (SamePriceSession)
				priceSession = ordersSession;
			else
			{
				priceSession = new QuickFix.SessionID(options.PriceSenderCompId, options.PriceTargetCompId);
				settings.add(Settings(options.PriceHost, options.PricePort, options.PriceSenderCompId, options.PriceTargetCompId));
			}

			initiator = new QuickFix.SocketInitiator(this, settings);
			try
			{
				initiator.start();
			}
			catch (Exception exception)
			{
				initiator.stop();
				Report(ConnectionStatus.Disconnected, ConnectionStatus.Disconnected, ErrorCode.ServerConnectionIsBroken, "Unable to connect to TT FIX server '" + options.OrdersHost + ":" + options.OrdersPort + "': " + exception.Message);
				return;
			}
			// Created only after a successful start; it first fires a second after Connect, then
			// every second.
			timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimer), null, 1000, 1000);
		}

		internal void Disconnect()
		{
			// Set before stopping so the Logout callbacks raised by stop are not reported as a
			// broken connection.
			disconnecting = true;
			if (timer != null)
				timer.Dispose();
			if (initiator != null)
				initiator.stop();
		}

		private bool SamePriceSession
		{
			// No price SenderCompID, or a price endpoint equal to the orders one in host, port and
			// both CompIDs, means a single session.
			get { return options.PriceSenderCompId.Length == 0 || (options.PriceHost == options.OrdersHost && options.PricePort == options.OrdersPort && options.PriceSenderCompId == options.OrdersSenderCompId && options.PriceTargetCompId == options.OrdersTargetCompId); }
		}

		private static Dictionary<string, string> Settings(string host, int port, string sender, string target)
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			settings["SocketConnectHost"]	= host;
			settings["SocketConnectPort"]	= port.ToString(CultureInfo.InvariantCulture);
			settings["SenderCompID"]		= sender;
			settings["TargetCompID"]		= target;
			// FIX heartbeat interval in seconds.
			settings["HeartBtInt"]			= "30";
			return settings;
		}

		private void OnTimer(object state)
		{
			adapter.OnTimerEvent(DateTime.Now);
		}

		/// <summary>Only the first of a failed logon's reports reaches the adapter.</summary>
		private void Report(ConnectionStatus status, ConnectionStatus price, ErrorCode error, string message)
		{
			// Locked on this because the two sessions can report at once; Log's file writes share
			// the lock.
			lock (this)
			{
				// Example: a refused logon reports Disconnected and sets reported, so a second
				// Disconnected is dropped; Connected or ConnectionLost pass and clear the flag.
				if (status == ConnectionStatus.Disconnected && reported)
					return;
				reported = status == ConnectionStatus.Disconnected;
			}
			// Called outside the lock, so adapter handlers never run while this object is locked.
			adapter.OnConnectionStatusChanged(status, price, error, message);
		}
		#endregion

		#region QuickFix.Application
		public void onCreate(QuickFix.SessionID sessionID) {}

		public void onLogon(QuickFix.SessionID sessionID)
		{
			// Compared by string form; with a shared session both tests match and both statuses
			// change together.
			if (sessionID.ToString() == ordersSession.ToString())
				ordersStatus = ConnectionStatus.Connected;
			if (sessionID.ToString() == priceSession.ToString())
				priceStatus = ConnectionStatus.Connected;
			// With separate sessions, the first logon alone reports nothing.
			if (ordersStatus == ConnectionStatus.Connected && priceStatus == ConnectionStatus.Connected)
				Report(ConnectionStatus.Connected, ConnectionStatus.Connected, ErrorCode.NoError, string.Empty);
		}

		public void onLogout(QuickFix.SessionID sessionID)
		{
			if (sessionID.ToString() == ordersSession.ToString())
				ordersStatus = ConnectionStatus.ConnectionLost;
			if (sessionID.ToString() == priceSession.ToString())
				priceStatus = ConnectionStatus.ConnectionLost;
			// Each session's logout reports both statuses, e.g. a lost price session alone reports
			// Connected for orders and ConnectionLost for prices.
			if (!disconnecting)
				Report(ordersStatus, priceStatus, ErrorCode.ServerConnectionIsBroken, "TT FIX session '" + sessionID + "' lost");
		}

		public void toAdmin(QuickFix.Message message, QuickFix.SessionID sessionID)
		{
			if (message.getMsgType() == "A")
			{
				// On a Logon (35=A) the Password tag comes from the session's options; a shared
				// session takes the orders password.
				message.setField(554, sessionID.ToString() == ordersSession.ToString() ? options.OrdersPassword : options.PricePassword);
				// a new day starts the sequence numbers again
				message.setField(141, "Y");
			}
			Log(">", message, sessionID);
		}

		public void toApp(QuickFix.Message message, QuickFix.SessionID sessionID)
		{
			Log(">", message, sessionID);
		}

		/// <summary>
		/// A Logout before the session is up refuses the logon; its text is the counterparty's
		/// reason.
		/// </summary>
		public void fromAdmin(QuickFix.Message message, QuickFix.SessionID sessionID)
		{
			Log("<", message, sessionID);
			// Only a Logout (35=5) while either session is not yet Connected counts as a refusal;
			// setting disconnecting keeps later Logouts from reporting again.
			if (message.getMsgType() == "5" && (ordersStatus != ConnectionStatus.Connected || priceStatus != ConnectionStatus.Connected) && !disconnecting)
			{
				disconnecting = true;
				Report(ConnectionStatus.Disconnected, ConnectionStatus.Disconnected, ErrorCode.LoginFailed, "TT FIX logon refused" + (message.isSetField(58) ? ": " + message.getField(58) : string.Empty));
				// Stopped on a pool thread so this callback returns to the initiator first.
				System.Threading.ThreadPool.QueueUserWorkItem(delegate { initiator.stop(); });
			}
		}

		public void fromApp(QuickFix.Message message, QuickFix.SessionID sessionID)
		{
			Log("<", message, sessionID);
			try
			{
				// Any other message type is only logged.
				switch (message.getMsgType())
				{
					case "8": OnExecutionReport(message);			break;
					case "9": OnOrderCancelReject(message);			break;
					case "W": OnMarketDataSnapshot(message);		break;
					// A MarketDataRequestReject names the MDReqID (the instrument's FullName) and
					// gives the reason in tag 58.
					case "Y": LogEventArgs.ProcessEventArgs(new LogEventArgs("TT: market data refused for '" + message.getField(262) + "': " + message.getField(58), LogLevel.Error)); break;
				}
			}
			catch (Exception exception)
			{
				// A missing field or a failing adapter handler is logged here instead of reaching
				// the session thread.
				LogEventArgs.ProcessEventArgs(new LogEventArgs("TT.FixApi.fromApp: " + exception.Message, LogLevel.Error));
			}
		}
		#endregion

		#region Orders
		internal void Submit(Order order)
		{
			// NewOrderSingle with side 1 for buys and 2 for sells, and OrdType 1, 2 or 3 for
			// market, limit or stop; any other type goes as 4. TimeInForce is 1 for Gtc and 0
			// otherwise.
			QuickFix.Message message = new QuickFix.Message("D");
			// Registered before sending, so even an immediate report finds the order.
			string clOrdId = NewClOrdId(order);
			message.setField(11, clOrdId);
			message.setField(1, order.Account.Name);
			SetInstrument(message, order.Instrument);
			message.setField(54, order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? "1" : "2");
			message.setField(38, order.Quantity.ToString(CultureInfo.InvariantCulture));
			message.setField(40, order.OrderType == OrderType.Market ? "1" : order.OrderType == OrderType.Limit ? "2" : order.OrderType == OrderType.Stop ? "3" : "4");
			SetPrices(message, order);
			message.setField(59, order.TimeInForce == TimeInForce.Gtc ? "1" : "0");
			message.setField(60, DateTime.UtcNow.ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture));
			Send(message, order, ordersSession);
		}

		internal void Change(Order order, string origClOrdId)
		{
			// OrigClOrdID is the id the order is live under and tag 11 a fresh one; the whole
			// order is restated.
			QuickFix.Message message = new QuickFix.Message("G");
			message.setField(41, origClOrdId);
			// AdapterLink moves to the new id here, and OnOrderCancelReject moves it back on a
			// refusal.
			message.setField(11, NewClOrdId(order));
			message.setField(37, order.OrderId);
			message.setField(1, order.Account.Name);
			SetInstrument(message, order.Instrument);
			message.setField(54, order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? "1" : "2");
			message.setField(38, order.Quantity.ToString(CultureInfo.InvariantCulture));
			message.setField(40, order.OrderType == OrderType.Market ? "1" : order.OrderType == OrderType.Limit ? "2" : order.OrderType == OrderType.Stop ? "3" : "4");
			SetPrices(message, order);
			Send(message, order, ordersSession);
		}

		internal void Cancel(Order order, string origClOrdId)
		{
			QuickFix.Message message = new QuickFix.Message("F");
			message.setField(41, origClOrdId);
			message.setField(11, NewClOrdId(order));
			message.setField(37, order.OrderId);
			message.setField(1, order.Account.Name);
			SetInstrument(message, order.Instrument);
			message.setField(54, order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? "1" : "2");
			Send(message, order, ordersSession);
		}

		/// <summary>The ClOrdID the order went out under last.</summary>
		internal string LastClOrdId(Order order)
		{
			// Read under the map's lock because AdapterLink is written under it; null when
			// AdapterLink is not a string.
			lock (clOrdId2Order)
				return order.AdapterLink as string;
		}

		internal void Remap(Order oldOrder, Order newOrder)
		{
			lock (clOrdId2Order)
			{
				// Keys are copied first because the table is written inside the loop; every id of
				// the old order, past or current, moves to the new one.
				foreach (object key in new ArrayList(clOrdId2Order.Keys))
					if (clOrdId2Order[key] == oldOrder)
						clOrdId2Order[key] = newOrder;
				newOrder.AdapterLink = oldOrder.AdapterLink;
			}
		}

		private string NewClOrdId(Order order)
		{
			// Thirty-two hex digits without hyphens, fresh for every request.
			string clOrdId = Guid.NewGuid().ToString("N");
			lock (clOrdId2Order)
			{
				clOrdId2Order[clOrdId] = order;
				order.AdapterLink = clOrdId;
			}
			return clOrdId;
		}

		private void Send(QuickFix.Message message, Order order, QuickFix.SessionID sessionID)
		{
			// A false return means the session did not take the message, so the order is rejected
			// with its prices, quantity and fills unchanged.
			if (!QuickFix.Session.sendToTarget(message, sessionID))
				adapter.OnOrderStatus(order, ErrorCode.NotConnected, "TT FIX session '" + sessionID + "' is not connected", order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Rejected, adapter.connection.Now);
		}

		private void SetPrices(QuickFix.Message message, Order order)
		{
			// A market order carries neither Price (44) nor StopPx (99); a stop-limit carries
			// both.
			if (order.OrderType == OrderType.Limit || order.OrderType == OrderType.StopLimit)
				message.setField(44, order.LimitPrice);
			if (order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit)
				message.setField(99, order.StopPrice);
		}

		private void OnExecutionReport(QuickFix.Message message)
		{
			Order order;
			lock (clOrdId2Order)
				order = (Order) (clOrdId2Order[message.getField(11)] ?? (message.isSetField(41) ? clOrdId2Order[message.getField(41)] : null));
			if (order == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("TT: execution report for unknown order '" + message.getField(11) + "'", LogLevel.Error));
				return;
			}

			string		orderId		= message.getField(37);
			// A field the report leaves out falls back to the order's current value, e.g. no
			// CumQty (14) keeps order.Filled.
			double		limitPrice	= message.isSetField(44) ? message.getDouble(44) : order.LimitPrice;
			double		stopPrice	= message.isSetField(99) ? message.getDouble(99) : order.StopPrice;
			int			quantity	= message.isSetField(38) ? message.getInt(38) : order.Quantity;
			int			filled		= message.isSetField(14) ? message.getInt(14) : order.Filled;
			double		avgPrice	= message.isSetField(6) ? message.getDouble(6) : order.AvgFillPrice;
			DateTime	now			= adapter.connection.Now;
			OrderState	state;
			// OrdStatus 0 and 5 both mean Working, A maps to Accepted and E to PendingChange; any
			// other code is logged and the report dropped.
			switch (message.getField(39))
			{
				case "0": case "5": state = OrderState.Working;			break;
				case "1":			state = OrderState.PartFilled;		break;
				case "2":			state = OrderState.Filled;			break;
				case "4":			state = OrderState.Cancelled;		break;
				case "6":			state = OrderState.PendingCancel;	break;
				case "8":			state = OrderState.Rejected;		break;
				case "A":			state = OrderState.Accepted;		break;
				case "E":			state = OrderState.PendingChange;	break;
				default:
					LogEventArgs.ProcessEventArgs(new LogEventArgs("TT: unknown order status '" + message.getField(39) + "' for order '" + orderId + "'", LogLevel.Error));
					return;
			}

			// the platform takes an order through Accepted before it works or fills
			if (order.OrderState == OrderState.PendingSubmit && state != OrderState.Rejected && state != OrderState.Accepted)
				adapter.OnOrderStatus(order, ErrorCode.NoError, string.Empty, orderId, limitPrice, stopPrice, quantity, order.AvgFillPrice, order.Filled, OrderState.Accepted, now);
			// Example: a first report with OrdStatus 2 on a PendingSubmit order yields Accepted
			// with the old fills, then Filled; Text (58) goes along only for Rejected.
			adapter.OnOrderStatus(order, state == OrderState.Rejected ? ErrorCode.OrderRejected : ErrorCode.NoError, state == OrderState.Rejected ? message.getField(58) ?? string.Empty : string.Empty, orderId, limitPrice, stopPrice, quantity, avgPrice, filled, state, now);

			// ExecType 1, 2 or F with a positive LastQty (32) becomes an execution at LastPx (31)
			// under ExecID (17), long for buys and short for sells.
			string execType = message.getField(150);
			if ((execType == "1" || execType == "2" || execType == "F") && message.isSetField(32) && message.getInt(32) > 0)
				adapter.OnExecutionUpdate(order.Account, order.Instrument, message.getField(17), order.Instrument.Exchange, order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? MarketPosition.Long : MarketPosition.Short, orderId, message.getInt(32), message.getDouble(31), now, true);
		}

		/// <summary>
		/// A refused change or cancel leaves the order as it was before the request.
		/// </summary>
		private void OnOrderCancelReject(QuickFix.Message message)
		{
			Order order;
			lock (clOrdId2Order)
				order = (Order) clOrdId2Order[message.getField(11)];
			if (order == null)
				return;

			OrderStatusEventArgs before = null;
			// Walks the history back to the newest state that is not pending; if there is none,
			// nothing is reported.
			for (int i = order.History.Count - 1; i >= 0 && before == null; i--)
				if (((OrderStatusEventArgs) order.History[i]).OrderState != OrderState.PendingCancel && ((OrderStatusEventArgs) order.History[i]).OrderState != OrderState.PendingChange)
					before = (OrderStatusEventArgs) order.History[i];
			if (before == null)
				return;
			lock (clOrdId2Order)
				order.AdapterLink = message.getField(41);
			// CxlRejResponseTo 1 means a refused cancel and anything else a refused change;
			// prices, quantity and state revert, and fills stay current.
			adapter.OnOrderStatus(order, message.getField(434) == "1" ? ErrorCode.UnableToCancelOrder : ErrorCode.UnableToChangeOrder, message.getField(58) ?? string.Empty, order.OrderId, before.LimitPrice, before.StopPrice, before.Quantity, order.AvgFillPrice, order.Filled, before.OrderState, adapter.connection.Now);
		}
		#endregion

		#region Prices
		/// <summary>One request covers an instrument's level 1 and its depth.</summary>
		internal void Subscribe(Instrument instrument)
		{
			lock (subscriptions)
			{
				// Example: a second Subscribe raises the count to 2 and sends nothing.
				int count = subscriptions.Contains(instrument) ? (int) subscriptions[instrument] : 0;
				subscriptions[instrument] = count + 1;
				if (count > 0)
					return;
				mdReqId2Instrument[instrument.FullName] = instrument;
			}
			QuickFix.Message message = new QuickFix.Message("V");
			message.setField(262, instrument.FullName);
			// Asks for a snapshot plus updates of the full book, with bid, offer and trade as
			// repeating entry types and one related symbol.
			message.setField(263, "1");
			message.setField(264, "0");
			message.setField(267, "3");
			message.addField(269, "0");
			message.addField(269, "1");
			message.addField(269, "2");
			message.setField(146, "1");
			SetInstrument(message, instrument);
			QuickFix.Session.sendToTarget(message, priceSession);
		}

		internal void Unsubscribe(Instrument instrument)
		{
			lock (subscriptions)
			{
				// Example: a count of 2 drops to 1 and nothing is sent; at 1, or when never
				// subscribed, the entries go and a disable request is sent.
				int count = subscriptions.Contains(instrument) ? (int) subscriptions[instrument] : 0;
				if (count > 1)
				{
					subscriptions[instrument] = count - 1;
					return;
				}
				subscriptions.Remove(instrument);
				mdReqId2Instrument.Remove(instrument.FullName);
			}
			QuickFix.Message message = new QuickFix.Message("V");
			message.setField(262, instrument.FullName);
			message.setField(263, "2");
			SetInstrument(message, instrument);
			QuickFix.Session.sendToTarget(message, priceSession);
		}

		private void OnMarketDataSnapshot(QuickFix.Message message)
		{
			Instrument instrument;
			lock (subscriptions)
				instrument = (Instrument) mdReqId2Instrument[message.getField(262)];
			if (instrument == null)
				return;

			DateTime	now		= adapter.connection.Now;
			MarketDepth	depth	= adapter.connection.MarketDepthStreams.Contains(instrument) ? adapter.connection.MarketDepthStreams[instrument] : null;
			// Depth rows each side already has, index 0 for asks and 1 for bids; the count grows
			// as this snapshot inserts.
			int[]		rows	= new int[] { depth == null ? 0 : depth.Ask.Count, depth == null ? 0 : depth.Bid.Count };
			foreach (Dictionary<int, string> entry in message.getGroups(269))
			{
				double	price		= double.Parse(entry[270], CultureInfo.InvariantCulture);
				// Sizes are parsed as decimals and truncated, e.g. "12.0" gives 12; position 290
				// is 1-based, becomes 0-based, and is 0 when absent.
				int		volume		= entry.ContainsKey(271) ? (int) double.Parse(entry[271], CultureInfo.InvariantCulture) : 0;
				int		position	= entry.ContainsKey(290) ? int.Parse(entry[290], CultureInfo.InvariantCulture) - 1 : 0;
				if (entry[269] == "2")
				{
					adapter.OnMarketData(instrument, MarketDataType.Last, price, volume, now);
					continue;
				}
				MarketDataType	type	= entry[269] == "1" ? MarketDataType.Ask : MarketDataType.Bid;
				int				side	= type == MarketDataType.Ask ? 0 : 1;
				// Only the top position also feeds level 1.
				if (position == 0)
					adapter.OnMarketData(instrument, type, price, volume, now);
				// Example: with 2 ask rows, positions 0 and 1 update and 2 inserts, raising the
				// count to 3; a position past the next free row, such as 4 right after 2, is
				// skipped.
				if (depth != null && position <= rows[side])
					adapter.OnMarketDepth(instrument, type, position, position < rows[side] ? Operation.Update : Operation.Insert, price, volume, now);
				if (position == rows[side])
					rows[side]++;
			}
		}
		#endregion

		/// <summary>
		/// TT's symbol (the instrument's TT provider name), futures as FUT with their contract
		/// month, and the exchange.
		/// </summary>
		private static void SetInstrument(QuickFix.Message message, Instrument instrument)
		{
			message.setField(55, instrument.MasterInstrument.GetProviderName(Provider.TradingTechnologies));
			CustomFields.SecurityType securityType = new CustomFields.SecurityType();
			// Anything neither a future nor a currency is sent as CS.
			securityType.setValue(instrument.MasterInstrument.InstrumentType == InstrumentType.Future ? "FUT" : instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ? "FOR" : "CS");
			message.setField(securityType);
			if (instrument.MasterInstrument.InstrumentType == InstrumentType.Future)
				message.setField(200, instrument.Expiry.ToString("yyyyMM", CultureInfo.InvariantCulture));
			// The Exchange value's name, upper-cased.
			message.setField(207, instrument.Exchange.ToString().ToUpper(CultureInfo.InvariantCulture));
		}

		private void Log(string direction, QuickFix.Message message, QuickFix.SessionID sessionID)
		{
			if (Globals.TraceSwitch.Native)
				Trace.WriteLine("(" + adapter.connection.Name + ") TT.FixApi " + direction + " " + message.ToString().Replace(QuickFix.Message.SOH, '|'));
			try
			{
				// One file per session, named by its CompIDs, with SOH shown as '|'; the lock
				// keeps lines from both session threads whole, and write failures are ignored.
				lock (this)
					File.AppendAllText(Path.Combine(adapter.fixFolder, sessionID.getSenderCompID() + "-" + sessionID.getTargetCompID() + ".messages.log"), DateTime.Now.ToString("HH:mm:ss.fff ", CultureInfo.InvariantCulture) + direction + " " + message.ToString().Replace(QuickFix.Message.SOH, '|') + Environment.NewLine);
			}
			catch (Exception) {}
		}
	}
}
