/*
 * Enums that classify commodities and instruments: contract-spec and instrument types, option
 * style and exercise, high/low rules, resolution modes, period units and ticker-plant commodity
 * kinds. Several carry explicit numbers with gaps (CSpecType skips 3 and 6, for example), so
 * casting an unassigned integer gives a value with no name.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    public enum CSpecType
    {
        [Description("")]
        None = 0,
        Cash = 1,
        Currencies = 2,
        Futures = 4,
        Indices = 5,
        Options = 7,
        Reports = 8,
        Stocks = 9,
        [Description("Fixed Income")]
        FixedIncome = 10,
    }

    /// <summary>
    /// Option style codes of a commodity's metadata (CommodityMetadata.OptionStyle).
    /// </summary>
    public enum OptionStyle : short
    {
        FutureSpecific = 1
    }

    public enum ExerciseType
    {
        American,
        European
    }

    public enum HighLowRule
    {
        Unknown,
        BidHighAskLowButNotFirst,
        BidHighAskLowCanBeFirst,
        TradesOnly,
        TradeOrBBASetsHighLowLast
    }

    public enum InstrumentResolutionMode
    {
        ResolveInstrument,
        ResolveLowestOption,
        ResolvePrefixInstruments
    }

    [XmlType(Namespace = "http://quarevia.com/webservices/")]
    public enum InstrumentType
    {
        /// <summary>
        /// InstrumentType and InstrumentTypeAbbreviation give the same numbers member for member (0
        /// to 12 without 7, then 30 and 31), so a cast converts one to the other;
        /// InstrumentType.Forward (8), for instance, casts to the abbreviation whose value is 8.
        /// </summary>
        Cash = 0,
        Equity = 1,
        FixedIncome = 2,
        GovernmentReport = 3,
        Metric = 4,
        ForeignExchange = 5,
        Future = 6,
        Forward = 8,
        Strategy = 9,
        NonCash = 10,
        Put = 11,
        Call = 12,
        Other = 30,
        Undefined = 31,
    }

    [XmlType(Namespace = "http://quarevia.com/webservices/")]
    public enum InstrumentTypeAbbreviation : short
    {
        CM = 0,
        S = 1,
        FI = 2,
        RE = 3,
        M = 4,
        FX = 5,
        F = 6,
        FW = 8,
        SP = 9,
        RN = 10,
        P = 11,
        C = 12,
        OT = 30,
        Undefined = 31,
    }

    public enum OptionType
    {
        /// <summary>
        /// Call is 0 and Put is 1 here, while InstrumentType has Put = 11 and Call = 12, so option
        /// types cannot be cast between the two enums.
        /// </summary>
        Call,
        Put
    }

    public enum PeriodType
    {
        Year = 0,
        Month = 1,
        Week = 2,
        Day = 3,
        Date = 4,
        Quarter = 5,
        SemiAnnual = 6,
        Second = 7,
        Minute = 8,
        Hour = 9
    }

    public enum TickerPlantCommodityGroupType
    {
        Session = 0
    }

    public enum TickerPlantCommodityType
    {
        Cash = 0,
        Future = 1,
        FutureCash = 2,
        Spread = 3,
        FutureSpread = 4,
        FutureSpreadCash = 5,
        Options = 6,
        Equities = 7,
        Bonds = 8,
        /// <summary>
        /// OptionStrategies jumps to 99 after Bonds = 8, leaving 9 to 98 unassigned.
        /// </summary>
        OptionStrategies = 99
    }
}
