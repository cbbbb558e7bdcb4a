using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    /// <summary>
    /// Controls bracket orders creation and modification.
    /// </summary>
    public interface IBracketOrdersController
    {
        /// <summary>
        /// Gets bracket order chains collection.
        /// </summary>
        /// <value>The bracket order collection.</value>
        IEnumerable<IOrderChain> BracketOrderChainCollection { get; }

        /// <summary>
        /// Create bracket order chain.
        /// </summary>
        /// <param name="firstLeg">first leg of bracket order</param>
        /// <param name="currency">Currency.</param>
        /// <param name="stopLossOrderDistance">The stop loss order distance.</param>
        /// <param name="targetOrderDistance">The target order distance.</param>
        /// <param name="offsetTicks">number of ticks off the defined price for market order.</param>
        /// <param name="stopLossOrderType">Type of the stop loss order.</param>
        /// <param name="stopLossOrderModifier">modifier for stop loss order.</param>
        /// <param name="targetOrderModifier">modifier for target order.</param>
        /// <param name="hasStopLossOrder">True if order has stop loss.</param>
        /// <param name="hasTargetOrder">True if order has target.</param>
        /// <param name="threshold">size of order that causes the creation of an additional order.</param>
        /// <param name="visibleSize">Visible size.</param>
        /// <exception cref="OrderRejectedException">In case of incorrect modifiers combination.</exception>
        void CreateBracketOrderChain(FirstLeg firstLeg, string currency, int stopLossOrderDistance,
            int targetOrderDistance, int offsetTicks, OrderType stopLossOrderType, OrderModifier stopLossOrderModifier,
            OrderModifier targetOrderModifier, bool hasStopLossOrder, bool hasTargetOrder, int threshold, int visibleSize);

        /// <summary>
        /// Updates bracket orders.
        /// </summary>
        /// <param name="orders">Orders.</param>
        void UpdateBracketOrders(IList<IOrder> orders);

        /// <summary>
        /// Updates second leg price caused trail modifier.
        /// </summary>
        /// <param name="trailingPrice">Trailing Price.</param>
        void UpdateSecondLegPrice(IEnumerable<GatewayTrailingPrice> trailingPrice);

        /// <summary>
        /// Converts to market first order of bracket order chain.
        /// </summary>
        /// <param name="newGuid">New order guid.</param>
        /// <param name="oldGuid">Old order guid.</param>
        void ConvertToMarket(Guid newGuid, Guid oldGuid);

        /// <summary>
        /// gets the second leg/s orders by guid of the first leg.
        /// </summary>
        /// <param name="firstLegGuid">Guid of the first leg.</param>
        /// <returns>Returns list of second legs of the gives bracket order.</returns>
        IEnumerable<IOrder> GetSecondLegs(Guid firstLegGuid);

        /// <summary>
        /// Gets the first leg guid for the given second leg guid.
        /// </summary>
        /// <param name="secondLegGuid">Second leg guid.</param>
        Guid GetFirstLegId(Guid secondLegGuid);

        /// <summary>
        /// gets the id of the first order leg of a bracket order.
        /// </summary>
        /// <param name="firstLegGuid">Guid of the first leg.</param>
        /// <returns>Returns placed order ids of the given bracket order.</returns>
        IEnumerable<Guid> GetPlacedOrderId(Guid firstLegGuid);

        /// <summary>
        /// Cancels the second legs order.
        /// </summary>
        /// <param name="guidFromClient">Second legs order to be cancelled.</param>
        void CancelSecondLegsOrder(Guid guidFromClient);

        /// <summary>
        /// Raised when Bracket order chain changed.
        /// </summary>
        event Action<IOrderChain> BracketOrderChanged;
    }
}
