/*
 * Numeric ids of market data fields.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum FieldId
    {
        Zero = 0,
        /// <summary>
        /// Members are listed out of numeric order and mix hex and decimal: MarketCondition is 12,
        /// and TradeId is 23.
        /// </summary>
        MarketCondition = 0xc,
        Settlement = 2,
        OpenInterest = 3,
        DailyVolume = 4,
        Open = 5,
        High = 6,
        Low = 7,
        Close = 8,
        BullishConsensus = 9,
        StockEarning = 10,
        ContributorId = 11,
        CumulativeDailyVolume = 14,
        SalesSubProperty = 0x10,
        TradeId = 0x17,
        Bid = 0x11,
        Ask = 0x12,
        /// <summary>
        /// Shares value 9 with BullishConsensus, so a stored 9 can't tell the two apart, and
        /// ToString may return either name.
        /// </summary>
        DayBarBullishConsensus = 9,
        DayBarClose = 0x19,
        TimeBarHigh = 0x1a,
        TimeBarOpen = 0x1b,
        TimeBarLast = 0x1c,
        DayBarOpenRangeHigh = 0x1d,
        DayBarOpenRangeLow = 30,
        DayBarCloseRangeHigh = 0x1f,
        DayBarCloseRangeLow = 0x20
    }
}
