using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data;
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
                InstrumentResolutionResponseEventArgs unknown = resolve("XYZ");
                Assert.Null(unknown.Instrument);
                Assert.NotNull(unknown.Exception);

                IInstrument instrument = resolve("EP").Instrument;
                Assert.Equal(101, instrument.InstrumentID);
                Assert.Equal(0.25, ScaledPrice.GetDoublePriceSafe(instrument.MinTickSize), 6);

                BestBidAskArrivedEventArgs quote = null;
                using (var arrived = new ManualResetEvent(false))
                {
                    instrument.BestBidAskArrived += args => { quote = args; arrived.Set(); };
                    Assert.True(arrived.WaitOne(30000), "a best bid/ask arrives");
                }
                Assert.Equal(new[] { 5001 }, market.DataServer.Subscribed(1));
                Assert.Equal(ScaledPrice.GetDoublePriceSafe(instrument.BestAsk) - 0.5, ScaledPrice.GetDoublePriceSafe(instrument.BestBid), 6);
            }
        }
    }
}
