/*
 * Checks the two FIFO trade matchers on one account's trades. Both pair opposite quantities in
 * time order, whatever order the trades were added in. The intraday-aware matcher pairs today's
 * trades with each other before it touches historical ones. Trades go in through AddTrades, and
 * GetMatches and GetUnmatchedTrades return the pairs and the leftover open trades.
 */
using System;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using Xunit;
using static QUAREVIA.Tests.Domain.DomainTestDoubles;

namespace QUAREVIA.Tests.Domain
{
    public class TradeMatchingTests
    {
        private static readonly DateTime Day = new DateTime(2024, 12, 2, 14, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void FifoMatchesTheOldestOpenQuantityFirst()
        {
            var matcher = new FIFOChronologicalTradeMatcher(Account(7));

            // The trades are added out of order, but matching follows their times: long 5 at
            // minute 1, short 3 at minute 2, short 4 at minute 3.
            matcher.AddTrades(new[]
            {
                Trade(7, -4, 103m, Day.AddMinutes(3), TradeType.Today),
                Trade(7, 5, 100m, Day.AddMinutes(1), TradeType.Today),
                Trade(7, -3, 101m, Day.AddMinutes(2), TradeType.Today),
            });

            // Long 5 meets short 3, then the 2 left meet 2 of the short 4.
            var matches = matcher.GetMatches().ToList();
            // Each match carries the matched quantity on both sides, here 3 and then 2 on the long
            // side.
            Assert.Equal(new[] { 3, 2 }, matches.Select(match => match.LongTrade.LongValue));
            Assert.Equal(new[] { 101m, 103m }, matches.Select(match => match.ShortTrade.InitialTradePrice));
            // Short 4 minus the 2 matched leaves short 2 at 103 as the only open trade.
            var open = Assert.Single(matcher.GetUnmatchedTrades());
            Assert.Equal(2, open.ShortValue);
            Assert.Equal(103m, open.InitialTradePrice);

            // The matcher is bound to account 7, so a trade for account 8 is refused with an
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => matcher.AddTrade(Trade(8, 1, 100m, Day, TradeType.Today)));
        }

        [Fact]
        public void IntradayAwareMatchingPairsTodaysTradesBeforeOlderOnes()
        {
            // Yesterday's long 1 at 90 is the oldest trade, so plain FIFO pairs it with today's
            // sell.
            var historical = Trade(7, 1, 90m, Day.AddDays(-1), TradeType.Historical);
            var sellToday = Trade(7, -1, 100m, Day.AddMinutes(1), TradeType.Today);
            var buyToday = Trade(7, 1, 102m, Day.AddMinutes(2), TradeType.Today);

            var chronological = new FIFOChronologicalTradeMatcher(Account(7));
            chronological.AddTrades(new[] { historical, sellToday, buyToday });
            var intraday = new FIFOIntradayAwareTradeMatcher(Account(7));
            intraday.AddTrades(new[] { historical, sellToday, buyToday });

            // Plain FIFO closes yesterday's long; the intraday-aware matcher closes today's pair
            // and leaves yesterday's long open.
            Assert.Same(buyToday, Assert.Single(chronological.GetUnmatchedTrades()));
            // Assert.Same shows that the unmatched list hands back the very trade instances that
            // were added.
            Assert.Same(historical, Assert.Single(intraday.GetUnmatchedTrades()));
            // The one intraday match pairs today's buy at 102 with today's sell.
            Assert.Equal(102m, Assert.Single(intraday.GetMatches()).LongTrade.InitialTradePrice);
        }
    }
}
