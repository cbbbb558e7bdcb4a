using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    ///     Represents a business order object with internal interface.
    /// </summary>
    internal interface IOrderInternal : IOrder
    {
        /// <summary>
        ///     Gets all transactions for this order.
        /// </summary>
        /// <value>The transactions.</value>
        IEnumerable<ITransaction> Transactions { get; }

        /// <summary>
        ///     Starts the action on this order. Updates the order state, stores action guid.
        /// </summary>
        /// <remarks>
        ///     Throws OrderRejectedException if the order state is wrong.
        /// </remarks>
        /// <param name="actionGuid">Guid of the action message.</param>
        void StartAction(Guid actionGuid);

        /// <summary>
        /// Applies OrderStatus to override data which will be used to recalculate price. 
        /// </summary>
        /// <param name="gatewayTrailingPrice">Trailing Price.</param>
        void ApplyOrder(GatewayTrailingPrice gatewayTrailingPrice);

        /// <summary>
        ///     Applies the order status to the order instance.
        /// </summary>
        /// <param name="orderStatus">The order status to apply.</param>
        /// <param name="isOrderUpdateFromQueryResponse">if set to <c>true</c> this is update is from Query Response .</param>
        /// <returns>Whether order is changed.</returns>
        bool ApplyOrder(GatewayOrderStatus orderStatus, bool isOrderUpdateFromQueryResponse);

        /// <summary>
        ///     Tries to reject the action associated with given guid.
        /// </summary>
        /// <param name="orderActionGuid">GUID of the order action.</param>
        /// <returns>Whether the action was rejected.</returns>
        bool RejectAction(Guid orderActionGuid);
    }
}
