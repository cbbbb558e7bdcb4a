using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Stores trade information.
    /// </summary>
    public class GatewayTrade
    {
        #region Public Members

        /// <summary>
        /// Statement date for this trade that is sent by the Gateway directly from custom historical trades
        /// transactions file.
        /// </summary>
        public readonly DateTime StatementDate;

        /// <summary>
        /// When.
        /// </summary>
        public readonly DateTime When;

        /// <summary>
        /// FutureOrOption
        /// </summary>
        public readonly FutureOrOption ContractType;

        /// <summary>
        /// Currency.
        /// </summary>
        public readonly string Currency;

        /// <summary>
        /// Gateway trade ID.
        /// </summary>
        public readonly GatewayId GWTradeID;

        /// <summary>
        /// Trade date and time.
        /// </summary>
        public readonly DateTime TradeDate;

        /// <summary>
        /// Display trade price (that's called as price in the original platform, cause there
        /// Display Price means leg price, if legs don't exist - they called it Price).
        /// Cab be null in Spread trade.
        /// </summary>
        public readonly string DisplayPrice;

        /// <summary>
        /// Double Trade price.
        /// </summary>
        public readonly ScaledPrice Price;

        /// <summary>
        /// Side.
        /// </summary>
        public readonly OrderSide Side;

        /// <summary>
        /// Trade size.
        /// </summary>
        public readonly int Size;

        /// <summary>
        /// Trade LegNumber.
        /// </summary>
        public readonly int LegNumber;

        /// <summary>
        /// Trade's Full Symbol.
        /// </summary>
        public readonly string FullSymbol;

        /// <summary>
        /// Creates instance of the Trade wrapper object by by initialized instance of transaction message structure.
        /// </summary>
        /// <param name="trade">Transaction message structure</param>
        public GatewayTrade(
            GatewayTransactionTrade trade
            )
        {
            // Each field is converted separately; an exception from any converter aborts
            // construction.
            StatementDate = GatewayUtilities.ConvertDateTimeFromGWFormat(trade.StatementDate);
            ContractType = GatewayUtilities.ConvertFutureOrOptionFromGWFormat(trade.ContractType);
            Currency = trade.Currency;
            GWTradeID = trade.TradeId;
            // The trade date goes through its own extension conversion rather than the utility
            // used for the statement date and the timestamp.
            TradeDate = trade.TradeDate.ToGatewayDateTime();
            DisplayPrice = trade.DisplayPrice;
            // The optional converter is used because the price may be absent, for example on
            // spread trades where the display price may also be null.
            Price = GatewayUtilities.ConvertPriceFromGWFormatOptional(trade.DoublePrice);
            // Any side value other than Buy maps to Sell.
            Side = (trade.Side == GatewayOrderSide.Buy) ? OrderSide.Buy : OrderSide.Sell;
            Size = GatewayUtilities.ConvertIntFromGWFormat(trade.Size);
            // The leg number is optional, so a trade without legs still converts.
            LegNumber = GatewayUtilities.ConvertIntFromGWFormatOptional(trade.LegNumber);
            FullSymbol = trade.FullSymbol;
            When = GatewayUtilities.ConvertDateTimeFromGWFormat(trade.TimeStamp);
        }

        /// <summary>
        /// Creates instance of the Trade wrapper object by trade blotter properties
        /// </summary>
        public GatewayTrade(FutureOrOption contractType, string currency, string displayPrice, string fullSymbol, GatewayId gWTradeID, int legNumber, ScaledPrice price, OrderSide orderSide, int orderSize, DateTime statementDate, DateTime tradeDate, DateTime when)
        {
            // This overload copies blotter values as given, with no validation or conversion.
            ContractType = contractType;
            Currency = currency;
            DisplayPrice = displayPrice;
            FullSymbol = fullSymbol;
            GWTradeID = gWTradeID;
            LegNumber = legNumber;
            Price = price;
            Side = orderSide;
            Size = orderSize;
            StatementDate = statementDate;
            TradeDate = tradeDate;
            When = when;
        }

        #endregion
    }
}
