/*
 * Connects the program to the unmanaged trading library through Api: Loader creates an Adapter per
 * Connection, and the Adapter turns the program's requests (instrument lookup, order submit,
 * change and cancel, market data and depth subscriptions) into Api calls. Replies arrive as Api
 * callbacks on the library's threads; each is queued to the program's thread and there turned into
 * the connection's event args. State shared between both directions lives in hashtables: orders by
 * submit context, subscriptions by ticker, execution ids and last account values by account, plus
 * fills held back until their account is known. Connect must run before any other call, and only
 * one adapter per process may hold the library; Cleanup, reached from Disconnect, a failed connect
 * or a fully disconnected status, unloads it and forgets the subscriptions.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Hosted
{
	#region Loader

	/// <summary>
	/// Carries no state; it only creates adapters.
	/// </summary>
	[Serializable]
	public class Loader : ILoader
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Loader()
		{
		}

		#region ILoader Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IAdapter Create(Connection connection)
		{
			// A new Adapter on each call; the limit of one connected adapter is checked later, in
			// Connect, not here.
			return new Adapter(connection);
		}

		#endregion
	}

	#endregion Loader

	#region Adapter

	/// <summary>
	/// Adapter implements order routing, order changes, level-one data and depth for one
	/// Connection over the unmanaged library (Api). The library calls back on its own threads;
	/// each On... handler hands its arguments to the program's thread, where On...Now processes
	/// them.
	/// </summary>
	public class Adapter : IAdapter, VeltaLia.Adapter.IOrder, IOrderChange, IMarketData, IMarketDepth
	{
		#region Constructors

		/// <summary>
		/// Only allocates the maps; nothing reaches the library until Connect.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Adapter(Connection connection)
		{
			this.connection				= connection;
			accountItemTypeSeen			= new Hashtable();
			accountName2Executions		= new Hashtable();
			context2Order				= new Hashtable();
			postponedExecutions			= new ArrayList();
			ticker2MarketData			= new Hashtable();
			ticker2MarketDepth			= new Hashtable();
		}

		#endregion

		#region IAdapter Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InstrumentLookup(Instrument instrumentTemplate)
		{
			if (Globals.TraceSwitch.InstrumentLookup)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.InstrumentLookup: '" + instrumentTemplate.FullName + "'");

			// Set before the request so that OnPriceUpdateNow, which matches the answer by ticker,
			// finds it; a second lookup overwrites a pending one.
			template = instrumentTemplate;
			// A nonzero result means no answer will come, so the template is dropped and the
			// waiting caller is released by PulseNow on a thread-pool thread.
			if (Api.GetPriceInfo(ToProviderExchange(instrumentTemplate), ToProviderName(instrumentTemplate)) != 0)
			{
				template = null;
				ThreadPool.QueueUserWorkItem(new WaitCallback(PulseNow));
			}
		}
		#endregion

		#region IOrder Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Cancel(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Cancel: " + order.ToString());

			string accountName, fcm, ib;
			int orderNum;
			// Splits the program's account name back into the three parts the library expects.
			ToProviderAccount(order.Account, out accountName, out fcm, out ib);
			// OrderId holds the library's order number only once a line update has reported it;
			// before that it does not parse as an int and no cancel can be sent.
			if (!int.TryParse(order.OrderId, out orderNum))
			{
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.UnableToCancelOrder, "Unable to cancel order '" + order.OrderId + "': not acknowledged yet", order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, order.OrderState, connection.Now));
				return;
			}
			// Only a 0 result marks the order PendingCancel; for any other result nothing is
			// reported here.
			if (Api.Cancel(accountName, fcm, ib, orderNum) == 0)
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingCancel, connection.Now));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Change(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Change: " + order.ToString());

			string accountName, fcm, ib;
			int orderNum;
			ToProviderAccount(order.Account, out accountName, out fcm, out ib);
			if (!int.TryParse(order.OrderId, out orderNum))
			{
				// The refusal goes straight through OnOrderRejectNow on the calling thread, with
				// the order's context, so it is handled like a NotModified refusal from the
				// library.
				OnOrderRejectNow(accountName, fcm, ib, 0, ContextOf(order), "Unable to change order '" + order.OrderId + "': not acknowledged yet", Api.OrderRejectType.NotModified);
				return;
			}
			// PendingChange is reported with the values the order already carries; if the library
			// refuses, OnOrderRejectNow reports the limit, stop and quantity of the order's last
			// history entry instead.
			if (Api.Change(accountName, fcm, ib, ToProviderExchange(order.Instrument), ToProviderName(order.Instrument), orderNum, order.OrderType, order.LimitPrice, order.StopPrice, order.Quantity) == 0)
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingChange, connection.Now));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Remap(Order oldOrder, Order newOrder)
		{
			// The keys are copied first because assigning through the Hashtable while enumerating
			// its own key collection would break the enumeration; every context that pointed at
			// oldOrder then points at newOrder, so later updates reach the replacement.
			lock (context2Order)
				foreach (object context in new ArrayList(context2Order.Keys))
					if (context2Order[context] == oldOrder)
						context2Order[context] = newOrder;
		}

		/// <summary>
		/// The order travels with a context number of its own; line updates and rejects bring it
		/// back, until the library's order number is known as the order's id.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Submit(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Submit: " + order.ToString());

			string accountName, fcm, ib;
			int context;
			ToProviderAccount(order.Account, out accountName, out fcm, out ib);
			// Incremented under the map's lock, so each order gets a context of its own starting
			// at 1; 0 stays free to mean none, as ContextOf returns.
			lock (context2Order)
			{
				context = ++maxContext;
				context2Order[context] = order;
			}
			// PendingSubmit is reported before Api.Submit is called, so it comes ahead of any
			// state the library's callbacks report for this order.
			connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingSubmit, connection.Now));
			Api.Submit(accountName, fcm, ib, ToProviderExchange(order.Instrument), ToProviderName(order.Instrument), order.OrderType, order.OrderAction, order.Quantity, order.LimitPrice, order.StopPrice, order.TimeInForce, context);
		}
		#endregion

		#region IMarketData Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Subscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			// Subscriptions are keyed by the provider ticker, e.g. "ESZ6", the same string the
			// callbacks name instruments by.
			string ticker = ToProviderName(marketData.Instrument);
			lock (ticker2MarketData)
				ticker2MarketData[ticker] = marketData;
			// The depth flag comes from the other map so that this call leaves a depth feed that
			// is still wanted switched on.
			Api.Subscribe(ToProviderExchange(marketData.Instrument), ticker, true, ticker2MarketDepth.ContainsKey(ticker));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Unsubscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			string ticker = ToProviderName(marketData.Instrument);
			lock (ticker2MarketData)
				ticker2MarketData.Remove(ticker);
			// The entry is removed before the library is told, so data still arriving for the
			// ticker is dropped in OnMarketDataNow; the depth flag keeps its current state.
			Api.Subscribe(ToProviderExchange(marketData.Instrument), ticker, false, ticker2MarketDepth.ContainsKey(ticker));
		}

		#endregion

		#region IMarketDepth Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Subscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");

			string ticker = ToProviderName(marketDepth.Instrument);
			lock (ticker2MarketDepth)
				ticker2MarketDepth[ticker] = marketDepth;
			// The market data flag is read from its map so that this call leaves level-one data as
			// it is.
			Api.Subscribe(ToProviderExchange(marketDepth.Instrument), ticker, ticker2MarketData.ContainsKey(ticker), true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Unsubscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");

			string ticker = ToProviderName(marketDepth.Instrument);
			lock (ticker2MarketDepth)
				ticker2MarketDepth.Remove(ticker);
			// Depth ticks arriving after the removal find no entry and are dropped in
			// OnMarketDepthNow.
			Api.Subscribe(ToProviderExchange(marketDepth.Instrument), ticker, ticker2MarketData.ContainsKey(ticker), false);
		}

		#endregion

		#region IAdapter Members

		/// <summary>
		/// Loads the unmanaged library, registers the callbacks and logs in; the library reports
		/// the accounts, their values and then the connection status through the callbacks. The
		/// library keeps one session per process.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Connect()
		{
			IHostedOptions options = connection.Options as IHostedOptions;
			if (options == null)
			{
				// options made for Provider.Hosted by another class: the Hosted servers' defaults
				// with the connection's user and password
				options				= new HostedOptions();
				options.User		= connection.Options.User;
				options.Password	= connection.Options.Password;
			}

			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Connect: " + options.ToString());

			// adapters is static, so this check counts libraries loaded by every Adapter instance;
			// a second connection is refused before anything is loaded.
			if (adapters > 0)
			{
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "Only one Hosted connection can be connected at a time.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}

			unmanagedDllHandle = Api.Load();
			if (unmanagedDllHandle == IntPtr.Zero)
			{
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "Unable to load '" + Api.unmanagedDll + "'.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}
			// Counted right after a successful load, so that Cleanup, which decrements it,
			// balances every exit from here on.
			adapters++;

			// A failed Init goes through Cleanup to unload the library and undo the count before
			// reporting.
			if (Api.Init() != 0)
			{
				Cleanup();
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "Unable to initialize '" + Api.unmanagedDll + "'.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}

			// Each delegate is stored in a field as well as registered, which keeps it reachable
			// for the garbage collector as long as this adapter lives.
			Api.RegisterAccount(accountCallback					= new Api.AccountCallback(OnAccount));
			Api.RegisterAccountItem(accountItemCallback			= new Api.AccountItemCallback(OnAccountItem));
			Api.RegisterInfo(infoCallback						= new Api.TraceCallback(OnInfo));
			Api.RegisterLineUpdate(lineUpdateCallback			= new Api.LineUpdateCallback(OnLineUpdate));
			Api.RegisterMarketData(marketDataCallback			= new Api.MarketDataCallback(OnMarketData));
			Api.RegisterMarketDepth(marketDepthCallback			= new Api.MarketDepthCallback(OnMarketDepth));
			Api.RegisterOrderFill(orderFillCallback				= new Api.OrderFillCallback(OnExecutionUpdate));
			Api.RegisterOrderReject(orderRejectCallback			= new Api.OrderRejectCallback(OnOrderReject));
			Api.RegisterPositionUpdate(positionUpdateCallback	= new Api.PositionUpdateCallback(OnPositionUpdate));
			Api.RegisterPriceUpdate(priceUpdateCallback			= new Api.PriceUpdateCallback(OnPriceUpdate));
			Api.RegisterStatus(statusCallback					= new Api.StatusCallback(OnConnectionStatusChanged));
			Api.RegisterTrace(traceCallback						= new Api.TraceCallback(OnTrace));

			// These lists tell the rest of the program what this adapter supports: futures only,
			// in US dollars, on the listed exchanges, with four order types and two times in
			// force.
			connection.AccountItems			= new AccountItem[2] {AccountItem.CashValue, AccountItem.RealizedProfitLoss};
			connection.Actions				= new OrderAction[2] {OrderAction.Buy, OrderAction.Sell};
			connection.Currencies			= new Currency[1] {Currency.UsDollar};
			connection.Exchanges			= new Exchange[8] {Exchange.Cbot, Exchange.Cme, Exchange.Comex, Exchange.ECbot, Exchange.Globex, Exchange.Nybot, Exchange.Nymex, Exchange.One};
			connection.Features				= new Feature[5] {Feature.InstrumentLookup, Feature.MarketData, Feature.MarketDepth, Feature.Order, Feature.OrderChange};
			connection.InstrumentTypes		= new InstrumentType[1] {InstrumentType.Future};
			connection.MarketDataTypes		= new MarketDataType[6] {MarketDataType.Ask, MarketDataType.Bid, MarketDataType.DailyHigh, MarketDataType.DailyLow, MarketDataType.DailyVolume, MarketDataType.Last};
			connection.MarketPositions		= new MarketPosition[3] {MarketPosition.Flat, MarketPosition.Long, MarketPosition.Short};
			connection.OrderStates			= new OrderState[10] {OrderState.Accepted, OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingCancel, OrderState.PendingChange, OrderState.PendingSubmit, OrderState.Rejected, OrderState.Working};
			connection.OrderTypes			= new OrderType[4] {OrderType.Limit, OrderType.Market, OrderType.Stop, OrderType.StopLimit};
			connection.TimeInForces			= new TimeInForce[2] {TimeInForce.Day, TimeInForce.Gtc};

			// The install directory goes with a trailing separator, each server as address:port,
			// the admin argument empty, and the log path under the user data directory.
			int result = Api.Connect(Globals.ProductName, Path.GetDirectoryName(typeof(Adapter).Assembly.Location) + Path.DirectorySeparatorChar,
				string.Empty, options.DomainName, options.BrokerServerAddress + ":" + options.BrokerServerPort,
				options.DomainServerAddress + ":" + options.DomainServerPort, options.LicenseServerAddress + ":" + options.LicenseServerPort,
				options.LoggerServerAddress + ":" + options.LoggerServerPort, options.User, options.Password, options.AdmPoint,
				options.MDPoint, options.TSPoint, Path.Combine(Core.UserDataDir, "trace"));
			// Any nonzero result unloads the library and is reported as LoginFailed with the code
			// in the text.
			if (result != 0)
			{
				Cleanup();
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.LoginFailed, "Unable to log in to Hosted (error " + result + "). Please check your user name and password.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Disconnect()
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.Disconnect");

			// Only a loaded library is told to disconnect; Disconnected is reported either way, so
			// a second call only repeats the event.
			if (unmanagedDllHandle != IntPtr.Zero)
			{
				Api.Disconnect();
				Cleanup();
			}
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Drops the callbacks and the library; the callback delegates stay referenced until the
		/// library can no longer call them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Cleanup()
		{
			// Returns at once when nothing is loaded, e.g. when a status callback already cleaned
			// up before Disconnect, so adapters is decremented once per load.
			if (unmanagedDllHandle == IntPtr.Zero)
				return;
			// Reset runs while the library is still loaded; after Free no Api entry point can be
			// used until Load succeeds again.
			Api.Reset();
			Api.Free(unmanagedDllHandle);
			unmanagedDllHandle = IntPtr.Zero;
			adapters--;

			// Subscriptions and the pending lookup are dropped; orders by context, seen executions
			// and last account values are kept.
			lock (ticker2MarketData)
				ticker2MarketData.Clear();
			lock (ticker2MarketDepth)
				ticker2MarketDepth.Clear();
			template = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PulseNow(object state)
		{
			// Releases a caller waiting on the connection; InstrumentLookup queues this when its
			// request could not be sent.
			connection.Pulse();
		}

		/// <summary>
		/// The context number Submit gave the order, 0 when it has none.
		/// </summary>
		private int ContextOf(Order order)
		{
			// Linear search over the contexts; 0 when the order was never submitted here or its
			// context was removed at a final state.
			lock (context2Order)
				foreach (DictionaryEntry entry in context2Order)
					if (entry.Value == order)
						return (int) entry.Key;
			return 0;
		}

		private static DateTime FromUnixTime(int time)
		{
			// Adds the seconds to the Unix epoch in UTC and converts to local time; 86400 gives
			// midnight UTC one day after the epoch, shown in the local zone.
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time).ToLocalTime();
		}

		/// <summary>
		/// Each On... handler is paired with an On...Now handler that takes the same arguments:
		/// the first runs on the library's thread and hands on to the second on the program's
		/// thread without waiting, so the library is never blocked by the program.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnAccount(string account, string fcm, string ib)
		{
			// The object array must list the arguments in AccountDelegate's parameter order, since
			// AsyncInvoke passes them positionally.
			Globals.SynchronizeInvoke.AsyncInvoke(new AccountDelegate(OnAccountNow), new object[] {account, fcm, ib});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnAccountNow(string account, string fcm, string ib)
		{
			try
			{
				// Built exactly as ToProviderAccount splits it, so lookups here and order routing
				// agree on the name.
				string name = account + Api.accountSeparator + fcm + Api.accountSeparator + ib;
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.OnAccount: '" + name + "'");

				// A repeated report for a known account creates nothing, but still replays any
				// postponed fills below.
				if (connection.Accounts.FindByName(name) == null)
					connection.ProcessEventArgs(new AccountEventArgs(connection, ErrorCode.NoError, string.Empty, name, connection.Options.Mode));

				// fills that came before their account
				foreach (object[] args in postponedExecutions.ToArray())
					if ((string) args[0] == account && (string) args[1] == fcm && (string) args[2] == ib)
					{
						// Iterating a ToArray copy lets entries be removed inside the loop; each
						// replayed fill now finds its account and is processed as if it had just
						// arrived.
						postponedExecutions.Remove(args);
						OnExecutionUpdateNow((string) args[0], (string) args[1], (string) args[2], (string) args[3], (string) args[4], (string) args[5], (OrderAction) args[6], (int) args[7], (int) args[8], (double) args[9], (Api.FillType) args[10], (int) args[11]);
					}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnAccount: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAccountItem(string account, string fcm, string ib, AccountItem itemType, double value)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new AccountItemDelegate(OnAccountItemNow), new object[] {account, fcm, ib, itemType, value});
		}

		/// <summary>
		/// A value that repeats the last one seen for the account and item is not passed on.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAccountItemNow(string accountName, string fcm, string ib, AccountItem itemType, double value)
		{
			try
			{
				string	name	= accountName + Api.accountSeparator + fcm + Api.accountSeparator + ib;
				Account	account	= connection.Accounts.FindByName(name);
				// Values for an account not created yet are dropped, not held back like fills.
				if (account == null)
					return;

				// The key joins name and item, e.g. "A1!F!I/CashValue"; the value is stored before
				// reporting, so only a change leads to the next event.
				string key = name + "/" + itemType;
				if (accountItemTypeSeen.ContainsKey(key) && (double) accountItemTypeSeen[key] == value)
					return;
				accountItemTypeSeen[key] = value;

				connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, account, itemType, Currency.UsDollar, value, connection.Now));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnAccountItem: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnConnectionStatusChanged(ConnectionStatus status, ConnectionStatus priceStatus, string error, bool forcedLogout)
		{
			// The array keeps the library's order: order status, price status, error, forced flag.
			Globals.SynchronizeInvoke.AsyncInvoke(new ConnectionStatusDelegate(OnConnectionStatusChangedNow), new object[] {status, priceStatus, error, forcedLogout});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnConnectionStatusChangedNow(ConnectionStatus status, ConnectionStatus priceStatus, string error, bool forced)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.OnConnectionStatusChanged: " + status + " " + priceStatus + " '" + error + "' forced=" + forced);

				forcedLogout = forced;
				// The library is unloaded only when both order and price sides are down; one side
				// down is just reported.
				if (status == ConnectionStatus.Disconnected && priceStatus == ConnectionStatus.Disconnected)
					Cleanup();
				// A null or empty error gives NoError, otherwise forced gives LoginFailed and
				// anything else ServerConnectionIsBroken; e.g. error "timeout" with forced false
				// reports ServerConnectionIsBroken.
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, error == null || error.Length == 0 ? ErrorCode.NoError : (forced ? ErrorCode.LoginFailed : ErrorCode.ServerConnectionIsBroken), error == null ? string.Empty : error, status, priceStatus));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnConnectionStatusChanged: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnExecutionUpdate(string account, string fcm, string ib, string exchange, string ticker, string executionId, OrderAction action, int orderNum, int size, double price, Api.FillType fillType, int time)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new ExecutionUpdateDelegate(OnExecutionUpdateNow), new object[] {account, fcm, ib, exchange, ticker, executionId, action, orderNum, size, price, fillType, time});
		}

		/// <summary>
		/// A fill for an account not known yet waits in postponedExecutions until the account
		/// comes; fills of the start of day are marked as such.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnExecutionUpdateNow(string accountName, string fcm, string ib, string exchange, string ticker, string executionId, OrderAction action, int orderNum, int size, double price, Api.FillType fillType, int timeSeconds)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.OnExecutionUpdate: account='" + accountName + "' ticker='" + ticker + "' executionId='" + executionId + "' action=" + action + " orderNum=" + orderNum + " size=" + size + " price=" + price + " fillType=" + fillType);

				Account account = connection.Accounts.FindByName(accountName + Api.accountSeparator + fcm + Api.accountSeparator + ib);
				if (account == null)
				{
					// Stored in OnExecutionUpdateNow's parameter order, which OnAccountNow relies
					// on when it unpacks and replays the array.
					postponedExecutions.Add(new object[] {accountName, fcm, ib, exchange, ticker, executionId, action, orderNum, size, price, fillType, timeSeconds});
					return;
				}

				// A fill whose instrument cannot be resolved is logged and dropped, not postponed.
				Instrument instrument = FromProvider(exchange, ticker);
				if (instrument == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted: unknown instrument '" + ticker + "' of execution '" + executionId + "'", LogLevel.Error));
					return;
				}

				// Execution ids seen by this adapter per account; together with the account's own
				// executions they decide between Insert and Update.
				ArrayList executions = (ArrayList) accountName2Executions[account.Name];
				if (executions == null)
					accountName2Executions[account.Name] = executions = new ArrayList();
				// E.g. an id reported at startup and again in real time is inserted the first time
				// and updated the second.
				Operation operation = executions.Contains(executionId) || account.Executions.FindByExecId(executionId) != null ? Operation.Update : Operation.Insert;
				if (!executions.Contains(executionId))
					executions.Add(executionId);

				// Buy and BuyToCover count as long and every other action as short; orderNum
				// becomes the order id string, and any fill type but Regular sets the start-of-day
				// flag.
				connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, operation, executionId, account, instrument, instrument.Exchange, FromUnixTime(timeSeconds),
					action == OrderAction.Buy || action == OrderAction.BuyToCover ? MarketPosition.Long : MarketPosition.Short, orderNum.ToString(), size, price, fillType != Api.FillType.Regular));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnExecutionUpdate: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnInfo(string msg)
		{
			// Runs on the library's thread; unlike the other handlers it is not queued to the
			// program's thread.
			LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted: " + msg, LogLevel.Information));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLineUpdate(string account, string fcm, string ib, string exchange, string ticker, int orderNum, int context, OrderType orderType, OrderAction action, int quantity, double limitPrice, double stopPrice, TimeInForce tif, OrderState orderState, int filled, double avgFillPrice, string text)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new LineUpdateDelegate(OnLineUpdateNow), new object[] {account, fcm, ib, exchange, ticker, orderNum, context, orderType, action, quantity, limitPrice, stopPrice, tif, orderState, filled, avgFillPrice, text});
		}

		/// <summary>
		/// The order is found by the context it was submitted with, else by its order number; an
		/// order the program does not know (placed elsewhere) is created as external.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLineUpdateNow(string accountName, string fcm, string ib, string exchange, string ticker, int orderNum, int context, OrderType orderType, OrderAction action, int quantity, double limitPrice, double stopPrice, TimeInForce tif, OrderState orderState, int filled, double avgFillPrice, string text)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.OnLineUpdate: account='" + accountName + "' ticker='" + ticker + "' orderNum=" + orderNum + " context=" + context + " state=" + orderState + " filled=" + filled + " avgFillPrice=" + avgFillPrice + " '" + text + "'");

				// Updates for accounts not yet known are dropped.
				Account account = connection.Accounts.FindByName(accountName + Api.accountSeparator + fcm + Api.accountSeparator + ib);
				if (account == null)
					return;

				Order order;
				// The context is tried first because a freshly submitted order has no id yet; an
				// order placed outside the program has a context that is not in the map and falls
				// through to its order number.
				lock (context2Order)
					order = (Order) context2Order[context];
				if (order == null)
					order = account.Orders.FindByOrderId(orderNum.ToString());
				if (order == null)
				{
					Instrument instrument = FromProvider(exchange, ticker);
					if (instrument == null)
						return;
					// Created as an external manual order with nothing filled, in Initialized
					// state; the status event below moves it to the reported state.
					order = account.CreateOrder(instrument, action, orderType, tif, quantity, limitPrice, stopPrice, 0, 0, OrderState.Initialized, string.Empty, string.Empty, null, null, true, "External", null, false, OrderEntry.Manual);
				}
				// Final states free the context; later reports for the order can still find it by
				// its order number.
				if (orderState == OrderState.Cancelled || orderState == OrderState.Filled || orderState == OrderState.Rejected)
					lock (context2Order)
						context2Order.Remove(context);

				// The order number is reported as the order id here, which later lets Cancel and
				// Change parse it.
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, text == null ? string.Empty : text, orderNum.ToString(), limitPrice, stopPrice, quantity, avgFillPrice, filled, orderState, connection.Now));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnLineUpdate: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketData(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new MarketDataDelegate(OnMarketDataNow), new object[] {ticker, marketDataType, price, volume, time});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketDataNow(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
			try
			{
				MarketData marketData;
				lock (ticker2MarketData)
					marketData = (MarketData) ticker2MarketData[ticker];
				// Data for a ticker with no subscription is dropped.
				if (marketData == null)
					return;

				if (Globals.TraceSwitch.MarketData)
					Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.OnMarketData: '" + marketData.Instrument.FullName + "' marketDataType=" + marketDataType + " price=" + price + " volume=" + volume);

				// DailyVolume is not a price, so it skips rounding; every other type is rounded to
				// the tick size and dropped when the result is 0 or less.
				if (marketDataType != MarketDataType.DailyVolume)
				{
					price = marketData.Instrument.MasterInstrument.Round2TickSize(price);
					if (price <= 0)
						return;
				}
				// Ask, bid, last and daily volume need a positive volume; DailyHigh and DailyLow
				// pass with any volume.
				if ((marketDataType == MarketDataType.Ask || marketDataType == MarketDataType.Bid || marketDataType == MarketDataType.Last || marketDataType == MarketDataType.DailyVolume) && volume <= 0)
					return;

				connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, marketDataType, price, volume, FromUnixTime(time)));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnMarketData: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketDepth(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new MarketDepthDelegate(OnMarketDepthNow), new object[] {ticker, marketDataType, price, volume, time});
		}

		/// <summary>
		/// The library sends a price level and its volume (0: the level is gone); its row is found
		/// in the book kept by the market depth, bids from the highest price down and asks from
		/// the lowest up.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketDepthNow(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
			try
			{
				MarketDepth marketDepth;
				lock (ticker2MarketDepth)
					marketDepth = (MarketDepth) ticker2MarketDepth[ticker];
				// Only bid and ask levels are handled, and only for subscribed tickers.
				if (marketDepth == null || (marketDataType != MarketDataType.Ask && marketDataType != MarketDataType.Bid))
					return;

				// Rounded before the comparison so that the price matches the book's row prices
				// exactly.
				price = marketDepth.Instrument.MasterInstrument.Round2TickSize(price);
				MarketDepthRowCollection rows = marketDataType == MarketDataType.Ask ? marketDepth.Ask : marketDepth.Bid;
				int position = 0;
				// Skips rows that rank ahead of price (lower asks, higher bids) and stops at an
				// equal row or where the level belongs; asks 100, 101, 103 with price 102 stop at
				// position 2 with no match, so volume 5 is inserted there.
				while (position < rows.Count && rows[position].Price != price
						&& (marketDataType == MarketDataType.Ask ? rows[position].Price < price : rows[position].Price > price))
					position++;

				Operation operation;
				// A matching row is updated when volume is above 0 and removed otherwise; with no
				// match and no volume there is nothing to remove, so no event is sent.
				if (position < rows.Count && rows[position].Price == price)
					operation = volume > 0 ? Operation.Update : Operation.Remove;
				else if (volume > 0)
					operation = Operation.Insert;
				else
					return;

				connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, position, string.Empty, operation, marketDataType, price, volume, FromUnixTime(time)));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnMarketDepth: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnOrderReject(string account, string fcm, string ib, int orderNum, int context, string text, Api.OrderRejectType type)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new OrderRejectDelegate(OnOrderRejectNow), new object[] {account, fcm, ib, orderNum, context, text, type});
		}

		/// <summary>
		/// A refused cancel or change leaves the order as it was (a change goes back to the last
		/// values the order had); a rejected order ends as Rejected.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnOrderRejectNow(string accountName, string fcm, string ib, int orderNum, int context, string text, Api.OrderRejectType type)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.OnOrderReject: orderNum=" + orderNum + " context=" + context + " type=" + type + " '" + text + "'");

				Order order;
				lock (context2Order)
					order = (Order) context2Order[context];
				// Without a known context the order is looked up by its number in the named
				// account; when neither finds it, only the text is logged.
				if (order == null)
				{
					Account account = connection.Accounts.FindByName(accountName + Api.accountSeparator + fcm + Api.accountSeparator + ib);
					if (account != null)
						order = account.Orders.FindByOrderId(orderNum.ToString());
				}
				if (order == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted: " + text, LogLevel.Error));
					return;
				}

				switch (type)
				{
					case Api.OrderRejectType.NotCancelled:
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.UnableToCancelOrder, text, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, order.OrderState, connection.Now));
						break;
					case Api.OrderRejectType.NotModified:
						// Start from the order's current values; if the order has history, the
						// limit, stop and quantity of its last recorded status replace them.
						double	limitPrice	= order.LimitPrice;
						double	stopPrice	= order.StopPrice;
						int		quantity	= order.Quantity;
						if (order.History.Count > 0)
						{
							OrderStatusEventArgs last = (OrderStatusEventArgs) order.History[order.History.Count - 1];
							limitPrice	= last.LimitPrice;
							stopPrice	= last.StopPrice;
							quantity	= last.Quantity;
						}
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.UnableToChangeOrder, text, order.OrderId, limitPrice, stopPrice, quantity, order.AvgFillPrice, order.Filled, order.OrderState, connection.Now));
						break;
					default:
						// Failure and Rejected both end here; the order is finished, so its
						// context is freed.
						lock (context2Order)
							context2Order.Remove(context);
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.OrderRejected, text, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Rejected, connection.Now));
						break;
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnOrderReject: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPositionUpdate(string account, string fcm, string ib, string exchange, string ticker, int size, double price)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new PositionUpdateDelegate(OnPositionUpdateNow), new object[] {account, fcm, ib, exchange, ticker, size, price});
		}

		/// <summary>
		/// size is signed: above 0 long, below 0 short, 0 flat (the position is removed).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPositionUpdateNow(string accountName, string fcm, string ib, string exchange, string ticker, int size, double price)
		{
			try
			{
				Account		account		= connection.Accounts.FindByName(accountName + Api.accountSeparator + fcm + Api.accountSeparator + ib);
				Instrument	instrument	= FromProvider(exchange, ticker);
				if (account == null || instrument == null)
					return;

				// Size 0 also yields Short here, but that value is used only when size is not 0.
				MarketPosition	marketPosition	= size > 0 ? MarketPosition.Long : MarketPosition.Short;
				Position		position		= account.Positions.FindByInstrument(instrument);
				if (position == null)
				{
					// A flat report for an instrument with no position creates nothing.
					if (size != 0)
						connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, account, instrument, marketPosition, Math.Abs(size), Currency.UsDollar, price));
				}
				else if (size == 0)
					connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Remove, position.Account, position.Instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice));
				else
					connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Update, account, instrument, marketPosition, Math.Abs(size), Currency.UsDollar, price));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnPositionUpdate: " + ex.Message, LogLevel.Error)); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPriceUpdate(string exchange, string ticker, bool exists)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new PriceUpdateDelegate(OnPriceUpdateNow), new object[] {exchange, ticker, exists});
		}

		/// <summary>
		/// Answers InstrumentLookup: an instrument that exists is created from the template, and
		/// the waiting caller is released either way.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPriceUpdateNow(string exchange, string ticker, bool exists)
		{
			try
			{
				// Read once into a local; answers for any other ticker, e.g. from market data,
				// leave the pending lookup untouched.
				Instrument lookup = template;
				if (lookup != null && ticker == ToProviderName(lookup))
				{
					template = null;
					if (exists)
						connection.CreateInstrument(lookup.MasterInstrument.Name, lookup.MasterInstrument.InstrumentType, lookup.Exchange, lookup.Expiry, lookup.StrikePrice, lookup.Right);
					if (Globals.TraceSwitch.InstrumentLookup)
						Trace.WriteLine("(" + connection.Name + ") Hosted.Adapter.InstrumentLookup: '" + lookup.FullName + "' " + (exists ? "found" : "not found"));
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Hosted.OnPriceUpdate: " + ex.Message, LogLevel.Error)); }
			// Pulse runs after every price update, matched or not and even after an exception, so
			// a waiting lookup is never left blocked by a failure here.
			connection.Pulse();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTrace(string msg)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new TraceDelegate(OnTraceNow), new object[] {msg});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTraceNow(string msg)
		{
			// The library's trace text is written only under the Connect trace switch.
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") Hosted: " + msg);
		}
		#endregion

		#region Methods

		/// <summary>
		/// The instrument of a ticker: the one subscribed under it, else the future its name,
		/// month code and year digit give (e.g. "ESZ6").
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Instrument FromProvider(string exchange, string ticker)
		{
			// Subscribed instruments are tried first, so a ticker maps back to the very Instrument
			// the program subscribed.
			lock (ticker2MarketData)
				if (ticker2MarketData[ticker] != null)
					return ((MarketData) ticker2MarketData[ticker]).Instrument;
			lock (ticker2MarketDepth)
				if (ticker2MarketDepth[ticker] != null)
					return ((MarketDepth) ticker2MarketDepth[ticker]).Instrument;

			if (ticker == null || ticker.Length < 3)
				return null;
			// The second-to-last character is the month letter and the last the year digit; in
			// "ESZ6", Z has index 11, giving month 12, and the digit is 6.
			int month = monthCodes.IndexOf(ticker[ticker.Length - 2]) + 1;
			if (month == 0 || !char.IsDigit(ticker[ticker.Length - 1]))
				return null;
			// The digit is put into the current decade; a result more than one year before the
			// current year moves ten years on, so with the current year ending in 9, digit 7 stays
			// in this decade and digit 0 moves to the next.
			int year = DateTime.Now.Year / 10 * 10 + (ticker[ticker.Length - 1] - '0');
			if (year < DateTime.Now.Year - 1)
				year += 10;

			// Each enum value's provider name is compared; without a match the exchange stays
			// Default, and a later match replaces an earlier one.
			Exchange nativeExchange = Exchange.Default;
			foreach (Exchange candidate in Enum.GetValues(typeof(Exchange)))
				if (ToProviderExchange(candidate) == exchange)
					nativeExchange = candidate;
			// The root name is the ticker without its last two characters, e.g. "ES", and the
			// expiry is the first day of the month.
			return connection.CreateInstrument(ticker.Substring(0, ticker.Length - 2), InstrumentType.Future, nativeExchange, new DateTime(year, month, 1), 0, Right.Unknown);
		}

		/// <summary>
		/// The futures month letter of the instrument's expiry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string MonthCode(Instrument instrument) 
		{
			// Expiry month 1 gives F and month 12 gives Z.
			return monthCodes[instrument.Expiry.Month - 1].ToString();
		}

		private const string monthCodes = "FGHJKMNQUVXZ";

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ToProviderAccount(VeltaLia.Cbi.Account account, out string accountName, out string fcm, out string ib)
		{
			// Expects the account!fcm!ib form that OnAccountNow builds; a name with fewer parts
			// makes the indexing below throw.
			string[] split = account.Name.Split(Api.accountSeparator);
			accountName = split[0];
			fcm = split[1];
			ib = split[2];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ToProviderExchange(Instrument instrument) 
		{
			return ToProviderExchange(instrument.Exchange);
		}

		/// <summary>
		/// The exchange's name in capitals (CME, CBOT...).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ToProviderExchange(Exchange exchange) 
		{
			// Invariant culture keeps the upper-casing the same on every user locale.
			return exchange.ToString().ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A future's ticker is its name for the provider, month code and the last digit of its
		/// year (ESZ6); other instruments go by that name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ToProviderName(Instrument instrument) 
		{
			// The name comes from the master instrument's Hosted mapping; name ES with a December
			// expiry in a year ending in 6 gives "ESZ6".
			string name = instrument.MasterInstrument.GetProviderName(Provider.Hosted);
			if (instrument.MasterInstrument.InstrumentType != InstrumentType.Future)
				return name;
			return name + MonthCode(instrument) + (instrument.Expiry.Year % 10);
		}
		#endregion

		#region Fields

		/// <summary>
		/// Last value reported per "account/item" key, used to drop repeats.
		/// </summary>
		private Hashtable				accountItemTypeSeen;
		/// <summary>
		/// Account name to the list of execution ids this adapter has already reported.
		/// </summary>
		private Hashtable				accountName2Executions;
		/// <summary>
		/// Shared by all adapters; Connect refuses to load while it is above 0.
		/// </summary>
		private static int				adapters;
		private Connection				connection;
		/// <summary>
		/// Submit context to Order; entries leave when the order reaches Cancelled, Filled or
		/// Rejected, or is rejected by the library.
		/// </summary>
		private Hashtable				context2Order;
		private bool					forcedLogout;
		/// <summary>
		/// Last context handed out; it only grows.
		/// </summary>
		private int						maxContext;
		/// <summary>
		/// Argument arrays of fills whose account was not known yet, in OnExecutionUpdateNow's
		/// parameter order.
		/// </summary>
		private ArrayList				postponedExecutions;
		/// <summary>
		/// Instrument of the pending lookup, null when none is pending.
		/// </summary>
		private Instrument				template;
		/// <summary>
		/// Provider ticker to subscribed MarketData; FromProvider also resolves instruments through
		/// it.
		/// </summary>
		private Hashtable				ticker2MarketData;
		/// <summary>
		/// Provider ticker to subscribed MarketDepth, whose rows OnMarketDepthNow searches.
		/// </summary>
		private Hashtable				ticker2MarketDepth;
		/// <summary>
		/// The library's handle from Api.Load (LoadLibrary or dlopen), IntPtr.Zero when not loaded.
		/// </summary>
		private IntPtr					unmanagedDllHandle;

		#endregion

		#region Callbacks

		private Api.AccountCallback			accountCallback;
		private Api.AccountItemCallback		accountItemCallback;
		private Api.TraceCallback			infoCallback;
		private Api.LineUpdateCallback		lineUpdateCallback;
		private Api.MarketDataCallback		marketDataCallback;
		private Api.MarketDepthCallback		marketDepthCallback;
		private Api.OrderFillCallback		orderFillCallback;
		private Api.OrderRejectCallback		orderRejectCallback;
		private Api.PositionUpdateCallback	positionUpdateCallback;
		private Api.PriceUpdateCallback		priceUpdateCallback;
		private Api.StatusCallback			statusCallback;
		private Api.TraceCallback			traceCallback;
		#endregion

		#region Delegates

		/// <summary>
		/// Each signature matches its On...Now method, so AsyncInvoke can call it with the boxed
		/// argument array in the same order.
		/// </summary>
		private delegate void	AccountDelegate(string account, string fcm, string ib);
		private delegate void	AccountItemDelegate(string account, string fcm, string ib, Cbi.AccountItem itemType, double value);
		private delegate void	ConnectionStatusDelegate(ConnectionStatus status, ConnectionStatus priceStatus, string error, 
			bool forcedLogout);
		private delegate void	ExecutionUpdateDelegate(string account, string fcm, string ib, string exchange, string ticker,
			string executionId, OrderAction action, int orderNum, int size, double price, Api.FillType fillType, int time);
		private delegate void	LineUpdateDelegate(string account, string fcm, string ib, string exchange, string ticker, 
			int orderNum, int context, Cbi.OrderType orderType, OrderAction action, int quantity, double limitPrice, 
			double stopPrice, TimeInForce tif, Cbi.OrderState orderState, int filled, double avgFillPrice, string text);
		private delegate void	MarketDataDelegate(string ticker, MarketDataType marketDataType, double price, int volume, int time);
		private delegate void	MarketDepthDelegate(string ticker, MarketDataType marketDataType, double price, int volume, int time);
		private delegate void	OrderRejectDelegate(string account, string fcm, string ib, int orderNum, int context, string text, 
			Api.OrderRejectType type);
		private delegate void	PositionUpdateDelegate(string account, string fcm, string ib, string exchange, string ticker, 
			int size, double price);
		private delegate void	PriceUpdateDelegate(string exchange, string ticker, bool exists);
		private delegate void	TraceDelegate(string msg);
		#endregion
	}
	#endregion Adapter
}
