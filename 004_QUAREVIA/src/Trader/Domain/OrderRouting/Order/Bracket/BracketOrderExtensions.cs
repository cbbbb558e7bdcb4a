/*
 * Helpers that classify an order's role in a bracket and find its sibling target and stop-loss
 * orders. Whether an order is a first or second leg is looked up in the order manager's bracket
 * registry by the client GUID. The target and stop-loss roles follow only from the order type.
 * Finding siblings goes through the parent of the order's chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    public static class BracketOrderExtensions
    {
        public static bool IsFirstBracketOrderLeg(this IOrder order)
        {
            // An order is a first leg when the registry lists at least one second leg for its
            // GUID.
            return !ComponentHome<IOrderManager>.GetComponent().
                        IBrackets.GetSecondLegs(order.GuidFromClient).IsNullOrEmpty();
        }

        public static bool IsSecondBracketOrderLeg(this IOrder order)
        {
            // An order is a second leg when its recorded first-leg id is not Guid.Empty.
            return ComponentHome<IOrderManager>.GetComponent().
                        IBrackets.GetFirstLegId(order.GuidFromClient) != Guid.Empty;
        }

        public static bool IsTargetBracketOrder(this IOrder order)
        {
            return order.Type == OrderType.Limit;
        }

        public static bool IsStopLossBracketOrder(this IOrder order)
        {
            return order.Type == OrderType.Stop ||
                   order.Type == OrderType.StopLimit;
        }

        public static IOrder GetTargetOrder(this IOrder order)
        {
            // Returns null when there is no chain or no chain parent, since there is then nothing
            // to search.
            return order.OrderChain == null || order.OrderChain.Parent == null
                     ? null //it should be null for database-created brackets
                     : order.OrderChain.Parent.GetAllOrdersList().GetTargetOrder();
        }

        public static IOrder GetStopLossOrder(this IOrder order)
        {
            return order.OrderChain == null || order.OrderChain.Parent == null
                     ? null //it should be null for database-created brackets
                     : order.OrderChain.Parent.GetAllOrdersList().GetStopLossOrder();
        }

        public static IOrder GetTargetOrder(this IEnumerable<IOrder> secondLeg)
        {
            // Returns the first Limit order in sequence order, or null when there is none or the
            // sequence is empty.
            return secondLeg.FirstOrDefault(secondLegOrder => secondLegOrder.IsTargetBracketOrder());
        }

        public static IOrder GetStopLossOrder(this IEnumerable<IOrder> secondLeg)
        {
            return secondLeg.FirstOrDefault(secondLegOrder => secondLegOrder.IsStopLossBracketOrder());
        }
    }
}
