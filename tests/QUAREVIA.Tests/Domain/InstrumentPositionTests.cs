using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using Xunit;
using static QUAREVIA.Tests.Domain.DomainTestDoubles;

namespace QUAREVIA.Tests.Domain
{
    public class InstrumentPositionTests
    {
        [Fact]
        public void ProfitLossAndOpenPositionFollowTheFills()
        {
            var day = new DateTime(2024, 12, 2, 14, 0, 0, DateTimeKind.Utc);
            var account = Account(7);
            // Tick 0.25 worth 12.5: a point is worth 50.
            var instrument = Instrument(0.25m, 12.5m);
            // Counts calls to the first change callback; the asserts expect one call for the
            // two-trade batch.
            int changes = 0;
            var position = new InstrumentPositionImpl(SYMBOL, account, new FIFOChronologicalTradeMatcher(account),
                changed => changes++, changed => { }, SubscriptionManager(instrument));

            position.ProcessTrades(new[]
            {
                Trade(7, 3, 100m, day.AddMinutes(1), TradeType.Today),
                Trade(7, -2, 105m, day.AddMinutes(2), TradeType.Today),
            });

            Assert.True(position.ResolutionComplete);
            Assert.Equal(1, changes);
            Assert.Equal(1, position.NetPosition);
            Assert.True(position.PositionOpen);
            // 2 contracts closed 5 points higher at 50 a point.
            Assert.Equal(500m, position.ProfitLoss);
            Assert.Equal(100m, position.AveragePrice);
            // The open long is worth 100 x 50 as bought.
            Assert.Equal(5000m, position.AmountOfMoneyOnUnmatchedTrades);

            // The last contract, bought at 100, is sold at 98: -2 × 50 = -100, so the profit falls
            // from 500 to 400. The position is flat, so there is no average price.
            position.ProcessTrade(Trade(7, -1, 98m, day.AddMinutes(3), TradeType.Today));

            Assert.False(position.PositionOpen);
            Assert.Equal(400m, position.ProfitLoss);
            Assert.Null(position.AveragePrice);
        }
    }
}
