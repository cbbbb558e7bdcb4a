using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using QUAREVIA.Trader.Core;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

#pragma warning disable 1591
namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// Counts cancellable orders in one pass over the collection. The counts are fixed at
    /// construction and never refreshed.
    /// </summary>
    public class CancelOrdersReport
    {
        // All numbers are the number of cancelable orders (orders that are in a working
        // state and allow cancellation)
        /// <summary>
        /// Number of buy orders that match both the account and symbol.
        /// </summary>
        public int BuyOrdersByFilterCount { get; private set; }
        /// <summary>
        /// Number of sell orders that match both the account and symbol.
        /// </summary>
        public int SellOrdersByFilterCount { get; private set; }
        /// <summary>
        /// Number of buy orders that match the account, but no necessarily all symbols.
        /// </summary>
        public int BuyOrdersOnAccountCount { get; private set; }
        /// <summary>
        /// Number of sell orders that match the account, but no necessarily all symbols.
        /// </summary>
        public int SellOrdersOnAccountCount { get; private set; }

        public int BuyOrdersGlobalCount { get; private set; }
        public int SellOrdersGlobalCount { get; private set; }

        /// <summary>
        /// A null fullSymbolName puts every symbol on the account into the ByFilter counts, so they
        /// then equal the OnAccount counts.
        /// </summary>
        internal CancelOrdersReport(IEnumerable<IOrder> orders, int accountId, string fullSymbolName)
        {
            foreach (IOrder order in orders)
            {
                // An order that cannot be cancelled is skipped for every count, whatever its
                // state.
                if (order.CanBeCancelled)
                {
                    // The global counts use IsWorkingOrder and ignore the account, while the
                    // per-account counts below use InWorkingState. The two checks are separate and
                    // may not agree.
                    if (order.IsWorkingOrder())
                    {
                        // Any side other than Buy is counted as a sell.
                        if (order.Side == OrderSide.Buy)
                            ++BuyOrdersGlobalCount;
                        else
                            ++SellOrdersGlobalCount;
                    }
                    if (order.AccountId == accountId && order.InWorkingState())
                    {
                        if (order.Side == OrderSide.Buy)
                        {
                            // Symbol match is exact string equality. The ByFilter counts are
                            // always a subset of the OnAccount counts on the same side.
                            if (fullSymbolName == null || fullSymbolName == order.Symbol)
                                ++BuyOrdersByFilterCount;
                            ++BuyOrdersOnAccountCount;
                        }
                        else
                        {
                            if (fullSymbolName == null || fullSymbolName == order.Symbol)
                                ++SellOrdersByFilterCount;
                            ++SellOrdersOnAccountCount;
                        }
                    }
                }
            }
        }
    }
}
