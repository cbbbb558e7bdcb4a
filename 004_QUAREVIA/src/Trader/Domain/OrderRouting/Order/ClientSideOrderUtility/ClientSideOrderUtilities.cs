using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.ClientSideOrderUtility
{
    /// <summary>
    /// Extentions for Client only orders.
    /// </summary>
    public static class ClientSideOrderUtilities
    {
        /// <summary>
        /// Prepare client order state. Stage#2.5 client only order.
        /// </summary>
        /// <param name="order">Order to send to gateway</param>
        /// <param name="orderState">Order state - Cancelled or Exception</param>
        public static void UpdateClientOnlyOrderState(this IOrder order, OrderState orderState)
        {
            // Only OrderImpl instances are touched; other IOrder implementations are silently
            // ignored.
            OrderImpl orderImpl = order as OrderImpl;
            // Once an order is sent, its state is no longer changed here.
            if (orderImpl != null && !order.Sent)
            {
                orderImpl.State = orderState;
            }
        }

        /// <summary>
        /// Apply prices and size to a client-side-only order.
        /// </summary>
        /// <param name="order">Order to send to gateway</param>
        /// <param name="limitPrice">Limit price to be used as attributes for client-side-only orders</param>
        /// <param name="stopPrice">Stop price to be used as attributes for client-side-only orders</param>
        /// <param name="size">Size</param>
        /// <param name="trailOffset">Trail offset</param>
        public static void ApplyClientOnlyOrder(this IOrder order, ScaledPrice limitPrice, ScaledPrice stopPrice,
                                                    int size,
                                                    ScaledPrice trailOffset)
        {
            OrderImpl orderImpl = order as OrderImpl;
            // Prices and size are applied only before the order is sent; afterwards the call does
            // nothing.
            if (orderImpl != null && !order.Sent)
            {
                orderImpl.ApplyClientSideOrder(limitPrice, stopPrice, size, trailOffset);
            }
        }
    }
}
