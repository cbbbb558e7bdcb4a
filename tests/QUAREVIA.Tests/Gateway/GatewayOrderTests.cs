/*
 * Places, modifies and cancels orders for account 101 through the order manager against one
 * simulated gateway, then checks the states, fills and rejection messages that come back. Each
 * action is sent on the rig's context and its outcome is polled with WaitFor, because the gateway
 * answers asynchronously. The place helper both sends a new order and waits for it to reach an
 * expected state. Modify and cancel messages need the order's most recent gateway id and client
 * guid, so they are built from the live order object.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Gateway
{
    /// <summary>Order place, modify and cancel through the configured OrderManager, with the gateway's state notifications and fills.</summary>
    [Collection("ComponentManager")]
    public class GatewayOrderTests
    {
        private const string Symbol = "F.US.EPZ6";

        /// <summary>
        /// Looks the order up by the message's ActionGuid and account 101, so this helper serves
        /// only account 101. The failure text is built after WaitFor returns, so it reports the
        /// state from the last poll, or none if the order never appeared.
        /// </summary>
        private static IOrder place(IOrderManager orderManager, PlaceOrderMessage message, OrderState state)
        {
            GatewayRig.OnContext(() => { orderManager.SendOrderAction(message); return 0; });
            IOrder order = null;
            Assert.True(GatewayRig.WaitFor(() => (order = orderManager.GetOrderBiz(new OrderKey(message.ActionGuid, 101))) != null && order.State == state),
                "order state " + (order == null ? "none" : order.State.ToString()));
            return order;
        }

        [Fact]
        public void ALimitOrderWorksIsModifiedAndCancelledAndAMarketOrderFillsAtThePublishedPrice()
        {
            using (var rig = new GatewayRig(1, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101", Balance = 50000m }))
            {
                // A market order fills at this published price of 4500 further down.
                rig.Gateway.SetPrice(Symbol, 4500m);
                rig.LogOn();
                var orderManager = ComponentHome<IOrderManager>.GetComponent();

                var limit = new PlaceOrderMessage(101, Symbol, 1, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
                limit.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(4490m), OrderDuration.Day);
                // 4490 is under the published 4500, and the order is expected to rest in the book.
                IOrder order = place(orderManager, limit, OrderState.InOrderBook);

                // The message is built on the context because it reads the live order's gateway id
                // and client guid.
                var modify = GatewayRig.OnContext(() => new ModifyOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, 101, DateTime.UtcNow));
                modify.ModifyLimitPrice(ScaledPrice.CreateScaledPriceSafe(4495m));
                GatewayRig.OnContext(() => { orderManager.SendOrderAction(modify); return 0; });
                // The state stays InOrderBook through the modify, so the wait also checks the new
                // limit price to know the change has landed.
                Assert.True(GatewayRig.WaitFor(() => order.State == OrderState.InOrderBook && order.LimitPrice.DecimalPrice == 4495m));
                // 4495 is still under 4500, and nothing has filled.
                Assert.Equal(0, order.CurrentFillSize);

                var cancel = GatewayRig.OnContext(() => new CancelOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, 101, DateTime.UtcNow));
                GatewayRig.OnContext(() => { orderManager.SendOrderAction(cancel); return 0; });
                // The cancel is answered asynchronously, and the same order object moves to
                // Cancelled.
                Assert.True(GatewayRig.WaitFor(() => order.State == OrderState.Cancelled));

                var market = new PlaceOrderMessage(101, Symbol, 2, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
                market.NewMarketOrder(OrderDuration.Day, DateTime.MinValue);
                // A market buy of 2 fills in full at the published 4500, so the average fill price
                // equals that price.
                IOrder filled = place(orderManager, market, OrderState.Filled);
                Assert.Equal(2, filled.CurrentFillSize);
                Assert.Equal(4500m, filled.AverageFillPrice.DecimalPrice);
            }
        }

        [Fact]
        public void ARefusedNewOrderAndARefusedChangeEndRejectedWithOrderRejectedRaised()
        {
            using (var rig = new GatewayRig(1, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101", Balance = 50000m }))
            {
                rig.Gateway.SetPrice(Symbol, 4500m);
                rig.LogOn();
                var orderManager = ComponentHome<IOrderManager>.GetComponent();
                var rejected = new System.Collections.Generic.List<string>();
                // The handler is added on the context and records each rejection message in
                // arrival order, so rejected[0] and rejected[1] pair with the two refusals below.
                GatewayRig.OnContext(() => { orderManager.OrderRejected += info => rejected.Add(info.Message); return 0; });

                // account 999 is not the trader's
                var refused = new PlaceOrderMessage(999, Symbol, 1, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
                refused.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(4490m), OrderDuration.Day);
                GatewayRig.OnContext(() => { orderManager.SendOrderAction(refused); return 0; });
                // A refused new order still gets an order object under its guid and account 999,
                // ending in RejectedByGateway. The wait also needs the event, since the state
                // change and the event may arrive separately.
                Assert.True(GatewayRig.WaitFor(() => orderManager.GetOrderBiz(new OrderKey(refused.ActionGuid, 999)).State == OrderState.RejectedByGateway && rejected.Count == 1));
                Assert.Equal("Account is not authorized.", rejected[0]);

                var limit = new PlaceOrderMessage(101, Symbol, 1, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
                limit.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(4490m), OrderDuration.Day);
                // A freshly placed and cancelled order gives a non-working order to change.
                IOrder order = place(orderManager, limit, OrderState.InOrderBook);
                var cancel = GatewayRig.OnContext(() => new CancelOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, 101, DateTime.UtcNow));
                GatewayRig.OnContext(() => { orderManager.SendOrderAction(cancel); return 0; });
                Assert.True(GatewayRig.WaitFor(() => order.State == OrderState.Cancelled));

                // a change of the cancelled order is refused and leaves it cancelled
                var modify = GatewayRig.OnContext(() => new ModifyOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, 101, DateTime.UtcNow));
                modify.ModifyLimitPrice(ScaledPrice.CreateScaledPriceSafe(4495m));
                GatewayRig.OnContext(() => { orderManager.SendOrderAction(modify); return 0; });
                // The rejected change must not move the order out of Cancelled. The second
                // rejection message is the signal that the refusal has arrived.
                Assert.True(GatewayRig.WaitFor(() => order.State == OrderState.Cancelled && rejected.Count == 2), "order state " + order.State);
                Assert.Equal("Order is not working.", rejected[1]);
            }
        }
    }
}
