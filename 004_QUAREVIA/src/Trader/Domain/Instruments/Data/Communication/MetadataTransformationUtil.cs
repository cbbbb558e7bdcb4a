/*
 * Converts one market-side instrument from a metadata container into the Trader's own
 * InstrumentMetadata types. The public entry looks up the instrument's commodity and currency in
 * the container and attaches them to the instrument and commodity objects. It then switches on
 * instrument type to build future, option, tradable (fixed income, forward, foreign exchange) or
 * plain cash metadata. Every builder goes through getInstrumentMetadata, which picks dialect
 * names, price scales, the smallest commodity tick size and the mapped high/low rule. The
 * commodity must be attached before dispatch, because the builders read fields through
 * metadata.Commodity.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Core.Utility;
using InstrumentType = QUAREVIA.Market.Domain.Metadata.Instrument.Enums.InstrumentType;
using DerivedInstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.DerivedInstrumentMetadata;
using FutureInstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.FutureInstrumentMetadata;
using OptionInstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.OptionInstrumentMetadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Communication
{
    /// <summary>
    /// Utility class that converts Metadata container to format used by QUAREVIA Trader.
    /// </summary>
    public static class MetadataTransformationUtil
    {
        #region Private classes

        /// <summary>
        /// Compares tick sizes.
        /// </summary>
        private sealed class TickSizeComparer : Comparer<TickSizeByPrice>
        {
            /// <summary>
            /// Shared stateless instance, so no new comparer is allocated per conversion.
            /// </summary>
            private static readonly IComparer<TickSizeByPrice> _instance = new TickSizeComparer();

            public static IComparer<TickSizeByPrice> Instance { get { return _instance; } }

            /// <summary>
            /// Orders by TickSize ascending; the same reference compares equal, and a null entry
            /// ranks below any non-null one. Example: tick sizes 0.25 and 0.05 give a positive
            /// result, so 0.05 is the minimum.
            /// </summary>
            public override int Compare(TickSizeByPrice lhs, TickSizeByPrice rhs)
            {
                if (ReferenceEquals(lhs, rhs))
                    return 0;
                if (lhs == null)
                    return -1;
                if (rhs == null)
                    return 1;
                return lhs.TickSize.CompareTo(rhs.TickSize);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Converts an instrument to an old format.
        /// </summary>
        /// <param name="instrument"> instrument</param>
        public static Trader.Domain.Instruments.Data.Metadata.InstrumentMetadata ConvertToCQGTFormat(MetadataContainer metadataContainer, IInstrumentMetadata instrument, byte dialectCode)
        {
            // Returns null for a missing container or instrument, or when the container has no
            // commodities at all, so callers must expect null.
            if ((metadataContainer == null) || (instrument == null) || (metadataContainer.Commodities.Count == 0))
                return null;

            ICommodityMetadata commodity;
            // An instrument whose commodity is absent cannot be converted; it is logged and null
            // is returned.
            if (!metadataContainer.Commodities.TryGetValue(instrument.CommodityId, out commodity))
            {
                // no commodity, this instrument should be dropped
                ILogger logger = ComponentHome<ILogger>.GetComponent();
                // The check skips building the message text when error logging is off.
                if (logger.IsErrorEnabled)
                {
                    logger.Error(String.Format(
                        "IMS: Metadata container contains instrument #{0} without related commodity #{1}"
                        , instrument.InstrumentId
                        , instrument.CommodityId));
                }
                return null;
            }
            // Attaching the commodity is required before conversion: getInstrumentMetadata reads
            // PriceCanBeNegative, IsDomAllowed and other fields through metadata.Commodity, and
            // the tick size lookup reads Commodity.TickSizeByPrice.
            instrument.SetCommodity(commodity);

            // get currency
            ICurrencyMetadata currencyMetadata;
            // An unknown currency id falls back to a placeholder currency with id int.MinValue and
            // an empty name instead of failing.
            if (!metadataContainer.Currencies.TryGetValue(commodity.CurrencyId, out currencyMetadata))
            {
                currencyMetadata = new CurrencyMetadata(
                    int.MinValue
                    , string.Empty
                    );
            }
            // Only fills an empty currency slot, so a currency already set on the commodity is
            // kept and the placeholder never replaces it.
            if (commodity.Currency == null)
            {
                commodity.SetCurrency(currencyMetadata);  
            }

            return convertToCQGTFormat(metadataContainer, instrument, dialectCode);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps the market instrument type to the Trader type; any type not listed here becomes
        /// Cash and gets plain InstrumentMetadata without the tradable wrapper.
        /// </summary>
        private static Trader.Domain.Instruments.Data.Metadata.InstrumentMetadata convertToCQGTFormat(
            MetadataContainer metadataContainer
            , IInstrumentMetadata metadata 
            , byte dialectCode)
        {
            // Convert sub-classes of InstrumentMetadata to QUAREVIA.Trader sub-classes.
            switch (metadata.InstrumentType)
            {
                case InstrumentType.Future:
                    // The instrument object must implement IFutureInstrumentMetadata; the as cast
                    // yields null otherwise.
                    return getFutureInstrumentMetadata(metadata as IFutureInstrumentMetadata, dialectCode);
                case InstrumentType.Put:
                    // Put and Call use the same builder and differ only in the Trader type passed
                    // in.
                    return getOptionInstrumentMetadata(metadata as IOptionInstrumentMetadata, Metadata.InstrumentType.Put, metadataContainer, dialectCode);
                case InstrumentType.Call:
                    return getOptionInstrumentMetadata(metadata as IOptionInstrumentMetadata, Metadata.InstrumentType.Call, metadataContainer, dialectCode);
                case InstrumentType.FixedIncome:
                    // Fixed income, forward and foreign exchange instruments are wrapped in
                    // TradableInstrumentMetadata; cash instruments are not.
                    return getTradableInstrumentMetadata(metadata, dialectCode, Metadata.InstrumentType.FixedIncome);
                case InstrumentType.Forward:
                    return getTradableInstrumentMetadata(metadata, dialectCode, Metadata.InstrumentType.Forward);
                case InstrumentType.ForeignExchange:
                    return getTradableInstrumentMetadata(metadata, dialectCode, Metadata.InstrumentType.ForeignExchange);
                default:
                    return getInstrumentMetadata(metadata, Metadata.InstrumentType.Cash, dialectCode);
            }
        }

        private static FutureInstrumentMetadata getFutureInstrumentMetadata(IFutureInstrumentMetadata metadata, byte dialectCode)
        {
            // Builds base metadata, wraps it with underlying id, expiration, relative order and
            // transmit flag, then adds contract year and month.
            return new FutureInstrumentMetadata(new DerivedInstrumentMetadata(getInstrumentMetadata(metadata, Metadata.InstrumentType.Future, dialectCode),
                metadata.UnderlyingInstrumentId,
                metadata.ExpirationDate,
                metadata.RelativeOrder,
                metadata.CanTransmit),
                metadata.ContractYear,
                metadata.ContractMonth);
        }

        private static OptionInstrumentMetadata getOptionInstrumentMetadata(IOptionInstrumentMetadata metadata, Metadata.InstrumentType instrumentType, MetadataContainer metadataContainer, byte dialectCode)
        {
            // Unlike the commodity lookup in the public method, these use the indexer rather than
            // TryGetValue, so the option series and its commodity are expected to be in the
            // container.
            IOptionSeriesMetadata optionSerie = metadataContainer.OptionSeries[metadata.OptionSeriesId];
            // Whether the option is future-style is decided by the series' commodity, not by the
            // instrument's own commodity.
            ICommodityMetadata commodityMetadata = metadataContainer.Commodities[optionSerie.CommodityId];
            // Must run before the constructor below, which reads ExpirationDate and RelativeOrder
            // from metadata.OptionSeries rather than from the instrument.
            metadata.SetOptionSeries(optionSerie);

            return new OptionInstrumentMetadata(new DerivedInstrumentMetadata(getInstrumentMetadata(metadata, instrumentType, dialectCode),
                metadata.UnderlyingInstrumentId,
                metadata.OptionSeries.ExpirationDate,
                metadata.OptionSeries.RelativeOrder,
                metadata.CanTransmit),
                ScaledPrice.CreateScaledPriceSafeFromDouble(metadata.StrikePrice),
                commodityMetadata.IsFutureStyleOption());
        }

        private static Trader.Domain.Instruments.Data.Metadata.InstrumentMetadata getInstrumentMetadata(IInstrumentMetadata metadata, Metadata.InstrumentType instrumentType, byte dialectCode)
        {
            // When the instrument has no entry for the requested dialect, a dialect entry is built
            // from the instrument's own DisplayName and Description.
            DialectMetadata dialectMetadata = metadata.GetDialectMetadata(dialectCode) ?? new DialectMetadata(
                dialectCode,
                metadata.DisplayName,
                metadata.Description);

            var priceScaleHelper = new PriceScaleHelper(metadata);

            // Tick size and tick value come from the same entry, so the pair stays consistent.
            TickSizeByPrice priceDependentTickSizeAndTickValue = getValidTickSizeAndTickValue(metadata);

            // Tick size, tick value and strike-style doubles are turned into ScaledPrice through
            // the same safe factory used for the option strike.
            return new Trader.Domain.Instruments.Data.Metadata.InstrumentMetadata(metadata.InstrumentId,
                metadata.InvariantId,
                (uint)metadata.ContractNumber,
                metadata.GatewayInstrumentName,
                dialectMetadata.DisplayName,
                dialectMetadata.InstrumentDescription,
                ScaledPrice.CreateScaledPriceSafeFromDouble(priceDependentTickSizeAndTickValue.TickSize),
                ScaledPrice.CreateScaledPriceSafeFromDouble(priceDependentTickSizeAndTickValue.TickValue),
                metadata.CurrencyName,
                convertHighLowRule(metadata.HighLowRule),
                instrumentType,
                metadata.Commodity.PriceCanBeNegative,
                metadata.Commodity.ContractVolumeForToday,
                priceScaleHelper.PriceScaleFromGateway,
                priceScaleHelper.PriceScaleFromMetadata,
                metadata.Commodity.IsDomAllowed,
                metadata.Commodity.ExchangeId,
                metadata.CommodityId
                );
        }

        /// <summary>
        /// Wraps the base metadata so fixed income, forward and FX instruments share one builder
        /// and differ only by type.
        /// </summary>
        private static Trader.Domain.Instruments.Data.Metadata.InstrumentMetadata getTradableInstrumentMetadata(IInstrumentMetadata metadata, byte dialectCode, Metadata.InstrumentType instrumentType)
        {
            return new TradableInstrumentMetadata(getInstrumentMetadata(metadata, instrumentType, dialectCode));
        }

        /// <summary>
        /// Chooses the smallest of the commodity's price-dependent tick sizes. Example: entries
        /// with tick sizes 0.25 and 0.05 give the 0.05 entry and its tick value.
        /// </summary>
        private static TickSizeByPrice getValidTickSizeAndTickValue(IInstrumentMetadata metadata)
        {
            var priceDependentTickSizeAndTickValue = metadata.Commodity.TickSizeByPrice.MinOrDefault(TickSizeComparer.Instance);
            // With no entry, an entry is built from the instrument's CalculatedTickSize and
            // TickValue, so callers always get a non-null result.
            if (priceDependentTickSizeAndTickValue == null)
                priceDependentTickSizeAndTickValue = new TickSizeByPrice(metadata.CommodityId,
                                                                        metadata.CalculatedTickSize,
                                                                        metadata.TickValue,
                                                                        0,
                                                                        false);
            return priceDependentTickSizeAndTickValue;
        }

        #region Converters
        /// <summary>
        /// Two source rules map to differently named Trader rules: TradeOrBBASetsHighLowLast
        /// becomes BidOrAskHighOrLow and TradesOnly becomes NoBidHighOrAskLow; any unlisted value
        /// falls back to BidHighAskLowButNotFirst.
        /// </summary>
        private static QUAREVIA.Trader.Domain.Instruments.Data.Metadata.HighLowRule convertHighLowRule(QUAREVIA.Market.Domain.Metadata.Instrument.Enums.HighLowRule highLowRule)
        {
            switch (highLowRule)
            {
                case QUAREVIA.Market.Domain.Metadata.Instrument.Enums.HighLowRule.BidHighAskLowButNotFirst:
                    return QUAREVIA.Trader.Domain.Instruments.Data.Metadata.HighLowRule.BidHighAskLowButNotFirst;
                case QUAREVIA.Market.Domain.Metadata.Instrument.Enums.HighLowRule.BidHighAskLowCanBeFirst:
                    return QUAREVIA.Trader.Domain.Instruments.Data.Metadata.HighLowRule.BidHighAskLowCanBeFirst;
                case QUAREVIA.Market.Domain.Metadata.Instrument.Enums.HighLowRule.TradeOrBBASetsHighLowLast:
                    return QUAREVIA.Trader.Domain.Instruments.Data.Metadata.HighLowRule.BidOrAskHighOrLow;
                case QUAREVIA.Market.Domain.Metadata.Instrument.Enums.HighLowRule.TradesOnly:
                    return QUAREVIA.Trader.Domain.Instruments.Data.Metadata.HighLowRule.NoBidHighOrAskLow;
                default:
                    return QUAREVIA.Trader.Domain.Instruments.Data.Metadata.HighLowRule.BidHighAskLowButNotFirst;
            }
        }
        #endregion

        #endregion
    }
}
