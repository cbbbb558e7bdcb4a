using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    ///     Represents a business order object.
    /// </summary>
    public interface IOrder : INotificationProvider<IOrder>, IIdentityProvider<OrderKey>
    {
        /// <summary>
        ///     Gets the order name given by the client.
        /// </summary>
        string NameFromClient { get; }

        /// <summary>
        ///     Gets the source system id.
        /// </summary>
        int SourceSystemId { get; }

        /// <summary>
        ///     Gets the order symbol.
        /// </summary>
        string Symbol { get; }

        /// <summary>
        ///     Gets the account id.
        /// </summary>
        int AccountId { get; }

        /// <summary>
        ///     Gets the time when the client placed the order.
        /// </summary>
        DateTime PlacedOrderTimeFromClient { get; }

        /// <summary>
        ///     Gets the order state.
        /// </summary>
        OrderState State { get; }

        /// <summary>
        ///     Gets the order type.
        /// </summary>
        OrderType Type { get; }

        /// <summary>
        ///     Gets the order side.
        /// </summary>
        OrderSide Side { get; }

        /// <summary>
        ///     Gets the order size.
        /// </summary>
        int Size { get; }

        /// <summary>
        ///     Gets the order GUID given by the client.
        /// </summary>
        Guid GuidFromClient { get; }

        /// <summary>
        ///     Gets or sets the order chain the order belongs to.
        /// </summary>
        IOrderChain OrderChain { get; set; }

        /// <summary>
        ///     Gets the current filled size.
        /// </summary>
        int CurrentFillSize { get; }

        /// <summary>
        ///     Gets the current number of fills.
        /// </summary>
        int CurrentFillCount { get; }

        /// <summary>
        ///     Gets whether the order has an exception.
        /// </summary>
        bool HasException { get; }

        /// <summary>
        ///     Gets the original id from gateway.
        /// </summary>
        GatewayId OriginalIdFromGateway { get; }

        /// <summary>
        ///     Gets whether the order chain can be changed.
        /// </summary>
        bool CanOrderChainBeChanged { get; }

        /// <summary>
        ///     Gets whether the order is a leg of a synthetic order.
        /// </summary>
        bool IsLegOfSyntheticOrder { get; }

        /// <summary>
        ///     Gets whether the order can be cancelled.
        /// </summary>
        bool CanBeCancelled { get; }

        /// <summary>
        ///     Gets the average fill price.
        /// </summary>
        ScaledPrice AverageFillPrice { get; }

        /// <summary>
        ///     Gets whether the order is synthetic.
        /// </summary>
        bool Synthetic { get; }

        /// <summary>
        ///     Gets whether the order is manual.
        /// </summary>
        bool ManualOrder { get; }

        /// <summary>
        ///     Gets the order modifier.
        /// </summary>
        OrderModifier Modifier { get; }

        /// <summary>
        ///     Gets whether the order was sent.
        /// </summary>
        bool Sent { get; }

        /// <summary>
        ///     Gets the time for activate-at orders.
        /// </summary>
        DateTime TimeForActivateAtOrder { get; }

        /// <summary>
        ///     Gets the last business day.
        /// </summary>
        DateTime LastBusinessDay { get; }

        /// <summary>
        ///     Gets the time of the last transaction from gateway.
        /// </summary>
        DateTime LastTransactionTimeFromGateway { get; }

        /// <summary>
        ///     Gets the order duration.
        /// </summary>
        OrderDuration Duration { get; }

        /// <summary>
        ///     Gets the id from exchange.
        /// </summary>
        string IdFromExchange { get; }

        /// <summary>
        ///     Gets the limit price.
        /// </summary>
        ScaledPrice LimitPrice { get; }

        /// <summary>
        ///     Gets the stop price.
        /// </summary>
        ScaledPrice StopPrice { get; }

        /// <summary>
        ///     Gets the primary price.
        /// </summary>
        ScaledPrice PrimaryPrice { get; }

        /// <summary>
        ///     Gets the source user id.
        /// </summary>
        string SourceUserId { get; }

        /// <summary>
        ///     Gets the good till date.
        /// </summary>
        DateTime GoodTillDate { get; }

        /// <summary>
        ///     Gets whether the order can be modified.
        /// </summary>
        bool CanBeModified { get; }

        /// <summary>
        ///     Gets whether the order can be activated.
        /// </summary>
        bool CanBeActivated { get; }

        /// <summary>
        ///     Gets the order comment.
        /// </summary>
        string Comment { get; }

        /// <summary>
        ///     Gets the trail offset.
        /// </summary>
        ScaledPrice TrailOffset { get; }

        /// <summary>
        ///     Gets the trailing peg.
        /// </summary>
        TrailingPeg TrailingPeg { get; }

        /// <summary>
        ///     Gets the trigger quantity.
        /// </summary>
        int TriggerQty { get; }

        /// <summary>
        ///     Gets the visible size.
        /// </summary>
        int VisibleSize { get; }

        /// <summary>
        ///     Gets the time of the first transaction from gateway.
        /// </summary>
        DateTime FirstTransactionTimeFromGateway { get; }

        /// <summary>
        ///     Gets the first business day.
        /// </summary>
        DateTime FirstBusinessDay { get; }

        /// <summary>
        ///     Gets whether a modify request was sent.
        /// </summary>
        bool ModifyRequestSent { get; }

        /// <summary>
        ///     Gets whether a cancel request was sent.
        /// </summary>
        bool CancelRequestSent { get; }

        /// <summary>
        ///     Gets the new size of the modify request.
        /// </summary>
        int ModifyRequestNewSize { get; }

        /// <summary>
        ///     Gets the new stop price of the modify request.
        /// </summary>
        ScaledPrice ModifyRequestNewStopPrice { get; }

        /// <summary>
        ///     Gets the new limit price of the modify request.
        /// </summary>
        ScaledPrice ModifyRequestNewLimitPrice { get; }

        /// <summary>
        ///     Gets the new trail offset of the modify request.
        /// </summary>
        ScaledPrice ModifyRequestNewTrailOffset { get; }

        /// <summary>
        ///     Gets the new id from gateway.
        /// </summary>
        GatewayId NewIdFromGateway { get; }

        /// <summary>
        ///     Gets the latest order status received from gateway.
        /// </summary>
        GatewayOrderStatusMessage LatestOrderStatusFromGateway { get; }

        /// <summary>
        ///     Updates the order state for a chain modification.
        /// </summary>
        void UpdateStateModifyChain();

        /// <summary>
        ///     Updates the order state for a cancel.
        /// </summary>
        void UpdateStateCancel();

        /// <summary>
        ///     Updates the order state for an activation.
        /// </summary>
        void UpdateStateActivate();

        /// <summary>
        ///     Updates the order state for a modification.
        /// </summary>
        /// <param name="size">New size.</param>
        /// <param name="stopPrice">New stop price.</param>
        /// <param name="limitPrice">New limit price.</param>
        /// <param name="trailOffset">New trail offset.</param>
        /// <param name="orderComment">New order comment.</param>
        void UpdateStateModify(int size, ScaledPrice stopPrice, ScaledPrice limitPrice, ScaledPrice trailOffset, string orderComment);
    }
}
