using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    ///     Represents order transaction.
    /// </summary>
    public interface ITransaction : IIdentityProvider<TransactionKey>
    {
        /// <summary>
        ///     Gets the order this transaction refers to.
        ///     Will return the order from the cache or make a new one if not present in cache.
        /// </summary>
        IOrder Order { get; }

        /// <summary>
        ///     Gets the time of transaction (legacy call-serverTimeOfTransaction).
        /// </summary>
        DateTime TimeOfTransaction { get; }

        /// <summary>
        ///     Gets the id of transaction.
        /// </summary>
        GatewayId TransactionId { get; }

        /// <summary>
        /// Gets order GUID.
        /// </summary>
        Guid OrderGuid { get; }

        /// <summary>
        /// Gets the account id of the order this transaction refers to.
        /// </summary>
        /// <remarks>
        /// Not valid for FillQueryResponse and RiskRejectEvent (see Type), but OrderId is valid.
        /// </remarks>
        int AccountId { get; }

        /// <summary>
        /// Gets the symbol of the order this transaction refers to.
        /// </summary>
        /// <remarks>
        /// Not valid for FillQueryResponse and RiskRejectEvent (see Type), but OrderId is valid.
        /// </remarks>
        string Symbol { get; }

        /// <summary>
        ///     Gets the type of transaction.
        /// </summary>
        OrderTransactionType Type { get; }

        /// <summary>
        ///     Gets whether transaction is historical or not.
        /// </summary>
        bool IsHistorical { get; }

        /// <summary>
        ///     Gets the transaction legs.
        /// </summary>
        IEnumerable<ITransactionLeg> TransactionLegs { get; }

        /// <summary>
        /// Gets the reference transaction id greater than zero only for cancel order cancel transaction.
        /// </summary>
        GatewayId ReferenceTransactionId { get; }

        /// <summary>
        ///     Gets the time of creation (legacy call-machineTimeOfTransaction).
        /// </summary>
        DateTime TimeOfCreation { get; }

        /// <summary>
        ///     Gets the fill price.
        /// </summary>
        ScaledPrice FillPrice { get; }

        /// <summary>
        ///     Gets the price of the fill for previous transaction if applicable.
        /// </summary>
        ScaledPrice PreviousFillPrice { get; }

        /// <summary>
        ///     Gets the size of fill (legacy call-lastFillQuantity).
        /// </summary>
        int FillSize { get; }

        /// <summary>
        ///     Gets the previous size of transaction (legacy call-offsettedQuantity).
        /// </summary>
        int PreviousFillSize { get; }

        /// <summary>
        ///     Gets the reject code (same as Exception ID from legacy code).
        /// </summary>
        int RejectCode { get; }

        /// <summary>
        /// Gets the alert or reject message information.
        /// </summary>
        string Message { get; }

        /// <summary>
        ///     Gets the localized message.
        /// </summary>
        string LocalizedMessage { get; }

        /// <summary>
        /// Gets whether transaction is fully localized or not.
        /// </summary>
        /// <remarks>
        /// Allows to show appropriate tooltip for the alerts/rejects for users.
        /// </remarks>
        bool IsFullyLocalized { get; }

        /// <summary>
        ///     Gets a value indicating whether previous order type is defined or not.
        /// </summary>
        bool HasPreviousOrderType { get; }

        /// <summary>
        ///     Gets a value indicating whether new order type is defined or not.
        /// </summary>
        bool HasNewOrderType { get; }

        /// <summary>
        ///     Gets previous order type.
        /// </summary>
        OrderType PreviousOrderType { get; }

        /// <summary>
        ///     Gets new order type.
        /// </summary>
        OrderType NewOrderType { get; }

        /// <summary>
        ///     Gets the size of previous order.
        /// </summary>
        int PreviousOrderSize { get; }

        /// <summary>
        ///     Gets the size of new order.
        /// </summary>
        int NewOrderSize { get; }

        /// <summary>
        ///     Gets the limit price of previous order.
        /// </summary>
        ScaledPrice PreviousLimitPrice { get; }

        /// <summary>
        ///     Gets the limit price of new order.
        /// </summary>
        ScaledPrice NewLimitPrice { get; }

        /// <summary>
        ///     Gets the stop price of previous order.
        /// </summary>
        ScaledPrice PreviousStopPrice { get; }

        /// <summary>
        ///     Gets the stop price of new order.
        /// </summary>
        ScaledPrice NewStopPrice { get; }
        
        /// <summary>
        /// Gets the previous trail offset.
        /// </summary>
        ScaledPrice PreviouseTrailOffset { get; }

        /// <summary>
        /// Gets the new trail offset.
        /// </summary>
        /// <value>The new trail offset.</value>
        ScaledPrice NewTrailOffset { get; }

        /// <summary>
        /// Gets the old order duration.
        /// </summary>
        GatewayDurationType? OldOrderDuration { get; }

        /// <summary>
        /// Gets the new order duration.
        /// </summary>
        GatewayDurationType? NewOrderDuration { get; }

        /// <summary>
        /// Gets the value indicating whether this instance has referenced transaction.
        /// </summary>
        bool HasReferencedTransaction { get; }
    }
}
