/*
 * Protocol codes for metadata traffic: field types, resolution and subscription error levels,
 * subscription levels, metadata kinds, resolution response flags, symbol search status and symbol
 * kinds. Most are byte-backed.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
    using System;

    public enum ExchangeDisplayType : byte
    {
        DA = 1,
        DS = 2,
        DD = 3
    }

    public enum FieldType
    {
        Bool,
        Byte,
        Int,
        Long,
        Double,
        String,
        DateTime
    }

    public enum InstrumentResolutionErrorLevel : byte
    {
        None,
        InvalidSymbol,
        NoSessionsConfigured,
        UnexpectedExceptionOccurred,
        UnderlyingIsNotTrading,
        NeedsUnderlyingPrice
    }

    public enum InstrumentSubscriptionErrorLevel : byte
    {
        None,
        NotEnabledForSubscriptionLevel,
        InvalidInstrumentId,
        InstrumentExpired,
        NotTransmitted,
        SystemError,
        NotSupportedType
    }

    public enum InstrumentSubscriptionLevel : byte
    {
        /// <summary>
        /// The value 2 is unassigned between Unsubscribe and RealTimeDOM.
        /// </summary>
        Unknown = 0,
        Unsubscribe = 1,
        RealTimeDOM = 3,
        RealTimeTradesBestBidAsk = 4,
        MetadataUpdates = 5
    }

    public enum MetadataType : byte
    {
        InstrumentMetadata = 0,
        CommodityMetadata = 1,
        ExchangeMetadata = 2,
    }

    [Flags]
    public enum ResolutionResponseFlags
    {
        /// <summary>
        /// None takes 0 by position, and with both flags set the value is 1 | 2 = 3.
        /// </summary>
        None,
        IsResolutionApproximate = 1,
        IsRelative = 2
    }

    public enum SymbolSearchStatus : byte
    {
        NoError,
        SymbolsOverflow,
        InternalServerError,
        UserError,
        DatabaseTimeout
    }

    public enum SymbolType
    {
        DataDistribution,
        Legacy
    }
}
