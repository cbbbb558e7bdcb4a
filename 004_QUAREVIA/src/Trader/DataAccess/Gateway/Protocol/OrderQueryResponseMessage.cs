using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Wraps the order statuses collected for an order query, leaving out null entries and
    /// synthetic orders.
    /// </summary>
    public sealed class OrderQueryResponseMessage
    {
        GatewayOrderStatus[] _orderStatuses;

        /// <summary>
        /// The orders in this message.
        /// </summary>
        public GatewayOrderStatus[] Orders
        {
            get { return _orderStatuses; }
        }

        /// <summary>
        /// Returns 0 when the array is null, although the constructor always assigns one.
        /// </summary>
        public int Count
        {
            get
            {
                if (_orderStatuses == null)
                    return 0;
                return _orderStatuses.Length;
            }
        }

        /// <summary>
        /// Unlike most of the response messages, this one is not created from incoming RawMessage
        /// Instead, each order is passed separately to the _processOrder() callback from OnOrderReq(...)
        /// After all orders are processed, we can create this message:
        /// 
        /// new OrderQueryResponseMessage(_orders.ToArray());
        /// </summary>
        /// <param name="orderStatusList"></param>
        public OrderQueryResponseMessage(GatewayOrderStatusMessage[] orderStatusList)
        {
            // A null or empty input produces an empty array rather than null, so Orders can always
            // be enumerated.
            if (orderStatusList != null && orderStatusList.Length > 0)
            {
                ValidateAndCreateGatewayOrders(orderStatusList);
            }
            else
            {
                _orderStatuses = new GatewayOrderStatus[0];
            }
        }
        private void ValidateAndCreateGatewayOrders(GatewayOrderStatusMessage[] orderStatusList)
        {
            var orders = new List<GatewayOrderStatus>(orderStatusList.Length);
            foreach (var m in orderStatusList)
            {
                // Null messages and synthetic orders are dropped, so Count can be smaller than the
                // input length.
                if (m != null && !m.PlaceOrder.IsSyntheticOrder)
                {
                    orders.Add(new GatewayOrderStatus(m));
                }
            }
            _orderStatuses = orders.ToArray();
        }
    }
}
