/*
 * Holds the metadata of one market instrument, plus a subclass for derived instruments that also
 * carries the id of an underlying instrument. Values arrive through the constructors, through
 * reading a bit stream, or by copying another instance with the same InstrumentId through Assign
 * or Clone; serialize writes them back in exactly the order deserialize reads them. References to
 * the commodity and to instruments derived from this one are attached after construction and are
 * left out of copying and equality, while the commodity-backed getters read through that
 * reference. The derived-instrument dictionary doubles as the one lock that guards mutation,
 * copying and serialization.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    using System;
    using System.Collections.Generic;
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Market.Domain.Data;
    using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
    using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

    public class InstrumentMetadata : IInstrumentMetadata, ISerializable, IAssignable, ICloneable
    {
        /// <summary>
        /// Bit widths for enum fields in the serialized form: 3 bits hold HighLowRule values 0 to
        /// 7, and 5 bits hold InstrumentType or CSpecType values 0 to 31. The reader and the writer
        /// must use the same width for each field.
        /// </summary>
        public const int HIGH_LOW_RULE_WIDTH = 3;
        public const int INSTRUMENT_TYPE_WIDTH = 5;
        public const int CSPEC_TYPE_WIDTH = 5;

        /// <summary>
        /// Use assigned "Commodity" property instead where possible. 
        /// </summary>
        private int _commodityId;

        private ICommodityMetadata _commodity; // "scattered" reference, don't include in Assign() or Equals()

        /// <summary>
        /// Keyed by InstrumentId, so at most one derived instrument is held per id; it is also the
        /// object SyncRoot returns for locking.
        /// </summary>
        private readonly IDictionary<int, IInstrumentMetadata> _derivedInstruments = new
            Dictionary<int, IInstrumentMetadata>();

        private int _instrumentId;
        private string _fullName;
        private string _displayName;
        private string _description;
        private string _extendedDescription;
        private CSpecType _cSpecType;
        private string _cSpecTypeCode;
        private HighLowRule _highLowRule = HighLowRule.TradesOnly;
        private InstrumentType _instrumentType;
        private string _exchangeInstrumentName;
        private string _instrumentFamily;
        private bool _canTransmit;
        private int _invariantId;
        private int _contractNumber;
        private DisplayScale _contractScale;
        private string _gatewayInstrumentName;
        /// <summary>
        /// Works with _countsAreCalculated. On a constructed instance the count starts at 0 and
        /// follows adds and removes. After deserialization the count comes from the stream while
        /// the dictionary starts empty, so adds leave it unchanged and the first removal turns it
        /// to null.
        /// </summary>
        private int? _derivedInstrumentsCount = 0;
        private bool _countsAreCalculated = true;
        /// <summary>
        /// Keeps this initializer value when an instance is read from a stream that ends before the
        /// tick-size field.
        /// </summary>
        private double _calculatedTickSize = -1e28d;
        private string _bondAliasName;
        private string _bondAliasDescription;
        private Dictionary<byte, DialectMetadata> _dialectMetadataCache = new Dictionary<byte, DialectMetadata>();
        /// <summary>
        /// int.MinValue is also what the constructors store for _invariantId, _contractNumber and
        /// these two when the matching nullable argument is null.
        /// </summary>
        private int _symbolPrefixId = int.MinValue;
        private int _relativeOrder = int.MinValue;

        /// <summary>
        /// Exposed as HasTickSizeDateRule; the constructor takes the calculatedTickSize argument
        /// only while this is false.
        /// </summary>
        protected bool HasVTSRule;

        public InstrumentMetadata(int instrumentId, string fullName, string displayName, string description,
            HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit,
            string instrumentFamily, ICommodityMetadata commodity, int? invariantId, int? contractNumber,
            DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription,
            CSpecType cSpecType, string cSpecTypeCode, double calculatedTickSize, string bondAliasName, string bondAliasDescription, int? symbolPrefixId, int? relativeOrder)
        {
            _instrumentId = instrumentId;
            _fullName = fullName;
            _displayName = displayName;
            _description = description;
            _highLowRule = highLowRule;
            _instrumentType = instrumentType;
            _exchangeInstrumentName = exchangeInstrumentName;
            _canTransmit = canTransmit;
            _instrumentFamily = instrumentFamily;
            // A null id is stored as int.MinValue; the note in serialize shows how that value
            // round-trips.
            _invariantId = invariantId.HasValue ? invariantId.Value : int.MinValue;
            _contractNumber = contractNumber.HasValue ? contractNumber.Value : int.MinValue;
            _contractScale = contractScale;
            _gatewayInstrumentName = gatewayInstrumentName;
            _extendedDescription = extendedDescription;
            _cSpecType = cSpecType;
            _cSpecTypeCode = cSpecTypeCode;
            if (!HasVTSRule)
            {
                _calculatedTickSize = calculatedTickSize;
            }

            // Null bond alias strings become empty strings here. deserialize only overwrites them
            // when the stream still has bits left.
            _bondAliasName = bondAliasName ?? "";
            _bondAliasDescription = bondAliasDescription ?? "";
            _symbolPrefixId = symbolPrefixId.HasValue ? symbolPrefixId.Value : int.MinValue;
            _relativeOrder = relativeOrder.HasValue ? relativeOrder.Value : int.MinValue;

            // Called last so that a non-null commodity overwrites _commodityId. With null,
            // _commodityId stays 0 until the id-only constructor sets it.
            SetCommodity(commodity);
        }

        public InstrumentMetadata(int instrumentId, string fullName, string displayName, string description,
            HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit,
            string instrumentFamily, int commodityId, int? invariantId, int? contractNumber,
            DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription,
            CSpecType cSpecType, string cSpecTypeCode, double calculatedTickSize, string bondAliasName, string bondAliasDescription, int? symbolPrefixId, int? relativeOrder)
            : this(instrumentId, fullName, displayName, description,
                highLowRule, instrumentType, exchangeInstrumentName, canTransmit, instrumentFamily,
                default(ICommodityMetadata), // Defaults to null
                invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId, relativeOrder)
        {
            // Set after the chained call because that call passes a null commodity, and
            // SetCommodity then leaves the id untouched.
            _commodityId = commodityId;
        }

        /// <summary>
        /// Copies the source's derived-instrument dictionary, so each instance keeps its own adds
        /// and removes, in step with its own count, and its own lock.
        /// </summary>
        public InstrumentMetadata(InstrumentMetadata obj)
        {
            // Replaces the dictionary from the field initializer; the entries still refer to the
            // same instrument objects as the source's.
            _derivedInstruments = new Dictionary<int, IInstrumentMetadata>(obj._derivedInstruments);
            _derivedInstrumentsCount = obj._derivedInstrumentsCount;
            // The id must be copied before assign, which checks that both instances share an
            // InstrumentId; a fresh instance still holds 0 here.
            _instrumentId = obj._instrumentId;

            // assign copies the count again only when the source's counts came from a stream, so a
            // calculated-count copy keeps the value set above. The commodity reference is not
            // copied, so Commodity on the copy is null until SetCommodity is called.
            assign(obj);
        }

        /// <summary>
        /// Locking on the readonly dictionary gives one lock object for the lifetime of the
        /// instance; a copy made with the copy constructor has a lock object of its own.
        /// </summary>
        protected object SyncRoot
        {
            get { return _derivedInstruments; } // _derivedInstruments is readonly. 
        }

        /// <summary>
        /// Field initializers have already run, so any trailing field missing from the stream keeps
        /// its initial value.
        /// </summary>
        public InstrumentMetadata(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        /// <summary>
        /// Each call builds a new BitWriter. The lock keeps adds, removes and dialect changes from
        /// interleaving with the write.
        /// </summary>
        public virtual IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                serialize(version, writer);
                return writer;
            }
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                deserialize(version, reader);
            }
        }

        /// <summary>
        /// Reads fields in the exact order serialize writes them. Everything up to and including
        /// the first padding count after the derived count is read unconditionally. Each later
        /// field is read only if bits remain, so a shorter stream still loads, and its unread
        /// fields keep their current values.
        /// </summary>
        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            // Marks the derived count as taken from the stream rather than tracked from the
            // dictionary, which is cleared further down.
            _countsAreCalculated = false;
            _commodityId = (int) reader.ReadVarByteULong();
            _instrumentType = (InstrumentType) reader.ReadUInt(INSTRUMENT_TYPE_WIDTH);
            _instrumentId = (int) reader.ReadVarByteULong();
            _fullName = reader.ReadString();
            // Read and discarded; serialize writes an empty string in this slot.
            reader.ReadString();
            _displayName = reader.ReadString();
            _description = reader.ReadString();
            _highLowRule = (HighLowRule) reader.ReadUInt(HIGH_LOW_RULE_WIDTH);
            _exchangeInstrumentName = reader.ReadString();
            _canTransmit = reader.ReadBool();
            // This two-bit value, the next bool and the one-bit value after the contract scale are
            // read and dropped. serialize writes zeros and false there, and they must still be
            // consumed to keep later fields aligned.
            reader.ReadUInt(2);
            reader.ReadBool(); // No longer used since we don't negotiate versions by client requested version. 
            _invariantId = (int) reader.ReadVarByteULong();
            _contractNumber = (int) reader.ReadVarByteULong();
            _contractScale = (DisplayScale) reader.ReadUInt(8);
            reader.ReadUInt(1);
            _gatewayInstrumentName = reader.ReadString();
            // An instance loaded from a stream carries only the number of derived instruments, not
            // the instruments themselves.
            _derivedInstruments.Clear();
            _derivedInstrumentsCount = (int) reader.ReadVarByteULong();
            // This value and the next two are read and discarded; serialize writes 0 for all
            // three.
            reader.ReadVarByteULong();
            if (reader.AvailableBits > 0)
            {
                reader.ReadVarByteULong();
            }
            if (reader.AvailableBits > 0)
            {
                reader.ReadVarByteULong();
            }
            if (reader.AvailableBits > 0)
            {
                _calculatedTickSize = reader.ReadDouble();
            }
            _dialectMetadataCache.Clear();
            if (reader.AvailableBits > 0)
            {
                // One byte gives the entry count. Each entry arrives as a block written by
                // WriteCountedByteArray and is parsed from the sub-reader GetCountedReader
                // returns. Dictionary.Add throws ArgumentException if two entries share a
                // DialectCode.
                int i = reader.ReadByte();
                for (int j = 0; j < i; j++)
                {
                    DialectMetadata dialectMetadata = new DialectMetadata(version, reader.GetCountedReader());
                    _dialectMetadataCache.Add(dialectMetadata.DialectCode, dialectMetadata);
                }
            }
            if (reader.AvailableBits > 0)
            {
                _cSpecTypeCode = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _bondAliasName = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _bondAliasDescription = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _cSpecType = (CSpecType) reader.ReadUInt(CSPEC_TYPE_WIDTH);
            }
        }

        /// <summary>
        /// The write order must match deserialize field for field. Every trailing field is always
        /// written, so output from here loads in full.
        /// </summary>
        private void serialize(byte version, IBitWriter writer)
        {
            int? derivedInstrumentsCount = _derivedInstrumentsCount;
            writer.WriteVarByteULong((ulong) _commodityId);
            writer.WriteUInt((uint) _instrumentType, INSTRUMENT_TYPE_WIDTH);
            writer.WriteVarByteULong((ulong) _instrumentId);
            writer.WriteString(_fullName);
            writer.WriteString(string.Empty);
            writer.WriteString(_displayName);
            writer.WriteString(_description);
            writer.WriteUInt((uint) _highLowRule, HIGH_LOW_RULE_WIDTH);
            writer.WriteString(_exchangeInstrumentName);
            writer.WriteBool(_canTransmit);
            writer.WriteUInt(0, 2);
            writer.WriteBool(false);
            writer.WriteVarByteULong((uint) _invariantId);
            writer.WriteVarByteULong((uint) _contractNumber);
            writer.WriteUInt((uint) _contractScale, 8);
            writer.WriteUInt(0, 1);
            writer.WriteString(_gatewayInstrumentName);
            // When the count is null, which RemoveDerivedInstrument sets after a removal on a
            // deserialized instance, the number of derived instruments held is written instead.
            writer.WriteVarByteULong((ulong) (derivedInstrumentsCount ?? _derivedInstruments.Count));
            writer.WriteVarByteULong(0ul);
            writer.WriteVarByteULong(0ul);
            writer.WriteVarByteULong(0ul);
            writer.WriteDouble(_calculatedTickSize);
            // The count goes out as a single byte to match ReadByte on the read side. Each entry
            // is serialized on its own and written as a counted array, so the reader can hand it a
            // sub-reader.
            writer.WriteByte((byte) _dialectMetadataCache.Count);
            foreach (DialectMetadata current in _dialectMetadataCache.Values)
            {
                writer.WriteCountedByteArray(current.Serialize(version).Bytes);
            }
            writer.WriteString(_cSpecTypeCode);
            writer.WriteString(_bondAliasName);
            writer.WriteString(_bondAliasDescription);
            writer.WriteUInt((uint) _cSpecType, CSPEC_TYPE_WIDTH);
        }

        /// <summary>
        /// Null after the id-only constructors, after construction from a stream, and on a clone,
        /// until SetCommodity is called.
        /// </summary>
        public ICommodityMetadata Commodity
        {
            get
            {
                return _commodity;
            }
        }

        /// <summary>
        /// A null commodity clears the reference but keeps the last _commodityId; a non-null one
        /// overwrites the id with its CommodityId.
        /// </summary>
        public void SetCommodity(ICommodityMetadata commodity)
        {
            lock (SyncRoot)
            {
                _commodity = commodity;
                if (commodity != null)
                {
                    _commodityId = commodity.CommodityId;
                }
            }
        }

        /// <summary>
        /// Returns an array snapshot taken under the lock, so later adds and removes do not show in
        /// it. Being a fixed-size array, it rejects Add and Remove with NotSupportedException.
        /// </summary>
        public IList<IInstrumentMetadata> DerivedInstruments
        {
            get
            {
                lock (SyncRoot)
                {
                    IInstrumentMetadata[] array = new IInstrumentMetadata[_derivedInstruments.Count];
                    _derivedInstruments.Values.CopyTo(array, 0);
                    return array;
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when an instrument with the same InstrumentId is
        /// already held. On a deserialized instance the stream count is left as it is, since the
        /// dictionary does not hold the instruments that count describes.
        /// </summary>
        public bool AddDerivedInstrument(IInstrumentMetadata instrument)
        {
            lock (SyncRoot)
            {
                if (!_derivedInstruments.ContainsKey(instrument.InstrumentId))
                {
                    _derivedInstruments.Add(instrument.InstrumentId, instrument);
                    if (_countsAreCalculated)
                    {
                        _derivedInstrumentsCount += 1;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Worked case: an instance is deserialized with a count of 5 and an empty dictionary.
        /// Adding one instrument keeps the count at 5, removing it sets the count to null, and
        /// serialize then writes the dictionary size, 0. On a constructed instance, the same add
        /// and remove take the count from 0 to 1 and back to 0.
        /// </summary>
        public bool RemoveDerivedInstrument(IInstrumentMetadata instrument)
        {
            lock (SyncRoot)
            {
                if (_derivedInstruments.Remove(instrument.InstrumentId))
                {
                    if (_countsAreCalculated)
                    {
                        _derivedInstrumentsCount -= 1;
                    }
                    else
                    {
                        _derivedInstrumentsCount = null;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Null after a removal on a deserialized instance, or after Assign from such an instance;
        /// otherwise it is the tracked count or the count read from the stream.
        /// </summary>
        public int? DerivedInstrumentsCount
        {
            get
            {
                return _derivedInstrumentsCount;
            }
        }

        public int InstrumentId
        {
            get { return _instrumentId; }
        }

        /// <summary>
        /// This getter and the other commodity-backed ones below dereference _commodity, so they
        /// throw NullReferenceException while it is null.
        /// </summary>
        public uint ExchangeId
        {
            get
            {
                return (uint) _commodity.ExchangeId;
            }
        }

        public uint LegacyLookupExchangeId
        {
            get
            {
                return _commodity.LegacyLookupExchangeId;
            }
        }

        public string FullName
        {
            get { return _fullName; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string CurrencyName
        {
            get
            {
                return _commodity.Currency.CurrencyName;
            }
        }

        public double MinTickSize
        {
            get
            {
                return _commodity.MinTickSize;
            }
        }

        public double TickValue
        {
            get
            {
                return _commodity.TickValue;
            }
        }

        public string Description
        {
            get { return _description; }
        }

        public string ExtendedDescription
        {
            get { return _extendedDescription; }
        }
        public CSpecType CSpecType
        {
            get { return _cSpecType; }
        }

        public string CSpecTypeCode
        {
            get { return _cSpecTypeCode; }
        }

        public HighLowRule HighLowRule
        {
            get { return _highLowRule; }
        }

        public InstrumentType InstrumentType
        {
            get { return _instrumentType; }
        }

        public DisplayScale DisplayScale
        {
            get
            {
                return _commodity.DisplayScale;
            }
        }

        public string ExchangeInstrumentName
        {
            get { return _exchangeInstrumentName; }
        }

        /// <summary>
        /// The base instrument has no expiry: it never reports expired, and both expiration values
        /// are the epoch's earliest time. Subclasses can override all three.
        /// </summary>
        public virtual bool IsExpired(DateTime currentUtcTime)
        {
            return false;
        }

        public virtual DateTime ExpirationDate
        {
            get { return QUAREVIAEpoch.EARLIEST_TIME; }
        }

        public virtual DateTime ExpirationDateTime
        {
            get { return QUAREVIAEpoch.EARLIEST_TIME; }
        }

        /// <summary>
        /// OTE applies only to futures, while MVO and UPL apply only to calls and puts; any other
        /// instrument type reports false for all three.
        /// </summary>
        public bool HasOTE
        {
            get { return InstrumentType == InstrumentType.Future; }
        }

        public bool HasMVO
        {
            get { return InstrumentType == InstrumentType.Call || InstrumentType == InstrumentType.Put; }
        }

        public bool HasUPL
        {
            get { return InstrumentType == InstrumentType.Call || InstrumentType == InstrumentType.Put; }
        }

        public bool IsTradeable
        {
            get
            {
                return _commodity.IsTradeable;
            }
        }

        public bool CanTransmit
        {
            get { return _canTransmit; }
        }

        public string InstrumentFamily
        {
            get { return _instrumentFamily; }
        }

        /// <summary>
        /// Unlike the commodity-backed getters, this works without a commodity reference because
        /// the id is stored on its own.
        /// </summary>
        public int CommodityId
        {
            get
            {
                return _commodityId;
            }
        }

        public int InvariantId
        {
            get { return _invariantId; }
        }

        public int ContractNumber
        {
            get { return _contractNumber; }
        }

        public DisplayScale ContractScale
        {
            get { return _contractScale; }
        }

        public string GatewayInstrumentName
        {
            get { return _gatewayInstrumentName; }
        }

        /// <summary>
        /// Settable after construction; Assign copies it and Equals compares it exactly.
        /// </summary>
        public double CalculatedTickSize
        {
            get { return _calculatedTickSize; }
            set { _calculatedTickSize = value; }
        }

        public string BondAliasName
        {
            get { return _bondAliasName; }
        }

        public string BondAliasDescription
        {
            get { return _bondAliasDescription; }
        }

        /// <summary>
        /// Returns the default value when no entry exists for the code.
        /// </summary>
        public DialectMetadata GetDialectMetadata(byte dialectCode)
        {
            lock (SyncRoot)
            {
                DialectMetadata result;
                _dialectMetadataCache.TryGetValue(dialectCode, out result);
                return result;
            }
        }

        /// <summary>
        /// Passing null removes the entry for the code; otherwise the entry is added or replaced.
        /// </summary>
        public void AddDialectMetadata(byte dialectCode, DialectMetadata dialectMetadata)
        {
            lock (SyncRoot)
            {
                if (dialectMetadata != null)
                {
                    _dialectMetadataCache[dialectCode] = dialectMetadata;
                }
                else
                {
                    _dialectMetadataCache.Remove(dialectCode);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it show in serialize,
        /// Equals and GetDialectMetadata.
        /// </summary>
        public Dictionary<byte, DialectMetadata> DialectMetadataCache
        {
            get { return _dialectMetadataCache; }
            set { _dialectMetadataCache = value; }
        }

        public int SymbolPrefixId
        {
            get { return _symbolPrefixId; }
            set { _symbolPrefixId = value; }
        }

        public int RelativeOrder
        {
            get { return _relativeOrder; }
            set { _relativeOrder = value; }
        }

        public bool HasTickSizeDateRule
        {
            get { return HasVTSRule; }
        }

        /// <summary>
        /// Casts obj to InstrumentMetadata, so any other type fails with InvalidCastException. A
        /// subclass instance is accepted, and only the fields declared here are copied.
        /// </summary>
        public virtual void Assign(object obj)
        {
            lock (SyncRoot)
            {
                assign((InstrumentMetadata) obj);
            }
        }

        /// <summary>
        /// Copies every value field except the id, which must already match. Both the commodity
        /// reference and the derived-instrument dictionary are left untouched. The derived count is
        /// copied only when the source's counts came from a stream; with calculated counts, this
        /// instance's count stays in step with its own dictionary.
        /// </summary>
        private void assign(InstrumentMetadata obj)
        {
            QUAREVIAUtils.VerifyArgument(_instrumentId == obj._instrumentId, 
                "Assigned instrument has different InstrumentId ({0}) than assignable ({1}).", obj._instrumentId, _instrumentId);
            _countsAreCalculated =obj._countsAreCalculated;
            _fullName = obj._fullName;
            _displayName = obj._displayName;
            _description = obj._description;
            _extendedDescription = obj._extendedDescription;
            _cSpecType = obj._cSpecType;
            _cSpecTypeCode = obj._cSpecTypeCode;
            _highLowRule = obj._highLowRule;
            _instrumentType = obj._instrumentType;
            _exchangeInstrumentName = obj._exchangeInstrumentName;
            _canTransmit = obj._canTransmit;
            _instrumentFamily = obj._instrumentFamily;
            _invariantId = obj._invariantId;
            _contractNumber = obj._contractNumber;
            _contractScale =obj._contractScale;
            _gatewayInstrumentName = obj._gatewayInstrumentName;
            _commodityId = obj._commodityId;
            _calculatedTickSize = obj._calculatedTickSize;
            _bondAliasName = obj._bondAliasName;
            _bondAliasDescription = obj._bondAliasDescription;
            _symbolPrefixId = obj._symbolPrefixId;
            _relativeOrder = obj.RelativeOrder;
            if (!_countsAreCalculated)
            {
                _derivedInstrumentsCount = obj._derivedInstrumentsCount;
            }
            // The cache is rebuilt from the source's entries, keyed by each entry's DialectCode
            // rather than by the key it had in the source.
            _dialectMetadataCache.Clear();
            foreach (DialectMetadata dialectMetadata in obj._dialectMetadataCache.Values)
            {
                _dialectMetadataCache.Add(dialectMetadata.DialectCode, dialectMetadata);
            }
        }

        /// <summary>
        /// Relies on the copy constructor; the lock keeps this instance from changing while it is
        /// being copied.
        /// </summary>
        public virtual object Clone()
        {
            lock (SyncRoot)
            {
                return new InstrumentMetadata(this);
            }
        }

        /// <summary>
        /// Lists the fields Equals compares, plus the extended description and instrument family;
        /// the dialect cache is rendered through DumpToStringUtil.
        /// </summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof (InstrumentMetadata))
                     .Append("InstrumentId", (object) _instrumentId)
                     .Append("FullName", _fullName)
                     .Append("DisplayName", _displayName)
                     .Append("Description", _description)
                     .Append("ExtendedDescription", _extendedDescription)
                     .Append("CSpecType", (object) _cSpecType)
                     .Append("CSpecTypeCode", _cSpecTypeCode)
                     .Append("HighLowRule", (object) _highLowRule)
                     .Append("InstrumentType", (object) _instrumentType)
                     .Append("ExchangeInstrumentName", _exchangeInstrumentName)
                     .Append("CanTransmit", (object) _canTransmit)
                     .Append("InstrumentFamily", _instrumentFamily)
                     .Append("InvariantId", (object) _invariantId)
                     .Append("ContractNumber", (object) _contractNumber)
                     .Append("ContractScale", (object) _contractScale)
                     .Append("GatewayInstrumentName", _gatewayInstrumentName)
                     .Append("CommodityId", (object) _commodityId)
                     .Append("DerivedInstrumentsCount", (object) _derivedInstrumentsCount)
                     .Append("CalculatedTickSize", (object) _calculatedTickSize)
                     .Append("DialectMetadata", DumpToStringUtil.DumpItems(_dialectMetadataCache))
                     .Append("BondAliasName", _bondAliasName)
                     .Append("BondAliasDescription", _bondAliasDescription)
                     .Append("SymbolPrefixId", (object) _symbolPrefixId)
                     .Append("RelativeOrder", (object) _relativeOrder)
                     .ToString();
        }

        /// <summary>
        /// Compares the ids, the value fields and the derived count one by one. It does not compare
        /// the commodity or derived-instrument references, the extended description or the
        /// instrument family, so instances that differ only in those are equal. Any subclass
        /// instance passes the type test here.
        /// </summary>
        public override bool Equals(object obj)
        {
            InstrumentMetadata ins = obj as InstrumentMetadata;
            if (ins == null)
            {
                return false;
            }

            if (this._instrumentId != ins._instrumentId)
            {
                return false;
            }
            if (this._fullName != ins._fullName)
            {
                return false;
            }
            if (this._displayName != ins._displayName)
            {
                return false;
            }
            if (this._description != ins._description)
            {
                return false;
            }
            if (this._highLowRule != ins._highLowRule)
            {
                return false;
            }
            if (this._instrumentType != ins._instrumentType)
            {
                return false;
            }
            if (this._exchangeInstrumentName != ins._exchangeInstrumentName)
            {
                return false;
            }
            if (this._canTransmit != ins._canTransmit)
            {
                return false;
            }
            if (this._invariantId != ins._invariantId)
            {
                return false;
            }
            if (this._contractNumber != ins._contractNumber)
            {
                return false;
            }
            if (this._contractScale != ins._contractScale)
            {
                return false;
            }
            if (this._gatewayInstrumentName != ins._gatewayInstrumentName)
            {
                return false;
            }
            if (this._commodityId != ins._commodityId)
            {
                return false;
            }
            if (_derivedInstrumentsCount != ins._derivedInstrumentsCount)
            {
                return false;
            }
            if (this._calculatedTickSize != ins._calculatedTickSize)
            {
                return false;
            }
            // The count check is a quick exit before DictionariesEquals compares the entries one
            // by one.
            if (this._dialectMetadataCache.Count != ins._dialectMetadataCache.Count)
            {
                return false;
            }

            if (!ArrayUtil.DictionariesEquals(_dialectMetadataCache, ins._dialectMetadataCache))
            {
                return false;
            }

            if (_bondAliasName != ins._bondAliasName)
            {
                return false;
            }

            if (_bondAliasDescription != ins._bondAliasDescription)
            {
                return false;
            }

            if(_cSpecTypeCode != ins._cSpecTypeCode)
            {
                return false;
            }

            if(_cSpecType != ins._cSpecType)
            {
                return false;
            }

            if(_symbolPrefixId != ins._symbolPrefixId)
            {
                return false;
            }

            if(_relativeOrder != ins._relativeOrder)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Adds the id of an underlying instrument. As with the commodity, the underlying reference is
    /// attached separately, and only its id is copied, serialized and compared.
    /// </summary>
    public class DerivedInstrumentMetadata :
       InstrumentMetadata, IDerivedInstrumentMetadata
    {
        private int _underlyingInstrumentId;
        private IInstrumentMetadata _underlyingInstrument; // don't include in Assign() or Equals()

        /// <summary>
        /// This constructor takes no relative order and passes int.MinValue, the value used
        /// elsewhere when none is given.
        /// </summary>
        public DerivedInstrumentMetadata(int instrumentId, string fullName, string displayName, string description,
            HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit,
            string instrumentFamily, ICommodityMetadata commodity, int? invariantId, int? contractNumber,
            DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription,
            CSpecType cSpecType, string cSpecTypeCode, IInstrumentMetadata underlyingInstrument, double calculatedTickSize, string bondAliasName, string bondAliasDescription, int? symbolPrefixId)
            : base(instrumentId, fullName, displayName, description, highLowRule,
            instrumentType, exchangeInstrumentName, canTransmit, instrumentFamily,
            commodity, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription,
            cSpecType, cSpecTypeCode, calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId, int.MinValue)
        {
            // A null underlying instrument leaves _underlyingInstrumentId at 0.
            SetUnderlyingInstrument(underlyingInstrument);
        }

        public DerivedInstrumentMetadata(int instrumentId, string fullName, string displayName, string description,
            HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit,
            string instrumentFamily, int commodityId, int? invariantId, int? contractNumber,
            DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription,
            CSpecType cSpecType, string cSpecTypeCode, int underlyingInstrumentId, double calculatedTickSize, string bondAliasName, string bondAliasDescription, int? symbolPrefixId, int? relativeOrder)
            : base (instrumentId, fullName, displayName, description, highLowRule,
            instrumentType, exchangeInstrumentName, canTransmit, instrumentFamily,
            commodityId, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription,
            cSpecType, cSpecTypeCode, calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId, relativeOrder)
        {
            _underlyingInstrumentId = underlyingInstrumentId;
        }

        /// <summary>
        /// base(obj) copies the base fields, and assign then adds the underlying id; the underlying
        /// reference is not copied.
        /// </summary>
        public DerivedInstrumentMetadata(DerivedInstrumentMetadata obj)
            : base (obj)
        {
            assign(obj);
        }

        /// <summary>
        /// The base part was written as one counted byte array, so it is read through
        /// GetCountedReader, and the underlying id is then read from the outer reader that follows
        /// it.
        /// </summary>
        public DerivedInstrumentMetadata(byte version, IBitReader reader)
            : base(version, reader.GetCountedReader())
        {
            deserialize(reader);
        }

        public IInstrumentMetadata UnderlyingInstrument
        {
            get { return _underlyingInstrument; }
        }

        /// <summary>
        /// Mirrors SetCommodity: null clears the reference and keeps the stored id.
        /// </summary>
        public void SetUnderlyingInstrument(IInstrumentMetadata underlyingInstrument)
        {
            lock (SyncRoot)
            {
                _underlyingInstrument = underlyingInstrument;
                if (underlyingInstrument != null)
                {
                    _underlyingInstrumentId = underlyingInstrument.InstrumentId;
                }
            }
        }

        public int UnderlyingInstrumentId
        {
            get { return _underlyingInstrumentId; }
        }

        /// <summary>
        /// The nested base.Serialize takes the same lock again, which Monitor allows for the thread
        /// that holds it. The layout is the base bytes as one counted array, followed by the
        /// underlying id.
        /// </summary>
        public override IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                writer.WriteCountedByteArray(base.Serialize(version).Bytes);
                serialize(writer);
                return writer;
            }
        }

        /// <summary>
        /// Must mirror Serialize: the counted base block comes first, then the id from the outer
        /// reader.
        /// </summary>
        public override void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                base.Deserialize(version, reader.GetCountedReader());
                deserialize(reader);
            }
        }

        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong) _underlyingInstrumentId);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _underlyingInstrumentId = (int) reader.ReadVarByteULong();
        }

        /// <summary>
        /// base.Assign copies the base fields and checks the ids; the cast to
        /// DerivedInstrumentMetadata then picks up the underlying id.
        /// </summary>
        public override void Assign(object obj)
        {
            lock (SyncRoot)
            {
                base.Assign(obj);
                assign((DerivedInstrumentMetadata) obj);
            }
        }

        private void assign(DerivedInstrumentMetadata obj)
        {
            _underlyingInstrumentId = obj._underlyingInstrumentId;
        }

        public override object Clone()
        {
            lock (SyncRoot)
            {
                return new DerivedInstrumentMetadata(this);
            }
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (DerivedInstrumentMetadata))
                .AppendBase(base.ToString())
                .Append("UnderlyingInstrumentId", (object) _underlyingInstrumentId)
                .ToString();
        }

        /// <summary>
        /// base.Equals runs first, so a plain InstrumentMetadata argument can pass it and is then
        /// rejected by the type test here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            DerivedInstrumentMetadata ins = obj as DerivedInstrumentMetadata;
            if (ins == null)
            {
                return false;
            }
            if (this._underlyingInstrumentId != ins._underlyingInstrumentId)
            {
                return false;
            }
            return true;
        }
    }
}
