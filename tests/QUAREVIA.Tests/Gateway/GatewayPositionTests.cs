/*
 * Builds a position for account 101 from two market fills on one simulated gateway, then checks
 * its net size, average price and realized P/L. The fill helper places a market order and waits
 * until it is filled; the position manager then updates the position, which is polled before it is
 * read. The gateway's published price decides each fill price, so the price is set before each
 * fill.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Gateway
{
    /// <summary>The position and its P/L that the configured PositionManager builds from the gateway's fills.</summary>
    [Collection("ComponentManager")]
    public class GatewayPositionTests
    {
        /// <summary>
        /// Places a market order of the given side and size for account 101 and waits until the
        /// gateway reports it filled. It returns nothing, so callers read the result from the
        /// position.
        /// </summary>
        private static void fill(IOrderManager orderManager, OrderSide side, int size)
        {
            var message = new PlaceOrderMessage(101, "EP", size, side, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
            message.NewMarketOrder(OrderDuration.Day, DateTime.MinValue);
            GatewayRig.OnContext(() => { orderManager.SendOrderAction(message); return 0; });
            IOrder order = null;
            Assert.True(GatewayRig.WaitFor(() => (order = orderManager.GetOrderBiz(new OrderKey(message.ActionGuid, 101))) != null && order.State == OrderState.Filled));
        }

        [Fact]
        public void FillsMakeThePositionAndClosingPartOfItRealizesItsProfit()
        {
            using (var rig = new GatewayRig(1, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101", Balance = 50000m }))
            {
                rig.Gateway.AllowInstrument(101, "F.US.EP", 2);
                rig.Gateway.SetOrderEnablements(5, "F.US.EP", "1:0.1");
                // The opening buy fills at this price of 4000.
                rig.Gateway.SetPrice("EP", 4000m);
                rig.LogOn();
                var orderManager = ComponentHome<IOrderManager>.GetComponent();
                var positionManager = ComponentHome<IPositionManager>.GetComponent();
                IAccount account = GatewayRig.OnContext(() => ComponentHome<IAccountManager>.GetComponent().GetAccount(101));

                fill(orderManager, OrderSide.Buy, 2);
                IInstrumentPosition position = null;
                // The position may not exist until the first fill is processed, so the lookup is
                // retried inside the wait.
                Assert.True(GatewayRig.WaitFor(() => (position = positionManager.GetInstrumentPosition(account, "EP")) != null && position.NetPosition == 2));
                Assert.Equal(4000m, GatewayRig.OnContext(() => position.AveragePrice));

                // The new price is set before the sell so that the closing lot fills at 4010.25.
                rig.Gateway.SetPrice("EP", 4010.25m);
                // Selling 1 of the long 2 closes one lot and leaves a net long of 1.
                fill(orderManager, OrderSide.Sell, 1);
                // ProfitLoss stays null until the closing fill is counted, so the wait checks it
                // too. With a tick of 0.25, the 10.25 move is 41 ticks, and 41 × 12.5 gives the
                // expected 512.5.
                Assert.True(GatewayRig.WaitFor(() => position.NetPosition == 1 && position.ProfitLoss != null), "P/L of the closed lot");
                // One lot closed 10.25 higher: 41 ticks of 12.5.
                Assert.Equal(512.5m, GatewayRig.OnContext(() => position.ProfitLoss));
                // The remaining lot keeps its 4000 entry, so closing part of the position does not
                // move the average price.
                Assert.Equal(4000m, GatewayRig.OnContext(() => position.AveragePrice));
            }
        }
    }
}
