/*
 * Checks OrderImpl's guards on order changes. A working limit order accepts one real modify at a
 * time and still takes a cancel, while a filled order refuses both. Each test builds its order
 * from a gateway status in the given state, then checks the flags and exceptions that the Update
 * calls leave behind.
 */
using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using Xunit;

namespace QUAREVIA.Tests.Domain
{
    public class OrderStateTests
    {
        /// <summary>
        /// Every order built here has size 2 and a scaled limit price of 100, so a modify to size 2
        /// at the same price counts as no change. Only the state differs between tests.
        /// </summary>
        private static OrderImpl limitOrder(OrderState state)
        {
            // A fixed UTC time keeps every timestamp in the status the same from run to run.
            var time = new DateTime(2024, 12, 2, 14, 0, 0, DateTimeKind.Utc);
            return new OrderImpl(new GatewayOrderStatus(7, OrderAggressive.Passive, null, 0, 0, OrderDuration.Day, time, time,
                DateTime.MinValue, Guid.NewGuid(), false, string.Empty, time, time, ScaledPrice.CreateScaledPriceSafe(100m), true,
                "order", GatewayId.Empty, "GW1", time, OrderSide.Buy, 2, 0, "trader", state, null, "F.US.EPZ24", false,
                DateTime.MinValue, null, new GatewayTransaction[0], null, OrderType.Limit, 2, OrderModifier.None));
        }

        [Fact]
        public void AWorkingOrderTakesOneChangeAtATime()
        {
            var order = limitOrder(OrderState.InOrderBook);
            Assert.True(order.CanBeModified);
            Assert.True(order.CanBeCancelled);

            // A modify that changes nothing is refused; one that changes the size is recorded
            // and blocks further modifies until the gateway answers.
            Assert.Throws<NotModifiedOrderException>(() => order.UpdateStateModify(2, null, order.LimitPrice, null, order.Comment));
            order.UpdateStateModify(3, null, null, null, order.Comment);
            Assert.True(order.ModifyRequestSent);
            Assert.Equal(3, order.ModifyRequestNewSize);
            // The size-3 request is still unanswered, so a second modify is refused even though it
            // would change the size.
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateModify(4, null, null, null, order.Comment));

            // A cancel is still accepted while the modify is pending; only a second cancel is
            // refused.
            order.UpdateStateCancel();
            Assert.True(order.CancelRequestSent);
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateCancel());
        }

        [Fact]
        public void AFinalOrderCanNeitherBeModifiedNorCancelled()
        {
            var order = limitOrder(OrderState.Filled);

            // Filled is a final state, so the order is not working and both change calls throw.
            Assert.False(order.IsWorkingOrder());
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateModify(3, null, null, null, order.Comment));
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateCancel());
        }
    }
}
