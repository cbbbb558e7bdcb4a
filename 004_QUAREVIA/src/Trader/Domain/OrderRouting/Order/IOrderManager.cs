using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    ///     Interface for component responsible for orders management in model.
    /// </summary>
    [ComponentName("OrderManager")]
    public interface IOrderManager
    {
        /// <summary>
        /// Event that will happen upon TransactionReceived
        /// </summary>
        event Action<ITransaction> TransactionReceived;

        /// <summary>
        /// Returns Bracket Order Controller.
        /// </summary>
        /// <value>The brackets.</value>
        IBracketOrdersController IBrackets { get; }

        /// <summary>
        ///     Sends the order action message.
        /// </summary>
        /// <param name="orderActionMessage">The order action message to send.</param>
        void SendOrderAction(GatewayOrderActionMessage orderActionMessage);

        /// <summary>
        ///     Gets an order business object by <see cref="OrderKey"/>.
        /// </summary>
        /// <param name="orderKey">The order key.</param>
        /// <returns>Order object if found.</returns>
        IOrder GetOrderBiz(OrderKey orderKey);

        /// <summary>
        ///     Gets the business order collection filtered by <see cref="IOrder"/> filter criteria
        /// </summary>
        /// <param name="filters">Filter which will be applied to the collection.</param>
        /// <returns>Order collection.</returns>
        IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters);

        /// <summary>
        ///     Gets the business order collection filtered by <see cref="IOrder"/> filter criteria
        ///     and sorted by custom object.
        /// </summary>
        /// <param name="filters">Filter which will be applied to the collection.</param>
        /// <param name="sorts">Sort order.</param>
        /// <returns>Order collection.</returns>
        IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters, ISort<IOrder> sorts);

        /// <summary>
        ///     Gets the business transaction collection filtered by <see cref="ITransaction"/> filter criteria.
        /// </summary>
        /// <param name="filters">Filter which will be applied to the collection.</param>
        /// <returns>Transaction collection.</returns>
        ITransactionCollection GetTransactionBizCollection(IFilter<ITransaction> filters);

        /// <summary>
        ///     Gets the business transaction collection filtered by <see cref="ITransaction"/> filter criteria
        ///     and sorted by custom object.
        /// </summary>
        /// <param name="filters">Filter which will be applied to the collection.</param>
        /// <param name="sorts">Sort order.</param>
        /// <returns>Transaction collection.</returns>
        ITransactionCollection GetTransactionBizCollection(IFilter<ITransaction> filters, ISort<ITransaction> sorts);

        /// <summary>
        ///     Fires when cancel orders report was changed.
        /// </summary>
        event Action CancelOrdersReportChanged;

        /// <summary>
        ///     Returns report containing all the "cancel at specified time" orders. It's updated on every change in the orders list.
        /// </summary>
        /// <returns>Last updated cancel order report.</returns>
        /// <param name="accountId">Account ID.</param>
        /// <param name="fullSymbolName">Full contract symbol.</param>
        CancelOrdersReport GetCancelOrdersReport(int accountId, string fullSymbolName);

        /// <summary>
        /// Places compound order. In case of scale, bracket and algo orders, guid of existing
        ///     order should be passed as first parameter.
        /// </summary>
        /// <param name="compoundType"> Type of order.</param>
        /// <param name="orders">Orders to be sent. In case of Scale, Bracket, Algo orders, array
        /// should contain one order with guid of existing order.</param>
        /// <param name="algorithmId">Algorithm's ID.</param>
        /// <returns>True if the action was handled.</returns>
        bool PlaceCompoundOrder(CompoundOrderType compoundType, IOrder[] orders, AlgorithmId algorithmId);

        /// <summary>
        /// Places compound order. In case of scale, bracket and algo orders, guid of existing
        ///     order should be passed as first parameter.
        /// </summary>
        /// <param name="compoundType"> Type of order.</param>
        /// <param name="existingOrderId"> Guid of existing order.</param>
        /// <param name="placeOrders">PlaceOrder messages to be sent.</param>
        /// <param name="algorithmId">Algorithm's ID.</param>
        /// <returns>True if the action was handled.</returns>
        bool PlaceCompoundOrder(CompoundOrderType compoundType, Guid existingOrderId, PlaceOrderMessage[] placeOrders, AlgorithmId algorithmId);

        /// <summary>
        ///     Cancels the orders that can expire when logging out.
        /// </summary>
        /// <param name="accountIds">Accounts on which session is about to end.</param>
        void CancelOrdersThatCanExpire(List<int> accountIds);

        /// <summary>
        /// Converts the stop market order to market.
        /// </summary>
        /// <param name="order">The order.</param>
        void ConvertToMarket(IOrder order);

        /// <summary>
        /// Raised when Order business object receives transaction with reject.
        /// </summary>
        event Action<ITransaction> OrderAlertReceived;

        /// <summary>
        /// Raised when Order business object receives transaction with reject and cannot handle it.
        /// </summary>
        event Action<OrderRejectInfo> OrderRejected;

        /// <summary>
        /// Waits the for convert to market.
        /// </summary>
        /// <param name="orderKey"> The order key.</param>
        /// <returns>Whether convert to market action was accepted or not</returns>
        bool WaitConvertToMarket(OrderKey orderKey);
    }
}
