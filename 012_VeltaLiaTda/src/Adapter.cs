using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Tda
{
	/// <summary>
	/// Implements market data, depth, bars and order interfaces for one connection; order changes
	/// and cancellations go through a queue before reaching the native interface.
	/// </summary>
	public class Adapter : IAdapter, IMarketData, IMarketDepth, IBars, IOrder, IOrderChange
	{
		/// <summary>
		/// Default period, in seconds, used for active order handling when no other value is set.
		/// </summary>
		internal const int activeOrderSecondsDefault	= 8;
		/// <summary>
		/// Default keep-alive interval in seconds, applied to keepAliveSeconds.
		/// </summary>
		internal const int keepAliveSecondsDefault		= 3000;

		internal Hashtable accountId2LastOrderStatus;
		internal int	activeOrderSeconds;
		internal ASCIIEncoding asciiEncoding;
		/// <summary>
		/// Native callback delegates are held in fields so they stay referenced while the native
		/// side may still call them.
		/// </summary>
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
		/// Starts null and stays null until the connection sets up callbacks.
		/// </summary>
		private Callback				callback = null;
		internal Hashtable				clientId2Order;
		/// <summary>
		/// Counter for client order ids; starts at zero.
		/// </summary>
		private int						clientOrderId = 0;
		internal Connection				connection = null;
		/// <summary>
		/// Handle to the loaded native library; zero means nothing is loaded.
		/// </summary>
		private int						dllHandle = 0;
		internal int					keepAliveSeconds;
		internal Hashtable				newOrder2OldOrderId;
		/// <summary>
		/// Cancellations and changes queued here are carried out later by CancelNow and ChangeNow.
		/// </summary>
		internal Hashtable				queuedOrderCancellations;
		internal Hashtable				queuedOrderChanges;
		private ArrayList				ocoOrders;
		internal Hashtable				oldOrderOrderStates;
		internal Bars					requestedBars	= null;
		internal int					session = 0;
		internal bool					streamingNews = false;
		internal int					subscriptionId	= 0;
		internal Hashtable				symbol2MarketData;
		internal Hashtable				symbol2MarketDepth;
		/// <summary>
		/// Array of objects to lock on when order state is touched from callbacks and from the
		/// timer.
		/// </summary>
		internal object[]				syncOrders;
		internal System.Timers.Timer	timer			= null;
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Adapter(Connection connection)
		{
		}

		/// <summary>
		/// Cancel an outstanding order with TDA
		/// </summary>
		/// <param name="order"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Cancel(VeltaLia.Cbi.Order order)
		{
		} // Cancel

		/// <summary>
		/// Takes object so it can serve as a queued or timer callback; it performs a cancellation
		/// queued by Cancel.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void CancelNow(object obj)
		{
		} // CancelNow

		/// <summary>
		/// Change an outstanding order with TDA
		/// </summary>
		/// <param name="order"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Change(VeltaLia.Cbi.Order order)
		{
		} // Change

		/// <summary>
		/// Takes object so it can serve as a queued or timer callback; it applies a change queued
		/// by Change.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ChangeNow(object obj)
		{
		} // ChangeNow

		/// <summary>
		/// Cleanup a TDA DLL connection
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Cleanup()
		{
		} // Cleanup

		/// <summary>
		/// connect to TDA
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Connect()
		{
		} // Connect

		/// <summary>
		/// disconnect from TDA
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Disconnect()
		{
		} // Disconnect

		/// <summary>
		/// Retrieve an instrument from TDA
		/// </summary>
		/// <param name="template"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InstrumentLookup(Instrument template)
		{
		} // InstrumentLookup

		/// <summary>
		/// Returns null in this form, so callers must handle a missing instrument.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal VeltaLia.Cbi.Instrument InstrumentLookup(string providerName)
		{
			return null;
		} // InstrumentLookup

		/// <summary>
		/// Relates an old order to the new order that replaces it, as recorded in
		/// newOrder2OldOrderId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Remap(Order oldOrder, Order newOrder)
		{
		} // Remap

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Request(Bars bars)
		{
		} // Request
	
		/// <summary>
		/// Create an order with TDA
		/// </summary>
		/// <param name="order"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Submit(VeltaLia.Cbi.Order order)
		{
		} // Submit

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketData marketData)
		{
		} // Subscribe

		/// <summary>
		/// Subscribe to TDA level 2 data
		/// </summary>
		/// <param name="marketDepth"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Subscribe(MarketDepth marketDepth)
		{
		} // Subscribe

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketData marketData)
		{
		} // Unsubscribe

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Unsubscribe(MarketDepth marketDepth)
		{
		} // Unsubscribe

		/// <summary>
		/// Takes a TDA data symbol and resolves to a valid instrument
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Instrument ToInstrument(string symbol)
		{
			// Always null here; an unresolved symbol has to be handled by the caller.
			return null;
		} // ToInstrument

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ToNativeSymbol(Instrument instrument)
		{
			// Always null here, so no native symbol is produced.
			return null;
		} // ToNativeSymbol

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static NewsProvider ToNewsProvider(string provider)
		{
			// Always returns the enum's default value, whatever the provider string is.
			return default(NewsProvider);
		} // ToNewsProvider
	} // Adapter
} // namespace
