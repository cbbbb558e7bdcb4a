/*
 * Models one trading order and sends its submit, change and cancel requests either to a per-order
 * Simulator, for simulation accounts, or to the connection's order handlers. The public Submit,
 * Change and Cancel methods run their private *Now counterparts through Globals.SynchronizeInvoke.
 * Those methods queue requests on the connection's orders2Change and orders2Cancel lists while the
 * order is PendingSubmit or PendingChange. Update applies each incoming OrderStatusEventArgs to
 * the fields and History, and HandleOcoOrdersNow reacts to such events by cancelling or resizing
 * other orders on the account that share the OCO id. The object-relational mapper reads and writes
 * fields through the string indexer, and its lifecycle hooks turn the UserData XML into a UTF-16
 * byte array and back.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using VeltaLia.Strategy;

namespace VeltaLia.Cbi
{
  /// <summary>
  /// This class represents a single order.
  /// </summary>
  public class Order : Wilson.ORMapper.IObjectHelper, Wilson.ORMapper.IObjectNotification 
  {
		/// <summary>
		/// Sorts orders by Time, earliest first; any element that is not an Order makes the cast
		/// throw InvalidCastException.
		/// </summary>
		internal class CompareTime : IComparer
		{
			public int Compare( object x, object y )
			{
				return ((Order)x).Time.CompareTo(((Order)y).Time);
			}
		}

		#region Variables
		/// <summary>
		/// Fields marked internal are read and written directly by other classes in the assembly,
		/// so invariants kept by the property setters (tick rounding, the *New twins) do not hold
		/// for writes made that way.
		/// </summary>
		internal Execution				_entryOfStopTarget;
		internal Order					_exitOrder;
		internal Order					_nextHistoricalOrder;
		internal Order					_nextOrder;
		private	Account					account;
		private string					accountId = string.Empty;
		private object					adapterLink;
		internal bool					afterSimAccountReset;
		private double					avgFillPrice;
		internal int					barIndex = -1;
		/// <summary>
		/// Set by CancelNow for every order it sends a cancel for, so later Cancel calls return
		/// early; QueueCancel clears it again so a queued cancel can still be sent.
		/// </summary>
		internal bool					cancelled;
		internal Order					closeOrder;
		/// <summary>
		/// Backing value for ConfirmOrderPlacement, read from configuration only on the first get,
		/// as recorded by the flag below.
		/// </summary>
		private static bool				confirmOrderPlacement = true;
		private static bool				confirmOrderPlacementLoaded = false;
		private int						filled;
		/// <summary>
		/// Snapshot of Filled taken each time the PendingCancel flag actually changes value.
		/// </summary>
		private int						filledOnPendingCancel;
		private string					fromEntrySignal = string.Empty;
		/// <summary>
		/// List of OrderStatusEventArgs. It is assigned only through the indexer's "History"
		/// member; neither constructor sets it.
		/// </summary>
		private Wilson.ORMapper.ObjectList	history;
		private	Instrument				instrument;
		private string					instrumentId = string.Empty;
		internal double					limitPrice;
		/// <summary>
		/// Kept equal to limitPrice by the setters and the indexer; Update changes limitPrice
		/// alone.
		/// </summary>
		internal double					limitPriceNew;
		private bool					liveUntilCancelled = true;
		/// <summary>
		/// -1 means "not yet computed". HandleOcoOrdersNow computes it from History on first use,
		/// and from then on Update raises it with every later error-free Unknown or Working event.
		/// </summary>
		internal int					maxQuantitySeen = -1;
		internal int					nsFilled;
		/// <summary>
		/// When set and historical, Cancel, Change and Submit handle the order locally or ignore
		/// the call instead of going to a connection.
		/// </summary>
		internal StrategyBase			nsStrategy;
		internal double					nsSumPrice;
		private	string					name = string.Empty;
		private string					oco = string.Empty;
		private OrderAction				orderAction;
		private string					orderId;
		private OrderType				orderType = OrderType.Unknown;
		private bool					overFill;
		private bool					pendingCancel;
		internal bool					persisted;
		private OrderProxy				proxy;
		private Provider				provider = Provider.Unknown;
		private OrderState				orderState = OrderState.Initialized;
		private int						quantity;
		/// <summary>
		/// Set together with quantity by the Quantity setter and the indexer, but not by Update.
		/// </summary>
		internal int					quantityNew;
		/// <summary>
		/// Created lazily by the first simulated submit, change or cancel, and then reused for this
		/// order.
		/// </summary>
		internal Simulator				simulator;
		internal int					sourceBarsInProgress = -1;
		internal int					targetBarsInProgress = -1;
		private bool					submitIfTouched;
		/// <summary>
		/// Three-valued cache for SuperDomeRoyaltiesWarned: -1 not loaded yet, 0 false, 1 true.
		/// </summary>
		private static int				superDomeRoyaltiesWarned = -1;
		private static double			superDomeRoyaltiesWarning = -1;
		internal double					stopPrice;
		internal double					stopPriceNew;
		internal StopTarget				stopTarget;
		private bool					stopTriggered;
		private DateTime				time = DateTime.Now;
		private TimeInForce				timeInForce = TimeInForce.Gtc;
		private string					token;
		/// <summary>
		/// One flag per instrument type, shared by all orders under a lock on typeof(Order), so
		/// that Submit calls License.Log at most once per type per process.
		/// </summary>
		private static bool				tradeCurrencies = false;
        private static bool				tradeFutures = false;
		private static bool				tradeOptions = false;
		private static bool				tradeStocks = false;
		/// <summary>
		/// Defaults to Globals.MaxDate, which serves as the "no expiry date" value.
		/// </summary>
		private DateTime				gtd = Globals.MaxDate;
		private XmlDocument				userData;
		/// <summary>
		/// Serialized form of UserData that the mapper stores; OnCreating and OnUpdating write it,
		/// and OnMaterialized reads it back.
		/// </summary>
		private byte[]					userDataImpl;
		private object					userLink;
		#endregion
		
		/// <summary>
		/// Creates a new Order object.
		/// </summary>
		public Order()
        {
			// The account and instrument created here are empty placeholders, so the indexer's
			// accountId and instrumentId members have an object to write into before the real ones
			// are assigned.
			account				= new Account();
			instrument			= new Instrument();
			// Format "N" gives 32 hex digits without hyphens; the order id is only a placeholder
			// until Update copies the id carried by a status event.
			orderId				= Guid.NewGuid().ToString("N");
			token				= Guid.NewGuid().ToString("N");
			userData			= new XmlDocument();
			userDataImpl		= new byte[0];
		
			// The root element named Globals.ProductName is where LegacyName and OrderEntry keep
			// their child elements.
			userData.AppendChild(userData.CreateElement(Globals.ProductName));
		}

		/// <summary>
		/// Leaves userData and userDataImpl null and orderId empty; the LegacyName and OrderEntry
		/// setters create the XML document when they first need it.
		/// </summary>
		internal Order(Account account, Instrument instrument)
		{
			this.account		= account;
			this.instrument		= instrument;
			orderId				= string.Empty;
			token				= Guid.NewGuid().ToString("N");
		}
		
		#region Properties
		/// <summary>
		/// Returns the account that owns this order.
		/// </summary>
		public Account Account
		{
			get{ return account; }
			set
			{
				account		= value;
				// Picks the provider in this order: the connection's configured provider if the
				// account has a connection, else the account's own Provider, else Unknown when the
				// account is null.
				provider	= account == null || account.Connection == null ? account != null ? account.Provider : Provider.Unknown : account.Connection.Options.Provider;
			}
		}
		
		/// <summary>
		/// Specific data provided by the communication module factory to identify this order.
		/// </summary>
		public object AdapterLink
		{
			get{ return adapterLink; }
			set{ adapterLink = value; }
		}
		
		/// <summary>
		/// Returns the average fill price.
		/// </summary>
		public double AvgFillPrice
		{
			get{ return avgFillPrice; }
			set{ avgFillPrice = value; }
		}
		
		/// <summary>
		/// Tries to cancel this order.
		/// </summary>
		public void Cancel()
		{
			// A terminated order ignores the request, with no event raised.
			if (TerminatedState) return;
			// A strategy order that is historical, or that has no History yet, is never live at a
			// connection, so marking it Cancelled locally is enough.
			if (nsStrategy != null && (nsStrategy.Historical || History == null))
			{
				OrderState = OrderState.Cancelled;
				return;
			}
			if (Connection == null) throw new ArgumentNullException( "Connection" );
			// A cancel has already been sent for this order, so the call is ignored until
			// QueueCancel resets the flag.
			if (cancelled) return;
			// Runs CancelNow through the synchronizing invoker, so the caller waits until the
			// cancel has been dispatched.
			Globals.SynchronizeInvoke.Invoke(new System.Windows.Forms.MethodInvoker(CancelNow), null);
		}
		
		/// <summary>
		/// Every exception is caught and logged at the end, so callers of Cancel never see a
		/// failure from this point on.
		/// </summary>
		private void CancelNow()
		{
			try
			{

			// Unlike submit and change, a cancel is also tried while the connection is still
			// Connecting; in any other status an UnableToCancelOrder event is raised with the
			// current state.
			if (Connection.Status != ConnectionStatus.Connected && Connection.Status != ConnectionStatus.Connecting)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToCancelOrder, 
					"Order '" + OrderId + "' can't be cancelled: connection is unavailable", 
					OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState, Connection.Now));
				return;
			}
			// Checked again because the state may have changed between Cancel and this marshalled
			// call.
			if (TerminatedState) return;

			// For an order in state Unknown nothing is sent to the provider; two synthetic events
			// move it through PendingCancel to Cancelled.
			if (OrderState == OrderState.Unknown)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.NoError, "", OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState.PendingCancel, Connection.Now));
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.NoError, "", OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState.Cancelled, Connection.Now));
				return;
			}

			// An Initialized order was never submitted, so there is nothing to cancel, unless it
			// is a submit-if-touched order with a running trigger strategy.
			if (OrderState == OrderState.Initialized && (!SubmitIfTouched || SubmitIfTouchedStrategy == null)) return;
			// Setting this also snapshots Filled into filledOnPendingCancel.
			PendingCancel = true;

			// While a submit or change is still awaiting its answer, the cancel is queued on the
			// connection instead of being sent.
			if (OrderState == OrderState.PendingSubmit || OrderState == OrderState.PendingChange) QueueCancel();
			else
			{
				if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.CancelNow: " + ToString());
				ArrayList orders = new ArrayList();
				
				orders.Add(this);

				// When the connection lacks native OCO support, the OCO group is emulated here:
				// every live partner sharing this Oco id is cancelled along with this order.
				if (Oco.Length > 0 && Array.IndexOf(Connection.Features, Feature.NativeOcoOrders) < 0)
				{
					// The account's order list is locked while it is scanned, so it cannot change
					// during the loop.
					lock (Account.Orders)
					foreach (Order order in Account.Orders)
					{
						if (order != this && order.Oco == Oco && !order.TerminatedState)
						{
							order.PendingCancel = true;
							// A partner that is itself waiting on a submit or change is queued;
							// any other partner is cancelled in the same pass below.
							if (order.OrderState == OrderState.PendingSubmit || order.OrderState == OrderState.PendingChange) order.QueueCancel();
							else orders.Add(order);
						}
					}
				}

				// All orders are flagged before any cancel goes out, so a Cancel call on any of
				// them that arrives from here on returns at the cancelled check.
				foreach (Order order in orders) order.cancelled = true;

				foreach (Order order in orders)
				{
					// A submit-if-touched order that is still Initialized exists only as a local
					// trigger: its strategy is stopped and two synthetic events report
					// PendingCancel and then Cancelled.
					SubmitIfTouched submitIfTouched = order.SubmitIfTouched ? order.SubmitIfTouchedStrategy : null;
					if (submitIfTouched != null && order.OrderState == OrderState.Initialized)
					{
						submitIfTouched.Running = false;
						Connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, "", order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingCancel, Connection.Now));
						Connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, "", order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Cancelled, Connection.Now));
					}
					else
					{
						// With strict tracing on, the time of the first cancel request per order
						// is recorded; a repeated request keeps the earlier time.
						if (Globals.TraceSwitch.Strict)
                        lock (account.Connection.trackOrderCancel)
						{
							if (!account.Connection.trackOrderCancel.Contains(order)) account.Connection.trackOrderCancel.Add(order, DateTime.Now);
						}
						// The route depends on each order's own account: a simulator for
						// simulation accounts, the connection's order handler otherwise.
						if (order.Account.Mode == Mode.Simulation)
						{
							if (order.simulator == null) order.simulator = new Simulator(order);
							order.simulator.Cancel();
						}
						else Connection.order.Cancel(order);
					}
				}
			}
			}
			catch (Exception Cancel) 
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.Order.CancelNow: exception caught: " + Cancel, LogLevel.Error));
			}
		}

		/// <summary>
		/// Tries to change this order.
		/// </summary>
		public void Change()
		{
			// For historical strategy orders, or orders without History, the request is ignored
			// silently; nothing is recorded.
			if (nsStrategy != null && (nsStrategy.Historical || History == null)) return;
			if (Connection == null) throw new ArgumentNullException( "Connection" );
			// Runs ChangeNow synchronously through the synchronizing invoker.
			Globals.SynchronizeInvoke.Invoke(new System.Windows.Forms.MethodInvoker(ChangeNow), null);
		}
		
		private void ChangeNow()
		{
			try
			{
			if (TerminatedState) return;

			// A change needs a Connected connection; Connecting is not enough.
			if (Connection.Status != ConnectionStatus.Connected)
			{
				// Error events for a change carry the quantity and prices of the latest History
				// entry when there is one, so listeners see the values last reported for the order
				// rather than the unsent local edits.
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToChangeOrder, 
					"Order '" + OrderId + "' can't be changed: connection is unavailable", 
					OrderId, History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).LimitPrice : LimitPrice,
					History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).StopPrice : StopPrice,					
					History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).Quantity : Quantity, AvgFillPrice, Filled, OrderState, Connection.Now));
				return;
			}
						
			// A change made while a cancel is pending is dropped, and the local quantity and
			// prices go back to the last reported values. The LimitPrice and StopPrice setters
			// round them to the tick size again and ignore them for order types that don't use
			// them.
			if (PendingCancel)
			{
				if (History.Count > 0)
				{
					LimitPrice		= ((OrderStatusEventArgs) History[History.Count - 1]).LimitPrice;
					StopPrice		= ((OrderStatusEventArgs) History[History.Count - 1]).StopPrice;
					Quantity		= ((OrderStatusEventArgs) History[History.Count - 1]).Quantity;
				}
				return;
			}
			
			// A change requested while a submit or change is in flight is queued; it is not sent.
			if (OrderState == OrderState.PendingSubmit || OrderState == OrderState.PendingChange) QueueChange();
			else
			{
				// An Initialized order has not been sent, so nothing goes to a provider. A
				// submit-if-touched order only raises an event that publishes its current trigger
				// price as the stop price, with its state unchanged.
				if (OrderState == OrderState.Initialized)
				{
					SubmitIfTouched submitIfTouched = SubmitIfTouched ? SubmitIfTouchedStrategy : null;

					if (submitIfTouched != null)
					{
						Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.NoError, "", OrderId, LimitPrice, submitIfTouched.TriggerPrice, Quantity, AvgFillPrice, Filled, OrderState, Connection.Now));
					}
					return;
				}

				#pragma warning disable 0162
				if (SuperDomeRoyaltiesExcess)
				{
					Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToChangeOrder, 
						"Order '" + OrderId + "' can't be changed: You have insufficient TT credits on your NT account left to close open position(s).", 
						OrderId, History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).LimitPrice : LimitPrice,
						History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).StopPrice : StopPrice,
						History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).Quantity : Quantity, AvgFillPrice, Filled, OrderState, Connection.Now));
					return;
				}
				#pragma warning restore 0162

				// By this point the state is neither Initialized, PendingSubmit, PendingChange nor
				// a terminated one; of the rest, PendingCancel and Unknown are refused in the else
				// branch.
				if (OrderState != OrderState.PendingCancel && OrderState != OrderState.Unknown)
				{
					// A live connection without an orderChange handler cannot modify orders, so an
					// error event is raised instead.
					if (account.Mode != Mode.Simulation && Connection.orderChange == null)
					{
						Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToChangeOrder, 
							"Provider does not support order changes", 
							OrderId, History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).LimitPrice : LimitPrice,
							History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).StopPrice : StopPrice,
							History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).Quantity : Quantity, AvgFillPrice, Filled, OrderState, Connection.Now));
						return;
					}

					if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.Change: " + ToString());

					// With strict tracing on, the time of the latest change request per order is
					// recorded; unlike submit and cancel, each new request overwrites the stored
					// time.
					if (Globals.TraceSwitch.Strict)
                    lock (account.Connection.trackOrderChange)
					{
						if (!account.Connection.trackOrderChange.Contains(this)) account.Connection.trackOrderChange.Add(this, DateTime.Now);
						else account.Connection.trackOrderChange[this] = DateTime.Now;
					}
					if (account.Mode == Mode.Simulation)
					{
						if (simulator == null) simulator = new Simulator(this);
						simulator.Change();
					}
					else Connection.orderChange.Change(this);
				}
				else
				{
					Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToChangeOrder, 
						"Order '" + OrderId + "' can't be changed: order status is " + OrderState + ".", 
						OrderId, History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).LimitPrice : LimitPrice,
						History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).StopPrice : StopPrice,
						History.Count > 0 ? ((OrderStatusEventArgs) History[History.Count - 1]).Quantity : Quantity, AvgFillPrice, Filled, OrderState, Connection.Now));
					return;
				}
			}
			}
			catch (Exception Change) 
			{
				// Only the exception message is logged here, whereas CancelNow logs the whole
				// exception including its stack trace.
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.Order.ChangeNow: exception caught: " + Change.Message, LogLevel.Error));
			}
		}

		/// <summary>
		/// Determines whether order confirmation windows will appear for each internally or externally created order.
		/// </summary>
        public static bool ConfirmOrderPlacement
		{
			get
			{
				// The option is loaded once, under a lock on typeof(Globals), from the config path
				// Options/ConfirmOrderPlacement. If reading fails, the default true is used and
				// written back to the configuration.
				lock (typeof(Globals))
				{
					if (!confirmOrderPlacementLoaded)
					{
						try	{ confirmOrderPlacement = (bool) new ConfigDeserializer(new string[] {"Options", "ConfirmOrderPlacement"}, typeof(bool)).Deserialize(); }
						catch
						{
							confirmOrderPlacement = true;
							new ConfigSerializer(new string[] {"Options", "ConfirmOrderPlacement"}, confirmOrderPlacement).Serialize();
						}
						confirmOrderPlacementLoaded = true;
					}
					return confirmOrderPlacement;
				}
			}
			// The setter does not mark the value as loaded, so a value set before the first get is
			// replaced by the stored option when the getter loads it.
			set{ confirmOrderPlacement = value; }
		}
		
		/// <summary>
		/// Returns the connection that owns this order.
		/// </summary>
		public Connection Connection
		{
			// Null whenever the account is null, which makes Cancel, Change, Fill and Submit throw
			// ArgumentNullException.
			get{ return account != null ? account.Connection : null; }
		}
		
		/// <summary>
		/// Fills an order manually. Please note that a fill will only succeed if an order currently has the order state 'Unknown'.
		/// </summary>
		public void Fill(int filled, double avgFillPrice)
		{
			if (Connection == null) throw new ArgumentNullException( "Connection" );
			// Manual fills are accepted only in state Unknown; in any other state an error is
			// logged and the call returns without raising an event.
			if (OrderState != OrderState.Unknown) {LogEventArgs.ProcessEventArgs(new LogEventArgs("Only orders in state 'Unknown' can be filled manually.", LogLevel.Error)); return;}
			if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.Fill: " + ToString());
			// Raises a Filled status event through the connection with the supplied average fill
			// price.
			Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.NoError, "", OrderId, LimitPrice, StopPrice, Quantity, avgFillPrice, quantity, OrderState.Filled, Connection.Now));
		}
		
		/// <summary>
		/// Returns the number of contracts filled.
		/// </summary>
		public int Filled
		{
			get{ return filled; }
			set { filled = value; }
		}

		/// <summary>
		/// The Filled value as it stood when the PendingCancel flag last changed.
		/// </summary>
		internal int FilledOnPendingCancel
		{
			get{ return filledOnPendingCancel; }
		}

		public string FromEntrySignal
		{
			get{ return fromEntrySignal; }
			set { fromEntrySignal = value; }
		}

		/// <summary>
		/// Returns the order's gtd expiration date, if specified.
		/// </summary>
		public DateTime Gtd
		{
			get{ return gtd; }
			set { gtd = value; }
		}
		
		/// <summary>
		/// Takes the event as object. It looks through the event order's account for orders that
		/// share its OCO id, and cancels them or shrinks them in proportion.
		/// </summary>
		internal static void HandleOcoOrdersNow(object eventArgs, object f)
		{
			try
			{
			// Any other argument type makes the cast throw; the exception is caught and logged
			// below.
			OrderStatusEventArgs orderStatusEventArgs	= (OrderStatusEventArgs) eventArgs;
			lock (orderStatusEventArgs.Order.Account.Orders)
			foreach (Order order in orderStatusEventArgs.Order.Account.Orders)
			{
				// When the connection supports native OCO on a live account, the provider handles
				// the group itself. Only submit-if-touched partners still need local handling
				// here: those with a non-market type, or those still Initialized.
				if (Array.IndexOf(orderStatusEventArgs.Order.Connection.Features, Feature.NativeOcoOrders) >= 0 && 
					orderStatusEventArgs.Order.Account.Mode != Mode.Simulation && 
					!(order.SubmitIfTouched && (order.OrderType != OrderType.Market || order.OrderState == OrderState.Initialized))) continue;
				// Only orders sharing this OCO id are partners (an empty one makes none), and the
				// order that raised the event is skipped.
				if (order.Oco != orderStatusEventArgs.Order.Oco || order.Oco.Length == 0 || order == orderStatusEventArgs.Order) continue;

				// A rejection, cancel or full fill of one order in the group cancels every partner
				// that is not already cancelling or terminated. Strategy orders go through their
				// strategy's CancelOrderNow instead of Cancel.
				if ((orderStatusEventArgs.OrderState == OrderState.Rejected		||
					orderStatusEventArgs.OrderState == OrderState.PendingCancel	||
					orderStatusEventArgs.OrderState == OrderState.Cancelled		||
					orderStatusEventArgs.OrderState == OrderState.Filled)		&& (order.OrderState != OrderState.PendingCancel && !order.TerminatedState))
				{
					if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + orderStatusEventArgs.Order.Connection.Name + ") Cbi.Order.HandleOcoOrdersNow: cancel order: " + order.ToString());
					if (order.nsStrategy != null)
						order.nsStrategy.CancelOrderNow(order);
					else
						order.Cancel();
				}
				else if (orderStatusEventArgs.OrderState == OrderState.PartFilled && (orderStatusEventArgs.Order.Account.Mode == Mode.Simulation || Array.IndexOf(orderStatusEventArgs.Order.Connection.Features, Feature.OrderChange) >= 0) && orderStatusEventArgs.Order.Connection.Options.SimOcoPartialFills && orderStatusEventArgs.Order.History.Count > 0 && order.History.Count > 0 && !order.TerminatedState && order.OrderState != OrderState.PendingCancel)
				{
					// The largest error-free Unknown or Working quantity in History is computed
					// once per order and then cached in maxQuantitySeen; if no such event exists
					// the value stays -1.
					if (orderStatusEventArgs.Order.maxQuantitySeen < 0)
					lock (orderStatusEventArgs.Order.History)
					foreach (OrderStatusEventArgs historyEventArgs in orderStatusEventArgs.Order.History)
						if (historyEventArgs.Error == ErrorCode.NoError && (historyEventArgs.OrderState == OrderState.Unknown || historyEventArgs.OrderState == OrderState.Working)) orderStatusEventArgs.Order.maxQuantitySeen = Math.Max(orderStatusEventArgs.Order.maxQuantitySeen, historyEventArgs.Quantity);

					if (order.maxQuantitySeen < 0)
					lock (order.History)
					foreach (OrderStatusEventArgs historyEventArgs in order.History)
						if (historyEventArgs.Error == ErrorCode.NoError && (historyEventArgs.OrderState == OrderState.Unknown || historyEventArgs.OrderState == OrderState.Working)) order.maxQuantitySeen = Math.Max(order.maxQuantitySeen, historyEventArgs.Quantity);

					// The partner keeps the same share of its size as remains unfilled on the
					// event order, rounded up and never below 1. Example: partner maximum 4, event
					// order maximum 10, 3 filled, gives ceil(4 × 7 / 10) = ceil(2.8) = 3.
					int newQuantity = Math.Max(1, (int) Math.Ceiling((double) order.maxQuantitySeen * (orderStatusEventArgs.Order.maxQuantitySeen - orderStatusEventArgs.Filled) / orderStatusEventArgs.Order.maxQuantitySeen));
					// When the size already matches, no change request is sent.
					if (order.Quantity == newQuantity)
					{
						if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + orderStatusEventArgs.Order.Connection.Name + ") Cbi.Order.HandleOcoOrdersNow: order remains unchanged: " + order.ToString());
						continue;
					}
					// The Quantity setter also updates quantityNew before the change request is
					// issued.
					order.Quantity = newQuantity;
					if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + orderStatusEventArgs.Order.Connection.Name + ") Cbi.Order.HandleOcoOrdersNow: change order: e.Order.maxQuantitySeen=" + orderStatusEventArgs.Order.maxQuantitySeen + " order.maxQuantitySeen=" + order.maxQuantitySeen + " e.Filled=" + orderStatusEventArgs.Filled + " order.newQuantity=" + order.Quantity);
					if (order.nsStrategy != null)
						order.nsStrategy.ChangeOrderNow(order);
					else
						order.Change();
				}
			}
			}
			catch (Exception Handle)
			{
				// Errors are logged, and the remaining partners in the loop are not processed.
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.Order.HandleOcoOrdersNow: exception caught: " + Handle.Message, LogLevel.Error));
			}
		}
		
		/// <summary>
		/// Returns the collection of OrderStatusEventArgs objects for the order.
		/// </summary>
		public IList History
		{
			// Null until the mapper assigns it through the indexer.
			get{ return history; }
		}

		/// <summary>
		/// Returns order name, action, quantity and type as a string.
		/// </summary>
		public string Info
		{
			get
			{
				string orderTypeInfo = string.Empty;

				// Only Limit, Stop and StopLimit add a price. Example: Buy, 2, Limit at 1.25 gives
				// "Buy 2 Limit @ 1.25"; a stop-limit shows the stop price first, then " x " and
				// the limit price.
				if (OrderType == OrderType.Limit) orderTypeInfo = " @ " + LimitPrice;
				else if (OrderType == OrderType.Stop) orderTypeInfo = " @ " + StopPrice;
				else if (OrderType == OrderType.StopLimit) orderTypeInfo = " @ " + StopPrice + " x " + LimitPrice;

				return OrderAction + " " + Quantity + " " + OrderType + orderTypeInfo;
			}
		}

		/// <summary>
		/// Returns the instrument ordered.
		/// </summary>
		public Instrument Instrument
		{
			get{ return instrument; }
			set{ instrument = value; }
		}
		
		/// <summary>
		/// Returns the limit price.
		/// </summary>
		public double LimitPrice
		{
			get{ return limitPrice; }
			set
			{
				// The limit price is ignored unless the type is Limit or StopLimit, so OrderType
				// must be set before the price.
				if (orderType != OrderType.Limit && orderType != OrderType.StopLimit) return;
				// Zero is stored as is; any other value is rounded to the instrument's tick size,
				// and limitPriceNew is given the same value.
				if (value == 0) limitPrice = limitPriceNew = 0;
				else limitPrice = limitPriceNew = instrument.MasterInstrument.Round2TickSize(value);
			}
		}

		internal string LegacyName
		{
			get
			{
				// The XmlDocument indexers return the first child element with the given name. A
				// missing root or _LegacyName element yields an empty string.
				if (UserData != null && UserData[Globals.ProductName] != null && UserData[Globals.ProductName]["_LegacyName"] != null)
					return UserData[Globals.ProductName]["_LegacyName"].InnerText;
				return string.Empty;
			}
			set
			{
				// The setter creates, in turn, the document, the ProductName root and the
				// _LegacyName element when any of them is missing, then sets the element's text.
				if (UserData == null)
				{
					UserData = new XmlDocument();
					UserData.AppendChild(UserData.CreateElement(Globals.ProductName));
				}
				if (UserData[Globals.ProductName] == null) UserData.AppendChild(userData.CreateElement(Globals.ProductName));
				if (UserData[Globals.ProductName]["_LegacyName"] == null) UserData[Globals.ProductName].AppendChild(userData.CreateElement("_LegacyName"));
				UserData[Globals.ProductName]["_LegacyName"].InnerText = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the order stays live until cancelled.
		/// </summary>
		public bool LiveUntilCancelled
		{
			get{ return liveUntilCancelled; }
			set{ liveUntilCancelled = value; }
		}
		
		/// <summary>
		/// Returns true if the order is a long-entering order. 
		/// </summary>
		public bool Long
		{
			// Buy and BuyToCover count as long; Short covers Sell and SellShort, so each of the
			// four actions falls in exactly one of the two.
			get{ return OrderAction == OrderAction.Buy || OrderAction == OrderAction.BuyToCover; }
		}

		/// <summary>
		/// Returns the name of the order.
		/// </summary>
		public string	Name
		{
			get{ return name; }
			set{ name = value; }
		}

		/// <summary>
		/// Returns the oco. If more than one order holds the same oco id, only the first order being completely filled is carried out.
		/// </summary>
		public string Oco
		{
			// An empty string means the order belongs to no OCO group; HandleOcoOrdersNow and
			// CancelNow both skip empty ids.
			get{ return oco; }
			set{ oco = value; }
		}
		
		/// <summary>
		/// Returns the order action.
		/// </summary>
		public OrderAction OrderAction
		{
			get{ return orderAction; }
			set{ orderAction = value; }
		}

		/// <summary>
		/// Returns the order entry, indicating if the order was generated by the UI, in a strategy or via the API. This property can be set.
		/// </summary>
		public OrderEntry OrderEntry
		{
			get
			{
				// Defaults to Manual when the element is missing or its text does not parse as an
				// OrderEntry name.
				OrderEntry orderEntry = OrderEntry.Manual;
				if (UserData != null && UserData[Globals.ProductName] != null && UserData[Globals.ProductName]["_OrderEntry"] != null)
				{ try { orderEntry = (OrderEntry) Enum.Parse(typeof(OrderEntry), UserData[Globals.ProductName]["_OrderEntry"].InnerText); } catch {} }
				return orderEntry;
			}
			set
			{
				// Setting the value already in effect does nothing. For example, setting Manual on
				// an order with no _OrderEntry element creates no element.
				if (value == OrderEntry) return;
				if (UserData == null)
				{
					UserData = new XmlDocument();
					UserData.AppendChild(UserData.CreateElement(Globals.ProductName));
				}
				if (UserData[Globals.ProductName] == null) UserData.AppendChild(userData.CreateElement(Globals.ProductName));
				if (UserData[Globals.ProductName]["_OrderEntry"] == null) UserData[Globals.ProductName].AppendChild(userData.CreateElement("_OrderEntry"));
				UserData[Globals.ProductName]["_OrderEntry"].InnerText = value.ToString();
			}
		}
		/// <summary>
		/// Returns the order id provided by the provider/broker. Only valid if communication to the provider is established.
		/// </summary>
		public string OrderId
		{
			get{ return orderId; }
			set{ orderId = value; }
		}
		
		/// <summary>
		/// Returns the state of this order.
		/// </summary>
		public OrderState OrderState
		{
			get
			{ 
				return orderState;
			}
			set { orderState = value; }
		}
		
		/// <summary>
		/// Returns the type of the order.
		/// </summary>
		public OrderType OrderType
		{
			get{ return orderType; }
			set
			{
				orderType = value;
			}
		}

		/// <summary>
		/// Gets or sets the over fill flag of the order.
		/// </summary>
		public bool OverFill
        {
            get{ return overFill; }
            set { overFill = value; }
        }

		internal bool PendingCancel
		{
			get{ return pendingCancel; }
			set 
			{ 
				// Runs only on an actual change of value, and captures Filled before the flag
				// flips.
				if (pendingCancel == value) return;
				filledOnPendingCancel = Filled;
				pendingCancel = value;
			}
		}

		/// <summary>
		/// Returns the provider the order was sent to. 
		/// </summary>
		public Provider Provider
		{
			get { return provider; }
			set { provider = value; }
		}

		internal OrderProxy Proxy
		{
			get{ return proxy; }
			set{ proxy = value; }
		}

		/// <summary>
		/// Queues this order for cancellation.
		/// </summary>
		public void QueueCancel()
		{
			if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.QueueCancel: order queued, since it's in state '" + OrderState + "': " + ToString());
			// Clears cancelled so that, once the queued cancel is processed, Cancel can send it
			// again. The order goes on the change queue as well as the cancel queue, and the
			// Contains checks keep each list free of duplicates.
			cancelled = false;
			lock (Connection.orders2Change) if (!Connection.orders2Change.Contains(this)) Connection.orders2Change.Add(this);
			lock (Connection.orders2Cancel) if (!Connection.orders2Cancel.Contains(this)) Connection.orders2Cancel.Add(this);
		}

		/// <summary>
		/// Marks this order to be modified.
		/// </summary>
		public void QueueChange()
		{
			if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.QueueChange: order queued, since it's in state '" + OrderState + "': " + ToString());
			// Adds the order to the change queue once; a second call while it is still queued adds
			// nothing.
			lock (Connection.orders2Change) if (!Connection.orders2Change.Contains(this)) Connection.orders2Change.Add(this);
		}
		

		/// <summary>
		/// Returns the order quantity.
		/// </summary>
		public int Quantity
		{
			get{ return quantity; }
			set
			{ 
				// Negative quantities throw here; zero is accepted, but SubmitNow rejects an order
				// whose quantity is 0.
				if (value < 0) throw new ArgumentException("Order quantity has to be greater/equal 0", "value");
				quantity = quantityNew = value;
			}
		}
		
		/// <summary>
		/// Same rules as the LimitPrice setter, but the value is stored without tick rounding.
		/// </summary>
		internal void SetLimitPrice(double value)
		{
			if (orderType != OrderType.Limit && orderType != OrderType.StopLimit) return;
			if (value == 0) limitPrice = limitPriceNew = 0;
			else limitPrice = limitPriceNew = value;
		}
		
		internal void SetStopPrice(double value)
		{
			// Accepts Stop and StopLimit orders, and submit-if-touched orders of type Market or
			// Limit; for any other order the call is ignored.
			if (orderType != OrderType.Stop && orderType != OrderType.StopLimit && !(SubmitIfTouched && (orderType == OrderType.Market || orderType == OrderType.Limit))) return;
			if (submitIfTouched)
			{
				// For a submit-if-touched order, the value becomes the trigger strategy's
				// TriggerPrice when that strategy exists; otherwise it is stored as the stop
				// price.
				SubmitIfTouched submitIfTouched = SubmitIfTouchedStrategy;
				if (submitIfTouched != null)
				{
					submitIfTouched.TriggerPrice = value;
					return;
				}
				stopPrice = stopPriceNew = value;
				return;
			}
			// Unlike the StopPrice setter, this method stores the value without tick rounding.
			if (value == 0) stopPrice = stopPriceNew = 0;
			else stopPrice = stopPriceNew = value;
		}

		/// <summary>
		/// Returns true if the order is a short-selling order. 
		/// </summary>
		public bool Short
		{
			get{ return OrderAction == OrderAction.Sell || OrderAction == OrderAction.SellShort; }
		}
		
		/// <summary>
		/// Returns the stop price.
		/// </summary>
		public double StopPrice
		{
			get
			{
				// For a submit-if-touched order with a trigger strategy, the strategy's
				// TriggerPrice is returned, so the stopPrice field can differ from this value.
				if (submitIfTouched)
				{
					SubmitIfTouched submitIfTouched = SubmitIfTouchedStrategy;

					if (submitIfTouched != null) return submitIfTouched.TriggerPrice;
				}
				return stopPrice;
			}
			set
			{
				// Same rules as SetStopPrice; only non-zero values for orders that are not
				// submit-if-touched are rounded to the tick size.
				if (orderType != OrderType.Stop && orderType != OrderType.StopLimit && !(SubmitIfTouched && (orderType == OrderType.Market || orderType == OrderType.Limit))) return;
				if (submitIfTouched)
				{
					SubmitIfTouched submitIfTouched = SubmitIfTouchedStrategy;
					if (submitIfTouched != null)
					{
						submitIfTouched.TriggerPrice = value;
						return;
					}
					stopPrice = stopPriceNew = value;
					return;
				}
				if (value == 0) stopPrice = stopPriceNew = 0;
				else stopPrice = stopPriceNew = instrument.MasterInstrument.Round2TickSize(value);
			}
		}

		/// <summary>
		/// Returns true if the stop price is triggered.
		/// </summary>
		public bool StopTriggered
		{
			get{ return stopTriggered; }
			set { stopTriggered = value; }
		}

		/// <summary>
		/// Tries to submit this order.
		/// </summary>
		public void Submit()
		{
			// Historical strategy orders are not submitted, and they keep their state; Cancel, by
			// contrast, marks such orders Cancelled.
			if (nsStrategy != null && nsStrategy.Historical) return;
			if (Connection == null) throw new ArgumentNullException( "Connection" );

			// The assertion flags a live account used under a simulation-only license, but
			// execution continues past it.
			Trace.Assert(License.LicenseType != LicenseType.SimulationOnly || account == null || account.Mode == Mode.Simulation, "Orders on live accounts can't be submitted using simulation-only licenses.");
			// The lock ensures each instrument type is logged to License once per process even
			// when several threads submit at the same time.
			lock (typeof(Order))
			{
				if (!tradeCurrencies && Instrument != null && Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)	{ License.Log("TradeCurrencies"); tradeCurrencies = true; }
                if (!tradeFutures && Instrument != null && Instrument.MasterInstrument.InstrumentType == InstrumentType.Future)		{ License.Log("TradeFutures"); tradeFutures = true; }
				if (!tradeOptions && Instrument != null && Instrument.MasterInstrument.InstrumentType == InstrumentType.Option)		{ License.Log("TradeOptions"); tradeOptions = true; }
				if (!tradeStocks && Instrument != null && Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)			{ License.Log("TradeStocks"); tradeStocks = true; }
			}

			// Runs SubmitNow synchronously through the synchronizing invoker.
			Globals.SynchronizeInvoke.Invoke(new System.Windows.Forms.MethodInvoker(SubmitNow), new object[] {});
		}
		
		/// <summary>
		/// Returns/Sets true if the order is prepared to initiate a new order when touching a certain price level.
		/// Use: StopPrice property to set the trigger level.
		/// </summary>
		public bool SubmitIfTouched
		{
			get{ return submitIfTouched; }
			set{ submitIfTouched = value; }
		}

		internal SubmitIfTouched SubmitIfTouchedStrategy
		{
			get 
			{
				// The strategy is looked up on every access: the first strategy found for this
				// order that is a SubmitIfTouched is returned, or null when there is none.
				Trace.Assert(Account != null);
				foreach (StrategyBase strategy in Account.Strategies.FindByOrder(this))
					if (strategy is SubmitIfTouched) return (SubmitIfTouched) strategy;

				return null;
			}
		}
		
		/// <summary>
		/// Checks run in order: connection Connected, state Initialized, instrument type supported
		/// by a live connection, Global Simulation Mode off for live accounts, quantity non-zero.
		/// The first check that fails raises an UnableToSubmitOrder event and stops.
		/// </summary>
		private void SubmitNow()
		{
			try
			{
			if (Connection.Status != ConnectionStatus.Connected)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToSubmitOrder, 
					"Order '" + OrderId + "' can't be submitted: connection is unavailable", 
					OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState.Rejected, Connection.Now));
				return;
			}

			// This rejection reports the order's current state rather than Rejected, so an order
			// already at the provider keeps its state.
			if (OrderState != OrderState.Initialized)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToSubmitOrder, 
					"Order '" + OrderId + "' can't be submitted: order status is " + OrderState + ".", 
					OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState, Connection.Now));
				return;
			}
			
			// Only live accounts are checked against the connection's InstrumentTypes; simulation
			// accepts any instrument type.
			if (Account != null && Account.Mode != Mode.Simulation && Account.Connection != null && Array.IndexOf(Account.Connection.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) < 0)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToSubmitOrder, 
					"Order '" + OrderId + "' can't be submitted, since the instrument type is not supported by that connection", 
					OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState.Rejected, Connection.Now));
				return;
			}

			if (Account.Mode != Mode.Simulation && SimOptions.Options.GlobalSimulationMode)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToSubmitOrder,
					"Live orders can't be submitted while in Global Simulation Mode is enabled. Please report this to support@platform.example.",
				    OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState.Rejected, Connection.Now));
				return;
			}

			if (Quantity == 0)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToSubmitOrder,
				    "Order '" + OrderId + "' can't be submitted: quantity is 0",
				    OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState.Rejected, Connection.Now));
				return;
			}

			#pragma warning disable 0162
			if (SuperDomeRoyaltiesExcess)
			{
				Connection.ProcessEventArgs(new OrderStatusEventArgs(this, ErrorCode.UnableToSubmitOrder, 
					"Order '" + OrderId + "' can't be submitted: You have insufficient TT credits on your NT account left to close open position(s).", 
					OrderId, LimitPrice, StopPrice, Quantity, AvgFillPrice, Filled, OrderState.Rejected, Connection.Now));
				return;
			}
			#pragma warning restore 0162
			
			if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.Submit: " + ToString());

			// With strict tracing on, the time of the first submit request per order is recorded.
			if (Globals.TraceSwitch.Strict)
            lock (account.Connection.trackOrderSubmit)
			{
				if (!account.Connection.trackOrderSubmit.Contains(this)) account.Connection.trackOrderSubmit.Add(this, DateTime.Now);
			}

			// Simulation accounts submit through the order's own simulator; all others go to the
			// connection's order handler.
			if (account.Mode == Mode.Simulation)
			{
				if (simulator == null) simulator = new Simulator(this);
				simulator.Submit();
			}
			else Connection.order.Submit(this);
			}	
			catch (Exception Submit) 
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.Order.SubmitNow: exception caught: " + Submit.Message, LogLevel.Error));
			}
		}

		private bool SuperDomeRoyaltiesExcess
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// A boolean value specifying if the user was already warned concerning TT credits being exceeded.
		/// </summary>
		public static bool SuperDomeRoyaltiesWarned
		{
			get
			{
				// Once loaded, the value is read without locking. The first load takes the lock
				// and checks again, so the configuration is read only once.
				if (superDomeRoyaltiesWarned != -1) return superDomeRoyaltiesWarned == 1;
				lock (typeof(Order))
				{
					if (superDomeRoyaltiesWarned == -1)
					{
						try { superDomeRoyaltiesWarned = (bool) new ConfigDeserializer(new string[] {"Options", "SuperDomeRoyaltiesWarned"}, typeof(bool)).Deserialize() ? 1 : 0; }
						catch
						{
							// When the option cannot be read, it defaults to false and that
							// default is written back to the configuration.
							superDomeRoyaltiesWarned = 0;
							new ConfigSerializer(new string[] {"Options", "SuperDomeRoyaltiesWarned"}, superDomeRoyaltiesWarned == 1).Serialize();
						}
					}
					return superDomeRoyaltiesWarned == 1;
				}
			}
			// The setter stores 1 or 0, which also counts as loaded, so the configuration is never
			// read afterwards.
			set { superDomeRoyaltiesWarned = value ? 1 : 0; }
		}

		/// <summary>
		/// A number value specifying the TT credit threshold to trigger a warning. Default value is 5.
		/// </summary>
		public static double SuperDomeRoyaltiesWarning
		{
			get
			{
				lock (typeof(Globals))
				{
					// -1 means "not loaded"; if the option cannot be read, 5 is used and written
					// back to the configuration.
					if (superDomeRoyaltiesWarning == -1)
					{
						try	{ superDomeRoyaltiesWarning = (double) new ConfigDeserializer(new string[] {"Options", "SuperDomeRoyaltiesWarning"}, typeof(double)).Deserialize(); }
						catch
						{
							superDomeRoyaltiesWarning = 5;
							new ConfigSerializer(new string[] {"Options", "SuperDomeRoyaltiesWarning"}, superDomeRoyaltiesWarning).Serialize();
						}
					}
					return superDomeRoyaltiesWarning;
				}
			}
			set{ superDomeRoyaltiesWarning = value; }
		}

		/// <summary>
		/// Returns true if the order is in one of the terminated states: cancelled, rejected or filled.
		/// </summary>
		public bool TerminatedState
		{
			// Everything outside the eight live states listed here counts as terminated.
			get{ return OrderState != OrderState.Unknown && OrderState != OrderState.Initialized && OrderState != OrderState.Accepted && OrderState != OrderState.PartFilled && OrderState != OrderState.PendingChange && OrderState != OrderState.PendingSubmit && OrderState != OrderState.Working && OrderState != OrderState.PendingCancel; }
		}

		/// <summary>
		/// Returns the time of the actual order state.
		/// </summary>
		public DateTime Time
		{
			get{ return time; }
			set{ time = value; }
		}

		/// <summary>
		/// Returns the order's time in force.
		/// </summary>
		public TimeInForce TimeInForce
		{
			get{ return timeInForce; }
			set{ timeInForce = value; }
		}
		
		/// <summary>
		/// Returns the order's token.
		/// </summary>
		public string Token
		{
			// Created by both constructors as a 32-digit hex GUID, and also settable through the
			// indexer.
			get{ return token; }
			set{ token = value; }
		}
		
		/// <summary>
		/// Returns a string representation of this Order.
		/// </summary>
		public override string ToString()
		{
			// Built from the fields directly, so for a submit-if-touched order the stop price
			// shown is the stored field, not the trigger price that StopPrice returns.
			return "Order='" + orderId + "/" + (Account != null ? Account.Name : "(null)") + "' Name='" + name + "' State=" + orderState + " Instrument='" + (instrument == null ? "null" : instrument.FullName) + "' Action=" + orderAction + " Limit price=" + limitPrice + " Stop price=" + stopPrice + " Quantity=" + VeltaLia.Gui.Globals.FormatQuantity(quantity, false) + " Strategy='" + (nsStrategy != null ? nsStrategy.Name : "(null)") + "' Type=" + orderType + " Tif=" + timeInForce + " Oco='" + oco + "' Filled=" + filled + " Fill price=" + avgFillPrice + " Token='" + token + "' Gtd='" + gtd + "'";
		}
		#endregion
		#region Methods
		/// <summary>
		/// Applies one status event. It appends the event to History, then updates fill data,
		/// quantity, prices and state under a lock on the order, unless the event is judged to
		/// describe the values from before a pending change.
		/// </summary>
		internal void Update(OrderStatusEventArgs eventArgs)
		{
		    if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.Update1: oldid='" + orderId + "' " + eventArgs.ToString());

			// Only the first Initialized event enters History; later Initialized events are not
			// recorded, but they are still applied to the fields.
			if (eventArgs.OrderState != OrderState.Initialized || History.Count == 0) lock (History) History.Add(eventArgs);

			lock (this)
			{

			// Once HandleOcoOrdersNow has computed maxQuantitySeen, it is kept current with every
			// error-free Unknown or Working event.
			if (maxQuantitySeen >= 0 && eventArgs.Error == ErrorCode.NoError)
			if (eventArgs.OrderState == OrderState.Unknown || eventArgs.OrderState == OrderState.Working) maxQuantitySeen = Math.Max(maxQuantitySeen, eventArgs.Quantity);
			
			bool overwrite = true;
			// While the order is PendingChange, a Working or Unknown event is compared with the
			// latest error-free PendingChange event in History. The event just appended is Working
			// or Unknown, so the backward search skips it.
			if (eventArgs.Error == ErrorCode.NoError && OrderState == OrderState.PendingChange)
				if (eventArgs.OrderState == OrderState.Unknown || eventArgs.OrderState == OrderState.Working)
				{
					OrderStatusEventArgs lastChangeEvent = null;
					for (int i = History.Count - 1; i >= 0; i--)
					{
						OrderStatusEventArgs loopEventArgs = (OrderStatusEventArgs) History[i];
						if (loopEventArgs.Error == ErrorCode.NoError && loopEventArgs.OrderState == OrderState.PendingChange)
						{
							lastChangeEvent = loopEventArgs;
							break;
						}
					}
					
					if (lastChangeEvent != null)
					{
						// Any mismatch in quantity, or in a relevant price by half a tick or more,
						// marks the event as describing the pre-change order. Example: tick 0.25,
						// requested limit 100.50, event limit 100.25: the difference 0.25 is at
						// least 0.125, so overwrite is false and the order stays PendingChange.
						overwrite = eventArgs.Quantity == lastChangeEvent.Quantity;
						if (OrderType == OrderType.Limit || OrderType == OrderType.StopLimit) overwrite = overwrite && Math.Abs(eventArgs.LimitPrice - lastChangeEvent.LimitPrice) < Instrument.MasterInstrument.TickSize / 2;
						if (OrderType == OrderType.Stop || OrderType == OrderType.StopLimit) overwrite = overwrite && Math.Abs(eventArgs.StopPrice - lastChangeEvent.StopPrice) < Instrument.MasterInstrument.TickSize / 2;
					}
				}
			
			// Fill data, order id and time are taken from events without error and from the three
			// listed error codes; events with any other error leave them untouched.
			if (eventArgs.Error == ErrorCode.NoError || eventArgs.Error == ErrorCode.UnableToChangeOrder || eventArgs.Error == ErrorCode.UnableToCancelOrder || eventArgs.Error == ErrorCode.OrderRejected)
			{
				avgFillPrice			= eventArgs.AvgFillPrice;
				filled					= eventArgs.Filled;
				orderId					= eventArgs.OrderId;
				time					= eventArgs.Time;
				if (overwrite)
				{
					quantity			= eventArgs.Quantity;
					
					// Prices are copied only when the event carries a positive value for a type
					// that uses them, so a 0 in the event keeps the old price; limitPriceNew and
					// stopPriceNew are not updated here.
					if (orderType		== OrderType.Limit || orderType == OrderType.StopLimit) { if (eventArgs.LimitPrice > 0) limitPrice = eventArgs.LimitPrice; }
					if (orderType		== OrderType.Stop || orderType == OrderType.StopLimit) { if (eventArgs.StopPrice > 0) stopPrice = eventArgs.StopPrice; }
				}
			}
			
			// The state stays unchanged when the event is judged stale, which keeps the order in
			// PendingChange until a matching event arrives.
			if (overwrite)  orderState		= eventArgs.OrderState;	
			else if (Globals.TraceSwitch.Order) Trace.WriteLine("(" + Connection.Name + ") Cbi.Order.Update2: don't overwrite");
			}
		}
		
		/// <summary>
		/// Available for the advanced user, represents the xml based property data for the order.
		/// </summary>
		public XmlDocument UserData
		{
			get{ return userData; }
			set
			{ 
				userData = value;
				// Assigning a document also ensures userDataImpl is non-null, since the internal
				// constructor leaves it null.
				if (userData != null && userDataImpl == null) userDataImpl = new byte[0];
			}
		}
		
		/// <summary>
		/// Available for the advanced user, represents some direct access object link of the order.
		/// </summary>
		public object UserLink
		{
			get{ return userLink; }
			set{ userLink = value; }
		}
		#endregion

		#region IObjectNotification members
		/// <summary>
		///  index property
		/// </summary>
		public object this[string memberName]
		{
            // Member names match the stored column names, and an unknown name throws. Enum members
            // are read as int; on write, the value is cast straight to the enum.
            set
            {
                switch (memberName)
                {
                    case "Account": account = (Account) value; break;
                    // Writes the id into whichever Account object is currently held, which for a
                    // new order is the constructor's placeholder.
                    case "accountId": account.id = (string)value; break;
                    case "AvgFillPrice": avgFillPrice = (double) value; break;
					case "Filled":					filled						= (int) value;				break;
					case "History":					history						= (Wilson.ORMapper.ObjectList) value;		break;
					case "Instrument": instrument = (Instrument) value; break;
					// Writes the id into whichever Instrument object is currently held, which for
					// a new order is the constructor's placeholder.
					case "instrumentId": instrument.id = (string) value; break;
					case "Gtd": gtd = (DateTime) value; break; 
					case "Name": name = (string)value; break;
					// Price and quantity writes also set the *New twins, unlike Update, which
					// changes only the main fields.
					case "LimitPrice":				limitPrice				= limitPriceNew			= (double) value; break;
					case "Oco":						oco						= (string) value;			break; 
					case "OrderId":					orderId						= (string) value;			break; 
					case "OrderType":				orderType					= (OrderType) value;		break; 
					case "OrderState":				orderState					= (OrderState) value;		break; 
					case "userDataImpl":			userDataImpl				= (byte[]) value;			break; 
					case "OrderAction":				orderAction					= (OrderAction) value;		break;
					case "Provider":				provider					= (Provider) value;			break;
					case "SubmitIfTouched":			submitIfTouched				= (bool) value;				break; 
					case "StopPrice":				stopPrice				= stopPriceNew			= (double) value; break;
					case "Quantity":				quantity				= quantityNew			= (int) value; break;
					case "Time":					time					= (DateTime) value;			break;
					case "TimeInForce":				timeInForce				= (TimeInForce) value;		break; 
					case "Token":					token					= (string) value;			break; 
					default: throw new Exception("Cbi.Order: Invalid Member '" + memberName + "'");
				}
			}
			get
			{
				switch (memberName)
				{
					case "Account":					return account; 
					case "accountId":				return account.id; 
					case "AvgFillPrice":			return avgFillPrice; 
					case "Instrument":				return instrument;
					case "instrumentId":			return instrument.Id; 
					case "Filled":					return filled; 
					case "Gtd":						return gtd; 
					case "History":					return history; 
					case "Name":					return name;
					case "LimitPrice":				return limitPrice; 
					case "Oco":						return oco; 
					case "OrderId":					return orderId; 
					case "OrderType":				return (int) orderType; 
					case "OrderState":				return (int) orderState; 
					case "userDataImpl":			return userDataImpl; 
					case "OrderAction":				return (int) orderAction;
					case "Provider":				return (int) provider;
					case "SubmitIfTouched":			return submitIfTouched; 
					case "Quantity":				return quantity; 
					case "StopPrice":				return stopPrice; 
					case "Time":					return time; 
					case "TimeInForce":				return (int) timeInForce;
					case "Token":					return token;
					default: throw new Exception("Cbi.Order: Invalid Member '" + memberName + "'");
				}
			}
		}
		/// <summary>
		/// Called after an Order object was created.
		/// </summary>
		public void OnCreated( Wilson.ORMapper.Transaction transaction )
		{
			// Marks the order as stored so that other code can tell it apart from one never saved.
			persisted = true;
		}

		/// <summary>
		/// Called prior an Order object creation.
		/// </summary>
		public void OnCreating( Wilson.ORMapper.Transaction transaction )
		{
			// UnicodeEncoding is UTF-16 little-endian, and GetBytes writes no byte-order mark;
			// OnMaterialized decodes the bytes with the same encoding.
			if (UserData != null) userDataImpl = new System.Text.UnicodeEncoding().GetBytes(userData.OuterXml);
		}

		/// <summary>
		/// Called after an Order object was deleted.
		/// </summary>
		public void OnDeleted( Wilson.ORMapper.Transaction transaction )
		{
		}

		/// <summary>
		/// Called prior an Order object deletion.
		/// </summary>
		public void OnDeleting( Wilson.ORMapper.Transaction transaction )
		{
		}

		/// <summary>
		/// Called after an Order object was materialized.
		/// </summary>
		public void OnMaterialized( System.Data.IDataRecord dataRecord )
		{
			// A loaded order counts as persisted, just like a freshly created one.
			persisted = true;
			// XmlDocument.Load replaces the current document, including the root created by the
			// public constructor. If no bytes were stored, or UserData is null, the existing
			// document is kept and an error is logged.
			if (userDataImpl.Length > 0 && UserData != null)
			{
				// If parsing fails, the error is logged and UserData keeps the content it had
				// before the load.
				try { userData.Load(new XmlTextReader(new System.IO.StringReader(new	System.Text.UnicodeEncoding().GetString(userDataImpl)))); }
				catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Order " + Token + ": unable to deserialize user data: " + e.Message, LogLevel.Error)); }
			}
			else LogEventArgs.ProcessEventArgs(new LogEventArgs("Order " + Token + ": no user data", LogLevel.Error));
		}

		/// <summary>
		/// Called when an error occurred during Order object persistence.
		/// </summary>
		public void OnPersistError( Wilson.ORMapper.Transaction transaction, Exception exception )
		{
		}

		/// <summary>
		/// Called after an Order object was updated.
		/// </summary>
		public void OnUpdated( Wilson.ORMapper.Transaction transaction )
		{
		}

		/// <summary>
		/// Called prior an Order object update.
		/// </summary>
		public void OnUpdating( Wilson.ORMapper.Transaction transaction )
		{
			// The serialized bytes are refreshed before each update, so edits made to UserData
			// since loading are saved as well.
			if (UserData != null) userDataImpl = new System.Text.UnicodeEncoding().GetBytes(userData.OuterXml);
		}
		#endregion
	}
}
