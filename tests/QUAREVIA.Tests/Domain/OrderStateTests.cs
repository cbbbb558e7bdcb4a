/*
 * Checks the order-state rules, both on single OrderImpl objects and on an order manager that is
 * fed gateway statuses directly. limitStatus builds a buy limit status, limitOrder wraps it in an
 * OrderImpl, and compound builds order-cancels-order groups that a status can carry. The order
 * tests walk modify and cancel requests through their refusals. The manager tests apply statuses,
 * then send a cancel-all and its reject or repeat a compound status, and read the orders back by
 * OrderKey.
 */
using System;
using System.Linq;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using Xunit;
using OrderAction = QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using static QUAREVIA.Tests.Domain.DomainTestDoubles;

namespace QUAREVIA.Tests.Domain
{
    [Collection("ComponentManager")]
    public class OrderStateTests
    {
        /// <summary>
        /// One fixed UTC instant fills every time field, so statuses built by the helpers differ
        /// only in guid, gateway id, state and compound.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2024, 12, 2, 14, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The leading 7 is the same number the manager tests use as the second part of OrderKey
        /// and in the cancel-all filter. The price comes from 100m, and this status is why a modify
        /// to size 2 with the same price and comment counts as no change.
        /// </summary>
        private static GatewayOrderStatus limitStatus(Guid guid, string gatewayId, OrderState state, GatewayCompoundOrder compound)
        {
            return new GatewayOrderStatus(7, OrderAggressive.Passive, null, 0, 0, OrderDuration.Day, Time, Time,
                DateTime.MinValue, guid, false, string.Empty, Time, Time, ScaledPrice.CreateScaledPriceSafe(100m), true,
                "order", GatewayId.Empty, gatewayId, Time, OrderSide.Buy, 2, 0, "trader", state, null, "F.US.EPZ24", false,
                DateTime.MinValue, null, new GatewayTransaction[0], compound, OrderType.Limit, 2, OrderModifier.None);
        }

        private static OrderImpl limitOrder(OrderState state)
        {
            // Each call draws a fresh guid and passes no compound, so each order gets its own key.
            return new OrderImpl(limitStatus(Guid.NewGuid(), "GW1", state, null));
        }

        /// <summary>
        /// Each item is wrapped in a CORDERType whose pos is its index as text, so items (a, b) get
        /// pos "0" and "1". The guid given becomes the compound's own guid, which the nesting test
        /// later expects to find as the chain's root.
        /// </summary>
        private static GatewayCompoundOrder compound(Guid guid, params object[] items)
        {
            return new GatewayCompoundOrder(new GatewayPlaceCompoundOrder
            {
                PlaceCompoundOrderGuid = guid.ToString(),
                CompoundOrderType = GatewayCompoundOrderType.OrderCancelsOrder,
                CompoundOrders = items.Select((item, pos) => new CORDERType { pos = pos.ToString(), Item = item }).ToArray()
            });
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
            // While that modify is pending, even a real change of size is refused, and with
            // ChangeOrderException rather than NotModifiedOrderException.
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateModify(4, null, null, null, order.Comment));

            // A cancel is still accepted while a modify is pending; only a second cancel is
            // refused.
            order.UpdateStateCancel();
            Assert.True(order.CancelRequestSent);
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateCancel());
        }

        [Fact]
        public void AFinalOrderCanNeitherBeModifiedNorCancelled()
        {
            var order = limitOrder(OrderState.Filled);

            // A filled order no longer counts as working, and both kinds of change raise the same
            // exception that a pending request does.
            Assert.False(order.IsWorkingOrder());
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateModify(3, null, null, null, order.Comment));
            Assert.Throws<ChangeOrderException>(() => order.UpdateStateCancel());
        }

        [Fact]
        public void ARejectedCancelAllRollsBackEveryOrderItStartedOn()
        {
            // OrderManager also hands back reject, which the test later calls with the gateway's
            // RejectMessage.
            var manager = OrderManager(out var reject);
            var working = new[] { limitStatus(Guid.NewGuid(), "GW1", OrderState.InOrderBook, null), limitStatus(Guid.NewGuid(), "GW2", OrderState.InOrderBook, null) };
            // Both orders go in as working in the book first, so the cancel-all has two orders to
            // start on.
            manager.applyOrderStatus(working, null, true);

            var cancelAll = new OrderAction.CancelAllOrdersMessage(new[] { new OrderAction.AllOrdersFilter(7, false) }, Time);
            manager.SendOrderAction(cancelAll);
            // The reject carries the cancel-all's ActionGuid but names only GW1 as the original
            // order, yet both orders are expected to roll back.
            reject(new RejectMessage(new GatewayReject { RejectCode = "1", OrderActionGuid = cancelAll.ActionGuid.ToString(),
                OrderActionType = OATYPE.CANCELALL, OriginalClientOrderId = "GW1", When = Time.ToGatewayString(), Message = "Refused" }));

            Assert.All(working, status => Assert.Equal(OrderState.InOrderBook, manager.GetOrderBiz(new OrderKey(status.GuidFromClient, 7)).State));
        }

        [Fact]
        public void AParentCompoundTakesARepeatedStatusAfterItsChildCompoundWasNested()
        {
            var manager = OrderManager(out _);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid(), child = Guid.NewGuid(), parent = Guid.NewGuid();
            // The first status places order first alone in compound child.
            manager.applyOrderStatus(new[] { limitStatus(first, "GW1", OrderState.InOrderBook, compound(child, new UWOType { poguid = first.ToString() })) }, null, false);
            var secondStatus = limitStatus(second, "GW2", OrderState.InOrderBook,
                compound(parent, new UWCOType { pcoguid = child.ToString() }, new UWOType { poguid = second.ToString() }));

            // The second status nests child inside parent, next to order second. Applying it twice
            // checks that the repeat leaves the nesting in place.
            manager.applyOrderStatus(new[] { secondStatus }, null, false);
            manager.applyOrderStatus(new[] { secondStatus }, null, false);

            // Order first is reached through its chain, whose root must now be parent rather than
            // child.
            Assert.Equal(parent, manager.GetOrderBiz(new OrderKey(first, 7)).OrderChain.Root.GuidFromClient);
        }
    }
}
