using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    ///     Represents the transaction leg business object.
    /// </summary>
    public interface ITransactionLeg : IIdentityProvider<GatewayId>
    {
        /// <summary>
        ///     Gets the side.
        /// </summary>
        OrderSide Side { get; }

        /// <summary>
        /// Gets the full gateway symbol.
        /// </summary>
        string FullSymbol { get; }

        /// <summary>
        ///     Gets the time when transaction happened.
        /// </summary>
        /// <remarks>Corresponds to legacy {TransactionLeg}.TransactionTime value</remarks>
        DateTime When { get; }

        /// <summary>
        /// Gets the leg number.
        /// </summary>
        int LegNumber { get; }

        /// <summary>
        ///     Gets the size.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Gets the price.
        /// </summary>
        /// <value>The decimal price.</value>
        decimal DecimalPrice { get; }

        /// <summary>
        /// Gets the trade id.
        /// </summary>
        GatewayId TradeId { get; }

        /// <summary>
        ///     Gets the currency of order leg contract.
        /// </summary>
        string Currency { get; }

        /// <summary>
        /// Gets the display price.
        /// </summary>
        string DisplayPrice { get; }

        /// <summary>
        /// Gets the statement date.
        /// </summary>
        /// <value>
        /// The statement date.
        /// </value>
        DateTime StatementDate { get; }
    }
}
