/*
 * Connects a trading connection to a native library reached through Api. Connect loads the
 * library, opens a session and registers one subscriber. It also hooks the methods of a Callback
 * object as native event handlers. OnLoggedIn then registers accounts, asks for their balances,
 * positions, profit and loss and transactions, and starts a timer that repeats those requests and
 * keeps the session alive. Order commands go out as key=value~ strings tagged with a client order
 * id; clientId2Order maps that id back to its order, and cancels and changes are queued under
 * syncOrders[0] and sent from the thread pool. Cleanup stops the timer, ends the session, frees
 * the library and sets session to 0, which several methods check before calling Api.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Tda
{
	/// <summary>
	/// One instance per connection, made by Loader.Create; it holds every native session resource
	/// and the tables that tie native symbols and client order ids back to the program's objects.
	/// </summary>
	public class Adapter : IAdapter, IMarketData, IMarketDepth, IBars, VeltaLia.Adapter.IOrder, IOrderChange
	{
		/// <summary>
		/// Default for activeOrderSeconds, the timer tick in seconds; OnLoggedIn multiplies it by
		/// 1000, so 8 becomes an 8000 ms interval.
		/// </summary>
		internal const int activeOrderSecondsDefault	= 8;
		/// <summary>
		/// Default for keepAliveSeconds; OnTimer adds activeOrderSeconds each tick, so with both
		/// defaults KeepAlive is sent on every 375th tick (375 × 8 = 3000).
		/// </summary>
		internal const int keepAliveSecondsDefault		= 3000;

		internal Hashtable accountId2LastOrderStatus;
		internal int	activeOrderSeconds;
		internal ASCIIEncoding asciiEncoding;
		private Api.GotBackfillCallback	gotBackfillCallback;
		private Api.GotBalancesCallback gotBalancesCallback;
		private Api.GotHistBackfillCallback	gotHistBackfillCallback;
		private Api.GotLastOrderStatus	gotLastOrderStatusCallback;
		private Api.GotMessageCallback gotMessageCallback;
		private Api.GotNewsCallback		gotNewsCallback;
		private Api.GotPandLCallback	gotPandLCallback;
		private Api.GotTransactionCallback gotTransactionCallback;
		private Api.L1DataCallback		l1DataCallback;
		private Api.L2DataCallback		l2DataCallback;
		private Api.OrderAckCallback	orderAckCallback;
		private Api.PingCallback		pingCallback;
		private Api.PositionsCallback	positionsCallback;
		private Api.StatusChangeCallback statusChangeCallback;
		private Api.TVLIIDataCallback	tvl2DataCallback;
		/// <summary>
		/// Created in Connect; each native delegate registered there targets one of its methods,
		/// and the reject paths of Submit, CancelNow and ChangeNow call it directly.
		/// </summary>
		private Callback				callback = null;
		/// <summary>
		/// Maps each client order id sent in a command to its order; NewClientId adds entries and
		/// Remap retargets them, both under syncOrders[0].
		/// </summary>
		internal Hashtable				clientId2Order;
		/// <summary>
		/// Last client order id issued; it starts at 0, so the first command carries 1.
		/// </summary>
		private int						clientOrderId = 0;
		internal Connection				connection = null;
		/// <summary>
		/// Handle to the loaded native library (Api.Load); IntPtr.Zero means nothing is loaded.
		/// </summary>
		private IntPtr					dllHandle = IntPtr.Zero;
		internal int					keepAliveSeconds;
		internal Hashtable				newOrder2OldOrderId;
		/// <summary>
		/// Orders waiting for CancelNow, keyed by the order itself, so repeated Cancel calls on one
		/// order share a single entry.
		/// </summary>
		internal Hashtable				queuedOrderCancellations;
		/// <summary>
		/// Orders waiting for ChangeNow, with the same one-entry-per-order rule as
		/// queuedOrderCancellations.
		/// </summary>
		internal Hashtable				queuedOrderChanges;
		private ArrayList				ocoOrders;
		internal Hashtable				oldOrderOrderStates;
		/// <summary>
		/// The bars request in progress; each Request overwrites it and Cleanup sets it back to
		/// null.
		/// </summary>
		internal Bars					requestedBars	= null;
		/// <summary>
		/// Native session handle; 0 means no session, and CancelNow, ChangeNow, both Unsubscribe
		/// methods and OnTimer then skip their native calls.
		/// </summary>
		internal int					session = 0;
		internal bool					streamingNews = false;
		/// <summary>
		/// Subscriber id from RegisterSubscriber in Connect, passed with session to the
		/// subscription, order and backfill calls.
		/// </summary>
		internal int					subscriptionId	= 0;
		/// <summary>
		/// Market data subscriptions keyed by the upper-case native symbol; the table doubles as
		/// its own lock.
		/// </summary>
		internal Hashtable				symbol2MarketData;
		internal Hashtable				symbol2MarketDepth;
		/// <summary>
		/// A one-element array whose single object serves as the lock for the order tables; this
		/// code locks syncOrders[0] for every access it makes to those tables.
		/// </summary>
		internal object[]				syncOrders;
		internal System.Timers.Timer	timer			= null;
		
		/// <summary>
		/// Builds only empty tables and default intervals; no native call is made until Connect.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Adapter(Connection connection)
		{
			this.connection				= connection;
			accountId2LastOrderStatus	= new Hashtable();
			activeOrderSeconds			= activeOrderSecondsDefault;
			asciiEncoding				= new ASCIIEncoding();
			clientId2Order				= new Hashtable();
			keepAliveSeconds			= keepAliveSecondsDefault;
			newOrder2OldOrderId			= new Hashtable();
			ocoOrders					= new ArrayList();
			oldOrderOrderStates			= new Hashtable();
			queuedOrderCancellations	= new Hashtable();
			queuedOrderChanges			= new Hashtable();
			symbol2MarketData			= new Hashtable();
			symbol2MarketDepth			= new Hashtable();
			syncOrders					= new object[1] {new object()};
		}

		/// <summary>
		/// Cancel an outstanding order with TDA
		/// </summary>
		/// <param name="order"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Cancel(VeltaLia.Cbi.Order order)
		{
			// The order is queued and marked PendingCancel at once, and the native command is sent
			// later from the thread pool, so the caller does not wait on it.
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Cancel: " + order.ToString());

			lock (syncOrders[0])
				queuedOrderCancellations[order] = order;
			connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingCancel, connection.Now));
			ThreadPool.QueueUserWorkItem(new WaitCallback(CancelNow), order);
		} // Cancel

		/// <summary>
		/// Runs on the thread pool. Removing the order from the queue under the lock lets only one
		/// worker act on an entry: if Cancel runs twice before either worker starts, the first
		/// worker removes the entry and the second finds none and returns, so one command is sent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void CancelNow(object obj)
		{
			Order order = (Order) obj;
			lock (syncOrders[0])
			{
				if (!queuedOrderCancellations.ContainsKey(order))
					return;
				queuedOrderCancellations.Remove(order);
			}
			// With no session the entry is already gone from the queue, so nothing is sent for it.
			if (session == 0)
				return;
			// Each cancel gets a fresh client id, so its acknowledgement maps back through
			// clientId2Order even though Submit used a different id.
			int clientId = NewClientId(order);
			// A non-zero result counts as failure; the reject goes to the callback in the same
			// key=value~ text an acknowledgement uses, carrying the client id and order id.
			if (Api.OrderCommand(session, subscriptionId, 0, Api.SubmitType.Cancel, "clientorderid=" + clientId + "~accountid=" + order.Account.Name + "~orderid=" + order.OrderId) != 0)
				callback.OnOrderAck("CancelReject", "clientorderid=" + clientId + "~orderid=" + order.OrderId + "~error=Unable to cancel order");
		} // CancelNow

		/// <summary>
		/// Change an outstanding order with TDA
		/// </summary>
		/// <param name="order"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Change(VeltaLia.Cbi.Order order)
		{
			// Same flow as Cancel: queue the order, raise PendingChange, and send the command
			// later from the thread pool through ChangeNow.
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Change: " + order.ToString());

			lock (syncOrders[0])
				queuedOrderChanges[order] = order;
			connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingChange, connection.Now));
			ThreadPool.QueueUserWorkItem(new WaitCallback(ChangeNow), order);
		} // Change

		/// <summary>
		/// Takes object so it can serve as a queued or timer callback; it applies a change queued
		/// by Change. TDA replaces a changed order by a new order number.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ChangeNow(object obj)
		{
			Order order = (Order) obj;
			lock (syncOrders[0])
			{
				// Same dequeue rule as CancelNow, so one command goes out per queued entry.
				if (!queuedOrderChanges.ContainsKey(order))
					return;
				queuedOrderChanges.Remove(order);
			}
			if (session == 0)
				return;
			int clientId = NewClientId(order);
			// The modify command is the full order string built from the order's current fields,
			// plus the orderid of the order it replaces.
			if (Api.OrderCommand(session, subscriptionId, 0, Api.SubmitType.Modify, ToOrderString(clientId, order) + "~orderid=" + order.OrderId) != 0)
				callback.OnOrderAck("ModifyReject", "clientorderid=" + clientId + "~orderid=" + order.OrderId + "~error=Unable to change order");
		} // ChangeNow

		/// <summary>
		/// Cleanup a TDA DLL connection
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Cleanup()
		{
			// The timer goes first so that no further ticks start requests while the session is
			// being torn down.
			if (timer != null)
			{
				timer.Stop();
				timer = null;
			}
			// Setting session to 0 afterwards makes the methods that check it skip their native
			// calls.
			if (session != 0)
			{
				Api.Stop(session);
				Api.UnregisterSubscriber(session, subscriptionId);
				Api.TerminateSession(session);
				session = 0;
			}
			// The library is freed only after its session has been terminated, because the session
			// calls above go into it.
			if (dllHandle != IntPtr.Zero)
			{
				Api.Free(dllHandle);
				dllHandle = IntPtr.Zero;
			}
			// Subscriptions are dropped here, and Connect does not restore them, so a new
			// connection starts with empty tables.
			lock (symbol2MarketData)
				symbol2MarketData.Clear();
			lock (symbol2MarketDepth)
				symbol2MarketDepth.Clear();
			requestedBars = null;
		} // Cleanup

		/// <summary>
		/// connect to TDA
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Connect()
		{
			// The cast throws InvalidCastException if the connection's options are not TdaOptions.
			TdaOptions options = (TdaOptions) connection.Options;

			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Connect: user='" + options.User + "' loginSite='" + options.LoginSite + "'");

			// A zero handle means the library did not load; Disconnected is reported and no
			// session is created.
			dllHandle = Api.Load();
			if (dllHandle == IntPtr.Zero)
			{
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "Unable to load '" + Api.dllName + "'.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}

			session = Api.InitSession(options.LogLevel);
			// Native logging is written to TDA.txt in the trace folder under the user data
			// directory.
			Api.SetLogFile(Path.Combine(Core.UserDataDir, "trace" + Path.DirectorySeparatorChar + "TDA.txt"));
			Api.SetLoginSite(session, options.LoginSite);
			// Proxy settings are passed only when enabled; the SOCKS flag is sent as 1 or 0.
			if (options.UseProxy)
				Api.SetProxy(session, options.ProxyHttpUrl, options.ProxyHttpPort, options.ProxyHttpsUrl, options.ProxyHttpsPort, options.ProxyUser, options.ProxyPassword, options.ProxyUseSocks ? 1 : 0);
			Api.SetSourceApp(session, Globals.ProductName);
			Api.SetLoginInfo(session, options.User, options.Password);
			// The subscriber id is needed by every callback registration below, so it is obtained
			// first.
			subscriptionId = Api.RegisterSubscriber(session, 0, 0);

			// Each delegate is kept in a field as well as handed to native code, so the garbage
			// collector keeps it alive while the adapter lives; a delegate referenced only from
			// native code could be collected while the library still calls it.
			callback = new Callback(this);
			Api.SetGotBackfillCallback(session, subscriptionId, Api.EventId.GotBackfill, gotBackfillCallback = new Api.GotBackfillCallback(callback.GotBackfill));
			Api.SetGotBalancesCallback(session, subscriptionId, Api.EventId.GotBalances, gotBalancesCallback = new Api.GotBalancesCallback(callback.GotBalances));
			Api.SetGotHistBackfillCallback(session, subscriptionId, Api.EventId.GotHistBackfill, gotHistBackfillCallback = new Api.GotHistBackfillCallback(callback.GotHistBackfill));
			Api.SetGotLastOrderStatus(session, subscriptionId, Api.EventId.GotLastOrderStatus, gotLastOrderStatusCallback = new Api.GotLastOrderStatus(callback.GotLastOrderStatus));
			Api.SetGotMessageCallback(session, subscriptionId, Api.EventId.GotMessage, gotMessageCallback = new Api.GotMessageCallback(callback.GotMessage));
			Api.SetGotNewsCallback(session, subscriptionId, Api.EventId.GotNews, gotNewsCallback = new Api.GotNewsCallback(callback.GotNews));
			Api.SetGotPandLCallback(session, subscriptionId, Api.EventId.GotPandL, gotPandLCallback = new Api.GotPandLCallback(callback.GotPandL));
			Api.SetGotTransactionCallback(session, subscriptionId, Api.EventId.GotTransactions, gotTransactionCallback = new Api.GotTransactionCallback(callback.GotTransaction));
			Api.SetL1DataCallback(session, subscriptionId, Api.EventId.L1Data, l1DataCallback = new Api.L1DataCallback(callback.L1Data));
			Api.SetL2DataCallback(session, subscriptionId, Api.EventId.L2Data, l2DataCallback = new Api.L2DataCallback(callback.L2Data));
			Api.SetOrderAckCallback(session, subscriptionId, Api.EventId.OrderAck, orderAckCallback = new Api.OrderAckCallback(callback.OrderAck));
			Api.SetPingCallback(session, subscriptionId, Api.EventId.Ping, pingCallback = new Api.PingCallback(callback.Ping));
			Api.SetPositionsCallback(session, subscriptionId, Api.EventId.GotPositions, positionsCallback = new Api.PositionsCallback(callback.Positions));
			Api.SetStatusChangeCallback(session, subscriptionId, Api.EventId.StatusChange, statusChangeCallback = new Api.StatusChangeCallback(callback.StatusChange));
			Api.SetTVLIIDataCallback(session, subscriptionId, Api.EventId.TVL2Data, tvl2DataCallback = new Api.TVLIIDataCallback(callback.TVLIIData));

			// Capabilities are published before Start, so they are already in place when the
			// log-in is reported through the status callback.
			connection.AccountItems			= new AccountItem[4] {AccountItem.BuyingPower, AccountItem.CashValue, AccountItem.NetLiquidation, AccountItem.RealizedProfitLoss};
			connection.Actions				= new OrderAction[4] {OrderAction.Buy, OrderAction.BuyToCover, OrderAction.Sell, OrderAction.SellShort};
			connection.Currencies			= new Currency[1] {Currency.UsDollar};
			connection.Exchanges			= new Exchange[1] {Exchange.Default};
			// Bar features are offered only with the historical data servers, giving seven
			// features instead of five.
			connection.Features				= options.UseHistoricalDataServers
											? new Feature[7] {Feature.Bars1Minute, Feature.BarsDaily, Feature.MarketData, Feature.MarketDepth, Feature.Order, Feature.OrderChange, Feature.SynchronousInstrumentLookup}
											: new Feature[5] {Feature.MarketData, Feature.MarketDepth, Feature.Order, Feature.OrderChange, Feature.SynchronousInstrumentLookup};
			connection.InstrumentTypes		= new InstrumentType[2] {InstrumentType.Index, InstrumentType.Stock};
			connection.MarketDataTypes		= new MarketDataType[8] {MarketDataType.Ask, MarketDataType.Bid, MarketDataType.DailyHigh, MarketDataType.DailyLow, MarketDataType.DailyVolume, MarketDataType.Last, MarketDataType.LastClose, MarketDataType.Opening};
			connection.MarketPositions		= new MarketPosition[3] {MarketPosition.Flat, MarketPosition.Long, MarketPosition.Short};
			connection.OrderStates			= new OrderState[10] {OrderState.Accepted, OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingCancel, OrderState.PendingChange, OrderState.PendingSubmit, OrderState.Rejected, OrderState.Working};
			connection.OrderTypes			= new OrderType[4] {OrderType.Limit, OrderType.Market, OrderType.Stop, OrderType.StopLimit};
			connection.TimeInForces			= new TimeInForce[2] {TimeInForce.Day, TimeInForce.Gtc};

			// the log-in's outcome comes through the status callback
			if (Api.Start(session) != 0)
			{
				// On a failed start, Cleanup undoes the session and frees the library before
				// Disconnected is reported.
				Cleanup();
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "Unable to start the TDA session.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
			}
		} // Connect

		/// <summary>
		/// Called on the program's thread once the session runs: the accounts, their values,
		/// positions and orders, then the timer that keeps them and the session current.
		/// </summary>
		internal void OnLoggedIn()
		{
			// Account ids arrive as comma-separated ASCII in a fixed buffer; the whole buffer is
			// decoded and cut at the first NUL, so bytes for "A,B" followed by zeros give "A,B".
			byte[]	buf		= new byte[4096];
			int		count	= Api.GetAccountIds(session, buf, buf.Length);
			string	ids		= asciiEncoding.GetString(buf);
			if (ids.IndexOf('\0') >= 0)
				ids = ids.Substring(0, ids.IndexOf('\0'));

			// Empty pieces, such as one after a trailing comma, and accounts already known are
			// skipped, so logging in again adds no duplicates.
			foreach (string id in ids.Split(','))
				if (id.Length > 0 && connection.Accounts.FindByName(id) == null)
					connection.ProcessEventArgs(new AccountEventArgs(connection, ErrorCode.NoError, string.Empty, id, connection.Options.Mode));
			// Transactions are requested only here; the timer repeats only balances, positions and
			// P&L.
			RequestAccounts(true);

			// The interval is activeOrderSeconds converted to milliseconds.
			timer			= new System.Timers.Timer(activeOrderSeconds * 1000);
			timer.Elapsed	+= new ElapsedEventHandler(OnTimer);
			timer.Start();

			// Connected is raised last, after the accounts and the timer exist.
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Connected, ConnectionStatus.Connected));
		}

		/// <summary>
		/// Seconds counted toward the next KeepAlive; reset to 0 each time one is sent.
		/// </summary>
		private int keepAliveElapsed;

		/// <summary>
		/// Every activeOrderSeconds the account values and positions are asked for again; every
		/// keepAliveSeconds the session is kept alive.
		/// </summary>
		private void OnTimer(object sender, ElapsedEventArgs e)
		{
			// Runs on a thread-pool thread; an exception is logged instead of escaping, and the
			// timer keeps firing.
			try
			{
				if (session == 0)
					return;
				RequestAccounts(false);
				// With a tick of 8 and a limit of 3000, the sum reaches 3000 on the 375th tick,
				// KeepAlive is sent, and counting restarts from 0.
				keepAliveElapsed += activeOrderSeconds;
				if (keepAliveElapsed >= keepAliveSeconds)
				{
					keepAliveElapsed = 0;
					Api.KeepAlive(session);
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.OnTimer: " + ex.Message, LogLevel.Error)); }
		}

		internal void RequestAccounts(bool transactions)
		{
			// Iterates over a copy of the account collection, so accounts added while the loop
			// runs cannot break the enumeration.
			foreach (Account account in new ArrayList(connection.Accounts))
			{
				Api.RequestBalancesAndPositions(session, account.Name);
				Api.RequestPandL(session, account.Name);
				if (transactions)
					Api.RequestTransactions(session, account.Name, string.Empty);
			}
		}

		/// <summary>
		/// disconnect from TDA
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Disconnect()
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Disconnect");

			// Cleanup is run before Disconnected is raised, so listeners see the session already
			// gone.
			Cleanup();
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
		} // Disconnect

		/// <summary>
		/// Retrieve an instrument from TDA
		/// </summary>
		/// <param name="template"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InstrumentLookup(Instrument template)
		{
			if (Globals.TraceSwitch.InstrumentLookup)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.InstrumentLookup: '" + template.FullName + "'");

			// The template is reduced to its upper-case native symbol; the instrument returned by
			// the overload is not passed back to the caller.
			InstrumentLookup(ToNativeSymbol(template));
		} // InstrumentLookup

		/// <summary>
		/// The stock of a TDA symbol, created when it is new.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal VeltaLia.Cbi.Instrument InstrumentLookup(string providerName)
		{
			// Null or empty input returns null without creating anything.
			if (providerName == null || providerName.Length == 0)
				return null;
			// The symbol is upper-cased and always treated as a stock on the default exchange,
			// with the remaining arguments fixed.
			return connection.CreateInstrument(providerName.ToUpper(), InstrumentType.Stock, Exchange.Default, Globals.MaxDate, 0, Right.Unknown);
		} // InstrumentLookup

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Remap(Order oldOrder, Order newOrder)
		{
			// Keys are copied first because setting a Hashtable value while enumerating the table
			// throws. For example, if ids 1 and 2 both point at oldOrder, both point at newOrder
			// afterwards, so later acknowledgements for either id reach the new order.
			lock (syncOrders[0])
				foreach (object clientId in new ArrayList(clientId2Order.Keys))
					if (clientId2Order[clientId] == oldOrder)
						clientId2Order[clientId] = newOrder;
		} // Remap

		/// <summary>
		/// Minute bars through TDA's backfill for dates, daily bars through its historical
		/// backfill; one request at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Request(Bars bars)
		{
			if (Globals.TraceSwitch.Bars)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Request: " + bars.ToString());

			requestedBars	= bars;
			// Dates are sent as eight-digit year-month-day strings in the invariant culture, so
			// the digits are not localized.
			string	from	= bars.From.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			string	to		= bars.To.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			// Stays -1 for any period other than minute or day, which sends such requests down the
			// failure path.
			int		result	= -1;
			if (bars.Period.Id == PeriodType.Minute)
				result = Api.RequestBackfillForDates(session, subscriptionId, ToNativeSymbol(bars.Instrument), from, to, bars.Period.Value);
			else if (bars.Period.Id == PeriodType.Day)
				result = Api.RequestHistBackfill(session, subscriptionId, ToNativeSymbol(bars.Instrument), from, to, "DAILY");

			// The identity check clears requestedBars only if no other request has replaced it in
			// the meantime; the failure is then reported as NotSupported over the bars' whole
			// index range.
			if (result != 0 && requestedBars == bars)
			{
				requestedBars = null;
				Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NotSupported, "TDA: unable to get " + bars.Period.ToString() + " bars of '" + bars.Instrument.FullName + "'", Operation.Insert, bars, 0, bars.Count - 1));
			}
		} // Request
	
		/// <summary>
		/// Create an order with TDA
		/// </summary>
		/// <param name="order"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Submit(VeltaLia.Cbi.Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Submit: " + order.ToString());

			// Unlike Cancel and Change, Submit runs on the caller's thread, and the client id is
			// registered before PendingSubmit is raised.
			int clientId = NewClientId(order);
			connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingSubmit, connection.Now));
			// A failed submit is passed to OrderAckNow as an OrderReject carrying the client id,
			// so it can be traced back to the order through clientId2Order.
			if (Api.OrderCommand(session, subscriptionId, 0, Api.SubmitType.New, ToOrderString(clientId, order)) != 0)
				callback.OrderAckNow("OrderReject", "clientorderid=" + clientId + "~error=Unable to submit order");
		} // Submit

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Subscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			// The entry is stored before subscribing so ToInstrument can resolve the symbol once
			// data arrives; it stays in the table even if the subscribe call fails.
			lock (symbol2MarketData)
				symbol2MarketData[ToNativeSymbol(marketData.Instrument)] = marketData;
			// A failed subscribe is only logged; no error reaches the caller.
			if (Api.Subscribe(session, subscriptionId, ToNativeSymbol(marketData.Instrument), Api.SubscriptionType.Level1) != 0)
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market data for instrument '" + marketData.Instrument.FullName + "'", LogLevel.Error));
		} // Subscribe

		/// <summary>
		/// Subscribe to TDA level 2 data
		/// </summary>
		/// <param name="marketDepth"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Subscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");

			// Same order of steps as the market data subscription, using the depth table and a
			// Level2 subscription.
			lock (symbol2MarketDepth)
				symbol2MarketDepth[ToNativeSymbol(marketDepth.Instrument)] = marketDepth;
			if (Api.Subscribe(session, subscriptionId, ToNativeSymbol(marketDepth.Instrument), Api.SubscriptionType.Level2) != 0)
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market depth for instrument '" + marketDepth.Instrument.FullName + "'", LogLevel.Error));
		} // Subscribe

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Unsubscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			// The table entry is removed even without a session; only the native unsubscribe needs
			// one.
			lock (symbol2MarketData)
				symbol2MarketData.Remove(ToNativeSymbol(marketData.Instrument));
			if (session != 0)
				Api.Unsubscribe(session, subscriptionId, ToNativeSymbol(marketData.Instrument), Api.SubscriptionType.Level1);
		} // Unsubscribe

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.Unsubscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");

			lock (symbol2MarketDepth)
				symbol2MarketDepth.Remove(ToNativeSymbol(marketDepth.Instrument));
			// Without a session only the table entry is removed, as for market data.
			if (session != 0)
				Api.Unsubscribe(session, subscriptionId, ToNativeSymbol(marketDepth.Instrument), Api.SubscriptionType.Level2);
		} // Unsubscribe

		/// <summary>
		/// A new client order id for a command on the order; the acknowledgement brings it back.
		/// </summary>
		private int NewClientId(Order order)
		{
			// Incrementing and storing under one lock keeps ids unique across threads: Submit gets
			// 1, a later Cancel of the same order gets 2, and both map to that order.
			lock (syncOrders[0])
			{
				clientId2Order[++clientOrderId] = order;
				return clientOrderId;
			}
		}

		/// <summary>
		/// The order as TDA's key=value~key=value order string.
		/// </summary>
		private static string ToOrderString(int clientId, Order order)
		{
			// Anything other than Buy, BuyToCover or Sell becomes sellshort; anything other than
			// Market, Limit or Stop becomes stop_limit; any time in force other than Gtc becomes
			// day.
			string action = order.OrderAction == OrderAction.Buy ? "buy" : order.OrderAction == OrderAction.BuyToCover ? "buytocover" : order.OrderAction == OrderAction.Sell ? "sell" : "sellshort";
			string type = order.OrderType == OrderType.Market ? "market" : order.OrderType == OrderType.Limit ? "limit" : order.OrderType == OrderType.Stop ? "stop_market" : "stop_limit";
			// Example: client id 5, account X, Buy 100 ABC as a Gtc limit at 10.5 gives
			// "clientorderid=5~accountid=X~action=buy~quantity=100~symbol=ABC~ordtype=limit~expire=gtc~price=10.5".
			string text = "clientorderid=" + clientId + "~accountid=" + order.Account.Name + "~action=" + action + "~quantity=" + order.Quantity
				+ "~symbol=" + ToNativeSymbol(order.Instrument) + "~ordtype=" + type + "~expire=" + (order.TimeInForce == TimeInForce.Gtc ? "gtc" : "day");
			// Prices use the invariant culture so the decimal separator is always a period.
			if (order.OrderType == OrderType.Limit || order.OrderType == OrderType.StopLimit)
				text += "~price=" + order.LimitPrice.ToString(CultureInfo.InvariantCulture);
			if (order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit)
				text += "~actprice=" + order.StopPrice.ToString(CultureInfo.InvariantCulture);
			return text;
		}

		/// <summary>
		/// Takes a TDA data symbol and resolves to a valid instrument
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Instrument ToInstrument(string symbol)
		{
			// Looks in market data first, then in depth, each under its own lock; Hashtable
			// returns null for a missing key, and unknown symbols fall through to
			// InstrumentLookup.
			lock (symbol2MarketData)
				if (symbol2MarketData[symbol] != null)
					return ((MarketData) symbol2MarketData[symbol]).Instrument;
			lock (symbol2MarketDepth)
				if (symbol2MarketDepth[symbol] != null)
					return ((MarketDepth) symbol2MarketDepth[symbol]).Instrument;
			return InstrumentLookup(symbol);
		} // ToInstrument

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ToNativeSymbol(Instrument instrument)
		{
			// Upper-casing here keeps symbol table keys, commands and lookups in the same form.
			return instrument.MasterInstrument.GetProviderName(Provider.Tda).ToUpper();
		} // ToNativeSymbol

		/// <summary>
		/// The news provider a TDA source names, Default when there is none of that name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static NewsProvider ToNewsProvider(string provider)
		{
			// Matches enum names without regard to case; null or an unknown name matches none and
			// yields Default.
			foreach (NewsProvider candidate in Enum.GetValues(typeof(NewsProvider)))
				if (string.Compare(candidate.ToString(), provider, true, CultureInfo.InvariantCulture) == 0)
					return candidate;
			return NewsProvider.Default;
		} // ToNewsProvider
	} // Adapter
} // namespace
