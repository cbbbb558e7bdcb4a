using System;
using System.Collections;
using System.Runtime.CompilerServices;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Hosted
{
	#region Loader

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
			// Always returns null here, so no Adapter is ever built through this loader.
			return null;
		}

		#endregion
	}

	#endregion Loader

	#region Adapter

	/// <summary>
	/// Adapter implements order routing, order changes, level-one data and depth for one
	/// Connection; every member body in this build is empty, so calls on it have no effect.
	/// </summary>
	public class Adapter : IAdapter, IOrder, IOrderChange, IMarketData, IMarketDepth
	{
		#region Constructors

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Adapter(Connection connection)
		{
		}

		#endregion

		#region IAdapter Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InstrumentLookup(Instrument instrumentTemplate)
		{
		}
		#endregion

		#region IOrder Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Cancel(Order order)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Change(Order order)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Remap(Order oldOrder, Order newOrder)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Submit(Order order)
		{
		}
		#endregion

		#region IMarketData Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketData marketData)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketData marketData)
		{
		}

		#endregion

		#region IMarketDepth Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketDepth marketDepth)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketDepth marketDepth)
		{
		}

		#endregion

		#region IAdapter Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Connect()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Disconnect()
		{
		}

		#endregion

		#region Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Cleanup()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PulseNow(object state)
		{
		}

		/// <summary>
		/// Each On... handler is paired with an On...Now handler that takes the same arguments;
		/// both are empty in this build.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnAccount(string account, string fcm, string ib)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnAccountNow(string account, string fcm, string ib)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAccountItem(string account, string fcm, string ib, AccountItemType itemType, double value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAccountItemNow(string accountName, string fcm, string ib, AccountItemType itemType, double value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnConnectionStatusChanged(ConnectionStatus status, ConnectionStatus priceStatus, string error, bool forcedLogout)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnConnectionStatusChangedNow(ConnectionStatus status, ConnectionStatus priceStatus, string error, bool forced)
		{
		}

		/// <summary>
		/// time is an int; the paired OnExecutionUpdateNow names the same argument timeSeconds.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnExecutionUpdate(string account, string fcm, string ib, string exchange, string ticker, string executionId, Cbi.Action action, int orderNum, int size, double price, Api.FillType fillType, int time)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnExecutionUpdateNow(string accountName, string fcm, string ib, string exchange, string ticker, string executionId, Cbi.Action action, int orderNum, int size, double price, Api.FillType fillType, int timeSeconds)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnInfo(string msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLineUpdate(string account, string fcm, string ib, string exchange, string ticker, int orderNum, int context, OrderType orderType, Cbi.Action action, int quantity, double limitPrice, double stopPrice, TimeInForce tif, OrderState orderState, int filled, double avgFillPrice, string text)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLineUpdateNow(string accountName, string fcm, string ib, string exchange, string ticker, int orderNum, int context, OrderType orderType, Cbi.Action action, int quantity, double limitPrice, double stopPrice, TimeInForce tif, OrderState orderState, int filled, double avgFillPrice, string text)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketData(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketDataNow(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketDepth(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnMarketDepthNow(string ticker, VeltaLia.Data.MarketDataType marketDataType, double price, int volume, int time)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnOrderReject(string account, string fcm, string ib, int orderNum, int context, string text, Api.OrderRejectType type)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnOrderRejectNow(string accountName, string fcm, string ib, int orderNum, int context, string text, Api.OrderRejectType type)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPositionUpdate(string account, string fcm, string ib, string exchange, string ticker, int size, double price)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPositionUpdateNow(string accountName, string fcm, string ib, string exchange, string ticker, int size, double price)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPriceUpdate(string exchange, string ticker, bool exists)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnPriceUpdateNow(string exchange, string ticker, bool exists)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTrace(string msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTraceNow(string msg)
		{
		}
		#endregion

		#region Methods

		/// <summary>
		/// Always returns null in this build.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Instrument FromProvider(string exchange, string ticker)
		{
			return null;
		}

		/// <summary>
		/// Always returns null in this build.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string MonthCode(Instrument instrument) 
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ToProviderAccount(VeltaLia.Cbi.Account account, out string accountName, out string fcm, out string ib)
		{
			// The account name must hold at least two '!' separators, as in "A1!F2!I3", which
			// splits into accountName "A1", fcm "F2" and ib "I3"; with fewer parts the indexing
			// throws IndexOutOfRangeException, and any parts after the third are dropped.
			string[] split = account.Name.Split('!');
			accountName = split[0];
			fcm = split[1];
			ib = split[2];
		}

		/// <summary>
		/// Always returns null in this build.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ToProviderExchange(Instrument instrument) 
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ToProviderExchange(Exchange exchange) 
		{
			return null;
		}

		/// <summary>
		/// Always returns null in this build.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ToProviderName(Instrument instrument) 
		{
			return null;
		}
		#endregion

		#region Fields

		private Hashtable				accountItemTypeSeen;
		private Hashtable				accountName2Executions;
		/// <summary>
		/// Static, so the count is shared by every Adapter instance in the process rather than kept
		/// per connection.
		/// </summary>
		private static int				adapters;
		private Connection				connection;
		private Hashtable				context2Order;
		private bool					forcedLogout;
		private int						maxContext;
		private ArrayList				postponedExecutions;
		private Instrument				template;
		private Hashtable				ticker2MarketData;
		private Hashtable				ticker2MarketDepth;
		/// <summary>
		/// Stored as int to match the int returned by Api.LoadLibrary and taken by Api.FreeLibrary.
		/// </summary>
		private int						unmanagedDllHandle;

		#endregion

		#region Callbacks

		/// <summary>
		/// These fields hold the delegates passed to the Register functions; a delegate handed to
		/// native code must stay referenced for as long as the library may call it, or the garbage
		/// collector can reclaim it while the pointer is still in use.
		/// </summary>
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
		/// These private delegates mirror the Api callback signatures one for one, with the same
		/// parameter order.
		/// </summary>
		private delegate void	AccountDelegate(string account, string fcm, string ib);
		private delegate void	AccountItemDelegate(string account, string fcm, string ib, Cbi.AccountItemType itemType, double value);
		private delegate void	ConnectionStatusDelegate(ConnectionStatus status, ConnectionStatus priceStatus, string error, 
			bool forcedLogout);
		private delegate void	ExecutionUpdateDelegate(string account, string fcm, string ib, string exchange, string ticker,
			string executionId, Cbi.Action action, int orderNum, int size, double price, Api.FillType fillType, int time);
		private delegate void	LineUpdateDelegate(string account, string fcm, string ib, string exchange, string ticker, 
			int orderNum, int context, Cbi.OrderType orderType, Cbi.Action action, int quantity, double limitPrice, 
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
