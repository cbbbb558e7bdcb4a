/*
 * Connects the trading platform to the broker's SOAP service and keeps the platform's account,
 * orders, positions and executions in step with it. Connect starts a chain of asynchronous calls:
 * login, then the rates-server key, which opens the RateHandler stream and marks the connection
 * Connected, then the account list, whose reply runs UpdateAll. Each reply arrives on a pool
 * thread through a Logged callback and becomes platform events via connection.ProcessEventArgs.
 * Market orders go out one at a time through a pending counter and queue; limit and stop orders
 * are placed directly.
 */
#region Using declarations
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Adapter;
using VeltaLia.Gain.com.efxnow.api;
#endregion

namespace VeltaLia.Gain
{
	/// <summary>
	/// Each call creates a new adapter bound to the given connection.
	/// </summary>
	[Serializable]
	public class Loader : ILoader
	{
		public IAdapter Create(Connection connection)
		{
			return new GainAdapter(connection);
		}
	}
}

namespace VeltaLia.Gain
{
    /// <summary>
    /// An interface adapter to the Gain FX service API.
    /// </summary>
    public class GainAdapter : IAdapter, IMarketData, VeltaLia.Adapter.IOrder, IOrderChange, IBars
    {
		#region Variables
		
		private const bool		TEST_MODE = false;
		private Currency		accountCurrency;
		/// <summary>
		/// Units per broker lot, taken from the options in Connect. Quantities sent are divided by
		/// it, and amounts read back are multiplied by it.
		/// </summary>
		private int				accountLotSize;
        /// <summary>
        /// Customer code from the last account row. It stays null until OnAccountList runs, and
        /// OnDealList ignores deals until then.
        /// </summary>
        private string          accountName;
        private Connection		connection;
        private ConnectionConfig connectionConfig;
        /// <summary>
        /// Serializes SetConnectionStatus, so the check of the current status and the raising of
        /// the new one happen as one step.
        /// </summary>
        private object			connectionStatusLock = new object();
        private bool			finished = false;
        private string          gainBrand;
		private GainOptions		gainOptions;
        private string          gainPwd;
        /// <summary>
        /// Created in Connect. Connect must run before any order, lookup or refresh call, since
        /// they all use this client.
        /// </summary>
        private Service gainService = null;
		private string          gainUser;

        private object          marketOrdersPendingLock = new object();
        /// <summary>
        /// Count of market orders sent and not yet answered. MarketOrdersEntry and MarketOrdersExit
        /// keep it at 0 or 1.
        /// </summary>
        private int             marketOrdersPending = 0;

		private int				maxTradeLots;
        private bool            maxTradeLotsWarned;

        /// <summary>
        /// Market orders that wait for the pending slot; Cancel also removes PendingSubmit orders
        /// from it.
        /// </summary>
        Queue orders2Submit = new Queue();
        /// <summary>
        /// Guards orders2Submit and orderId2OrderRef. Where both locks are held,
        /// marketOrdersPendingLock is taken first.
        /// </summary>
        private     object          orders2SubmitLock = new object();
        private     object          orders2SubmitMaybeLock = new object();

        /// <summary>
        /// OnPlaceSingleOrder and OnOrderList fill it, and Cancel, Change, Remap and OnDealList
        /// read it.
        /// </summary>
        private     Hashtable orderId2OrderRef = new Hashtable(); // orderId -> brokerOrderRef
        private     Hashtable dealRef2Order = new Hashtable(); // broker deal reference of a market order -> Order
        /// <summary>
        /// Deal references already raised as executions, so a deal that shows up in later lists is
        /// raised once. OnDealList also locks on it.
        /// </summary>
        private     Hashtable dealsSeen = new Hashtable();
        /// <summary>
        /// Key returned by the rates server. Null or empty means the login was refused.
        /// </summary>
        private string          rateAuth;
        /// <summary>
        /// Created in OnGetRatesServerAuth and released by Cleanup; Subscribe needs it to be set.
        /// </summary>
        private RateHandler     rateHandler = null;
        Bars                    requestedBars = null;

        private bool            doingUpdate = false;
        private object          doingUpdateLock = new object();
        private bool            updateNeeded = false;
        private object          updateNeededLock = new object();

        /// <summary>
        /// Each callback is wrapped once in the constructor, and every call reuses the same
        /// delegate.
        /// </summary>
        private AsyncCallback   cancelOrderByOrderIdCallback;
        private AsyncCallback   dealRequestAtBestCallback;
        private AsyncCallback   getRatesServerAuthCallback;
        private AsyncCallback   historicRatesCallback;
        private AsyncCallback   modifySingleOrderCallback;
        private AsyncCallback   placeSingleOrderCallback;
		#endregion

		#region Public Properties
		
		internal Connection Connection
		{
			get { return connection; }
		}
		#endregion
		
		#region Public Methods  ----------------------
		/// <summary>
		/// An order still waiting in the local queue is only removed from it. Any other order is
		/// cancelled at the broker using the reference stored under its OrderId. An unknown id sends
		/// an empty reference string.
		/// </summary>
		public void Cancel(VeltaLia.Cbi.Order order)
		{
            Trace.WriteLine("Cancel: " + order.Name);	
			lock (orders2SubmitLock)
			{
                if (order.OrderState == OrderState.PendingSubmit) 
				{
					// The count is taken once so each entry is dequeued exactly once. Every entry
					// with the same OrderId is removed and the rest keep their order.
					int count = orders2Submit.Count;
					for (int i = 0; i < count; i++)
					{
						VeltaLia.Cbi.Order queueOrder = (VeltaLia.Cbi.Order) orders2Submit.Dequeue();
						if (order.OrderId != queueOrder.OrderId)
							orders2Submit.Enqueue(queueOrder);
					}
				}
				else
				{
					// The Order travels as the async state, so OnCancelOrderByOrderId reports on
					// that order. The call only starts the request, so the lock is not held while
					// the reply is awaited.
					gainService.cancelOrderByOrderIdAsync(
                        Convert.ToString(orderId2OrderRef[order.OrderId]),
                        "y",
                        false, /* isAccountComplete */ 
                        1,    /* accountReference    */
                        0,    /* successfulCount    */
                        30000 /* timeoutMs */,
                        cancelOrderByOrderIdCallback, order
                    );
				}
			}
		}

        /// <summary>
        /// Re-sends the order's current quantity and rate under the broker reference stored for its
        /// OrderId. Only Working orders are sent; other orders go to ChangeOrderError, and no state
        /// change is raised.
        /// </summary>
        public void Change(VeltaLia.Cbi.Order order)
        {   // No such function exists, so simulate
            if (order.OrderState != OrderState.Working) 
            {
                // Rollback 0 only traces the message.
                ChangeOrderError(order, "Order is not working: " + order.Name, 0, order.OrderState);
            }
            else
            {   try
                {
                    Trace.WriteLine("Change: " + order.Name);
                    GainOrder gainOrder = CreateGainOrder( order );

                    // Quantity goes in platform units, together with accountLotSize; limit and
                    // trigger price are -1, as the inline comments mark.
                    gainService.modifySingleOrderAsync(
                        Convert.ToString(orderId2OrderRef[ order.OrderId]), /* orderConfirmation*/
                        gainOrder.CurrencyPair,
                        Convert.ToString( gainOrder.Quantity),
                        gainOrder.Rate, /* orderRate */
                        "",
                        -1, /* don't change */ /* limit price*/
                        -1, /* don't change */ /* trigger price*/
                        gainService.Url,
						0, /* applyNettingMethod */
                        false, /*isAccountComplete*/
                        gainService.Url,
                        accountLotSize,
                        30000, /* timeoutMs */
						modifySingleOrderCallback, gainOrder.Order);
                }
                catch (Exception)
                {
                    // Any error while the order is built or the request is started is replaced by
                    // an exception naming the OrderId; the inner exception is not attached.
                    throw new Exception("Error when trying to change order "   + order.OrderId);
                }
            }
        }


        /// <summary>
        /// Traces the message and checks the rollback level: 0 and 1 do nothing further, and any
        /// other value throws.
        /// </summary>
        private void ChangeOrderError(VeltaLia.Cbi.Order order, string errorMsg, int rollback, OrderState newState)
        {
            Trace.WriteLine(GetType().Name + " Error:  " +  errorMsg);

            switch (rollback)
            {
                case 0: // no rollback
                    break;
                case 1: // partial rollback, only quantity is rolledback
                    break;
                default:
                    throw new Exception("Unknown rollback level");
            } 
        }
		
		/// <summary>
		/// Disconnects and releases the rate stream; a second call finds rateHandler null and does
		/// nothing.
		/// </summary>
		private void Cleanup()
		{
			if (rateHandler != null) 
				{
					rateHandler.Disconnect();
					rateHandler = null;
				}
		}

		public void Connect()
		{
			// Does nothing without a connection. Login is asynchronous: the status shows Connecting
			// until the rates server's key has opened the rate stream (OnGetRatesServerAuth).
			if (connection == null)
				return;
			Trace.WriteLine("Connect");

            // The cast requires the connection's options to be GainOptions; any other type throws
            // InvalidCastException.
            gainOptions = (VeltaLia.Cbi.GainOptions) connection.Options;
			gainUser = gainOptions.User;
            gainPwd = gainOptions.Password;
            gainBrand = gainOptions.BrandCode;
            accountLotSize = gainOptions.LotSize;
			// Picks the per-mode settings: Live maps to LIVE and any other mode to DEMO.
			connectionConfig = ConnectionConfig.Get( gainOptions.Mode);
			// Keep-alive off: each SOAP request asks for its HTTP connection to be closed
			// afterwards.
			gainService = new VeltaLia.Gain.GainConnection(connectionConfig.Url, false);

			// Tells the platform what this connection supports. The order types and time in force
			// values listed are the ones GainOrder and Util can convert.
			connection.Features = new Feature[] { Feature.MarketData, Feature.Order, Feature.OrderChange };
			connection.AccountItems = new AccountItem[] { AccountItem.CashValue, AccountItem.NetLiquidation };
			connection.Actions = new OrderAction[] { OrderAction.Buy, OrderAction.Sell };
			connection.InstrumentTypes = new InstrumentType[] { InstrumentType.Currency };
			connection.MarketDataTypes = new MarketDataType[] { MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last };
			connection.MarketPositions = new MarketPosition[] { MarketPosition.Long, MarketPosition.Short };
			connection.OrderStates = new OrderState[] { OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingCancel, OrderState.PendingChange, OrderState.PendingSubmit, OrderState.Rejected, OrderState.Working };
			connection.OrderTypes = new OrderType[] { OrderType.Market, OrderType.Limit, OrderType.Stop };
			connection.TimeInForces = new TimeInForce[] { TimeInForce.Day, TimeInForce.Gtc };
            // A new cookie container for each Connect, so cookies the service sets at login are
            // sent with the later calls of this client.
            gainService.CookieContainer = new CookieContainer();

            gainService.loginAsync( gainUser, gainPwd,
                /* applicationReference */ -1, /*clientInfo*/ null,
                false, 30000, Logged(OnLogin), null
            );
            SetConnectionStatus(ErrorCode.NoError, "Requesting login to Gain", ConnectionStatus.Connecting);
		}
		
        private GainOrder CreateGainOrder(VeltaLia.Cbi.Order order)
        {
			return new GainOrder(order, accountLotSize);
       }
        
		/// <summary>
		/// Only the rate stream is closed. The order maps and dealsSeen are kept, while the next
		/// Connect builds a new service client.
		/// </summary>
		public void Disconnect()
		{
			if (connection == null || connection.Status == ConnectionStatus.Disconnected)
				return;
			Cleanup();
			Trace.WriteLine("Disconnect");
			SetConnectionStatus(ErrorCode.NoError, "", ConnectionStatus.Disconnected);
			return;
		}

		/// <summary>
		/// Constructor of the GainAdapter
		/// </summary>
		internal GainAdapter(Connection connection)
		{
			this.connection = connection;
			cancelOrderByOrderIdCallback = Logged(OnCancelOrderByOrderId);
			dealRequestAtBestCallback = Logged(OnDealRequestAtBest);
			getRatesServerAuthCallback = Logged(OnGetRatesServerAuth);
			historicRatesCallback = Logged(OnHistoricRates);
			modifySingleOrderCallback = Logged(OnModifySingleOrder);
			placeSingleOrderCallback = Logged(OnPlaceSingleOrder);
		}
		
		/// <summary>
		/// Returns null on both paths. The account arrives through OnAccountList, which raises it
		/// and starts UpdateAll; only a failure to start the call is caught here.
		/// </summary>
		private Account GetAccount()
		{
			try
			{
                    gainService.accountListAsync(
                        gainService.Url,
                        false, // IsAcountComplete
                        gainService.Url,  // requestSource,
                        30000, // timeoutMs
				        Logged(OnAccountList), null
                    );
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.Message);
                return null;
			}
            return null;
        }

        /// <summary>
        /// Refreshes orders and then deals; their replies may arrive in either order.
        /// </summary>
        private void InitializeAccount()
        {
            UpdateOrders();
            UpdateExecutions(); 
        }

        /// <summary>
        /// Starts a symbol lookup with no callback, so its reply is not read.
        /// </summary>
        public void InstrumentLookup(Instrument instrumentTemplate)
        {
            gainService.symbolDetailsAsync(
                instrumentTemplate.FullName, gainService.Url, false,
                gainService.Url, -1 /*applicationReference*/, 30000 /* timeoutMs*/, 
                null, null
            );
        }
		
        /// <summary>
        /// Only one market order may be pending at a time.
        /// </summary>  
		private bool MarketOrdersEntry( VeltaLia.Cbi.Order order ) 
		{
			// The counter acts as a one-slot gate. While one market order is pending, a second one
			// waits in the queue and gets false, so Submit does not send it; MarketOrdersExit does.
			lock (marketOrdersPendingLock)
			{
                // With one order pending, the test fails: the order is queued and false is
                // returned, so the caller does not send it.
                if (marketOrdersPending < 1 )
				{
					marketOrdersPending++;
				}
				else 
				{
					lock (orders2SubmitLock)
						orders2Submit.Enqueue(order);
					return false;
				}
			}
            return true;
		}

		private void MarketOrdersExit() 
		{
			// Each successful entry must be matched by exactly one exit, made in
			// OnDealRequestAtBest. An exit with nothing pending throws. The next queued market
			// order takes the freed slot and is sent.
			VeltaLia.Cbi.Order next = null;
			lock (marketOrdersPendingLock)
			{
				if (marketOrdersPending > 0) 
				{
					marketOrdersPending--;
				} 
				else
					throw new Exception("500 ");
				// Still under marketOrdersPendingLock, so Submit cannot take the freed slot
				// between the decrement and the dequeue: the count goes from 1 to 0 and back to 1.
				lock (orders2SubmitLock)
					if (orders2Submit.Count > 0)
					{
						next = (VeltaLia.Cbi.Order) orders2Submit.Dequeue();
						marketOrdersPending++;
					}
			}
			// Sent after both locks are released.
			if (next != null)
				SubmitMarketOrder(next);
		}

		public void Request(Bars bars)
		{
        }

		/// <summary>
		/// Raises an event only when the status changes; with a connection, a repeated status is
		/// neither traced nor raised.
		/// </summary>
		internal void SetConnectionStatus(ErrorCode errorCode, string errorMsg, ConnectionStatus connectionStatus)
		{
			lock (connectionStatusLock)
			{
                if (connection == null || connection.Status != connectionStatus)
				{
                    if (connection != null)
						connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, errorCode, errorMsg, connectionStatus, connectionStatus));
					Trace.WriteLine(errorMsg);
					
					// On a broken connection that does not lead to Disconnected, it logs in again and
					// requests a full refresh while still holding the lock.
					if (errorCode == ErrorCode.ServerConnectionIsBroken
						&& connectionStatus != ConnectionStatus.Disconnected)
					{
						// This login passes no callback, so its reply is not read, and UpdateAll
						// starts right away without waiting for it.
						gainService.loginAsync( gainUser, gainPwd,
													// applicationReference
													-1,
													null,
													false,
													// timeoutMs = 30,000
													30000,
													null,
													null);
						UpdateAll();
					}
				}
			}
		}

        private void SetupAccountFeatures()
        {
            // Starts the request with no callback, so its reply is not read.
            gainService.accountFeaturesAsync(gainService.Url, false, gainService.Url, 30000, null, null);
        }

        /// <summary>
        /// Market orders pass through the one-at-a-time gate; limit and stop orders are sent at
        /// once. Types GainOrder cannot convert throw while it is built.
        /// </summary>
        public void Submit(VeltaLia.Cbi.Order order)
        {
            Trace.WriteLine("Submit: " + order.Name);
            if (order.OrderType == OrderType.Market)
            {
                if (MarketOrdersEntry(order))
                    SubmitMarketOrder(order);
            }
            else
                SubmitLimitOrStopOrder(order);
        }

        private void UpdateAccount()
        {
            // OnAccountInformation turns each margin row into cash and net liquidation values.
            gainService.accountInformationAsync(gainService.Url, false, gainService.Url, 30000, Logged(OnAccountInformation), null);
        }

		private void SubmitLimitOrStopOrder(VeltaLia.Cbi.Order order)
		{
            // wantsWhen and triggerCondition are the same for every order. Rate from GainOrder is
            // the limit price for limits and the stop price for stops, and Amount is in lots.
            string wantsWhen = "time";
            string triggerCondition = "crossing"; 
            GainOrder gainOrder = CreateGainOrder(order);
            
            // The order's OrderId is passed as the async state for the completion callback.
            gainService.placeSingleOrderAsync(wantsWhen,  gainOrder.OrderBasis,  gainOrder.BuySell,  gainOrder.Amount,  gainOrder.CurrencyPair,   
                "",  gainOrder.Rate, gainOrder.StopPrice, gainOrder.LimitPrice, "stoploss",
                triggerCondition, gainService.Url, gainService.Url, gainOrder.Expiry, gainOrder.BuySell,
                Convert.ToString(accountLotSize),
                30000 /* timeoutMs*/,
                placeSingleOrderCallback, order.OrderId
                );
        }
		
		/// <summary>
		/// The Order is the async state, so OnDealRequestAtBest can report on it and free the
		/// pending slot. The timeout is 45000 ms, against the 30000 ms used by the other calls.
		/// </summary>
		private void SubmitMarketOrder(VeltaLia.Cbi.Order order)
		{  	
            GainOrder gainOrder = CreateGainOrder(order);
            gainService.dealRequestAtBestAsync(
                gainOrder.CurrencyPair,  Convert.ToString(gainOrder.Quantity),   gainOrder.BuySell,
                gainService.Url,
                Convert.ToString(accountLotSize), "", "", 0,
                gainService.Url,  
                gainOrder.Expiry, /*timeInForce*/
                "0", "150" /*timeInForceDuration*/,
                false /* isAccountComplete*/,
                gainService.Url, 
                -1,
                45000, dealRequestAtBestCallback, gainOrder.Order
            );
		}

		public void Subscribe(MarketData marketData)
		{
			Trace.WriteLine("Subscribing to " + marketData.Instrument.FullName);

            // Requires rateHandler, which exists only once the rates key was accepted. Each call
            // adds the symbol and then calls Connect on the handler again.
            rateHandler.addSymbol(marketData.Instrument);
            rateHandler.Connect();
		}

        private void UpdateAll()
        {
            // Four separate requests; their replies can arrive in any order and on different
            // threads.
            UpdateAccount();
            UpdateOrders();
            UpdatePositions();
            UpdateExecutions();
        }

        private void UpdateOrders()
        {
            // OnOrderList adopts working broker orders that the adapter does not yet know.
            gainService.orderListAsync(gainUser, gainPwd, false /*isAccountComplete*/, gainService.Url, 0, -1,
                -1, 30000, Logged(OnOrderList), null );
        }

        private void UpdateExecutions()
        {
            // OnDealList turns each deal not seen before into an execution.
            gainService.dealListAsync(gainService.Url, 
             0,
             0,
			 false, -1, gainService.Url,
			 30000, // 30 secs timeout
			 Logged(OnDealList), null);
        }

        private void UpdateExecutionsForOrder(VeltaLia.Cbi.Order order)
        {
        }

        /// <summary>
        /// A deal becomes an execution of its order (of the account when it has none); the order is
        /// filled by it.
        /// </summary>
        private void UpdateExecutionFromDealRow(DataRow dealRow, VeltaLia.Cbi.Order updateOrder)
        {
            Account account = updateOrder != null ? updateOrder.Account : connection.Accounts.FindByName(accountName);
            Instrument instrument = updateOrder != null ? updateOrder.Instrument : Util.FindInstrumentByGainSymbol((string) dealRow["Pair"]);
            // A row whose account or instrument can't be resolved raises nothing and is not
            // retried, since OnDealList has already marked it seen.
            if (account == null || instrument == null)
                return;
            string dealRef = (string) dealRow["DealReference"];
            // Amount is in lots: 3 lots with a lot size of 10000 gives 30000.
            int quantity = Convert.ToInt32(dealRow["Amount"], CultureInfo.InvariantCulture) * accountLotSize;
            double price = Convert.ToDouble(dealRow["Rate"], CultureInfo.InvariantCulture);
            connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, dealRef, account, instrument,
                Exchange.Default, connection.Now, Util.ConvertBuySellToMarketPosition((string) dealRow["BuySell"]), updateOrder != null ? updateOrder.OrderId : dealRef, quantity, price, false));
            // The state comes from this deal alone. For an order of 30000 and a deal of 20000 it
            // is PartFilled, and the filled quantity passed is this deal's 20000.
            if (updateOrder != null)
                connection.ProcessEventArgs(new OrderStatusEventArgs(updateOrder, ErrorCode.NoError, string.Empty, updateOrder.OrderId, updateOrder.LimitPrice, updateOrder.StopPrice,
                    updateOrder.Quantity, price, quantity, quantity >= updateOrder.Quantity ? OrderState.Filled : OrderState.PartFilled, connection.Now));
        }

        private void UpdatePositions()
        {
            // OnPositionList inserts, updates or removes the account's positions from the reply.
            gainService.positionListAsync(gainService.Url, false, gainService.Url, 30000, Logged(OnPositionList), null);
        }

        /// <summary>
        /// Moves the stored broker reference from the old order's id to the new one's; an old id
        /// with no reference changes nothing.
        /// </summary>
        public void Remap(VeltaLia.Cbi.Order oldOrder, VeltaLia.Cbi.Order newOrder)
        {
            lock (orders2SubmitLock)
            {
                if (orderId2OrderRef.Contains(oldOrder.OrderId))
                {
                    // Taken out before it is filed under the new order's id, which may be the same.
                    object orderRef = orderId2OrderRef[oldOrder.OrderId];
                    orderId2OrderRef.Remove(oldOrder.OrderId);
                    orderId2OrderRef[newOrder.OrderId] = orderRef;
                }
            }
        }

        public void Unsubscribe(MarketData marketData)
        {
            // Only traces; the rate handler keeps the symbol.
            Trace.WriteLine("Unsubscribing from " + marketData.Instrument.FullName);
        }

        private void OnAccountInformation(IAsyncResult ar)
        {
            // When no account has the stored name, the rows are read but nothing is raised.
            Account account = connection.Accounts.FindByName(accountName);
            foreach (DataRow row in Rows(gainService.EndGetMarginBlotter(ar)))
                if (account != null)
                {
                    // Balance becomes CashValue and equity becomes NetLiquidation, both in the
                    // account currency and parsed with the invariant culture.
                    connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, account, AccountItem.CashValue, accountCurrency,
                        Convert.ToDouble(row["Balance"], CultureInfo.InvariantCulture), connection.Now));
                    connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, account, AccountItem.NetLiquidation, accountCurrency,
                        Convert.ToDouble(row["Equity"], CultureInfo.InvariantCulture), connection.Now));
                }
        }

        /// <summary>
        /// The broker account becomes the connection's account; its values, orders and deals follow.
        /// </summary>
        private void OnAccountList(IAsyncResult ar)
        {
            foreach (DataRow row in Rows(gainService.EndGetAccount(ar)))
            {
                // With several rows, the last row's code and currency are the ones kept.
                accountName = (string) row["CustCode"];
                // Only USD is recognised; any other base currency becomes Unknown.
                accountCurrency = (string) row["BaseCCY"] == "USD" ? Currency.UsDollar : Currency.Unknown;
                connection.ProcessEventArgs(new AccountEventArgs(connection, ErrorCode.NoError, string.Empty, accountName, connection.Options.Mode));
            }
            // Runs only after the account exists, so the handlers it triggers can find it by name.
            UpdateAll();
        }

        private void OnCancelOrderByOrderId(IAsyncResult ar)
        {
            VeltaLia.Cbi.Order order = (VeltaLia.Cbi.Order) ar.AsyncState;
            objPlaceOrderResponse response = gainService.EndCancelOrderByOrderID(ar);
            // On failure the order keeps its state and the broker's error text is passed on; the
            // order list is requested again either way.
            connection.ProcessEventArgs(new OrderStatusEventArgs(order, response.Success ? ErrorCode.NoError : ErrorCode.UnableToCancelOrder, response.ErrorDescription,
                order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, response.Success ? OrderState.Cancelled : order.OrderState, connection.Now));
            UpdateOrders();
        }

        private void OnDealList(IAsyncResult ar)
        {
            if (accountName == null)
                return;
            DataRowCollection rows = Rows(gainService.EndGetDealBlotter(ar));
            // Locking on dealsSeen keeps two overlapping deal-list replies from raising one deal
            // twice.
            lock (dealsSeen)
                foreach (DataRow row in rows)
                {
                    string dealRef = (string) row["DealReference"];
                    if (dealsSeen.Contains(dealRef))
                        continue;
                    // A market order's deal resolves through dealRef2Order. A stored reference
                    // equal to the row's confirmation then overrides it with the order found by
                    // that key.
                    VeltaLia.Cbi.Order order = (VeltaLia.Cbi.Order) dealRef2Order[dealRef];
                    lock (orders2SubmitLock)
                        foreach (DictionaryEntry entry in orderId2OrderRef)
                            if ((string) entry.Value == (string) row["OrderConfirmation"])
                                order = FindOrder((string) entry.Key);
                    // a market order's deal may be listed before the answer to its request: it
                    // waits for the next list
                    if (order == null && marketOrdersPending > 0)
                        continue;
                    // Marked as seen before raising, so later lists skip the deal even if raising
                    // it throws.
                    dealsSeen[dealRef] = true;
                    UpdateExecutionFromDealRow(row, order);
                }
        }

        private void OnDealRequestAtBest(IAsyncResult ar)
        {
            VeltaLia.Cbi.Order order = (VeltaLia.Cbi.Order) ar.AsyncState;
            try
            {
                // On success the deal reference becomes the order's id in the status event, and
                // dealRef2Order keeps it for OnDealList.
                objDealResponse response = gainService.EndDealRequestAtBest(ar);
                if (response.Success)
                    dealRef2Order[response.CustomerDealRef] = order;
                connection.ProcessEventArgs(new OrderStatusEventArgs(order, response.Success ? ErrorCode.NoError : ErrorCode.OrderRejected, response.ErrorDescription,
                    response.Success ? response.CustomerDealRef : order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled,
                    response.Success ? OrderState.Working : OrderState.Rejected, connection.Now));
            }
            finally
            {
                // Runs even when the reply can't be read, so the slot is freed and the next queued
                // market order is sent.
                MarketOrdersExit();
            }
            // Skipped if reading the reply threw, because that exception leaves after the finally
            // block and Logged logs it.
            UpdateAll();
        }

        /// <summary>
        /// A reply's handler that logs what goes wrong in it, since it runs on a pool thread.
        /// </summary>
        private static AsyncCallback Logged(AsyncCallback callback)
        {
            return delegate(IAsyncResult ar)
            {
                // The handler's error is logged with its method name and not rethrown, so a
                // failing reply only ends that handler.
                try { callback(ar); }
                catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Gain " + callback.Method.Name + ": " + e.Message, LogLevel.Error)); }
            };
        }

        private VeltaLia.Cbi.Order FindOrder(string orderId)
        {
            // Linear search through the orders of every account; null when no order has the id.
            foreach (Account account in connection.Accounts)
                foreach (VeltaLia.Cbi.Order order in account.Orders)
                    if (order.OrderId == orderId)
                        return order;
            return null;
        }

        /// <summary>
        /// The rows of a blotter, which the service returns as XML text.
        /// </summary>
        private static DataRowCollection Rows(string blotter)
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(new StringReader(blotter));
            // A blotter that yields no table gives an empty row collection, so the handlers loop
            // zero times.
            return dataSet.Tables.Count == 0 ? new DataTable().Rows : dataSet.Tables[0].Rows;
        }

        /// <summary>
        /// The rates server's key opens the rate stream; no key means the login was refused.
        /// </summary>
        private void OnGetRatesServerAuth(IAsyncResult ar)
        {
            try
            {
                rateAuth = gainService.EndGetRatesServerAuth(ar);
                if (rateAuth == null || rateAuth.Length == 0)
                {
                    SetConnectionStatus(ErrorCode.LoginFailed, "Gain refused the login of user '" + gainUser + "'", ConnectionStatus.Disconnected);
                    return;
                }
                // The rate stream is opened before Connected is raised and before the account is
                // requested.
                rateHandler = new RateHandler(this, connectionConfig.RateHosts, connectionConfig.RatePort, rateAuth);
                rateHandler.Connect();
                SetConnectionStatus(ErrorCode.NoError, "Connected to Gain", ConnectionStatus.Connected);
                GetAccount();
            }
            catch (Exception e)
            {
                // Any failure, including one from the RateHandler, ends as LoginFailed and
                // Disconnected.
                SetConnectionStatus(ErrorCode.LoginFailed, "Unable to log in to Gain: " + e.Message, ConnectionStatus.Disconnected);
            }
        }

        private void OnLogin(IAsyncResult ar)
        {
            // The login reply is not read here; the reply to the rates-key request decides whether
            // the connection goes on.
            gainService.BeginGetRatesServerAuth(gainUser, gainPwd, gainBrand, getRatesServerAuthCallback, null);
        }

        private void OnHistoricRates(IAsyncResult ar)
        {
        }

        private void OnModifySingleOrder(IAsyncResult ar)
        {
            VeltaLia.Cbi.Order order = (VeltaLia.Cbi.Order) ar.AsyncState;
            objPlaceOrderResponse response = gainService.EndModifySingleOrder(ar);
            // State is reported as Working whether or not the change succeeded; only the error
            // code and text differ.
            connection.ProcessEventArgs(new OrderStatusEventArgs(order, response.Success ? ErrorCode.NoError : ErrorCode.UnableToChangeOrder, response.ErrorDescription,
                order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Working, connection.Now));
            UpdateOrders();
        }

        /// <summary>
        /// A working order of the broker whose reference the adapter doesn't hold (placed before a
        /// reconnect) becomes an order of the account, which Change and Cancel find by it.
        /// </summary>
        private void OnOrderList(IAsyncResult ar)
        {
            Account account = connection.Accounts.FindByName(accountName);
            foreach (DataRow row in Rows(gainService.EndGetOrderBlotter(ar)))
            {
                string orderRef = (string) row["OrderConfirmation"];
                Instrument instrument = Util.FindInstrumentByGainSymbol((string) row["Pair"]);
                lock (orders2SubmitLock)
                {
                    // A row is skipped when the account or pair is unknown, the order is not
                    // Working, or the reference is already held. The reference is stored under the
                    // lock, so two overlapping lists create one order.
                    if (account == null || instrument == null || (string) row["Status"] != "Working" || orderId2OrderRef.Contains(orderRef))
                        continue;
                    orderId2OrderRef[orderRef] = orderRef;
                }
                OrderType orderType = Util.ConvertOrderBasisToOrderType((string) row["OrderBasis"]);
                double rate = Convert.ToDouble(row["Rate"], CultureInfo.InvariantCulture);
                // Amount in lots is multiplied by the lot size. The rate becomes the limit price
                // for LIMIT and the stop price for STOP; a MARKET row gets 0 for both.
                account.CreateOrder(instrument, Util.ConvertBuySellToAction((string) row["BuySell"]), orderType, Util.ConvertExpiryToTimeInForce((string) row["Expiry"]),
                    Convert.ToInt32(row["Amount"], CultureInfo.InvariantCulture) * accountLotSize, orderType == OrderType.Limit ? rate : 0, orderType == OrderType.Stop ? rate : 0,
                    0, 0, OrderState.Working, orderRef, string.Empty, null, null, true, "External", null, false, OrderEntry.Manual);
            }
        }

        /// <summary>
        /// The broker's open positions are the account's; one it no longer lists is closed.
        /// </summary>
        private void OnPositionList(IAsyncResult ar)
        {
            Account account = connection.Accounts.FindByName(accountName);
            if (account == null)
                return;
            ArrayList open = new ArrayList();
            foreach (DataRow row in Rows(gainService.EndGetPositionBlotter(ar)))
            {
                Instrument instrument = Util.FindInstrumentByGainSymbol((string) row["Pair"]);
                if (instrument == null)
                    continue;
                open.Add(instrument);
                // Insert for an instrument the account does not yet hold, Update otherwise; the
                // amount in lots is multiplied by the lot size.
                connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, account.Positions.FindByInstrument(instrument) == null ? Operation.Insert : Operation.Update,
                    account, instrument, Util.ConvertBuySellToMarketPosition((string) row["BuySell"]), Convert.ToInt32(row["Amount"], CultureInfo.InvariantCulture) * accountLotSize,
                    accountCurrency, Convert.ToDouble(row["Rate"], CultureInfo.InvariantCulture)));
            }
            // The loop walks a clone of the positions, not the live collection the remove events
            // act on.
            foreach (Position position in (PositionCollection) account.Positions.Clone())
                if (!open.Contains(position.Instrument))
                    connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Remove, account, position.Instrument, position.MarketPosition, 0, position.Currency, 0));
        }

        private void OnPlaceSingleOrder(IAsyncResult ar)
        {
            // the broker's reference, by which Change and Cancel find the order: filed under the
            // OrderId the answer gives the order
            VeltaLia.Cbi.Order order = FindOrder((string) ar.AsyncState);
            objPlaceOrderResponse response = gainService.EndPlaceSingleOrder(ar);
            if (response.Success)
                lock (orders2SubmitLock)
                    orderId2OrderRef[response.OrderConfirmation] = response.OrderConfirmation;
            // When no order has the id, the reference is still stored on success, but no status
            // event is raised.
            if (order != null)
                connection.ProcessEventArgs(new OrderStatusEventArgs(order, response.Success ? ErrorCode.NoError : ErrorCode.OrderRejected, response.ErrorDescription,
                    response.Success ? response.OrderConfirmation : order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled,
                    response.Success ? OrderState.Working : OrderState.Rejected, connection.Now));
            UpdateOrders();
        }

        internal void OnRateHandlerConnected()
        {
            // Whenever the rate stream connects, the adapter refreshes account, orders, positions
            // and deals.
            OnRateHandlerConnectedProcess();
        }

        private void OnRateHandlerConnectedProcess()
        {
            UpdateAll();
        }

        internal void OnRateServiceDeal()
        {
            // A deal notice from the rate side triggers the same full refresh.
            UpdateAll();
        }
		#endregion

        /// <summary>
        /// Per-mode settings stored in an array indexed by ModeType, with COUNT_ giving its size.
        /// The static constructor fills every mode, so Get never returns null.
        /// </summary>
        private class ConnectionConfig
        {
            private static ConnectionConfig[] configs;
            private string gainBrand;
            private string gainUrl;
            private string[] rateHosts;
            private int ratePort;
            private ModeType mode;

            public string Brand { get { return gainBrand; } }
            public string Url { get { return gainUrl; } }
            public string[] RateHosts { get { return rateHosts; } }
            public int RatePort { get { return ratePort; } }
            public ModeType Mode { get { return mode; } }

            /// <summary>
            /// The service's address, the rates host and port are settings in Config.xml (Servers:
            /// GainUrl, GainRatesHost, GainRatesPort); by default the stand-in on this machine.
            /// </summary>
            static ConnectionConfig()
            {
                // TEST, DEMO and LIVE all get the same URL, rate host and port, with an empty
                // brand.
                configs = new ConnectionConfig[(int)ModeType.COUNT_];
                string url = Setting("GainUrl", "http://127.0.0.1:8480/Service.asmx");
                string[] rateHosts = new string[] { Setting("GainRatesHost", "127.0.0.1") };
                // A port setting that is not a whole number throws inside the static constructor,
                // and every later use of ConnectionConfig then throws TypeInitializationException.
                int ratePort = Convert.ToInt32(Setting("GainRatesPort", "8481"));
                for (int i = 0; i < (int)ModeType.COUNT_; i++)
                    configs[i] = new ConnectionConfig((ModeType)i, url, string.Empty, rateHosts, ratePort);
            }

            /// <summary>
            /// Reads the named element under Servers, inside the product's element of the config
            /// document. A missing document or element, or empty text, gives the default.
            /// </summary>
            private static string Setting(string name, string defaultValue)
            {
                System.Xml.XmlDocument config = VeltaLia.Cbi.Globals.ConfigFile;
                System.Xml.XmlElement servers = config == null || config[VeltaLia.Cbi.Globals.ProductName] == null ? null : config[VeltaLia.Cbi.Globals.ProductName]["Servers"];
                if (servers != null && servers[name] != null && servers[name].InnerText.Length > 0)
                    return servers[name].InnerText;
                return defaultValue;
            }

            private ConnectionConfig(ModeType mode, string gainUrl, string gainBrand, string[] rateHosts, int ratePort)
            {
                this.mode = mode;
                this.gainUrl = gainUrl;
                this.gainBrand = gainBrand;
                this.rateHosts = rateHosts;
                this.ratePort = ratePort;
            }

            public static ConnectionConfig Get(ModeType mode)
            {
                return configs[(int)mode];
            }

            public static ConnectionConfig Get(VeltaLia.Cbi.Mode mode)
            {
                // Only Live maps to LIVE and every other mode to DEMO, so TEST can be reached only
                // through the ModeType overload.
                return Get(mode == VeltaLia.Cbi.Mode.Live ? ModeType.LIVE : ModeType.DEMO);
            }

            /// <summary>
            /// The values are array indexes, so COUNT_ must stay last and equal to the number of
            /// modes.
            /// </summary>
            public enum ModeType
            {
                TEST = 0,
                DEMO = 1,
                LIVE = 2,
                COUNT_ = 3,
            }
        }
    }
}
