using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// This singletone OrderManager is directly responsible for sending OrderAction messages, thus it
    /// presents a business object that reflects the state of all Orders that currently exist in the system.
    /// These orders are available in the system may be active, not yet active, and some may be complete.
    /// </summary>
    internal sealed class OrderManagerImpl : IOrderManager, IRunnableComponent, IEnvironmentChangeProcessor
    {
        /// <summary>
        /// Storage for convert to marker order requests
        /// </summary>
        private readonly List<OrderKey> _toBeConvertedToMarket = new List<OrderKey>();


        private readonly Dictionary<OrderKey, IOrder> _allOrdersByKey = new Dictionary<OrderKey, IOrder>();


        private readonly Dictionary<TransactionKey, ITransaction> _allTransactionsByKey
                = new Dictionary<TransactionKey, ITransaction>();


        /// <summary>
        /// Storage for chain root item received from gateway
        /// item can be OrderChainItem or CompoundChainItem 
        /// </summary>
        private readonly Dictionary<Guid, IOrderChain> _allOrderChainRootsByGuid = new Dictionary<Guid, IOrderChain>();
        private const string CONVERT_TO_MARKET_ORDER_METRIC = "_33";

        /// <summary>
        /// This count  is supposed to be enough for an application lifetime. The transactions order is arbitrary.
        /// </summary>
        private int _newGatewayIdForIncorrectTransactions = -1000;

        [Microsoft.Practices.Unity.InjectionConstructor]
        public OrderManagerImpl([Microsoft.Practices.Unity.Dependency("GatewaySession")] DataAccess.Gateway.IGatewaySession gatewaySession,
                            [Microsoft.Practices.Unity.Dependency("QueryManager")] Queries.IQueryManager queryManager,
                            [Microsoft.Practices.Unity.Dependency("OrderNotificationMonitor")]
                            IOrderNotificationMonitor orderNotificationMonitor,
                            [Microsoft.Practices.Unity.Dependency("TimeManager")] ITimeManager timeManager,
                            [Microsoft.Practices.Unity.Dependency("Logger")] Core.Logger.ILogger logger)

        {
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(queryManager, "queryManager");
            QUAREVIAUtils.VerifyArgumentNotNull(orderNotificationMonitor, "orderNotificationMonitor");
            QUAREVIAUtils.VerifyArgumentNotNull(timeManager, "timeManager");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _gatewaySession = gatewaySession;
            _queryManager = queryManager;
            _orderNotificationMonitor = orderNotificationMonitor;
            _timeManager = timeManager;
            _logger = logger;

            // The queue applies the per-session and per-account action limits within the
            // configured interval, using Environment.TickCount as its clock.
            _orderActionQueue = new OrderActionQueue(
                    new SharedTimer<Guid>(Synchronizer.Context), _logger,
                    _gatewaySession,
                    () => Environment.TickCount,
                    Configuration.OrderActionsLimitPerSession,
                    Configuration.OrderActionsLimitPerAccount,
                    Configuration.OrderActionsLimitInterval);

            _logger.Debug("OrderManager Instance Created");
        }

        /// <summary>
        /// Should be run in GUI thread
        /// </summary>
        private void processGatewaySessionStateChanged(object sender, StateChangedEventArgs stateChangedEventArgs)
        {
            if (stateChangedEventArgs.State == LogicalSessionStates.Connected)
            {
                reconnect();
            }
        }

        /// <summary>
        /// Should be run in GUI thread
        /// </summary>
        private void processGatewaySessionConnectStarted()
        {
            clearInternalData();
        }

        /// <summary>
        /// Should be run in GUI thread
        /// </summary>
        private void reconnect()
        {
            if (!_gatewaySession.IsConnected)
                return;
            signOffForConvertingToMarket();

            // The session is up again, so all cached orders, chains and transactions are dropped
            // and rebuilt from fresh gateway data. Conversion subscriptions are released first,
            // while the orders can still be looked up.
            _allOrdersByKey.Clear();
            _allOrderChainRootsByGuid.Clear();
            _allTransactionsByKey.Clear();
            _queryManager.ClearCache();
            BizCollectionBridge<IOrder>.ClearAllBizBaseCollections();
            BizCollectionBridge<ITransaction>.ClearAllBizBaseCollections(false);

            // Bracket chains held by the controller outlive the clear, so their orders and roots
            // are put back into the emptied maps.
            restoreBracketOrder();
        }

        /// <summary>
        /// Sends order action message to the server. Server responds with order message (NotifyOrderMessage).
        /// Use property of message Com.Quarevia.Store.Gateway.Protocol.GPOrderAction.AlgorithmId, the API
        /// forms algorithmid value that references the bracket order to listen to this order.
        /// Client sends order message through gateway. And in result receives order message from gateway.<br/>
        /// Usage note:
        ///     User should not use <see cref="GatewayId"/> values from the all orders main collection (<see cref="AllOrdersCollection"/>),
        ///     for sending order use only <see cref="OrderActionMessage.GuidFromClient"/> in <see cref="OrderActionMessage.OrderId"/>.
        /// </summary>
        /// <param name="orderActionMessage">Order action message to send.</param>
        public void SendOrderAction(GatewayOrderActionMessage orderActionMessage)
        {
            var placeOrderMessage = orderActionMessage as PlaceOrderMessage;
            if (placeOrderMessage != null)
            {
                // A place message creates the client-only order before sending, so a conversion to
                // market that is already pending for this key can start at once.
                OrderKey key = preProcessPlaceOrderMessage(placeOrderMessage, true);
                checkPendingConversionToMarket(key);
            }
            else
            {
                // Place messages start monitoring inside preProcessPlaceOrderMessage, and only for
                // orders that are new.
                _orderNotificationMonitor.StartMonitoring(orderActionMessage);
            }

            var compoundMessage = orderActionMessage as ICompoundOrderMessage;
            if (compoundMessage != null)
            {
                preProcessCompoundOrderMessage(compoundMessage, orderActionMessage.AccountId);
            }

            var children = compoundMessage == null ? null : compoundMessage.AllMessages as System.Collections.IList;

            // A bracket with a single child is sent as that child message alone rather than as a
            // compound, but the chain bookkeeping above was still built from the compound.
            if (children != null && (compoundMessage.CompoundType == CompoundOrderType.BracketSingleLegOrder) && (children.Count == 1) && children[0] is GatewayOrderActionMessage)
            {
                _orderActionQueue.Send(children[0] as GatewayOrderActionMessage);
            }
            else
            {
                _orderActionQueue.Send(orderActionMessage);
            }

            // This runs after the send, so if Send throws, no action is started on the affected
            // orders.
            postProcessNotPlaceOrderMessage(orderActionMessage);
        }

        /// <summary>
        /// Gets a business object by the specified order key. When the object
        /// does not exist, return null.
        /// </summary>
        /// <param name="orderKey">Unique identifier of the object.</param>
        /// <returns>Order object</returns>
        public IOrder GetOrderBiz(OrderKey orderKey)
        {
            IOrder order;

            _allOrdersByKey.TryGetValue(orderKey, out order);

            return order;
        }

        /// <summary>
        /// Gets all Orders that match the specified data filters.  This is a live collection,
        /// meaning that as objects get created, change state, or destroyed, the contents of the
        /// collection are updated accordingly.
        /// </summary>
        /// <param name="filters">Data filter to apply.</param>
        /// <returns> IActiveCollection Of IOrder containing Order objects that match the specified Orders set.</returns>
        public IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters)
        {
            return new OrderCollection(filters, new OrderSortByPlaceTime(), _allOrdersByKey.Values);
        }

        /// <summary>
        /// Gets all Orders that match the specified data filters.  This is a live collection,
        /// meaning that as objects get created, change state, or destroyed, the contents of the
        /// collection are updated accordingly.
        /// </summary>
        /// <param name="filters">Data filter to apply.</param>
        /// <param name="sorts">Data sort to apply.</param>
        /// <returns> IActiveCollection Of IOrder containing Order objects that match the specified Orders set.</returns>
        public IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters, ISort<IOrder> sorts)
        {
            return new OrderCollection(filters, sorts, _allOrdersByKey.Values);
        }

        /// <summary>
        /// Gets all Transactions that match the specified data filters.  This is a live collection,
        /// meaning that as objects get created, change state, or destroyed, the contents of the
        /// collection are updated accordingly.
        /// </summary>
        /// <param name="filters">Data filter to apply.</param>
        /// <returns> Returns an TransactionCollection containing IOrderTransaction objects that match the specified Orders set and are not archived.</returns>
        public ITransactionCollection  GetTransactionBizCollection(IFilter<ITransaction> filters)
        {
            return new TransactionCollection(filters, TransactionByTimeOfTransactionSort.Ascending, _allTransactionsByKey.Values);
        }

        /// <summary>
        /// Gets all Transactions that match the specified data filters.  This is a live collection,
        /// meaning that as objects get created, change state, or destroyed, the contents of the
        /// collection are updated accordingly.
        /// </summary>
        /// <param name="filters">Data filter to apply.</param>
        /// <param name="sorts">Data sort to apply.</param>
        /// <returns> Returns an TransactionCollection containing IOrderTransaction objects that match the specified Orders set and are not archived.</returns>
        public ITransactionCollection GetTransactionBizCollection(IFilter<ITransaction> filters, ISort<ITransaction> sorts)
        {
            return new TransactionCollection(filters, sorts, _allTransactionsByKey.Values);
        }

        public CancelOrdersReport GetCancelOrdersReport(int accountId, string fullSymbolName)
        {
            return new CancelOrdersReport(_allOrdersByKey.Values, accountId, fullSymbolName);
        }

        /// <summary>
        /// Perform conversion of the specified order to market
        /// </summary>
        /// <param name="order">order to convert</param>
        public void ConvertToMarket(IOrder order)
        {
            if (order == null)
                throw new ArgumentNullException("order");

            if (order.Type == OrderType.Market)
            {
                _logger.Error("Order is already a market order. Order GUID: " + order.GuidFromClient);
                return;
            }

            try
            {
                // The order is registered before the cancel is sent so that the cancel's state
                // change reaches placeMarketOrder. If sending throws, the registration is undone
                // and the exception is thrown again.
                addWaitingForConversionToMarket(order);

                // The conversion works as cancel-then-place. The market order is only placed in
                // placeMarketOrder once the order reports Cancelled.
                SendOrderAction(new CancelOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, order.AccountId, _timeManager.GetUtcTime()));
            }
            catch
            {
                removeWaitingForConversionToMarket(order);
                throw;
            }
        }

        private void preProcessCompoundOrderMessage(ICompoundOrderMessage compoundMessage, int accountId)
        {
            var chainItem = updateChainByCompoundOrderMessage
                        (
                                compoundMessage.CompoundGuidFromClient,
                                compoundMessage.CompoundOrderIdFromClient,
                                compoundMessage.CompoundType,
                                compoundMessage.AllMessages,
                                _allOrderChainRootsByGuid,
                                accountId
                        );

            _allOrderChainRootsByGuid[chainItem.GuidFromClient] = chainItem;
        }

        /// <summary>
        /// Update or create order chain item and return it.
        /// Update all orders in chain to contain reference to new chain item.
        /// </summary>
        private IOrderChain updateChainByCompoundOrderMessage(Guid compoundOrderGuid, GatewayId compoundOrderId, CompoundOrderType compoundOrderType, System.Collections.IEnumerable messagesChilds, System.Collections.IDictionary chainsByGuid, int accountId)
        {
            var compoundItem = findOrCreateChainItemForParent(compoundOrderGuid, compoundOrderId, compoundOrderType, chainsByGuid);

            foreach (var msg in messagesChilds)
            {
                // The position is taken from the current child count, so children are numbered in
                // the order they appear in the message.
                int positionInChain = compoundItem.ChildsByGuid.Count;

                switch (msg)
                {
                    case CompoundOrderGuid _:
                        createChainItemForOrder(positionInChain, accountId, ((CompoundOrderGuid)msg).OrderGuidInClient, false, compoundItem);
                        break;
                    case PlaceOrderMessage _:
                        createOrderAndPlaceItInTheChain(positionInChain, msg as PlaceOrderMessage, compoundItem);
                        break;
                    case PlaceCompoundOrderMessage _:
                        placeSubCompoundOrderMessage(positionInChain, msg as PlaceCompoundOrderMessage, compoundItem, accountId);
                        break;
                    case UseWorkingOrder _:
                        var useOrder = msg as UseWorkingOrder;
                        if (useOrder != null) createChainItemForOrder(positionInChain, useOrder.AccountID, useOrder.GuidFromClient, false, compoundItem);
                        break;
                    case UseWorkingCompoundOrder _:
                        var compoundMessage = msg as UseWorkingCompoundOrder;
                        if (compoundMessage != null) placeChainItemInCompound(positionInChain, compoundMessage.CompoundGuidFromClient, compoundItem);
                        break;
                }
            }

            return compoundItem;
        }

        private void placeSubCompoundOrderMessage(int position, ICompoundOrderMessage message, CompoundChain parentItem, int accountId)
        {
            var childChainItem = updateChainByCompoundOrderMessage(
                    message.CompoundGuidFromClient,
                    message.CompoundOrderIdFromClient,
                    message.CompoundType,
                    message.AllMessages,
                    parentItem.ChildsByGuid, accountId);

            childChainItem.Position = position;
            parentItem.AddOrReplace(childChainItem);

            // A compound that had been stored as a root and is now nested under a parent stops
            // being a root. Its orders are told so, because their chain Root has changed.
            if (_allOrderChainRootsByGuid.ContainsKey(childChainItem.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Remove(childChainItem.GuidFromClient);
                raiseChainOrdersChanged(childChainItem);
            }
        }

        private void createOrderAndPlaceItInTheChain(int position, PlaceOrderMessage message, CompoundChain parentItem)
        {
            var orderKey = preProcessPlaceOrderMessage(message, false);

            createChainItemForOrder(position, orderKey.AccountId, orderKey.OrderGuid, false, parentItem);

            // After createChainItemForOrder the child is looked up by the order's GUID, the key
            // ChildsByGuid holds it under.
            if (parentItem.ChildsByGuid[orderKey.OrderGuid] is IOrderChain childChainItem)
            {
                //Any change in chain may lead to change in order chain item
                foreach (var order in childChainItem.GetAllOrdersList())
                {
                    raiseAllOrdersCollectionChanged(order);
                }
            }
        }

        /// <summary>
        /// Create instance of Order if it doesn't exists and start waiting for conversion
        /// </summary>
        /// <param name="orderActionMessage">Contains information to create order.</param>
        /// <param name="fireEvent">fire collection change event</param>
        /// <returns>OrderKeyt of added order if exists or null</returns>
        private OrderKey preProcessPlaceOrderMessage(PlaceOrderMessage orderActionMessage, bool fireEvent)
        {
            var orderKey = new OrderKey(orderActionMessage.OrderGuid, orderActionMessage.AccountId);
            if (!_allOrdersByKey.ContainsKey(orderKey))
            {
                var newOrder = new OrderImpl(orderActionMessage)
                {
                    State = OrderState.InClientOnly
                };
                _allOrdersByKey.Add(newOrder.UniqueIdentifier, newOrder);
                orderKey = newOrder.UniqueIdentifier;
                if (fireEvent) raiseAllOrdersCollectionChanged(newOrder);
                _orderNotificationMonitor.StartMonitoring(orderActionMessage);
            }
            return orderKey;
        }

        /// <summary>
        /// Set action guid for non place messages
        /// </summary>
        /// <param name="orderActionMessage">Contains information to modify order.</param>
        private void postProcessNotPlaceOrderMessage(GatewayOrderActionMessage orderActionMessage)
        {
            if (orderActionMessage is ModifyCompoundOrderMessage modifyCompound)
            {
                startActionForCompoundOrderMessage(modifyCompound.AllMessages, modifyCompound.ActionGuid);
            }
            else if (orderActionMessage is PlaceCompoundOrderMessage placeCompound)
            {
                startActionForCompoundOrderMessage(placeCompound.AllMessages, placeCompound.ActionGuid);
            }
            else if (orderActionMessage is CancelAllOrdersMessage cancelAllOrders)
            {
                startActionForGroupOrderMessage(cancelAllOrders.Filters, cancelAllOrders.ActionGuid);
            }
            else if (orderActionMessage is ActivateAllMessage activateAll)
            {
                startActionForGroupOrderMessage(activateAll.Filters, activateAll.ActionGuid);
            }
            else
            {
                startAction(orderActionMessage.OrderGuid, orderActionMessage.ActionGuid, orderActionMessage.AccountId);
            }
        }

        private void startActionForGroupOrderMessage(DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter[] filters, Guid orderActionGuid)
        {
            // Every stored order that matches the group filters starts the action locally, which
            // mirrors the gateway's own filter matching.
            foreach (IOrderInternal order in _allOrdersByKey.Values)
            {
                if (order.MatchFilters(filters))
                {
                    order.StartAction(orderActionGuid);
                    raiseAllOrdersCollectionChanged(order);
                }
            }
        }
        
        private void startActionForCompoundOrderMessage(System.Collections.IEnumerable legs, Guid orderActionGuid)
        {
            foreach (var leg in legs)
            {
                switch (leg)
                {
                    case UseWorkingOrder _:
                        var useOrder = (UseWorkingOrder)leg;
                        startAction(useOrder.GuidFromClient, orderActionGuid, useOrder.AccountID);
                        break;
                    case PlaceCompoundOrderMessage _:
                        var compoundMessage = (PlaceCompoundOrderMessage)leg;
                        startActionForCompoundOrderMessage(compoundMessage.AllMessages, compoundMessage.ActionGuid);
                        break;
                    case PlaceOrderMessage _:
                        var orderMessage = (PlaceOrderMessage)leg;
                        // A placed order is stored under its place message's ActionGuid, so the
                        // leg's ActionGuid is the GUID of the order it creates.
                        startAction(orderMessage.ActionGuid, orderActionGuid, orderMessage.AccountId);
                        break;
                }
            }
        }

        /// <summary>
        /// Event when the order query is canceled because of the change of the number
        /// of working orders or the change of already canceled orders.
        /// </summary>
        public event Action CancelOrdersReportChanged;

        /// <summary>
        /// Gets bracket orders controller
        /// </summary>
        public IBracketOrdersController IBrackets
        {
            get { return _bracketOrdersController; }
        }
     
        /// <summary>
        /// Check if order is signed to be converted to market
        /// </summary>
        /// <param name="orderKey">OrderKey to check</param>
        /// <returns>true, if order is signed to be converted to market, otherwise</returns>
        public bool WaitConvertToMarket(OrderKey orderKey)
        {
            return _toBeConvertedToMarket.Contains(orderKey);
        }

        /// <summary>
        /// Add order to storage of order which needs to be converted to market
        /// </summary>
        /// <param name="order">order to convert</param>
        private void addWaitingForConversionToMarket(IOrder order)
        {
            if (_toBeConvertedToMarket.Contains(order.UniqueIdentifier))
                return;

            _toBeConvertedToMarket.Add(order.UniqueIdentifier);
            order.Changed += placeMarketOrder;
        }

        /// <summary>
        /// Remove order from storage of order which are waiting for conversion to market
        /// </summary>
        /// <param name="order">order to convert</param>
        private void removeWaitingForConversionToMarket(IOrder order)
        {
            if (!_toBeConvertedToMarket.Contains(order.UniqueIdentifier))
                return;

            order.Changed -= placeMarketOrder;
            _toBeConvertedToMarket.Remove(order.UniqueIdentifier);
        }

        /// <summary>
        /// Remove all order from storage waiting for conversion to market. Clear all subscription on <see cref="Order.Changed"/>
        /// </summary>
        private void signOffForConvertingToMarket()
        {
            // Keys whose order is still known stay in the list, so a conversion that was requested
            // still fires once the order arrives again, through checkPendingConversionToMarket.
            // Only keys with no order are dropped.
            List<OrderKey> toRemove = new List<OrderKey>();
            foreach (OrderKey key in _toBeConvertedToMarket)
            {
                IOrder order;
                // The handler is detached from orders that are still known; for keys with no order
                // there is no object to detach from.
                if (_allOrdersByKey.TryGetValue(key, out order))
                {
                    order.Changed -= placeMarketOrder;
                }
                else
                {
                    toRemove.Add(key);
                }
            }

            foreach (var key in toRemove)
            {
                _toBeConvertedToMarket.Remove(key);
            }
        }


        /// <summary>
        /// Check if order needs to be sent for conversion to marker and place order for conversion
        /// </summary>
        /// <param name="key">order key</param>
        private void checkPendingConversionToMarket(OrderKey key)
        {
            IOrder order;
            // Both conditions are needed, because a key can stay pending after its order has been
            // cleared on reconnect.
            if (_toBeConvertedToMarket.Contains(key) &&
                _allOrdersByKey.TryGetValue(key, out order))
            {
                order.Changed += placeMarketOrder;
                placeMarketOrder(order);
            }
        }

        
        /// <summary>
        /// Place market order
        /// </summary>
        /// <param name="order">Order to convert to market</param>
        private void placeMarketOrder(IOrder order)
        {
            if (order == null)
                return;

            if (order.State == OrderState.Cancelled)
            {
                // Unsubscribing first means a later Changed event on this cancelled order cannot
                // place a second market order.
                removeWaitingForConversionToMarket(order);

                // Only the unfilled rest goes to market. For example, with Size 10 and
                // CurrentFillSize 3, a market order for 7 is placed; a fully filled order places
                // nothing.
                int  remainedSize = order.Size - order.CurrentFillSize;
                if (remainedSize > 0)
                {

                    PlaceOrderMetrics orderMetrics = new PlaceOrderMetrics() { Metric = CONVERT_TO_MARKET_ORDER_METRIC };
                    PlaceOrderMessage marketOrderMessage = new PlaceOrderMessage(order.AccountId, order.Symbol, remainedSize, order.Side, false, false, orderMetrics, _timeManager.GetUtcTime());
                    marketOrderMessage.NewMarketOrder(OrderDuration.Day, DateTime.MinValue);

                    if (!string.IsNullOrEmpty(order.Comment)) marketOrderMessage.SetOrderComment(order.Comment);

                    _bracketOrdersController.ConvertToMarket(marketOrderMessage.ActionGuid, order.GuidFromClient);


                    IOrder orderInchain = null;

                    if (order.OrderChain != null)
                    {
                        var allOrdInChain = order.OrderChain.Root.GetAllOrdersList();
                        // If the cancelled order belonged to a chain that can still change, the
                        // market order joins that chain as an OCO compound rather than being sent
                        // alone.
                        orderInchain = allOrdInChain.FirstOrDefault(child => child.CanOrderChainBeChanged);
                    }
                    if (orderInchain != null)
                    {
                        PlaceCompoundOrder(
                            CompoundOrderType.OrderCancelsOrder,
                                orderInchain.GuidFromClient,
                                new PlaceOrderMessage[] { marketOrderMessage }, null);
                    }
                    else
                    {
                        SendOrderAction(marketOrderMessage);
                    }
                }
            }
            else if (
                order.State == OrderState.Busted ||
                order.State == OrderState.Expired ||
                order.State == OrderState.Filled ||
                order.State == OrderState.RejectedByFCM ||
                order.State == OrderState.RejectedByGateway)
            {
                removeWaitingForConversionToMarket(order);
            }
        }

        /// <summary>
        /// Should be run in GUI thread
        /// </summary>
        private void processRejectMessage(RejectMessage message)
        {
            OrderStatusChangeTracker statusTracker = new OrderStatusChangeTracker();

            findAllRejectedOrders(message, statusTracker);

            if (statusTracker.AreWorkingOrdersAffected && CancelOrdersReportChanged!=null)
                CancelOrdersReportChanged();
        }

        /// <summary>
        /// Applies the reject to every order waiting for the rejected action.
        /// </summary>
        /// <param name="message">reject message</param>
        private void findAllRejectedOrders(RejectMessage message, OrderStatusChangeTracker tracker)
        {
            foreach (IOrderInternal internalOrder in _allOrdersByKey.Values)
            {
                if (internalOrder.RejectAction(message.OrderActionGuid))
                {
                    removeWaitingForConversionToMarket(internalOrder);

                    if (message.OrderActionType == OrderActionType.PlaceOrder || message.OrderActionType == OrderActionType.ModifyCompoundOrder)
                    {
                        if (internalOrder.OrderChain != null)
                            rejectInClientStateChainItems(internalOrder.OrderChain.Root);
                    }

                    tracker.CheckOrderStatus(internalOrder);
                    onOrderRejected(internalOrder, message.RejectCode, message.MessageBody);
                    raiseAllOrdersCollectionChanged(internalOrder);
                }
            }
        }

        /// <summary>
        /// Should be run in GUI thread
        /// </summary>
        /// <param name="bracketOrderChain"></param>
        private void processBracketOrderChanged(IOrderChain bracketOrderChain)
        {
            var accountId = int.MinValue;
            foreach (var notifyOrder in bracketOrderChain.GetAllOrdersList())
            {
                accountId = notifyOrder.AccountId;

                if (!_allOrdersByKey.ContainsKey(notifyOrder.UniqueIdentifier))
                {
                    _allOrdersByKey.Add(notifyOrder.UniqueIdentifier, notifyOrder);
                }

                raiseAllOrdersCollectionChanged(notifyOrder);
            }

            if (bracketOrderChain.Root != null && _allOrdersByKey.TryGetValue(new OrderKey(bracketOrderChain.Root.GuidFromClient, accountId), out var root))
            {
                raiseAllOrdersCollectionChanged(root);
            }

            if (!_allOrderChainRootsByGuid.ContainsKey(bracketOrderChain.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Add(bracketOrderChain.GuidFromClient, bracketOrderChain);
            }
        }

        /// <summary>
        /// Should be run in GUI thread
        /// </summary>
        /// <param name="orders">Collection with orders to be applied</param>
        private void processOrderQueryResponse(GatewayOrderStatus[] orders)
        {
            applyOrderStatus(orders, null, true);
        }

        /// <summary>
        /// Should be run in GUI thread
        /// </summary>
        /// <param name="orders">Collection with orders to be applied</param>
        /// <param name="trailingPrices">Collection with latest prices for orders of type "trail"</param> 
        private void processOrderEvent(GatewayOrderStatus[] orders, GatewayTrailingPrice[] trailingPrices)
        {
            applyOrderStatus(orders, trailingPrices, false);
        }

        /// <summary>
        /// Applies all orders and finds all affected orders to synchronise different states inter alias
        /// </summary>
        /// <param name="orders">Collection with orders to be applied</param>
        /// <param name="trailingPrices">Collection with latest prices for orders of type "IsTrailed"</param>
        internal void applyOrderStatus(GatewayOrderStatus[] orders, GatewayTrailingPrice[] trailingPrices, bool isOrderUpdateFromQueryResponse)
        {
            // With nothing to apply, a null change is still raised so that the live collections
            // refresh.
            if (orders.IsNullOrEmpty() && trailingPrices.IsNullOrEmpty())
            {
                raiseAllOrdersCollectionChanged(null);
                return;
            }

            // The algorithm ID map is updated before the orders are applied, so that the bracket
            // controller below sees the current mapping.
            _algorithmIdEngine.UpdateMap(orders);
            var statusTracker = new OrderStatusChangeTracker();
            updateGatewayOrders(isOrderUpdateFromQueryResponse, orders, statusTracker);

            IList<IOrder> bracketOrders = null;
            if (!orders.IsNullOrEmpty())
            {
                // Distinct keys keep the bracket controller from processing one order twice when a
                // batch holds several statuses for it. GetOrderBiz can return null entries here.
                bracketOrders = orders.Select(orderStatus => new OrderKey(orderStatus.GuidFromClient, orderStatus.AccountID)).Distinct().Select(orderKey => GetOrderBiz(orderKey)).ToList();
            }

            _bracketOrdersController.UpdateBracketOrders(bracketOrders);

            _bracketOrdersController.UpdateSecondLegPrice(trailingPrices);

            updateTrailingOrders(trailingPrices);

            if (statusTracker.AreWorkingOrdersAffected && CancelOrdersReportChanged != null)
                CancelOrdersReportChanged();
        }

        private void restoreBracketOrder()
        {
            foreach (IOrderChain child in _bracketOrdersController.BracketOrderChainCollection)
            {
                processBracketOrderChanged(child);
            }
        }

        private void updateTrailingOrders(GatewayTrailingPrice[] trailingPrices)
        {
            if (trailingPrices.IsNullOrEmpty())
                return;

            foreach (GatewayTrailingPrice trailingOrderInfo in trailingPrices)
            {
                var orderKey = new OrderKey(trailingOrderInfo.GuidFromClient, trailingOrderInfo.AccountID);
                if (_allOrdersByKey.TryGetValue(orderKey, out var order)
                    && order is IOrderInternal orderInternal)
                {
                    orderInternal.ApplyOrder(trailingOrderInfo);

                    raiseAllOrdersCollectionChanged(orderInternal);
                }
            }
        }

        private void updateGatewayOrders(bool isOrderUpdateFromQueryResponse, GatewayOrderStatus[] orders, OrderStatusChangeTracker tracker)
        {
            if (orders.IsNullOrEmpty())
                return;

            foreach (GatewayOrderStatus gwOrderStatus in orders)
            {
                var orderKey = new OrderKey(gwOrderStatus.GuidFromClient, gwOrderStatus.AccountID);
                bool isUpdated = true;
                IOrderInternal orderInternal;

                if (_allOrdersByKey.TryGetValue(orderKey, out var order))
                {
                    orderInternal = order as IOrderInternal;
                    // The status is checked both before and after applying the update, so the
                    // tracker can see whether the order entered or left the working set.
                    tracker.CheckOrderStatus(orderInternal);
                    if (orderInternal != null)
                    {
                        isUpdated = orderInternal.ApplyOrder(gwOrderStatus, isOrderUpdateFromQueryResponse);
                        tracker.CheckOrderStatus(orderInternal);
                    }
                }
                else
                {
                    orderInternal = new OrderImpl(gwOrderStatus);
                    _allOrdersByKey.Add(orderInternal.UniqueIdentifier, orderInternal);
                    // An order first learned from the gateway may already have a conversion to
                    // market pending from before a reconnect.
                    checkPendingConversionToMarket(orderInternal.UniqueIdentifier);
                    tracker.CheckOrderStatus(orderInternal);
                }

                if (gwOrderStatus.CompoundOrder != null)
                {
                    var chainItem = buildCompoundChain(gwOrderStatus.CompoundOrder, gwOrderStatus.AccountID, _allOrderChainRootsByGuid);
                    // A compound received on an order status is stored as a root at position 0.
                    // Nested compounds are moved out of the roots again when a parent claims them.
                    chainItem.Position = 0;
                    _allOrderChainRootsByGuid[chainItem.GuidFromClient] = chainItem;
                }

                updateTransactions(gwOrderStatus, orderInternal, isOrderUpdateFromQueryResponse);

                // ApplyOrder can report that nothing changed, and then no collection event is
                // raised. New orders always raise one.
                if (isUpdated) raiseAllOrdersCollectionChanged(orderInternal);
            }
        }

        private IOrderChain buildCompoundChain(GatewayCompoundOrder compoundOrderData, int accountId, System.Collections.IDictionary compoundDataByGuid)
        {
            var compoundItem = findOrCreateChainItemForParent(compoundOrderData.CompoundOrderGuid, compoundOrderData.CompoundOrderid, compoundOrderData.CompoundType, compoundDataByGuid);

            foreach (System.Collections.DictionaryEntry entry in compoundOrderData.OrdersByPosition)
            {
                if (entry.Value is GatewayGuid gatewayGuidObj)
                {
                    if (gatewayGuidObj.GuidType == GatewayGuidType.Order)
                    {
                        createChainItemForOrder((int)entry.Key, accountId, gatewayGuidObj.GuidFromClient, true, compoundItem);
                    }
                    else
                    {
                        placeChainItemInCompound((int)entry.Key, gatewayGuidObj.GuidFromClient, compoundItem);
                    }
                }
                else if (entry.Value is GatewayCompoundOrder)
                {
                    createChainItemForNewCompound(entry, accountId, compoundItem);
                }
            }

            return compoundItem;
        }

        private void createChainItemForNewCompound(System.Collections.DictionaryEntry entry, int accountId, CompoundChain parentChain)
        {
            var chainItem = buildCompoundChain(entry.Value as GatewayCompoundOrder, accountId, parentChain.ChildsByGuid);

            chainItem.Position = (int)entry.Key;
            parentChain.AddOrReplace(chainItem);

            //Any new changes in chain
            if (_allOrderChainRootsByGuid.ContainsKey(chainItem.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Remove(chainItem.GuidFromClient);
                raiseChainOrdersChanged(chainItem);
            }
        }

        /// <summary>
        /// Create chain item for order, present in compound chain, but no setup.
        /// </summary>
        /// <param name="position">Chain position</param>
        /// <param name="accountId">Account id</param>
        /// <param name="orderGuid">Order guid</param>
        /// <param name="parentChain">Parent chain item</param>
        /// <param name="isChainAccepted">Could <see cref="IOrderChain.IsAccepted"/> status be set</param>
        private void createChainItemForOrder(int position, int accountId, Guid orderGuid, bool isChainAccepted, CompoundChain parentChain)
        {
            var orderKey = new OrderKey(orderGuid, accountId);
            // Nothing is done when the order is unknown, so a chain can refer to an order that has
            // not yet arrived without getting a child item for it.
            if (_allOrdersByKey.TryGetValue(orderKey, out var order))
            {
                var newChainItem = false;
                OrderChainItem childChain;
                // An existing chain item is reused and only marked accepted when the gateway
                // confirms it; client-side building never clears acceptance.
                if (parentChain.ChildsByGuid.Contains(orderGuid))
                {
                    childChain = (OrderChainItem)parentChain.ChildsByGuid[orderGuid];
                    if (isChainAccepted)
                    {
                        childChain.SetAccepted();
                    }
                }
                else
                {
                    childChain = new OrderChainItem(order, isChainAccepted);
                    parentChain.AddOrReplace(childChain);
                    newChainItem = true;
                }

                if (childChain.Position != position)
                {
                    childChain.Position = position;
                    newChainItem = true;
                }

                // The order's chain is set again whenever the item is new or has moved, even if it
                // is equal, so that the setter's side effects run.
                if (!childChain.Equals(order.OrderChain) || newChainItem)
                {
                    order.OrderChain = childChain;
                }
            }
        }

        /// <summary>
        /// Place order list from compound chain to existing parent chain.
        /// </summary>
        /// <param name="position">Chain position</param>
        /// <param name="gwguid">GUID to find compound chain item</param>
        /// <param name="parentChain">Parent chain item</param>
        private void placeChainItemInCompound(int position, Guid gwguid, IOrderChain parentChain)
        {
            // A compound that is no stored root, such as one a parent already holds, is left
            // where it is.
            _allOrderChainRootsByGuid.TryGetValue(gwguid, out var rootItem);
            var compountItem = rootItem as CompoundChain;
            
            if (compountItem!=null)
            {
                _allOrderChainRootsByGuid.Remove(gwguid);
                compountItem.Position = position;
                parentChain.AddOrReplace(compountItem);
                raiseChainOrdersChanged(compountItem);
            }
        }

        private void raiseChainOrdersChanged(IOrderChain chainItem)
        {
            foreach (var order in chainItem.GetAllOrdersList())
            {
                // Assigning the same value is deliberate, so that any change handling in the
                // setter runs for the new tree shape.
                order.OrderChain = order.OrderChain;
                raiseAllOrdersCollectionChanged(order);
            }
        }

        private CompoundChain findOrCreateChainItemForParent(Guid compoundOrderGuid, GatewayId compoundOrderId, CompoundOrderType compoundType, System.Collections.IDictionary compoundDataByGuid)
        {
            CompoundChain compoundItem;

            // A nested compound is looked up first under its parent, then among the roots, and
            // only after that created. A valid gateway ID always overwrites the stored one.
            if (compoundDataByGuid.Contains(compoundOrderGuid))
            {
                compoundItem = (CompoundChain)compoundDataByGuid[compoundOrderGuid];
                if (compoundOrderId.IsValid)
                    compoundItem.SetCompoundId(compoundOrderId);
            }
            else
            {
                if (_allOrderChainRootsByGuid.TryGetValue(compoundOrderGuid, out var parentChain))
                {
                    compoundItem = (CompoundChain)parentChain;
                    if (compoundOrderId.IsValid)
                        compoundItem.SetCompoundId(compoundOrderId);
                }
                else
                {
                    compoundItem = compoundOrderId.IsValid
                        ? new CompoundChain(convertCompoundOrderType(compoundType), compoundOrderId, compoundOrderGuid)
                        : new CompoundChain(compoundOrderGuid, convertCompoundOrderType(compoundType));
                }
            }

            return compoundItem;
        }
        private static CompoundItemType convertCompoundOrderType(CompoundOrderType comppoundOrderType)
        {
            // Any compound type not listed here, bracket types included, maps to
            // CompoundItemType.Order.
            var result = CompoundItemType.Order;
            switch (comppoundOrderType)
            {
                case CompoundOrderType.OrderCancelsOrder:
                    result = CompoundItemType.OCOCompound;
                    break;
                case CompoundOrderType.OrderPlacesOrder:
                    result = CompoundItemType.OPOCompound;
                    break;
                case CompoundOrderType.Batch:
                    result = CompoundItemType.BatchCompound;
                    break;
                case CompoundOrderType.Spread:
                    result = CompoundItemType.SpreadCompound;
                    break;
            }
            return result;
        }

        private void raiseAllOrdersCollectionChanged(IOrder affectedOrder)
        {
            BizCollectionBridge<IOrder>.ProcessAllBaseCollectionChanged(affectedOrder);
        }

        private void updateTransactions(GatewayOrderStatus gwOrderStatus, IOrder parentOrder, bool isOrderUpdateFromQueryResponse)
        {
            if (gwOrderStatus.Transactions == null)
                return;

            foreach (var gwTran in gwOrderStatus.Transactions)
            {
                var transactionKey = new TransactionKey(gwTran.TransactionID, gwOrderStatus.AccountID);

                if (_allTransactionsByKey.TryGetValue(transactionKey, out var transaction))
                {
                    ((ITransactionInternal)transaction).ApplyTransaction(gwTran, parentOrder);
                }
                else
                {
                    transaction = new TransactionImpl(gwTran, parentOrder, isOrderUpdateFromQueryResponse);
                    // The gateway can send a transaction whose ID is "0", and several of those
                    // would collide on the same key. Each one gets a fresh negative ID instead:
                    // -1000, then -1001, and so on, which cannot clash with real gateway IDs as
                    // long as those are never negative.
                    if (string.CompareOrdinal(gwTran.TransactionID.ToString(), "0") == 0)
                    {
                        _logger.Warn($"Transaction with 0 transactionID has been recieved for order with orderID {parentOrder.OriginalIdFromGateway} Set new transactionID ({_newGatewayIdForIncorrectTransactions}) for this transaction");
                        var notAGatewayProvidedId = (GatewayId)_newGatewayIdForIncorrectTransactions.ToString(CultureInfo.InvariantCulture);
                        // The counter only goes down and is never reset, not even on reconnect, so
                        // every substituted ID is unique for the whole lifetime of the process.
                        _newGatewayIdForIncorrectTransactions--;
                        transactionKey = new TransactionKey(notAGatewayProvidedId, gwOrderStatus.AccountID);
                        ((ITransactionInternal)transaction).SetNewTransactionKey(transactionKey);
                    }
                    // The key added here is the substituted one when the ID was "0", so a later
                    // update carrying ID "0" will not find this transaction and will get yet
                    // another new key.
                    _allTransactionsByKey.Add(transactionKey, transaction);
                }

                ReferencedTransactionsHelper.ApplyTransactionByReferenceTransactionId(_allTransactionsByKey, transaction);

                // A rejected linked change rolls back the client-only parts of the chain, but only
                // for live events and not for query replays.
                if (transaction.Type == OrderTransactionType.LinkedChangeRejected && parentOrder.OrderChain != null && !isOrderUpdateFromQueryResponse)
                {
                    rejectInClientStateChainItems(parentOrder.OrderChain.Root);
                }

                // Query responses replay history, so they raise no alerts; only live events do.
                if (!isOrderUpdateFromQueryResponse)
                {
                    checkAndGenerateOrderAlerts(transaction);
                }

                raiseAllTransactionCollectionChanged(transaction);
            }
        }

        /// <summary>
        /// If any child is Accepted from GW make root to be IsAccepted else remove this chain item
        /// Remove all IsRejected childs that came from GW (Not InClientOnly)
        /// Make root is new root
        /// </summary>
        /// <param name="chainItem">Chain to check for InClientOnly state</param>
        private void rejectInClientStateChainItems(IOrderChain chainItem)
        {
            var needToRemove = new List<IOrderChain>();
            var needDestroy = new List<IOrderChain>();

            foreach (IOrderChain child in chainItem.ChildCollection)
            {
                // Children are handled depth-first, so grandchildren are pruned before their
                // parent is judged.
                rejectInClientStateChainItems(child);

                // Client-only children are never confirmed by the gateway and get destroyed.
                // Confirmed children under a client-only parent that can stand alone become roots
                // again.
                if (child.State == CompoundItemState.InClientOnly)
                {
                    needToRemove.Add(child);
                    needDestroy.Add(child);
                }
                else if ((chainItem.State == CompoundItemState.InClientOnly) && (child.CanBeRoot))
                {
                    child.Parent = null;
                    child.Position = 0;
                    _allOrderChainRootsByGuid[child.GuidFromClient] = child;
                    needToRemove.Add(child);
                }
            }

            if (needToRemove.Count != 0)
            {
                // Removal happens after the loop, because changing ChildCollection while iterating
                // over it would break the enumeration.
                chainItem.RemoveChilds(needToRemove.ToArray());
            }

            foreach (var child in needDestroy)
            {
                child.DestroyItem();
            }

            // A client-only root that was rejected is dropped from the roots map. Its confirmed
            // children have already been promoted above.
            if (chainItem.State == CompoundItemState.InClientOnly && chainItem.CanBeRoot && _allOrderChainRootsByGuid.ContainsKey(chainItem.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Remove(chainItem.GuidFromClient);
            }
        }

        public event Action<ITransaction> OrderAlertReceived;

        private void raiseAllTransactionCollectionChanged(ITransaction affectedTransaction)
        {
            BizCollectionBridge<ITransaction>.ProcessAllBaseCollectionChanged(affectedTransaction);

            var handler = TransactionReceived;
            if (handler != null)
            {
                handler(affectedTransaction);
            }
        }

        private void checkAndGenerateOrderAlerts(ITransaction transaction)
        {
            // Legs of synthetic orders raise alerts only when the configuration allows it; the
            // transaction still goes into the collections either way.
            bool needToGenerate =
                      !transaction.Order.IsLegOfSyntheticOrder ||
                      Configuration.DisplayLegOfExceptionOrders;

            if (transaction.Type == OrderTransactionType.RejectedByGateway
               || transaction.Type == OrderTransactionType.InTransitTimeout
               || transaction.Type == OrderTransactionType.RejectedByFCM
               || transaction.Type == OrderTransactionType.Expired
               || transaction.Type == OrderTransactionType.ModifyRejected
               || transaction.Type == OrderTransactionType.CancelRejected
               || transaction.Type == OrderTransactionType.DisconnectedLiffeDisconnect
               || transaction.Type == OrderTransactionType.FillBusted
               || transaction.Type == OrderTransactionType.FillCancelled
               || transaction.Type == OrderTransactionType.LinkedChangeRejected
               || transaction.Type == OrderTransactionType.FillModified
                                      && (transaction.PreviousFillPrice != transaction.FillPrice || transaction.PreviousFillSize != transaction.FillSize))
            {
                if (needToGenerate)
                    onOrderAlertReceived(transaction);
            }
        }

        private void startAction(Guid orderGuid, Guid actionGuid, int accountId)
        {
            var key = new OrderKey(orderGuid, accountId);
            if (_allOrdersByKey.TryGetValue(key, out var order))
            {
                if (order is IOrderInternal internalOrder)
                {
                    internalOrder.StartAction(actionGuid);
                    raiseAllOrdersCollectionChanged(internalOrder);
                }
            }
        }

        private void onOrderAlertReceived(ITransaction transaction)
        {
            OrderAlertReceived?.Invoke(transaction);

            // Every alert is also reported as a reject, including expiry and fill changes.
            onOrderRejected(transaction.Order, transaction.RejectCode, transaction.Message);
        }

        private void onOrderRejected(IOrder order, int rejectCode, string rejectMessage)
        {
            if (order == null)
            {
                _logger.Error("Order must be specified");
                return;
            }

            OrderRejected?.Invoke(new OrderRejectInfo(order, rejectCode, rejectMessage));
        }


        /// <summary>
        /// Event when an order is rejected.
        /// </summary>
        public event Action<OrderRejectInfo> OrderRejected;

        /// <summary>
        /// Event when a Transaction instance is added or removed from the "active" grouping.
        /// </summary>
        public event Action<ITransaction> TransactionReceived;

        /// <summary>
        /// Places one more compound orders using the supplied data. 
        /// This function is used to place group of orders and compound orders, depending on the compoundType 
        /// (<see cref="CompoundOrderType"/>).
        /// </summary>
        /// <param name="compoundType">Type of the compound orders to place.</param>
        /// <param name="orders">Currently send not more than two orders.</param>
        /// <param name="algorithmId">
        /// null to create new algorithmId and start listening order chain in GUI.
        /// algorithmId to place an order chain, undo changes and remove algorithmId.
        /// </param>
        /// <returns>True if the message has been sent, false otherwhise.</returns>
        public bool PlaceCompoundOrder(CompoundOrderType compoundType, IOrder[] orders, AlgorithmId algorithmId)
        {
            bool placeOrderChainInProgress;
            IOrder orderInChain;
            try
            {
                // getOrderInChain throws ArgumentException when the orders sit under different
                // parents; that case is turned into a false return.
                orderInChain = getOrderInChain(orders);
            }
            catch (ArgumentException)
            {//if orders belong to different chains then do nothing
                return false;
            }

            if (orderInChain != null)
            {
                // A chain still being placed cannot take a modify request, so the call returns
                // false without sending anything.
                placeOrderChainInProgress = !orderInChain.CanOrderChainBeChanged; // place <not> modify
                if (placeOrderChainInProgress) return false;
            }
            else
            {
                placeOrderChainInProgress = false;
            }

            foreach (IOrderInternal order in orders)
            {
                if (order.OrderChain == null)
                {
                    order.UpdateStateModifyChain();
                }
            }
                
            QUAREVIA.Trader.DataAccess.Gateway.Protocol.GatewayOrderActionMessage actionMessage = orderInChain == null ? getPlaceCompoundOrderMessage(compoundType, orders, algorithmId) : getModifyCompoundOrderMessage(compoundType, orderInChain, orders, algorithmId);

            SendOrderAction(actionMessage);

            return true;
        }

        public bool PlaceCompoundOrder(
                        CompoundOrderType compoundType,
                        Guid existingOrderId,
                        PlaceOrderMessage[] placeOrders,
                        AlgorithmId algorithmId)
        {
            GatewayOrderActionMessage orderActionMessage;

            if (!existingOrderId.Equals(Guid.Empty))
            {
                // The existing order is looked up under the account of the first place message, so
                // placeOrders must not be empty.
                var existingOrderKey = new OrderKey(existingOrderId, placeOrders[0].AccountId);
                // The indexer throws when the existing order is unknown; a known order that is not
                // internal makes the call return false.
                if (!(_allOrdersByKey[existingOrderKey] is IOrderInternal existingOrder)) return false;

                if (existingOrder.OrderChain == null)
                {
                    existingOrder.UpdateStateModifyChain();
                    orderActionMessage = getPlaceCompoundOrderMessage(compoundType, existingOrder, placeOrders, algorithmId);
                }
                else
                {
                    bool placeOrderChainInProgress = !existingOrder.CanOrderChainBeChanged; // place <not> modify
                    if (placeOrderChainInProgress) return false;

                    orderActionMessage = getModifyCompoundOrderMessage(compoundType, existingOrderKey, placeOrders, algorithmId);
                }
            }
            else
            {
                orderActionMessage = getPlaceCompoundOrderMessage(compoundType, null, placeOrders, algorithmId);
            }

            SendOrderAction(orderActionMessage);

            return true;
        }

        /// <summary>
        /// Cancels all orders that can expire.
        /// </summary>
        /// <param name="accountIds">List of accounts for which all orders that can expire should be canceled</param>
        public void CancelOrdersThatCanExpire(List<int> accountIds)
        {
            if (accountIds.IsNullOrEmpty())
                return;
            // One filter is built per account, so a single cancel-all message covers every listed
            // account.
            var filters = accountIds.Select(accountId => new DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter(accountId, false, AllOrderFilterSide.All, null, AllOrderFilterWhich.All, true)).ToArray();
            CancelAllOrdersMessage cancelMessage = new CancelAllOrdersMessage(filters, _timeManager.GetUtcTime());
            SendOrderAction(cancelMessage);
        }

        private static IOrder getOrderInChain(IEnumerable<IOrder> orders)
        {
            IOrder result = null;

            foreach (IOrder order in orders)
            {
                if (order.OrderChain != null)
                {
                    if (result == null)
                    {
                        result = order;
                    }
                    else if (result.OrderChain.Parent.GuidFromClient != order.OrderChain.Parent.GuidFromClient)
                    {
                        throw new ArgumentException("Orders in list reference more than one order.", "orders");
                    }
                }
            }

            return result;
        }

        private static QUAREVIA.Trader.DataAccess.Gateway.Protocol.GatewayOrderActionMessage getPlaceCompoundOrderMessage(CompoundOrderType compoundType, IOrder[] orders, AlgorithmId algorithmId)
        {
            // An empty order list leaves the account as int.MinValue.
            int compoundAccount = int.MinValue;
            IOrder firstOrder = orders.FirstOrDefault();
            if (firstOrder != null)
            {
                compoundAccount = firstOrder.AccountId;
            }

            var message = new PlaceCompoundOrderMessage(compoundType, compoundAccount);
            message.AlgorithmId = algorithmId;
            foreach (var order in orders)
            {
                message.AddUseWorkingOrder(new UseWorkingOrder(order.AccountId, order.GetMostRecentIdFromGateway(), order.GuidFromClient));
            }

            return message;
        }

        private static QUAREVIA.Trader.DataAccess.Gateway.Protocol.GatewayOrderActionMessage getPlaceCompoundOrderMessage(CompoundOrderType compoundType, IOrder initialOrder, PlaceOrderMessage[] placeOrders, AlgorithmId algorithmId)
        {
            var compoundAccount = int.MinValue;
            if (initialOrder != null)
            {
                compoundAccount = initialOrder.AccountId;
            }
            else
            {
                PlaceOrderMessage firstPlaceOrder = placeOrders.FirstOrDefault();
                if (firstPlaceOrder != null)
                {
                    compoundAccount = firstPlaceOrder.AccountId;
                }
            }

            var message = new PlaceCompoundOrderMessage(compoundType, compoundAccount);
            message.AlgorithmId = algorithmId;
            if (initialOrder != null)
            {
                message.AddUseWorkingOrder(new UseWorkingOrder(initialOrder.AccountId, initialOrder.GetMostRecentIdFromGateway(), initialOrder.GuidFromClient));
            }

            foreach (var orderMessage in placeOrders)
            {
                message.AddPlaceOrderMessage(orderMessage);
            }

            return message;
        }

        private static QUAREVIA.Trader.DataAccess.Gateway.Protocol.GatewayOrderActionMessage getModifyCompoundOrderMessage(CompoundOrderType compoundType, IOrder orderInChain, IEnumerable<IOrder> orders, AlgorithmId algorithmId)
        {
            IOrderChain parentChain = orderInChain.OrderChain.Parent;

            var message = new ModifyCompoundOrderMessage(compoundType, parentChain.GuidFromClient, parentChain.CompoundIdFromGW, orderInChain.AccountId);
            message.AlgorithmId = algorithmId;
            foreach (var order in orders)
            {
                // Orders already in the chain are left out, since the compound holds them already;
                // only orders joining the chain are added.
                if (order.OrderChain == null)
                {
                    message.AddUseWorkingOrder(new UseWorkingOrder(order.AccountId, order.GetMostRecentIdFromGateway(), order.GuidFromClient));
                }
            }
            return message;
        }

        private GatewayOrderActionMessage getModifyCompoundOrderMessage(CompoundOrderType compoundType, OrderKey initialOrderKey, IEnumerable<PlaceOrderMessage> placeOrders, AlgorithmId algorithmId)
        {
            IOrder initialOrder = _allOrdersByKey[initialOrderKey];
            IOrderChain parentChain = initialOrder.OrderChain.Parent;

            var message = new ModifyCompoundOrderMessage(compoundType, parentChain.GuidFromClient, parentChain.CompoundIdFromGW, initialOrder.AccountId);
            message.AlgorithmId = algorithmId;
            foreach (var orderMessage in placeOrders)
            {
                message.AddPlaceOrderMessage(orderMessage);
            }

            return message;
        }

        public void Start()
        {
            _gatewaySession.OrderEvent += processOrderEvent;
            _gatewaySession.RejectMessage += processRejectMessage;
            _gatewaySession.ConnectStarted += processGatewaySessionConnectStarted;
            _gatewaySession.StateChanged += processGatewaySessionStateChanged;

            _queryManager.OrderQueryResponseArrived += processOrderQueryResponse;

            // The engine and the bracket controller are created in Start, not in the constructor,
            // so IBrackets and applyOrderStatus need Start to have run first.
            _algorithmIdEngine = new AlgorithmIdEngine();
            _bracketOrdersController = new BracketOrderControllerImpl(_algorithmIdEngine);
            _bracketOrdersController.BracketOrderChanged += processBracketOrderChanged;
        }

        public void Stop()
        {
            _logger.Debug("OrderManager unsubscribing from events.");
            _gatewaySession.OrderEvent -= processOrderEvent;
            _gatewaySession.RejectMessage -= processRejectMessage;
            _gatewaySession.ConnectStarted -= processGatewaySessionConnectStarted;
            _gatewaySession.StateChanged -= processGatewaySessionStateChanged;

            _queryManager.OrderQueryResponseArrived -= processOrderQueryResponse;

            _bracketOrdersController.BracketOrderChanged -= processBracketOrderChanged;

            // Stop clears the same state as a new connect, but leaves the bracket controller's
            // chains in place.
            clearInternalData();
        }

        private void clearInternalData()
        {
            signOffForConvertingToMarket();

            _allOrdersByKey.Clear();
            _allTransactionsByKey.Clear();
            _allOrderChainRootsByGuid.Clear();
        }


        private readonly Core.Logger.ILogger _logger;
        private readonly DataAccess.Gateway.IGatewaySession _gatewaySession;
        private readonly Queries.IQueryManager _queryManager;
        private readonly IOrderNotificationMonitor _orderNotificationMonitor;
        private readonly ITimeManager _timeManager;
        private readonly OrderActionQueue _orderActionQueue;
        private AlgorithmIdEngine _algorithmIdEngine;
        private IBracketOrdersController _bracketOrdersController;

        /// <summary>
        /// Processes aggregated environment change event for this instance since last call of this method.
        /// Can be called in a separate thread. Processing must be synchronized in this case.
        /// </summary>
        /// <param name="environmentChangeMask">Indicates what fields of the environment have been changed.</param>
        /// <param name="accountIdentifiersList"> Contains a list of account identifiers in case Logon message was processed otherwise = null. </param>
        public void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList)
        {
        }


        /// <summary>
        /// Processes statement event for this instance in GUI thread.
        /// </summary>
        /// <param name="statementExData">Statement data.</param>
        /// <param name="orders">Orders that should not be removed.</param>
        public void ProcessStatementEvent(StatementExData statementExData, HashSet<string> orders)
        {
            StringBuilder deleteInfo = new StringBuilder();
            deleteInfo.AppendFormat("As a result of Statement event for account={0} following orders were removed: ", statementExData.AccountId);
            removeOrdersAndRelatedTransactions(order => orderMatchesToFilter(order, statementExData, orders), deleteInfo);
            _logger.Info(deleteInfo.ToString());
        }

        /// <summary>
        /// Processes currency event for this instance in GUI thread.
        /// </summary>
        /// <param name="fcm"></param>
        public void ProcessCurrentDayCurrencyEvent(int fcm)
        {

        }


        public void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData)
        {
            foreach (AccountData removedAccount in accountAuthData.RemovedAcccounts)
            {
                int removedAccountId = removedAccount.AccountID;
                StringBuilder deleteInfo = new StringBuilder();
                deleteInfo.AppendFormat("Authorization to the account = {0} has been removed. Following orders were removed: ", removedAccountId);
                removeOrdersAndRelatedTransactions(order => order.AccountId == removedAccountId, deleteInfo);
                _logger.Info(deleteInfo.ToString());

                _queryManager.ClearCacheForAccount(removedAccount.AccountID);
            }

            // The report event fires once for all removed accounts together, not once per account.
            if (accountAuthData.RemovedAcccounts.Count > 0 && CancelOrdersReportChanged != null)
                CancelOrdersReportChanged();
        }

        private void removeOrdersAndRelatedTransactions(Func<IOrder, bool> filter, StringBuilder logMessage)
        {
            List<OrderKey> keysToRemove = new List<OrderKey>();
            // Keys are collected and removed after the loop, because removing entries while
            // iterating over the dictionary would throw.
            foreach (var order in _allOrdersByKey.Values)
            {
                if (filter(order))
                {
                    logMessage.AppendFormat("{0}|{1}|{2}, ", order.NameFromClient, order.OriginalIdFromGateway, order.GuidFromClient);
                    removeWaitingForConversionToMarket(order);
                    keysToRemove.Add(order.UniqueIdentifier);
                    
                    BizCollectionBridge<IOrder>.RemoveBizObjectFromAllCollections(order);

                    // The whole chain root is dropped even if other orders in it stay.
                    if (order.OrderChain != null)
                    {
                        var chainRoot = order.OrderChain.Root;
                        if (_allOrderChainRootsByGuid.ContainsKey(chainRoot.GuidFromClient))
                        {
                            _allOrderChainRootsByGuid.Remove(chainRoot.GuidFromClient);
                        }
                    }
                }
            }

            foreach (OrderKey removedOrderKey in keysToRemove)
            {
                _allOrdersByKey.Remove(removedOrderKey);
            }

            {
                List<TransactionKey> toRemoveTransactions = new List<TransactionKey>();
                foreach (ITransaction transaction in _allTransactionsByKey.Values)
                {
                    // Transactions are filtered by their order with the same rule, so they go
                    // together with their orders even after the orders have been removed from the
                    // map.
                    if (filter(transaction.Order))
                    {
                        toRemoveTransactions.Add(transaction.UniqueIdentifier);
                        BizCollectionBridge<ITransaction>.RemoveBizObjectFromAllCollections(transaction);
                    }
                }

                foreach (TransactionKey transactionKey in toRemoveTransactions)
                {
                    _allTransactionsByKey.Remove(transactionKey);
                }
            }
        }

        private static bool orderMatchesToFilter(IOrder order, StatementExData data, HashSet<string> ordersToExclude)
        {
            // The statement removes orders of the account whose first gateway transaction came
            // before the cutoff, unless their gateway ID is in the keep set.
            return data.AccountId == order.AccountId && order.FirstTransactionTimeFromGateway < data.CutoffTimestamp && !ordersToExclude.Contains((string)order.OriginalIdFromGateway);
        }
    }
}
