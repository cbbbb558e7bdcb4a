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
                rig.Gateway.SetPrice(Symbol, 4500m);
                rig.LogOn();
                var orderManager = ComponentHome<IOrderManager>.GetComponent();

                var limit = new PlaceOrderMessage(101, Symbol, 1, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
                limit.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(4490m), OrderDuration.Day);
                IOrder order = place(orderManager, limit, OrderState.InOrderBook);

                var modify = GatewayRig.OnContext(() => new ModifyOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, 101, DateTime.UtcNow));
                modify.ModifyLimitPrice(ScaledPrice.CreateScaledPriceSafe(4495m));
                GatewayRig.OnContext(() => { orderManager.SendOrderAction(modify); return 0; });
                Assert.True(GatewayRig.WaitFor(() => order.State == OrderState.InOrderBook && order.LimitPrice.DecimalPrice == 4495m));
                Assert.Equal(0, order.CurrentFillSize);

                var cancel = GatewayRig.OnContext(() => new CancelOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, 101, DateTime.UtcNow));
                GatewayRig.OnContext(() => { orderManager.SendOrderAction(cancel); return 0; });
                Assert.True(GatewayRig.WaitFor(() => order.State == OrderState.Cancelled));

                var market = new PlaceOrderMessage(101, Symbol, 2, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
                market.NewMarketOrder(OrderDuration.Day, DateTime.MinValue);
                IOrder filled = place(orderManager, market, OrderState.Filled);
                Assert.Equal(2, filled.CurrentFillSize);
                Assert.Equal(4500m, filled.AverageFillPrice.DecimalPrice);
            }
        }
    }
}
