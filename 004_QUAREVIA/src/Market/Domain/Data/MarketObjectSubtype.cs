/*
 * Byte subtypes of market objects: resolution, subscription, state, session, metadata kinds, time
 * series, search, login and quote sets.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum MarketObjectSubtype : byte
    {
        /// <summary>
        /// Each request sits directly below its response: 1 and 2, 30 and 31, 0x3b and 60 (which is
        /// 0x3c). CountedTimeSeriesRequest 0x23, InvalidateInstrumentData and the metadata kinds
        /// have no partner.
        /// </summary>
        InstrumentResolutionRequest = 1,
        InstrumentResolutionResponse = 2,
        SubscriptionRequest = 3,
        SubscriptionResponse = 4,
        InstrumentStateRequest = 5,
        InstrumentStateResponse = 6,
        SessionRequest = 9,
        SessionResponse = 10,
        InstrumentSessionMetadata = 14,
        InstrumentMetadata = 15,
        DerivedInstrumentMetadata = 0x10,
        FutureInstrumentMetadata = 0x11,
        OptionInstrumentMetadata = 0x12,
        /// <summary>
        /// Decimal values mix with hex: CommodityMetadata 20 is 0x14, between 0x12 and 0x15, and
        /// 0x13 is unused.
        /// </summary>
        CommodityMetadata = 20,
        OptionCommodityMetadata = 0x15,
        OptionSeriesMetadata = 0x16,
        ExchangeMetadata = 0x17,
        CurrencyMetadata = 0x18,
        MetadataContainer = 0x1a,
        TimeSeriesRequest = 30,
        TimeSeriesResponse = 0x1f,
        InvalidateInstrumentData = 0x21,
        CountedTimeSeriesRequest = 0x23,
        BatchInstrumentResolutionRequest = 0x33,
        BatchInstrumentResolutionResponse = 0x34,
        SearchConditionsRequest = 0x35,
        SearchConditionsResponse = 0x36,
        SymbolSearchRequest = 0x37,
        SymbolSearchResponse = 0x38,
        LoginRequest = 0x39,
        LoginResponse = 0x3a,
        MetadataRequest = 0x3b,
        MetadataResponse = 60,
        QuoteSet = 100
    }
}
