using System;
using System.Threading;
using QUAREVIA.Tests.Market;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket;
using Xunit;

namespace QUAREVIA.Tests.Domain
{
    /// <summary>
    /// Bracket tick rounding: the stop-loss and target of a first leg sit whole ticks of the resolved
    /// instrument away from its price, a market first leg taking the instrument's market price.
    /// </summary>
    [Collection("ComponentManager")]
    public class BracketOrderTests
    {
        private static decimal price(ScaledPrice price)
        {
            return price.DecimalPrice;
        }

        [Fact]
        public void BracketPricesAreWholeTicksOfTheResolvedInstrumentAwayFromTheFirstLeg()
        {
            using (new MarketSession())
            {
                IInstrument instrument = null;
                using (var done = new ManualResetEvent(false))
                {
                    ComponentHome<ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest("EP", args => { instrument = args.Instrument; done.Set(); }, SymbolNameFormat.Custom);
                    Assert.True(done.WaitOne(30000));
                }
                instrument.BestBidAskArrived += args => { };
                MarketSession.WaitFor(() => instrument.BestBid != null, "the best bid of EP arrives");

                // A limit buy at 4000: a 5-tick target sells at 4001.25.
                var limit = new FirstLeg(Guid.NewGuid(), 11, "EP", 1, OrderSide.Buy, OrderType.Limit,
                    ScaledPrice.CreateScaledPriceSafe(4000m), OrderDuration.Day, DateTime.MinValue);
                var target = BracketOrderUtils.GetPlaceMessageForTargetOrder(limit, "XXX", 5, OrderModifier.None, 0);
                Assert.Equal(4001.25m, price(target.LimitPrice));
                Assert.Equal(1.25m, price(limit.DistanceTargetOrder));

                // A market buy takes the best bid; its 3-tick stop-limit stop sells 0.75 below it
                // and limits 2 ticks further down.
                var market = new FirstLeg(Guid.NewGuid(), 11, "EP", 1, OrderSide.Buy, OrderType.Market, null, OrderDuration.Day, DateTime.MinValue);
                var stop = BracketOrderUtils.GetPlaceMessageForStopLossOrder(market, "XXX", 3, 2, OrderType.StopLimit, OrderModifier.None, 0);
                Assert.NotEqual(0m, price(market.PrimaryPrice));
                Assert.Equal(0m, price(market.PrimaryPrice) % 0.25m);
                Assert.Equal(price(market.PrimaryPrice) - 0.75m, price(stop.StopPrice));
                Assert.Equal(price(market.PrimaryPrice) - 1.25m, price(stop.LimitPrice));
            }
        }
    }
}
