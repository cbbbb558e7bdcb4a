/*
 * Static helpers that test an order against a gateway order state filter, and that translate order
 * duration and modifier values into gateway enablement codes. OrderMatchesFilter checks the
 * order's State, fill count or exception flag, depending on the filter. The two converters are
 * plain mappings that keep no state.
 */
using System;

using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public static class OrderStateUtilities
    {
        public static bool OrderMatchesFilter(GatewayOrderState filter, IOrder order)
        {
            switch (filter)
            {
                case GatewayOrderState.NotFinal:
                    // Contingent also appears under Parked, so a contingent order matches both
                    // filters.
                    return (order.State == OrderState.NA) ||
                           (order.State == OrderState.InTransit) ||
                           (order.State == OrderState.InOrderBook) ||
                           (order.State == OrderState.InTransitTimeout) ||
                           (order.State == OrderState.InCancel) ||
                           (order.State == OrderState.InModify) ||
                           (order.State == OrderState.LiffeDisconnect) ||
                           (order.State == OrderState.Contingent) ||
                           (order.State == OrderState.ActiveAt);
                case GatewayOrderState.Final:
                    // Cancelled orders match both this filter and the Cancelled filter.
                    return (order.State == OrderState.RejectedByGateway) ||
                           (order.State == OrderState.RejectedByFCM) ||
                           (order.State == OrderState.Expired) ||
                           (order.State == OrderState.Cancelled) ||
                           (order.State == OrderState.Filled) ||
                           (order.State == OrderState.Busted);
                case GatewayOrderState.Filled:
                    // Any fill counts, so a partly filled working order matches both Filled and
                    // NotFinal.
                    return order.CurrentFillCount > 0;

                case GatewayOrderState.Exception:
                    return (order.HasException);

                case GatewayOrderState.Parked:
                    return order.State == OrderState.ParkedByGateway || 
                           order.State == OrderState.Contingent ||
                           order.State == OrderState.ParkedBracketOrder;
                
                case GatewayOrderState.Cancelled:
                    return order.State == OrderState.Cancelled;
            }
            // Every filter value without a case above throws, rather than returning false.
            throw new ApplicationException("GatewayStateOrderFilter:  Trying to Match an unsupported GatewayOrderState.");
        }

        public static EnablementsOrderDuration ConvertOrderDuration(OrderDuration duration)
        {
            switch (duration)
            {
                case OrderDuration.Day:
                    return EnablementsOrderDuration.DAY;
                case OrderDuration.GoodTillDate:
                    return EnablementsOrderDuration.GTD;
                case OrderDuration.GoodTillCancelled:
                    return EnablementsOrderDuration.GTC;
                case OrderDuration.FillOrKill:
                    return EnablementsOrderDuration.FOK;
                case OrderDuration.FillAndKill:
                    return EnablementsOrderDuration.FAK;
                case OrderDuration.AtTheOpen:
                    return EnablementsOrderDuration.OO;
                case OrderDuration.AtTheClose:
                    return EnablementsOrderDuration.OC;
                case OrderDuration.GoodTillTime:
                    return EnablementsOrderDuration.GTT;
                default:
                    // Durations without a mapping become NONE instead of throwing, unlike
                    // OrderMatchesFilter.
                    return EnablementsOrderDuration.NONE;
            }
        }

        public static EnablementsOrderModifier ConvertOrderModifier(OrderModifier modifier)
        {
            // Starts from WITHOUTINSTRUCTIONS and ORs in one flag for each property that is set.
            // Properties that are not set OR in WITHOUTINSTRUCTIONS again. For example,
            // all-or-none plus iceberg gives WITHOUTINSTRUCTIONS | AON | ICBRG.
            var gatewayModifier = EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
            gatewayModifier |= modifier.HasAllOrNoneFlag ? EnablementsOrderModifier.AON : EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
            gatewayModifier |= modifier.HasIcebergOrderFlag ? EnablementsOrderModifier.ICBRG : EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
            gatewayModifier |= modifier.HasQuantityTriggeredFlag ? EnablementsOrderModifier.QTS : EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
            gatewayModifier |= modifier.HasTrailingPriceFlag ? EnablementsOrderModifier.TRAIL : EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
            gatewayModifier |= modifier.HasFunariOrderFlag ? EnablementsOrderModifier.FUNARI : EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
            gatewayModifier |= modifier.HasMarketIfTouchOrderFlag ? EnablementsOrderModifier.MIT : EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
            return gatewayModifier;
        }
    }
}
