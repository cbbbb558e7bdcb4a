/*
 * Value key for instrument resolution requests, pairing the requested string with a flag. Two keys
 * are equal only when their flags match and their strings match ordinally, so strings that differ
 * only by case give different keys.
 */
using System;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    internal struct InstrumentResolutionRequestItemKey : IEquatable<InstrumentResolutionRequestItemKey>
    {
        // use 2 fields to indicate symbol or a string
        private readonly string _proposedString;
        private readonly bool _symbolIsInGatewayFormat;

        public InstrumentResolutionRequestItemKey(string proposedString, bool symbolIsInGatewayFormat)
        {
            _proposedString = proposedString;
            _symbolIsInGatewayFormat = symbolIsInGatewayFormat;
        }

        /// <summary>
        /// The flag is true only for SymbolType.Legacy; every other symbol type gives false.
        /// </summary>
        public InstrumentResolutionRequestItemKey(string proposedString, SymbolType symbolType)
            : this(proposedString, symbolType == SymbolType.Legacy)
        {
        }

        #region IEquatable<InstrumentResolutionRequestItemKey> Members

        public bool Equals(InstrumentResolutionRequestItemKey other)
        {
            return _symbolIsInGatewayFormat == other._symbolIsInGatewayFormat &&
                String.Equals(_proposedString, other._proposedString, StringComparison.Ordinal);
        }

        #endregion

        #region object overrides

        public override bool Equals(object obj)
        {
            if (!(obj is InstrumentResolutionRequestItemKey))
                return false;
            return Equals((InstrumentResolutionRequestItemKey)obj);
        }

        public override int GetHashCode()
        {
            // A null string hashes like an empty one, which is consistent with Equals treating two
            // null strings as equal.
            return (_proposedString ?? string.Empty).GetHashCode() ^ _symbolIsInGatewayFormat.GetHashCode();
        }

        #endregion
    }
}
