using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    /// <summary>
    /// Trade business object
    /// </summary>
    public interface ITrade : IIdentityProvider<string>
    {
        /// <summary>
        /// Type of the trade.
        /// </summary>
        /// <value>The type of trade.</value>
        TradeType TradeType { get; }

        /// <summary>
        /// Gets the full symbol.
        /// </summary>
        /// <value>The full symbol.</value>
        string FullSymbol { get; }

        /// <summary>
        /// Gets the account id.
        /// </summary>
        /// <value>The account id.</value>
        int AccountId { get; }

        /// <summary>
        /// Local trade Id.
        /// </summary>
        int LocalTradeId { get; }

        /// <summary>
        /// Gets the trade id.
        /// </summary>
        /// <value>The id.</value>
        GatewayId TradeId { get; }

        /// <summary>
        /// Gets the transaction id.
        /// </summary>
        /// <value>The transaction id.</value>
        GatewayId TransactionId { get; }

        /// <summary>
        /// Gets the order id.
        /// </summary>
        /// <value>The order id.</value>
        GatewayId OrderId { get; }

        /// <summary>
        /// Gets the long value.
        /// </summary>
        /// <value>The long value.</value>
        int LongValue { get; }

        /// <summary>
        /// Gets the short value.
        /// </summary>
        /// <value>The short value.</value>
        int ShortValue { get; }
        
        /// <summary>
        /// Gets the time of the trade i.e. fill.
        /// </summary>
        /// <value>The when.</value>
        DateTime When { get; }

        /// <summary>
        /// Gets the currency symbol.
        /// </summary>
        /// <value>The currency symbol.</value>
        string CurrencySymbol { get; }

        /// <summary>
        /// Gets transaction price multiplies by transaction quantity.
        /// </summary>
        /// <remarks> Can be <c>null</c> id include non aggregated fees. </remarks>
        decimal? AmountOfMoneySpend { get; }

        /// <summary>
        /// Gets summary absolute value for long and short.
        /// </summary>
        long Quantity { get; }

        /// <summary>
        /// Gets the leg number.
        /// </summary>
        /// <value>The leg number.</value>
        int LegNumber { get; }

        /// <summary>
        /// Gets the exchange contract ID.
        /// </summary>
        /// <value>The exchange contract ID.</value>
        string ExchangeContractName { get; }

        /// <summary>
        /// Gets the full name of the trader ID.
        /// </summary>
        /// <value>The full name of the trader ID.</value>
        string TraderFullName { get; }

        /// <summary>
        /// Gets the decimal value of the trade.
        /// </summary>
        /// <value>The price.</value>
        string DisplayPrice { get; }

        /// <summary>
        /// Gets the price of the trade.
        /// </summary>
        /// <remarks>
        /// Value can be null, e.g. for manual Buy fills
        /// For manual sell fills, it will contain what will happen when buy counterpart is entered, for instance
        /// </remarks>
        decimal? TradePrice { get; }

        /// <summary>
        /// Gets the initial trade price. This value shouldn't be modified when trade is aggregated.
        /// </summary>
        /// <value>
        /// The initial trade price.
        /// </value>
        decimal InitialTradePrice { get; }

        /// <summary>
        /// Gets the OTE value of the trade.
        /// </summary>
        /// <remarks>
        /// When OTE is not available, it is <c>null</c>
        /// Use <see cref="CanHaveOte"/> to determine whether OTE can be calculated or not
        /// </remarks>
        decimal? OTE { get; }

        /// <summary>
        /// Gets the UPL value of the trade.
        /// </summary>
        /// <remarks>
        /// When UPL is not available, it is <c>null</c>
        /// Use <see cref="CanHaveUpl"/> to determine whether UPL can be calculated or not
        /// </remarks>
        decimal? UPL { get; }

        /// <summary>
        /// Gets MVO value of the trade.
        /// </summary>
        /// <remarks>
        /// When MVO not available, it is <c>null</c>
        /// Use <see cref="CanHaveMvo"/> to determine whether MVO can be calculated or not
        /// </remarks>
        decimal? MVO { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can have OTE.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can have OTE; otherwise, <c>false</c>.
        /// </value>
        bool CanHaveOte { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can have UPL.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can have UPL; otherwise, <c>false</c>.
        /// </value>
        bool CanHaveUpl { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can have MVO.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can have MVO; otherwise, <c>false</c>.
        /// </value>
        bool CanHaveMvo { get; }

        /// <summary>
        /// Gets a value indicating whether this OTE is calculated as requested in configuration
        /// </summary>
        /// <value>
        /// <c>true</c> if is calculated as requested; otherwise, <c>false</c>.
        /// </value>
        bool IsOTECalculatedAsRequested { get; }

        /// <summary>
        /// Gets the statement date.
        /// </summary>
        /// <value>
        /// The statement date.
        /// </value>
        DateTime StatementDate { get; }
    }
}
