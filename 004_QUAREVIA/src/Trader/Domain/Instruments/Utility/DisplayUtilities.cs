namespace QUAREVIA.Trader.Domain.Instruments.Utility
{
    using System.Globalization;

    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Trader.DataAccess.DataServer.Price;
    using QUAREVIA.Trader.DataAccess.Utility;
    using QUAREVIA.Trader.Domain.Instruments.Data;
    using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
    using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
    using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;

    /// <summary>Represents a map functions that can be used to convert prices from the raw format to display and back.</summary>
    public static class DisplayUtilities
    {
        /// <summary>Message format to be used when the price scaling cannot be found for a given full symbol.</summary>
        private const string NO_PRICE_SCALE_TEXT = "No Price Scale available for symbol {0}, cannot convert to a display price.This should never happen as any instrument the user can trade or view quotes should be set with a price scale from GW during logon.";

        /// <summary>
        /// Converts to display price.
        /// </summary>
        /// <param name="fullSymbol">Instrument full Symbol.</param>
        /// <param name="scaledPrice">The scaled price.</param>
        /// <returns>
        /// Display Price.
        /// </returns>
        public static string ToDisplayPrice(string fullSymbol, ScaledPrice scaledPrice)
        {
            if (scaledPrice == null)
            {
                return null;
            }

            int? priceScale;
            IInstrument instrument;
            // Symbols known to the metadata and instrument manager take their scale from
            // instrument metadata; otherwise the scale comes from symbol enablement and the
            // instrument stays null.
            extractPriceScaleAndInstrument(fullSymbol, out priceScale, out instrument);
            // With no instrument the tick size is null and a safe default is passed in its place.
            ScaledPrice tickSize = instrument == null ? null : instrument.MinTickSize;
            if (priceScale.HasValue)
            {
                return PriceScaleConversion.ToDisplayPrice(scaledPrice, priceScale.Value, ScaledPrice.GetDecimalPriceSafe(tickSize), true);
            }
            
            ComponentHome<ILogger>.GetComponent().Warn(string.Format(NO_PRICE_SCALE_TEXT, fullSymbol));
            // Without a scale the price is still returned, with a warning, as a plain two-decimal
            // value instead of failing.
            return getDefaultDisplayPrice(scaledPrice);
        }

        /// <summary>
        /// Converts to display price.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="scaledPrice">The scaled price.</param>
        /// <returns>Display Price, <see langword="null" />Connection to display conversion.<br /></returns>
        public static string ToDisplayPrice(IInstrument instrument, ScaledPrice scaledPrice)
        {
            if (scaledPrice == null)
            {
                return null;
            }

            // Unlike the symbol overloads, this assumes the instrument and its metadata are
            // present and has no fallback.
            InstrumentMetadata meta = instrument.GetMetadata();
            return PriceScaleConversion.ToDisplayPrice(scaledPrice, meta.PriceScale, ScaledPrice.GetDecimalPriceSafe(meta.MinTickSize), true);
        }

        /// <summary>
        /// Gets the display integer price.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="scaledPrice">The scaled price.</param>
        /// <returns>Scaled integer price.</returns>
        public static long? ToDisplayIntegerPrice(IInstrument instrument, ScaledPrice scaledPrice)
        {
            if (scaledPrice == null)
            {
                return null;
            }

            InstrumentMetadata meta = instrument.GetMetadata();
            return PriceScaleConversion.ToDisplayIntegerPrice(scaledPrice, meta.PriceScale, ScaledPrice.GetDecimalPriceSafe(meta.MinTickSize), true);
        }

        /// <summary>
        /// Converts to scaled price.
        /// </summary>
        /// <param name="fullSymbol">The full symbol.</param>
        /// <param name="priceInput">The price input.</param>
        /// <returns>
        /// Scaled Price.<br />
        /// </returns>
        public static ScaledPrice ToScaledPrice(string fullSymbol, string priceInput)
        {
            int? priceScale;
            IInstrument instrument;
            extractPriceScaleAndInstrument(fullSymbol, out priceScale, out instrument);
            if (priceScale.HasValue)
            {
                // A scale found through symbol enablement has no instrument, so conversion goes
                // ahead without a tick size.
                return instrument == null
                           ? PriceScaleConversion.ToScaledPrice(priceInput, priceScale.Value)
                           : PriceScaleConversion.ToScaledPrice(priceInput, priceScale.Value, ScaledPrice.GetDecimalPriceSafe(instrument.MinTickSize));
            }

            // Input cannot be parsed without a scale, so unlike the display path this logs an
            // error and throws.
            var message = string.Format(NO_PRICE_SCALE_TEXT, fullSymbol);
            ComponentHome<ILogger>.GetComponent().Error(message);
            throw new InvalidPriceInputException(message);
        }

        /// <summary>Converts to scaled price.  This will throw a Price conversion exception if the input string cannot be converted.</summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="priceInput">The price input.</param>
        /// <returns>Scaled Price.</returns>
        /// <exception cref="PriceConversionException">When the string value cannot be converted into a valid ScaledPrice for the
        /// instrument.  This will also return the reason for the invalid conversion along with a suggested price and the closer
        /// price (but not exceeding the input) to the max allowed range.</exception>
        public static ScaledPrice ToScaledPrice(IInstrument instrument, string priceInput)
        {
            InstrumentMetadata meta = instrument.GetMetadata();
            // The tick size comes from the instrument here, while the scale comes from its
            // metadata.
            return PriceScaleConversion.ToScaledPrice(
                priceInput, meta.PriceScale, ScaledPrice.GetDecimalPriceSafe(instrument.MinTickSize));
        }

        /// <summary>
        /// Gets the default display price und must be protected in case ScaledPrice is null.
        /// </summary>
        /// <param name="scaledPrice">The scaled price.</param>
        /// <returns>Display Price.</returns>
        private static string getDefaultDisplayPrice(ScaledPrice scaledPrice)
        {
            // Invariant culture keeps a period as the decimal separator on any machine; for
            // example, 12.5 becomes "12.50".
            return ScaledPrice.GetDecimalPriceSafe(scaledPrice).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Extracts the instrument and price scale by specified full symbol.
        /// </summary>
        /// <param name="fullSymbol">The full symbol.</param>
        /// <param name="priceScale">The price scale.</param>
        /// <param name="instrument">The instrument that corresponds to a given full symbol.</param>
        private static void extractPriceScaleAndInstrument(string fullSymbol, out int? priceScale, out IInstrument instrument)
        {
            int instrumentId = ComponentHome<IMetadataAccess>.GetComponent().GetInstrumentIdByFullGatewayName(fullSymbol);
            // An id of zero means the symbol is unknown to metadata.
            if (instrumentId != 0)
            {
                instrument = ComponentHome<IInstrumentManager>.GetComponent().GetInstrument(instrumentId);
                if (instrument != null)
                {
                    priceScale = instrument.GetMetadata().PriceScale;
                    return;
                }
            }
            
            instrument = null;
            priceScale = ComponentHome<ISymbolEnablementProvider>.GetComponent().GetPriceScale(fullSymbol);
        }
    }
}
