/*
 * Pairs a trade with a quantity counter for trade matching. The counter starts from the trade's
 * long side when that is positive, and otherwise from its short side.
 */
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.OrderRouting;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using System.Xml.Serialization;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    /// <summary>
    /// Holds an ITrade object together with its remaining quantity for trade matching.
    /// </summary>
    internal sealed class TradeHolder
    {
        public readonly ITradeInternal Trade;
        public int RemainingQuantity;

        public TradeHolder(ITrade trade)
        {
            // Throws InvalidCastException if the trade does not implement ITradeInternal.
            Trade = (ITradeInternal)trade;
            // Example: LongValue 0 and ShortValue 3 give 3, while LongValue 2 gives 2 whatever
            // ShortValue is.
            RemainingQuantity = (trade.LongValue > 0) ? trade.LongValue : trade.ShortValue;
        }
    }
}
