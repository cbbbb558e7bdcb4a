using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using Xunit;

namespace QUAREVIA.Tests.Market
{
    /// <summary>Instrument resolution through the metadata server and quote subscription through the data server.</summary>
    [Collection("ComponentManager")]
    public class InstrumentQuoteTests
    {
        private static InstrumentResolutionResponseEventArgs resolve(string symbol)
        {
            InstrumentResolutionResponseEventArgs answer = null;
            using (var done = new ManualResetEvent(false))
            {
                ComponentHome<ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest(symbol, args => { answer = args; done.Set(); }, SymbolNameFormat.Custom);
                Assert.True(done.WaitOne(30000), "resolution of " + symbol + " answered");
            }
            return answer;
        }

        [Fact]
        public void ASymbolResolvesToItsInstrumentAndItsQuotesArrive()
        {
            using (var market = new MarketSession())
            {
                Assert.IsType<InvalidSymbolException>(resolve("XYZ").Exception);

                IInstrument instrument = resolve("EP").Instrument;
                Assert.Equal(101, instrument.InstrumentID);
                Assert.Equal(0.25, ScaledPrice.GetDoublePriceSafe(instrument.MinTickSize), 6);

                // Listening to its quotes subscribes the instrument: the data server streams its contract.
                instrument.BestBidAskArrived += args => { };
                MarketSession.WaitFor(() => instrument.BestBid != null && instrument.BestAsk != null, "the best bid and ask of EP arrive");
                Assert.Equal(new[] { 5001 }, market.DataServer.Subscribed(1));
                // The stand-in quotes on whole ticks, a tick either side of its last price.
                double bid = ScaledPrice.GetDoublePriceSafe(instrument.BestBid), ask = ScaledPrice.GetDoublePriceSafe(instrument.BestAsk);
                Assert.True(bid < ask, bid + " < " + ask);
                Assert.Equal(0, bid % 0.25, 6);
                // The master table already brings a bid and ask; the level is set once the real time filtering reply completes the subscription.
                MarketSession.WaitFor(() => instrument.SubscriptionLevel == InstrumentSubscriptionLevel.RealTimeTicks, "the RealTimeTicks subscription of EP completes");
            }
        }
    }
}
