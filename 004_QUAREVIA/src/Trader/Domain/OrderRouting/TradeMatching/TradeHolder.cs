using QUAREVIA.Trader.DataAccess.Data;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Core.ApplicationServices;
using QUAREVIA.Trader.Core.Configuration;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments;
using QUAREVIA.Trader.Core.ApplicationServices.Threading;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Connectivity;
using QUAREVIA.Trader.Domain.Authentication;
using QUAREVIA.Trader.Domain.Authentication.Account;
using QUAREVIA.Trader.DataAccess.DataServer.Account;
using QUAREVIA.Trader.DataAccess.DataServer.Instrument;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.OrderRouting;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Core.Logging;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Stops;
using QUAREVIA.Trader.Domain.OrderRouting.TradeRatio;
using QUAREVIA.Trader.Domain.Instruments.ExchangeInfo;
using Microsoft.ApplicationBlocks.ConfigurationManagement;
using QUAREVIA.Trader.Domain.OrderRouting.Options;
using QUAREVIA.Trader.DataAccess.DataServer.Quotes;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.TradingDay;
using System.Xml.Serialization;
using QUAREVIA.Trader.Domain.Position;
using QUAREVIA.Trader.Domain.Instruments.Exchanges;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    /// <summary>
    /// Holds an ITrade object together with its remaining quantity for trade matching.
    /// </summary>
    internal sealed class TradeHolder
    {
        /// <summary>
        /// Wraps a trade together with a quantity that matching can use up, while the trade itself
        /// is left untouched.
        /// </summary>
        public readonly ITradeInternal Trade;
        public int RemainingQuantity;

        public TradeHolder(ITrade trade)
        {
            Trade = (ITradeInternal)trade;
            // The starting quantity is the long value when it is positive, otherwise the short
            // value. A trade with both values at zero starts at zero.
            RemainingQuantity = (trade.LongValue > 0) ? trade.LongValue : trade.ShortValue;
        }
    }
}
