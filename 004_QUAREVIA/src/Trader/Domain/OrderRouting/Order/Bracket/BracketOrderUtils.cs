/*
 * Builds the gateway messages for the protective legs of a bracket order, and the message that
 * changes the size of an existing bracket order. The protective legs are a stop-loss and a profit
 * target on the opposite side of a first leg. The first-leg overloads turn a distance into a price
 * offset and record that distance on the first leg. For a market first leg they also take its
 * price from the current market, then hand off to the explicit overloads that build the message.
 * Durations go through an enablement check that falls back to Day when a good-till duration cannot
 * be used, and both protective legs are created parked.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    /// <summary>
    /// Stateless helpers: every value comes from the arguments or from components looked up through
    /// ComponentHome at call time.
    /// </summary>
    internal static class BracketOrderUtils
    {
        #region factory methods

        /// <summary>
        /// Derives the stop-loss from the first leg and writes the computed distance and tick
        /// offset back onto it, so building the message also changes the first leg.
        /// </summary>
        public static PlaceOrderMessage GetPlaceMessageForStopLossOrder(
            FirstLeg firstLeg,
            string currency,
            int stopLossOrderDistance,
            int offsetTicks,
            OrderType stopLossOrderType,
            OrderModifier stopLossOrderModifier,
            int threshold)
        {
            // The stop-loss closes the position, so it takes the opposite side: a Buy entry gets a
            // Sell stop and a Sell entry gets a Buy stop.
            OrderSide stopLossOrderSide = firstLeg.Side == OrderSide.Buy ? OrderSide.Sell : OrderSide.Buy;
            var stopLossDistanceIfGateway = getDistance(currency, firstLeg.Symbol, stopLossOrderDistance);
            firstLeg.DistanceStopLossOrder = stopLossDistanceIfGateway;
            firstLeg.OffsetTick = offsetTicks;

            // A market first leg has no price of its own, so the current market price on its side
            // becomes the base the stop distance is measured from.
            if (firstLeg.Type == OrderType.Market)
            {
                firstLeg.PrimaryPrice = InstrumentUtilities.GetMarketPrice(firstLeg.Symbol, firstLeg.Side);
            }

            // Example: a Buy entry at 100.00 with a 0.50 distance gives a Sell stop at 99.50.
            var stopLossPrimaryPrice = getPrimaryPrice(OrderType.Stop, stopLossOrderSide, firstLeg.PrimaryPrice, stopLossDistanceIfGateway);

            return GetPlaceMessageForStopLossOrder(firstLeg.AccountId, 
                firstLeg.Symbol, 
                firstLeg.Size,
                stopLossOrderSide, 
                true, 
                stopLossPrimaryPrice,
                firstLeg.Duration, 
                firstLeg.GoodTillDate, 
                stopLossOrderType, 
                stopLossOrderModifier, 
                offsetTicks, 
                threshold, 
                null);
        }

        /// <summary>
        /// Builds a stop or stop-limit message, and any other order type leaves the message without
        /// an order body. Trailing and quantity-triggered modifiers are then applied on top of the
        /// stop.
        /// </summary>
        public static PlaceOrderMessage GetPlaceMessageForStopLossOrder(int accountId, string symbol,
            int size,
            OrderSide side,
            bool parked,
            ScaledPrice primaryPrice,
            OrderDuration duration,
            DateTime goodTillDate,
            OrderType orderType,
            OrderModifier orderModifier,
            int offsetTick,
            int threshold,
            PlaceOrderMetrics placeOrderMetrics)
        {
            PlaceOrderMessage orderMessage = new PlaceOrderMessage(accountId, symbol, size, side, false, parked,
                placeOrderMetrics, ComponentHome<ITimeManager>.GetComponent().GetUtcTime());
            if (orderType == OrderType.Stop)
            {
                orderMessage.NewStopOrder(primaryPrice, getValidOcoOrderDuration(accountId, symbol, EnablementsOrderType.Stop, orderModifier, duration),
                    goodTillDate);
            }
            else if (orderType == OrderType.StopLimit)
            {
                // The limit price sits offsetTick ticks beyond the stop price in the order's own
                // direction, as computed by GetStopLimitPrice.
                var limitStopLossOrderPrice = GetStopLimitPrice(symbol, offsetTick, primaryPrice, side);

                orderMessage.NewStopLimitOrder(primaryPrice, limitStopLossOrderPrice, getValidOcoOrderDuration(accountId, symbol, EnablementsOrderType.StopLimit, orderModifier, duration),
                    goodTillDate);
            }

            if (orderModifier.HasTrailingPriceFlag)
            {
                // The trail offset is derived from the stop price and side, and no trailing peg is
                // set for stop-losses.
                orderMessage.ApplyTRAILModifier(InstrumentUtilities.GetTrailStopOffset(symbol, side, primaryPrice.DecimalPrice), TrailingPeg.Undefined);
            }
            if (orderModifier.HasQuantityTriggeredFlag)
            {
                orderMessage.ApplyQTSModifier(threshold);
            }

            return orderMessage;
        }

        /// <summary>
        /// Builds the limit message for the target leg. Iceberg is checked first, so an order
        /// flagged as both iceberg and trailing is sent as an iceberg only.
        /// </summary>
        public static PlaceOrderMessage GetPlaceMessageForTargetOrder(int accountId, string symbol,
            int size,
            OrderSide side,
            bool parked,
            ScaledPrice primaryPrice,
            OrderDuration duration,
            DateTime goodTillDate,
            OrderModifier orderModifier,
            int icebergVisibleSize,
            TrailingPeg trailingPeg,
            PlaceOrderMetrics placeOrderMetrics)
        {
            PlaceOrderMessage orderMessage = new PlaceOrderMessage(accountId, symbol, size, side, false, parked,
                placeOrderMetrics, ComponentHome<ITimeManager>.GetComponent().GetUtcTime());

            if (orderModifier.HasIcebergOrderFlag)
            {
                // Only Day and GoodTillCancelled are kept for an iceberg target, still subject to
                // the enablement check. Any other duration becomes a plain Day order without a
                // good-till date.
                if (duration == OrderDuration.Day || duration == OrderDuration.GoodTillCancelled)
                {
                    orderMessage.NewLimitOrder(primaryPrice, getValidOcoOrderDuration(accountId, symbol, EnablementsOrderType.Limit, orderModifier, duration), goodTillDate);
                }
                else
                {
                    orderMessage.NewLimitOrder(primaryPrice, OrderDuration.Day);
                }
                // The visible part never exceeds the full order size: visible 50 on a size of 20
                // gives 20.
                orderMessage.ApplyICEBRGModifier(Math.Min(icebergVisibleSize, size));
            }
            else if (orderModifier.HasTrailingPriceFlag)
            {
                // A trailing target is always sent as a Day order, whatever duration was
                // requested.
                orderMessage.NewLimitOrder(primaryPrice, OrderDuration.Day);
                orderMessage.ApplyTRAILModifier(InstrumentUtilities.GetTrailLimitOffset(symbol, side, primaryPrice.DecimalPrice, trailingPeg), trailingPeg);
            }
            else
            {
                orderMessage.NewLimitOrder(primaryPrice, getValidOcoOrderDuration(accountId, symbol, EnablementsOrderType.Limit, orderModifier, duration), goodTillDate);
            }

            return orderMessage;
        }
        
        /// <summary>
        /// Derives the target from the first leg like the stop-loss overload, recording the
        /// distance on the first leg and, for iceberg targets only, the visible size.
        /// </summary>
        public static PlaceOrderMessage GetPlaceMessageForTargetOrder(FirstLeg firstLeg, 
            string currency,
            int targetOrderDistance, 
            OrderModifier targetOrderModifier, 
            int visibleSize)
        {
            OrderSide targetOrderSide = firstLeg.Side == OrderSide.Buy ? OrderSide.Sell : OrderSide.Buy;
            var targetProfitDistanceIfGateway = getDistance(currency, firstLeg.Symbol, targetOrderDistance);
            firstLeg.DistanceTargetOrder = targetProfitDistanceIfGateway;
            if (targetOrderModifier.HasIcebergOrderFlag)
            {
                firstLeg.VisibleSizeTargetOrder = visibleSize;
            }

            if (firstLeg.Type == OrderType.Market)
            {
                firstLeg.PrimaryPrice = InstrumentUtilities.GetMarketPrice(firstLeg.Symbol, firstLeg.Side);
            }

            // A Sell target after a Buy entry at 100.00 with distance 0.50 is priced at 100.50,
            // above the entry, the mirror of the stop.
            var targetOrderPrimaryPrice = getPrimaryPrice(OrderType.Limit, targetOrderSide, firstLeg.PrimaryPrice, targetProfitDistanceIfGateway);

            return GetPlaceMessageForTargetOrder(firstLeg.AccountId,
                firstLeg.Symbol,
                firstLeg.Size,
                targetOrderSide,
                true,
                targetOrderPrimaryPrice,
                firstLeg.Duration,
                firstLeg.GoodTillDate,
                targetOrderModifier,
                visibleSize,
                firstLeg.TrailingPeg,
                null);
        }

        /// <summary>
        /// Converts a tick offset into a price and applies it, adding it for Buy and subtracting it
        /// for Sell. Example: a Sell stop at 99.50 with offset 2 and tick size 0.25 gives a limit
        /// of 99.00. If the symbol cannot be resolved, the raw offset is used as the price offset
        /// instead of being scaled by the tick size.
        /// </summary>
        public static ScaledPrice GetStopLimitPrice(string symbol, int offset, ScaledPrice primaryPrice, OrderSide side)
        {
            var instrument = ComponentHome<IInstrumentManager>.GetComponent().GetResolvedByFullNameInstrument(symbol);
            var decimalOffset = ScaledPrice.CreateScaledPriceSafe(offset);
            if (instrument != null)
            {
                decimalOffset = new ScaledPrice(instrument.MinTickSize.DecimalScale, instrument.MinTickSize.IntegerPrice * offset);
            }

            return side == OrderSide.Buy ? primaryPrice + decimalOffset : primaryPrice - decimalOffset;
        }

        /// <summary>
        /// size is a change added to the current size, not the new total: an order of 10 with size
        /// 5 becomes 15.
        /// </summary>
        public static ModifyOrderMessage GetModifyBracketOrderMessage(IOrder order, int size, int? modifiedVisibleSize)
        {
            ModifyOrderMessage message = new ModifyOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, order.AccountId, ComponentHome<ITimeManager>.GetComponent().GetUtcTime());

            int modifiedSize = order.Size + size;
            // The filled size is sent along with the old and new sizes.
            message.ModifySize((uint)order.Size, (uint)modifiedSize, (uint)order.CurrentFillSize);

            // Visible size is changed only for iceberg orders and only when a new value is given.
            // It is sent together with the new total size.
            if (order.Modifier.HasIcebergOrderFlag && modifiedVisibleSize != null)
            {
                message.ModifyVisibleSize((uint)modifiedVisibleSize.Value, (uint)modifiedSize);
            }

            // The local order state is updated at once with the values held by the message.
            order.UpdateStateModify((int)message.ModifiedSize, message.StopPrice, message.LimitPrice, message.TrailOffset, order.Comment);

            return message;
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Returns the distance as a price. If the currency is listed in the account manager's
        /// currency rates, distance is read as a money amount and turned into whole ticks by
        /// dividing by the tick value and rounding up. Otherwise it is already a tick count.
        /// Example: 30 with tick value 12.5 gives 2.4, rounded up to 3 ticks, which at a 0.25 tick
        /// size is 0.75.
        /// </summary>
        private static ScaledPrice getDistance(string currency, string symbol, int distance)
        {
            var instrument = ComponentHome<IInstrumentManager>.GetComponent().GetResolvedByFullNameInstrument(symbol);

            if (ComponentHome<IAccountManager>.GetComponent().CurrencyRates.Contains(currency))
            {
                int roundedNumber = Convert.ToInt32(Math.Ceiling(DecimalUtilities.CheckAndDivide(new ScaledPrice(DecimalPriceScale.None, distance).DecimalPrice, instrument.TickValue.DecimalPrice)));
                distance = roundedNumber;
            }

            return new ScaledPrice(instrument.MinTickSize.DecimalScale, instrument.MinTickSize.IntegerPrice * distance);
        }

        /// <summary>
        /// Limits are placed on the favourable side of the current price and stops on the adverse
        /// side, so a Buy limit sits below it and a Buy stop above it. Market and unlisted types
        /// return a zero price.
        /// </summary>
        private static ScaledPrice getPrimaryPrice(OrderType type, OrderSide side, ScaledPrice currentPrice, ScaledPrice distance)
        {
            switch (type)
            {
                case OrderType.Market:
                    return ScaledPrice.CreateScaledPriceSafe(0);
                case OrderType.Limit:
                    return side == OrderSide.Buy ? currentPrice - distance : currentPrice + distance;
                case OrderType.Stop:
                case OrderType.StopLimit:
                    return side == OrderSide.Buy ? currentPrice + distance : currentPrice - distance;
                default:
                    return ScaledPrice.CreateScaledPriceSafe(0);
            }
        }

        /// <summary>
        /// Keeps good-till-cancelled, good-till-time and good-till-date durations and turns every
        /// other duration into Day. For limit orders, a kept duration must also be supported,
        /// together with the modifier, by the contract's limit-order enablements, or Day is used
        /// instead. Stop and stop-limit orders skip this check.
        /// </summary>
        private static OrderDuration getValidOcoOrderDuration(int accountId, string symbol, EnablementsOrderType orderType, OrderModifier orderModifier, OrderDuration duration)
        {
            switch (duration)
            {
                case OrderDuration.GoodTillCancelled:
                case OrderDuration.GoodTillTime:
                case OrderDuration.GoodTillDate:
                    {
                        if (orderType == EnablementsOrderType.Limit)
                        {
                            var orderTypeEnablement = ComponentHome<IOrderEnablementProvider>.GetComponent().GetContractEnablement(accountId, symbol)
                                .GetOrderTypeEnablements(EnablementsOrderType.Limit);
                            if (!orderTypeEnablement.IsSupported(OrderStateUtilities.ConvertOrderDuration(duration), OrderStateUtilities.ConvertOrderModifier(orderModifier)))
                            {
                                return OrderDuration.Day;
                            }
                            return duration;
                        }
                        return duration;
                    }
                default:
                    return OrderDuration.Day;
            }
        }

        #endregion
    }
}
