using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Contains the information about 1 trade
    /// Immutable, thread safe
    /// </summary>
    public sealed class TradeData
    {
        public const int DEFAULT_LEG_NUMBER = 1;

        /// <summary>
        /// Date and time of the trade on Exchange
        /// Read Only, never null
        /// </summary>
        public readonly DateTime When;

        /// <summary>
        /// Quantity of long contracts (assetTypeID buy)
        /// Positive or zero only
        /// Read Only
        /// </summary>
        public readonly Int32 LongValue;

        /// <summary>
        /// Quantity of short contracts (assetTypeID sell)
        /// Positive or zero only
        /// Read Only
        /// </summary>
        public readonly Int32 ShortValue;

        /// <summary>
        /// Gateway specific full name of the trading object including exchangeId.
        /// Trailing spaces are removed automatically in token names.
        /// Read Only, never null.
        /// </summary>
        public readonly string FullSymbol;

        /// <summary>
        /// Trading price, in decimal format
        /// Positive or zero only
        /// Read Only
        /// </summary>
        public readonly decimal TradePrice;

        /// <summary>
        /// Price as it appear in protocol format, no transformations are applied.
        /// </summary>
        public readonly string DisplayPrice;

        /// <summary>
        /// Client account Id this trade was reported for
        /// Read Only
        /// </summary>
        public readonly int AccountID;

        public readonly GatewayId TradeID;
        public readonly GatewayId TransactionID;
        public readonly GatewayId OrderID;
        public readonly int LegNumber;
        public readonly string ExchangeContractName;
        public readonly string TraderFullName;

        public readonly DateTime StatementDate;

        //This type must be TradeType.REAL or TradeType.HISTORICAL
        public readonly TradeType TradeType;

        private readonly decimal _amountOfMoneySpend;
        private readonly long _quantity;
        private readonly string _uniqueIdentifier;
        private readonly string _currencySymbol;

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Pre-existing unittested constructor")]
        public TradeData(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue, decimal tradePrice, int accountId,
                 GatewayId gwTradeId, GatewayId transactionId, GatewayId orderId, TradeType tradeType, string currencySymbol, string displayPrice,
                 int legNumber, string exchangeContractName, string traderFullName, DateTime statementDate)
        {
            AccountID = accountId;
            TradeID = gwTradeId;
            TransactionID = transactionId;
            OrderID = orderId;
            TradeType = tradeType;
            LegNumber = legNumber;
            ExchangeContractName = exchangeContractName;
            TraderFullName = traderFullName;
            StatementDate = statementDate;

            // The assignments above run before validation, but a throw discards the whole object,
            // so the order has no visible effect.
            if (string.IsNullOrEmpty(fullNameInGatewayFormat)) throw new ArgumentNullException("fullNameInGatewayFormat");
            if (string.IsNullOrEmpty(currencySymbol)) throw new ArgumentNullException("currencySymbol");
            if (longValue < 0) throw new ArgumentException("longValue cannot be negative");
            if (shortValue < 0) throw new ArgumentException("shortValue cannot be negative");
            // Exactly one side must be nonzero: for example long 5 with short 0 is accepted, while
            // 0/0 or 5/3 is rejected.
            if (longValue == 0 && shortValue == 0) throw new ArgumentException("Either longValue or shortValue must be zero, but not both");
            if (longValue != 0 && shortValue != 0) throw new ArgumentException("Either longValue or shortValue must be zero, but not both");

            When = when;
            // Symbol and currency are upper-cased with the invariant culture, so comparisons do
            // not depend on the user's locale.
            FullSymbol = fullNameInGatewayFormat.ToUpper(CultureInfo.InvariantCulture);
            _currencySymbol = currencySymbol.ToUpper(CultureInfo.InvariantCulture);
            DisplayPrice = displayPrice;
            LongValue = longValue;
            ShortValue = shortValue;
            TradePrice = tradePrice;

            // For real trades this should ideally contain AccountId, GwtradeId,
            // TransactionId and orderId but due to the inconsistency in implementation, we use this.
            _uniqueIdentifier = GetHashCode() + FullSymbol;
            // Only one side is nonzero, so the sum is just that side's quantity, e.g. long 5 gives
            // 5.
            _quantity = LongValue + ShortValue;
            // For example a price of 101.25 with a quantity of 4 gives 405.00.
            _amountOfMoneySpend = TradePrice * _quantity;
        }

        public TradeData(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue, decimal tradePrice, int accountId,
                TradeType tradeType, string currencySymbol, string displayPrice, DateTime statementDate)
            : this(when, fullNameInGatewayFormat, longValue, shortValue, tradePrice, accountId, GatewayId.Empty, GatewayId.Empty, GatewayId.Empty, tradeType,
                 currencySymbol, displayPrice, DEFAULT_LEG_NUMBER, string.Empty, string.Empty, statementDate)
        {
            // The base constructor has already run by the time this check throws.
            if (tradeType == TradeType.Real) throw new ArgumentException("This constructor is for historical trades only!", "tradeType");
        }

        /// <summary>
        /// Total amount of money spend on all contracts of this trade.
        /// In decimal format.
        /// </summary>
        public decimal AmountOfMoneySpend
        {
            get { return _amountOfMoneySpend; }
        }

        public string CurrencySymbol
        {
            get { return _currencySymbol; }
        }

        public long Quantity
        {
            get { return _quantity; }
        }

        public string UniqueIdentifier
        {
            get { return _uniqueIdentifier; }
        }
    }
}
