using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using Xunit;

namespace QUAREVIA.Tests.Market
{
    /// <summary>Two instruments subscribed at once: each request has its own token, so each gets its own master table record and quotes.</summary>
    [Collection("ComponentManager")]
    public class TwoSubscriptionsTests
    {
        [Fact]
        public void TwoInstrumentsSubscribedAtOnceBothGetTheirQuotes()
        {
            using (var market = new MarketSession())
            {
                IInstrument ep = null, cle = null;
                var subscriptionManager = ComponentHome<ISubscriptionManager>.GetComponent();
                subscriptionManager.ProcessInstrumentResolutionRequest("EP", args => ep = args.Instrument, SymbolNameFormat.Custom);
                subscriptionManager.ProcessInstrumentResolutionRequest("CLE", args => cle = args.Instrument, SymbolNameFormat.Custom);
                MarketSession.WaitFor(() => ep != null && cle != null, "EP and CLE resolve");

                ep.BestBidAskArrived += args => { };
                cle.BestBidAskArrived += args => { };
                MarketSession.WaitFor(() => ep.BestBid != null && ep.BestAsk != null && cle.BestBid != null && cle.BestAsk != null, "the best bid and ask of EP and CLE arrive");
                Assert.Equal(new[] { 5001, 5002 }, market.DataServer.Subscribed(1).OrderBy(c => c));
                // The master table already brings a bid and ask; the level is set once the real time filtering reply completes each subscription.
                MarketSession.WaitFor(() => ep.SubscriptionLevel == InstrumentSubscriptionLevel.RealTimeTicks && cle.SubscriptionLevel == InstrumentSubscriptionLevel.RealTimeTicks, "the RealTimeTicks subscriptions of EP and CLE complete");
            }
        }
    }
}
