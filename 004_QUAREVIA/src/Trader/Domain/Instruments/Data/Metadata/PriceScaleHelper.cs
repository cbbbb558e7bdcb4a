/*
 * Works out an instrument's gateway price scale index and maps it back to a metadata DisplayScale,
 * logging an error on any mismatch. The index comes from the symbol enablement provider. When that
 * provider returns null, the index is found by locating the metadata's own DisplayScale in the
 * lookup table. An index outside the table logs an error and falls back to the default scale. Both
 * results are computed once in the constructor and exposed read-only.
 */
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>Helper class for comparing price scale in Metadata and Gateway Config.xml files</summary>
	internal sealed class PriceScaleHelper
	{
        #region Properties

        public int PriceScaleFromGateway { get { return _priceScaleFromGateway; } }
        public DisplayScale PriceScaleFromMetadata { get { return _priceScaleFromMetadata; } }

        #endregion

        #region Constructors

        public PriceScaleHelper(IInstrumentMetadata instrumentMetadata)
        {
            // The gateway scale must be set first, because getPriceScaleFromMetadata reads that
            // field.
            _priceScaleFromGateway = getPriceScaleFromGateway(instrumentMetadata);
            _priceScaleFromMetadata = getPriceScaleFromMetadata(instrumentMetadata);

            // A mismatch is only logged; construction still succeeds with the table-derived value.
            if (instrumentMetadata.DisplayScale != _priceScaleFromMetadata)
            {
                handleError(string.Format("Gateway and Metadata price scales ({0} and {1} correspondingly) are different for {2}!",
                                            instrumentMetadata.DisplayScale, _priceScaleFromMetadata, instrumentMetadata.GatewayInstrumentName));
            }
        }

        #endregion

        #region Private helper methods

        private static int getPriceScaleFromGateway(IInstrumentMetadata instrumentMetadata)
        {
            int? priceScale = ComponentHome<ISymbolEnablementProvider>.GetComponent().GetPriceScale(instrumentMetadata.GatewayInstrumentName);

            // Array.IndexOf returns the first match, so TenMinusZero maps to 0, never 16. A scale
            // missing from the table gives -1, which the range check then rejects.
            return priceScale ?? System.Array.IndexOf(_gatewayPriceToMetadata, instrumentMetadata.DisplayScale);
        }

        private DisplayScale getPriceScaleFromMetadata(IInstrumentMetadata instrumentMetadata)
        {
            // Valid indices are 0 to 31, since the table holds 32 entries.
            if (_priceScaleFromGateway >= 0 && _priceScaleFromGateway < _gatewayPriceToMetadata.Length)
                return _gatewayPriceToMetadata[_priceScaleFromGateway];

            handleError(string.Format("Unknown new gateway scale = {0} for instrument {1}", _priceScaleFromGateway, instrumentMetadata.GatewayInstrumentName));
            // Out-of-range indices, including -1, get the default scale and an error log.
            return DEFAULT_METADATA_SCALE;
        }

        private static void handleError(string msg)
        {
            ComponentHome<ILogger>.GetComponent().Error(msg);
        }
        #endregion

        #region Private static data

        /// <summary>
        /// The array index is the gateway scale and the element is the matching metadata scale.
        /// TenMinusZero appears twice, at 0 and 16.
        /// </summary>
        private static readonly DisplayScale[] _gatewayPriceToMetadata = { DisplayScale.TenMinusZero, DisplayScale.TenMinusOne, DisplayScale.TenMinusTwo, DisplayScale.TenMinusThree, DisplayScale.TenMinusFour, DisplayScale.TenMinusFive, DisplayScale.TenMinusSix, DisplayScale.TenMinusSeven,
                                                                                  DisplayScale.TenMinusEight, DisplayScale.TenMinusNine, DisplayScale.TenMinusTen, DisplayScale.TenMinusEleven, DisplayScale.TenMinusTwelve, DisplayScale.TenMinusThirteen, DisplayScale.TenMinusFourteen, DisplayScale.TenMinusFifteen,
                                                                                  DisplayScale.TenMinusZero, DisplayScale.TwoMinusOne, DisplayScale.TwoMinusTwo, DisplayScale.TwoMinusThree, DisplayScale.TwoMinusFour, DisplayScale.TwoMinusFive, DisplayScale.TwoMinusSix, DisplayScale.TwoMinusSeven,
                                                                                  DisplayScale.TwoMinusEight, DisplayScale.TwoMinusNine, DisplayScale.TwoMinusTen, 
                                                                                  DisplayScale.QuarterSixtyFourths, DisplayScale.HalfSixtyFourths, DisplayScale.EighthThirtySeconds, DisplayScale.QuarterThirtySeconds, DisplayScale.HalfThirtySeconds };

        /// <summary>
        /// This initializer needs the table to be set up first, which its earlier position
        /// guarantees. DEFAULT_SCALE is a constant, so index 2 gives TenMinusTwo.
        /// </summary>
        private static readonly DisplayScale DEFAULT_METADATA_SCALE = _gatewayPriceToMetadata[DEFAULT_SCALE];
        private const int DEFAULT_SCALE = 2;
        #endregion

        #region Private data members

        private readonly int _priceScaleFromGateway;
        private readonly DisplayScale _priceScaleFromMetadata;
        #endregion
    }
}
