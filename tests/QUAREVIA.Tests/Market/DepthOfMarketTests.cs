/*
 * Checks that listening to an instrument's depth of market brings its book and raises its
 * subscription level. The test first resolves EP through the subscription manager and blocks on an
 * event until the callback hands the instrument over. It then attaches a DoMArrived handler and
 * polls until a book has come in and the level reads RealTimeDOM. Last, it checks the shape of
 * that first book.
 */
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using Xunit;

namespace QUAREVIA.Tests.Market
{
    /// <summary>Depth of market: listening to an instrument's DoM asks the data server for its book, which completes the RealTimeDOM level.</summary>
    [Collection("ComponentManager")]
    public class DepthOfMarketTests
    {
        [Fact]
        public void ListeningToTheDoMSubscribesTheBookAndItsLevelsArrive()
        {
            using (new MarketSession())
            {
                IInstrument ep = null;
                using (var resolved = new ManualResetEvent(false))
                {
                    ComponentHome<ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest("EP", args => { ep = args.Instrument; resolved.Set(); }, SymbolNameFormat.Custom);
                    Assert.True(resolved.WaitOne(30000), "EP resolves");
                }
                DomQuote book = null;
                // The ?? keeps the first book received, so later updates cannot change what the
                // assertions read.
                ep.DoMArrived += args => book = book ?? args.DoM;
                // WaitFor polls up to 600 times at 50 ms, about 30 seconds, before it fails.
                MarketSession.WaitFor(() => book != null && ep.SubscriptionLevel == InstrumentSubscriptionLevel.RealTimeDOM, "the book of EP arrives and its DOM level completes");
                // The stand-in's book: five levels each side, a tick apart, the bids below the asks.
                Assert.Equal(5, book.Bids.Count);
                Assert.Equal(5, book.Asks.Count);
                double[] bids = book.Bids.List.Select(level => level.Price).ToArray(), asks = book.Asks.List.Select(level => level.Price).ToArray();
                // The highest bid must sit below the lowest ask, so the book is not crossed.
                Assert.True(bids.Max() < asks.Min(), bids.Max() + " < " + asks.Min());
                // Five bids one 0.25 tick apart span four ticks, so 0.25 * 4 = 1.0 between the
                // highest and lowest bid, compared to six decimal places.
                Assert.Equal(0.25 * 4, bids.Max() - bids.Min(), 6);
            }
        }
    }
}
