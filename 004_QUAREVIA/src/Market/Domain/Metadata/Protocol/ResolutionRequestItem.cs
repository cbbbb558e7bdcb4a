/*
 * Describes one symbol to be resolved into an instrument: the proposed symbol text, its symbol
 * type, a resolution mode, an optional underlying price, a subscription level and a dialect code.
 * Serialize writes these in a fixed order and Deserialize reads them back in the same order. The
 * last two fields are optional on read, so shorter payloads still decode with defaults. Equals
 * compares all six fields.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class ResolutionRequestItem : ISerializable
    {
        #region Private fields
        private string _proposedSymbol;
        private SymbolType _symbolType;
        private InstrumentResolutionMode _instrumentResolutionMode;
        /// <summary>
        /// Null means no underlying price; on the wire this is a false flag with no double after
        /// it.
        /// </summary>
        private double? _underlyingPrice;
        private InstrumentSubscriptionLevel _subscriptionLevel;
        private byte _dialectCode;
        #endregion

        #region Constructor

        /// <summary>
        /// Defaults the subscription level to Unknown (no subscription).
        /// </summary>
        public ResolutionRequestItem(string proposedSymbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, double? underlyingPrice, byte dialectCode)
            : this(proposedSymbol, symbolType, instrumentResolutionMode, underlyingPrice, InstrumentSubscriptionLevel.Unknown, dialectCode)
        {
        }

        /// <summary>
        /// Stores the arguments unchanged, with no null or range checks.
        /// </summary>
        public ResolutionRequestItem(string proposedSymbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, double? underlyingPrice, InstrumentSubscriptionLevel subscriptionLevel, byte dialectCode)
        {
            _proposedSymbol = proposedSymbol;
            _symbolType = symbolType;
            _instrumentResolutionMode = instrumentResolutionMode;
            _underlyingPrice = underlyingPrice;
            _subscriptionLevel = subscriptionLevel;
            _dialectCode = dialectCode;
        }

        /// <summary>
        /// The version is passed on but Deserialize does not use it; the fields are read straight
        /// from the reader.
        /// </summary>
        public ResolutionRequestItem(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }
        #endregion

        #region Properties

        public string ProposedSymbol
        {
            get { return _proposedSymbol; }
        }

        public SymbolType SymbolType
        {
            get { return _symbolType; }
        }

        public InstrumentResolutionMode InstrumentResolutionMode
        {
            get { return _instrumentResolutionMode; }
        }

        public double? UnderlyingPrice
        {
            get { return _underlyingPrice; }
        }

        public InstrumentSubscriptionLevel SubscriptionLevel
        {
            get { return _subscriptionLevel; }
        }

        public byte DialectCode
        {
            get { return _dialectCode; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Wire order: the symbol string, the symbol type byte, a presence flag, an optional double
        /// price, the subscription level byte, the dialect byte, and finally the resolution mode as
        /// a variable-length signed number.
        /// </summary>
        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            _proposedSymbol = protocolObjectReader.ReadString();
            _symbolType = (SymbolType)protocolObjectReader.ReadByte();
            // Reset first so that a missing price leaves null rather than a value from an earlier
            // read on the same object.
            _underlyingPrice = default(double?);
            if (protocolObjectReader.ReadBool())
            {
                _underlyingPrice = protocolObjectReader.ReadDouble();
            }
            _subscriptionLevel = (InstrumentSubscriptionLevel)protocolObjectReader.ReadByte();
            // The dialect code is read only when at least a full byte remains; otherwise it
            // becomes 0.
            _dialectCode = protocolObjectReader.AvailableBits >= 8 ? protocolObjectReader.ReadByte() : (byte) 0;
            // The resolution mode is the last field. When nothing is left it becomes
            // ResolveInstrument, even though it comes first in the constructor.
            _instrumentResolutionMode = protocolObjectReader.AvailableBits > 0
                ? (InstrumentResolutionMode) (int) protocolObjectReader.ReadVarByteLong()
                : InstrumentResolutionMode.ResolveInstrument;
        }

        /// <summary>
        /// Always writes every field, including the dialect code and resolution mode, so its own
        /// output never takes the default branches in Deserialize.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteString(_proposedSymbol);
            writer.WriteByte((byte)_symbolType);
            // For example, a price of 101.5 writes true and then the double, while null writes
            // only false.
            writer.WriteBool(_underlyingPrice != null);
            if (_underlyingPrice != null)
            {
                writer.WriteDouble((double)_underlyingPrice);
            }
            writer.WriteByte((byte) _subscriptionLevel);
            writer.WriteByte(_dialectCode);
            // Written through the property, which returns the same field.
            writer.WriteVarByteLong((long) InstrumentResolutionMode);
            return writer;
        }
        #endregion

        #region Object overrides

        public override string ToString()
        {
            ToStringUtility sb = new ToStringUtility(typeof(ResolutionRequestItem))
                .Append("ProposedSymbol", _proposedSymbol)
                .Append("SymbolType", _symbolType)
                .Append("InstrumentResolutionMode", _instrumentResolutionMode)
                .Append("UnderlyingPrice", _underlyingPrice)
                .Append("SubscriptionLevel", _subscriptionLevel)
                .Append("DialectCode", _dialectCode);
            return sb.ToString();
        }

        /// <summary>
        /// Underlying prices compare as nullable doubles: two nulls are equal, and null against any
        /// value is not.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            ResolutionRequestItem item = obj as ResolutionRequestItem;
            if (item == null)
            {
                return false;
            }
            if (_proposedSymbol != item._proposedSymbol)
            {
                return false;
            }
            if (_symbolType != item._symbolType)
            {
                return false;
            }
            if (_instrumentResolutionMode != item._instrumentResolutionMode)
            {
                return false;
            }
            if (_underlyingPrice != item._underlyingPrice)
            {
                return false;
            }
            if (_subscriptionLevel != item._subscriptionLevel)
            {
                return false;
            }
            if (_dialectCode != item._dialectCode)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
