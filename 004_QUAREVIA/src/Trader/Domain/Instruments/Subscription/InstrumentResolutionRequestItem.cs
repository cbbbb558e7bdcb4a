using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Immutable data struct which defines instrument resolution request.
    /// </summary>
    internal sealed class InstrumentResolutionRequestItem
    {
        /// <summary>
        /// Creates instrument resolution request item for specified full gateway name.
        /// </summary>
        public static InstrumentResolutionRequestItem CreateRequestForGatewayName(string proposedString, Action<InstrumentResolutionResponseEventArgs> callback)
        {
            // Gateway names use direct resolution and carry no underlying price, which becomes the
            // value GetDoublePriceSafe gives for null.
            return new InstrumentResolutionRequestItem(proposedString, true, false, callback, underlyingPrice: null);
        }

        /// <summary>
        /// Creates instrument resolution request item for specified custom name.
        /// </summary>
        public static InstrumentResolutionRequestItem CreateRequestForCustomName(
            string proposedString, Action<InstrumentResolutionResponseEventArgs> callback, ScaledPrice currentPrice)
        {
            // Custom names are the only requests that pass a price; it is converted to a double in
            // the constructor.
            return new InstrumentResolutionRequestItem(proposedString, false, false, callback, currentPrice);
        }

        public static InstrumentResolutionRequestItem CreateRequestForPrefixName(
            string proposedString, Action<InstrumentResolutionResponseEventArgs> callback)
        {
            // Prefix requests are treated as custom format (SymbolType.DataDistribution) but use
            // prefix-based resolution.
            return new InstrumentResolutionRequestItem(proposedString, false, true, callback, underlyingPrice: null);
        }
        
        /// <summary>
        /// Full gateway name or custom name.
        /// </summary>
        public InstrumentResolutionRequestItemKey Key { get; private set; }

        /// <summary>
        /// Original instrument name.
        /// </summary>
        public string ProposedString { get; private set; }
        
        /// <summary>
        /// Identifies wether ProposedString is in gateway format.
        /// </summary>
        public bool SymbolIsInGatewayFormat { get; private set; }
        
        public SymbolType SymbolType { get; private set; }
        
        public Action<InstrumentResolutionResponseEventArgs> Callback { get; set; }
        
        /// <summary>
        /// Underlying price may be specified only for custom names.
        /// </summary>
        public double UnderlyingPrice { get; private set; }

        public InstrumentResolutionMode ResolutionMode { get; private set; }

        #region Constructor
        /// <summary>
        /// Creates request for instrument chain.
        /// </summary>
        /// <param name="proposedString">original instrument symbol.</param>
        /// <param name="symbolIsInGatewayFormat">Identifies if symbol is full gateway name or custom name.</param>
        /// <param name="isPrefixBasedResolution">Identifies if prefix chain resolution pattern should be used.</param>
        /// <param name="callback">Method for response processing.</param>
        /// <param name="underlyingPrice">Underlying price, it's mandatory for future style options.</param>
        private InstrumentResolutionRequestItem(string proposedString,
            bool symbolIsInGatewayFormat, bool isPrefixBasedResolution, Action<InstrumentResolutionResponseEventArgs> callback, ScaledPrice underlyingPrice)
        {
            // The key combines the string with its format flag, so the same text requested as a
            // gateway name and as a custom name gives two different keys.
            Key = new InstrumentResolutionRequestItemKey(proposedString, symbolIsInGatewayFormat);

            ProposedString = proposedString;
            SymbolIsInGatewayFormat = symbolIsInGatewayFormat;
            // SymbolType and SymbolIsInGatewayFormat both come from the same flag and always
            // agree.
            SymbolType = symbolIsInGatewayFormat ? SymbolType.Legacy : SymbolType.DataDistribution;
            ResolutionMode = isPrefixBasedResolution
                                 ? InstrumentResolutionMode.ResolvePrefixInstruments
                                 : InstrumentResolutionMode.ResolveInstrument;
            Callback = callback;
            // A null price is passed through GetDoublePriceSafe rather than dereferenced.
            UnderlyingPrice = ScaledPrice.GetDoublePriceSafe(underlyingPrice);
        }

        #endregion
    }
}
