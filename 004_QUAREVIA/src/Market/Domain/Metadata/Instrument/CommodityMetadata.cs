/*
 * Keeps one commodity's market metadata together with a live set of its instruments, keyed by
 * instrument id, and per-type instrument counts. The metadata covers tick size and value, display
 * scale, trading and DOM flags, exchange and currency ids, margin and text attributes, tick-size
 * tables and prefix entries. Serialize and Deserialize move this state through a bit stream in one
 * fixed field order, and the fields near the end are read only while bits remain. Counts are
 * derived from the held instruments until the object is deserialized; after that they come from
 * the stream and become unknown (null) once an instrument is removed. The public setters,
 * AddInstrument, RemoveInstrument, Assign and Deserialize all lock the instrument dictionary, and
 * the add and remove events fire after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;


namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>
    /// Subclasses can override Serialize, Deserialize, Assign and Clone, and can use
    /// CountsAreCalculated and SyncRoot to join the same locking and counting rules.
    /// </summary>
    public class CommodityMetadata : ICommodityMetadata, ISerializable, IAssignable, ICloneable
    {
        /// <summary>
        /// Bit width that WriteUInt and ReadUInt use for an InstrumentType, so a type value must
        /// fit in 5 bits (0 to 31) to be read back as written.
        /// </summary>
        public const int INSTRUMENT_TYPE_WIDTH = 5;
        /// <summary>
        /// Bit width for the commodity type, so its value must fit in 7 bits (0 to 127).
        /// </summary>
        public const int COMMODITY_TYPE_WIDTH = 7;
        /// <summary>
        /// Bit width for the display scale, so its value must fit in 8 bits (0 to 255).
        /// </summary>
        public const int SCALE_WIDTH = 8;

        #region Fields

        //mandatory
        private int _commodityId;
        private string _name;
        private TickerPlantCommodityType _commodityType;
        private IExchangeMetadata _exchange;
        /// <summary>
        /// SetExchange sets this id from the exchange object when one is given, while the id
        /// constructor, assign and deserialize set it directly and leave _exchange as it was; only
        /// the id is serialized and compared in Equals.
        /// </summary>
        private int _exchangeId;
        /// <summary>
        /// Held and serialized apart from _exchangeId; SetExchange never changes it.
        /// </summary>
        private uint _legacyLookupExchangeId;
        private ICurrencyMetadata _currency;
        private int _currencyId;
        private ICurrencyMetadata _foreignCurrency;
        private int _foreignCurrencyId;
        private double _minTickSize;
        private double _tickValue;
        private DisplayScale _displayScale;
        private bool _isTradeable;

        #region Instruments work

        //it is better to put shared fields together. See last constructor and assign method to find why this fields are in 
        //the middle. Otherwise think twice before making changes to fields or constructor and assign method.
        private readonly IDictionary<int, IInstrumentMetadata> _instruments;
        /// <summary>
        /// Stored instrument total, where null means unknown; InstrumentsCount returns it only when
        /// CountsAreCalculated is false, and serialize writes it in that case unless it is null.
        /// </summary>
        private int? _instrumentsCount;
        /// <summary>
        /// Per-type totals, where null means unknown; AddInstrument and RemoveInstrument keep them
        /// up to date while counts are calculated, and otherwise they hold what the stream said.
        /// </summary>
        private IDictionary<InstrumentType, int> _instrumentsCountByType;
        /// <summary>
        /// True while the counts describe the instruments actually held; deserialize sets it false,
        /// because the stream's counts describe instruments that this object never receives.
        /// </summary>
        protected bool CountsAreCalculated = true;

        #endregion

        #region Contract sizes work

        /// <summary>
        /// Both tick-size lists are readonly and handed out by their properties, so deserialize and
        /// assign clear and refill them in place instead of replacing them.
        /// </summary>
        private readonly IList<TickSizeByDTE> _tickSizeByDTE = new List<TickSizeByDTE>();
        private readonly IList<TickSizeByPrice> _tickSizeByPrice = new List<TickSizeByPrice>();
        #endregion

        //optional
        private bool _priceCanBeNegative;
        private bool _contractVolumeForToday;
        private bool _isDomAllowed;
        private bool _isSendImpliedDom;
        private string _exchangeCommodityName;
        private string _description;
        private string _extendedDescription;
        private CSpecType _cSpecType;
        private string _cSpecTypeCode;
        private string _countryCode;

        #region New attributes

        private int _initialMargin;
        private int _maintenanceMargin;
        private string _limitMove;
        private string _quotedIn;
        private string _contractSize;
        private string _note;
        private short _optionStyle;

        #endregion

        /// <summary>
        /// Like the tick-size lists, this list is only ever cleared and refilled in place, so a
        /// reference taken through the PrefixMetadata property stays current.
        /// </summary>
        private IList<PrefixMetadata> _prefixMetadata = new List<PrefixMetadata>(); 
        #endregion Fields

        #region .ctors
        /// <summary>
        /// Builds a commodity whose counts are calculated and start at zero. The Set* calls take
        /// the exchange and currency ids from the given objects, and a null object leaves that id
        /// at 0. A missing margin or option style becomes its type's MinValue, a missing limit
        /// move, quote, contract size or note becomes an empty string, and the other strings are
        /// stored as given, null included.
        /// </summary>
        public CommodityMetadata(int commodityId,
                                 string name,
                                 TickerPlantCommodityType commodityType,
                                 IExchangeMetadata exchange,
                                 uint legacyLookupExchangeId,
                                 ICurrencyMetadata currency,
                                 ICurrencyMetadata foreignCurrency,
                                 double minTickSize,
                                 double tickValue,
                                 DisplayScale displayScale,
                                 bool isTradeable,
                                 bool priceCanBeNegative,
                                 bool contractVolumeForToday,
                                 bool isDomAllowed,
                                 bool isSendImpliedDom,
                                 string exchangeCommodityName,
                                 string description,
                                 string extendedDescription,
                                 CSpecType cSpecType,
                                 string cSpecTypeCode,
                                 string countryCode,
                                 int? initialMargin,
                                 int? maintenanceMargin,
                                 string limitMove,
                                 string quotedIn,
                                 string contractSize,
                                 string note,
                                 short? optionStyle)
        {
            // Created first because SyncRoot is this dictionary and the Set* calls below lock it,
            // and locking on a null reference throws.
            _instruments = new Dictionary<int, IInstrumentMetadata>();
            _instrumentsCount = 0;
            _instrumentsCountByType = new Dictionary<InstrumentType, int>();

            _commodityId = commodityId;
            _name = name;
            _commodityType = commodityType;
            SetExchange(exchange);
            _legacyLookupExchangeId = legacyLookupExchangeId;
            SetCurrency(currency);
            SetForeignCurrency(foreignCurrency);
            _minTickSize = minTickSize;
            _tickValue = tickValue;
            _displayScale = displayScale;
            _isTradeable = isTradeable;
            _priceCanBeNegative = priceCanBeNegative;
            _contractVolumeForToday = contractVolumeForToday;
            _isDomAllowed = isDomAllowed;
            _isSendImpliedDom = isSendImpliedDom;
            _exchangeCommodityName = exchangeCommodityName;
            _description = description;
            _extendedDescription = extendedDescription;
            _cSpecType = cSpecType;
            _cSpecTypeCode = cSpecTypeCode;
            _countryCode = countryCode;
            // Example: a null initialMargin is stored as int.MinValue (-2147483648), and a value
            // of 2500 is stored as 2500.
            _initialMargin = initialMargin == null ? int.MinValue : initialMargin.Value;
            _maintenanceMargin = maintenanceMargin == null ? int.MinValue : maintenanceMargin.Value;
            _limitMove = limitMove ?? "";
            _quotedIn = quotedIn ?? "";
            _contractSize = contractSize ?? "";
            _note = note ?? "";
            _optionStyle = optionStyle == null ? short.MinValue : optionStyle.Value;
        }

        /// <summary>
        /// Used when only ids are known. It chains with a null exchange and null currencies, so the
        /// Set* calls record no ids, and then it stores the given ids itself; Exchange, Currency
        /// and ForeignCurrency stay null until they are set.
        /// </summary>
        public CommodityMetadata(int commodityId,
                                 string name,
                                 TickerPlantCommodityType commodityType,
                                 int exchangeId,
                                 uint legacyLookupExchangeId,
                                 int currencyId,
                                 int foreignCurrencyId,
                                 double minTickSize,
                                 double tickValue,
                                 DisplayScale displayScale,
                                 bool isTradeable,
                                 bool priceCanBeNegative,
                                 bool contractVolumeForToday,
                                 bool isDomAllowed,
                                 bool isSendImpliedDom,
                                 string exchangeCommodityName,
                                 string description,
                                 string extendedDescription,
                                 CSpecType cSpecType,
                                 string cSpecTypeCode,
                                 string countryCode,
                                int? initialMargin,
                                 int? maintenanceMargin,
                                 string limitMove,
                                 string quotedIn,
                                 string contractSize,
                                 string note,
                                 short? optionStyle) :
            this(commodityId,
                 name,
                 commodityType,
                 null,
                 legacyLookupExchangeId,
                 null,
                 null,
                 minTickSize,
                 tickValue,
                 displayScale,
                 isTradeable,
                 priceCanBeNegative,
                 contractVolumeForToday,
                 isDomAllowed,
                 isSendImpliedDom,
                 exchangeCommodityName,
                 description,
                 extendedDescription,
                 cSpecType,
                 cSpecTypeCode,
                 countryCode,
                 initialMargin,
                 maintenanceMargin,
                 limitMove,
                 quotedIn,
                 contractSize,
                 note,
                 optionStyle)
        {
            _exchangeId = exchangeId;
            _currencyId = currencyId;
            _foreignCurrencyId = foreignCurrencyId;
        }

        /// <summary>
        /// Copy constructor used by Clone. The instruments dictionary is shared with the source,
        /// not copied, so both objects hold the same instruments and lock on the same SyncRoot.
        /// </summary>
        public CommodityMetadata(CommodityMetadata obj)
        {
            _instruments = obj._instruments;
            _instrumentsCount = obj._instrumentsCount;
            // This is shared with the source for now; assign gives the copy its own dictionary
            // when the source's counts are not calculated, and otherwise keeps the shared one.
            _instrumentsCountByType = obj._instrumentsCountByType;
            // Set before assign, whose first check demands equal CommodityIds; without this line
            // it would compare the source's id against 0.
            _commodityId = obj._commodityId;
            assign(obj);
        }

        /// <summary>
        /// Builds a commodity from a stream, which leaves CountsAreCalculated false. The dictionary
        /// is created first because deserialize clears it and locks use it; the per-type totals are
        /// created inside deserialize. Trailing attributes missing from a short stream keep default
        /// values (null strings and zero margins), not the MinValue and empty-string values the
        /// other constructors use.
        /// </summary>
        public CommodityMetadata(byte version, IBitReader reader)
        {
            _instruments = new Dictionary<int, IInstrumentMetadata>();
            deserialize(version, reader);
        }
        #endregion .ctors
        
        #region Assign-Serialize-Deserialize

        /// <summary>
        /// The object every lock in this class uses. A clone made by the copy constructor shares it
        /// with its source.
        /// </summary>
        protected object SyncRoot
        {
            get { return _instruments; }
        }

        //mandatory + optional
        public virtual IBitWriter Serialize(byte version)
        {
            // Returns a new writer that holds the encoded commodity; the lock keeps the counts and
            // lists from changing while they are written.
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                serialize(version, writer);
                return writer;
            }
        }

        /// <summary>
        /// Replaces this instance's state from the stream while holding the lock, so readers never
        /// see a half-read commodity.
        /// </summary>
        public virtual void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                deserialize(version, reader);
            }
        }

        /// <summary>
        /// The order and widths here must match deserialize exactly, because every value written is
        /// read back in the same position, the fixed zero fields included. ExchangeCommodityName,
        /// ExtendedDescription, CSpecType and CSpecTypeCode are not written at all.
        /// </summary>
        private void serialize(byte version, IBitWriter writer)
        {
            // The count is read once into a local variable, and the stream uses that value. Counts
            // made unknown by a removal from a deserialized commodity are written as those of the
            // instruments held.
            var localCount = CountsAreCalculated ? _instruments.Count : _instrumentsCount ?? _instruments.Count;
            // Unknown per-type totals are rebuilt from the held instruments. Example: three
            // instruments, two of one type and one of another, give two pairs with counts 2 and 1.
            var countsByType = _instrumentsCountByType ?? _instruments.Values.GroupBy(i => i.InstrumentType).ToDictionary(g => g.Key, g => g.Count());
            //mandatory
            writer.WriteVarByteULong((ulong)_commodityId);
            writer.WriteUInt((uint)_commodityType, COMMODITY_TYPE_WIDTH);
            writer.WriteString(_name);
            writer.WriteVarByteULong(_legacyLookupExchangeId);
            writer.WriteDouble(_minTickSize);
            writer.WriteDouble(_tickValue);

            // A fixed zero double; deserialize reads and discards a double here, and dropping it
            // on one side would shift every later field.
            writer.WriteDouble(0);

            writer.WriteUInt((uint)_displayScale, SCALE_WIDTH);
            // Two fixed 3-bit zero fields and, after the tradeable flag, a fixed false flag, all
            // of which deserialize skips.
            writer.WriteUInt(0, 3);

            writer.WriteUInt(0, 3);

            writer.WriteBool(_isTradeable);
            writer.WriteBool(false);

            // Only ids are written, cast to ulong; the exchange and currency objects never travel
            // in the stream.
            writer.WriteVarByteULong((ulong)_exchangeId);
            writer.WriteVarByteULong((ulong)_currencyId);
            writer.WriteVarByteULong((ulong)_foreignCurrencyId);
            // Deserialize stores this value as _instrumentsCount.
            writer.WriteVarByteULong((ulong)localCount);

            // More fixed zero values: a flag, an 8-bit field, another flag and two variable-length
            // numbers, matching reads that deserialize discards.
            writer.WriteBool(false);
            writer.WriteUInt(0, 8);

            writer.WriteBool(false);
            writer.WriteVarByteULong(0);
            writer.WriteVarByteULong(0);

            //optional
            writer.WriteBool(_priceCanBeNegative);
            writer.WriteBool(_contractVolumeForToday);
            writer.WriteBool(_isDomAllowed);
            writer.WriteBool(_isSendImpliedDom);

            // Per-type totals are written as a count followed by (type, total) pairs, in the order
            // the dictionary enumerates them.
            writer.WriteVarByteULong((ulong)countsByType.Count);
            foreach (var pair in countsByType)
            {
                writer.WriteUInt((uint)pair.Key, INSTRUMENT_TYPE_WIDTH);
                writer.WriteVarByteULong((ulong)pair.Value);
            }

            // Two zero values that deserialize reads and throws away.
            writer.WriteVarByteULong(0);
            writer.WriteVarByteULong(0);

            //updated collections serialization
            writer.WriteVarByteULong((ulong)_tickSizeByDTE.Count);
            foreach (var dte in _tickSizeByDTE)
            {
                // Each entry serializes itself and is written as a counted byte block, which
                // deserialize reads back through GetCountedReader.
                writer.WriteCountedByteArray(dte.Serialize(version).Bytes);
            }
            writer.WriteVarByteULong((ulong)_tickSizeByPrice.Count);
            foreach (var price in _tickSizeByPrice)
            {
                writer.WriteCountedByteArray(price.Serialize(version).Bytes);
            }

            // From here on deserialize reads each field only if bits remain, so any new field
            // belongs after the last one written.
            writer.WriteString(_description);

            //New attributes
            writer.WriteVarByteULong((ulong)_initialMargin);
            // Margins are ints cast to ulong, so the int.MinValue marker sign-extends to a large
            // number; the (int) cast on read keeps the low 32 bits, which brings back -2147483648,
            // provided the writer encodes all 64 bits.
            writer.WriteVarByteULong((ulong)_maintenanceMargin);
            writer.WriteString(_limitMove);
            writer.WriteString(_quotedIn);
            writer.WriteString(_contractSize);
            writer.WriteString(_note);
            // short.MinValue (-32768) round-trips the same way through the (short) cast on read.
            writer.WriteVarByteULong((ulong)_optionStyle);
            writer.WriteString(_countryCode); //MarketMetadata v3 - added country code after option style

            // The entry count is written even when it is zero, and then each entry follows as its
            // own counted byte block.
            writer.WriteVarByteULong((ulong)_prefixMetadata.Count);
            if (_prefixMetadata.Count > 0)
            {
                foreach (PrefixMetadata prefixMetadata in _prefixMetadata)
                {
                    writer.WriteCountedByteArray(prefixMetadata.Serialize(version).Bytes);
                }
            }
        }

        /// <summary>
        /// Reads fields in the order serialize writes them and switches the counts to stream mode:
        /// held instruments are dropped, while _instrumentsCount and the per-type totals take the
        /// stream's values, so InstrumentsCount reports them even though no instruments are held.
        /// Fields that the stream does not carry keep their current values.
        /// </summary>
        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            CountsAreCalculated = false;
            int count;

            //mandatory
            _commodityId = (int)reader.ReadVarByteULong();
            // Enum fields are read with the same widths serialize uses; a different width would
            // shift every later read.
            _commodityType = (TickerPlantCommodityType)reader.ReadUInt(COMMODITY_TYPE_WIDTH);
            _name = reader.ReadString();
            _legacyLookupExchangeId = (uint)reader.ReadVarByteULong();
            _minTickSize = reader.ReadDouble();
            _tickValue = reader.ReadDouble();

            // Discards the double that serialize always writes as zero.
            reader.ReadDouble();

            _displayScale = (DisplayScale)reader.ReadUInt(SCALE_WIDTH);
            // Skips the two 3-bit zero fields; the flag read after IsTradeable is skipped for the
            // same reason.
            reader.ReadUInt(3);
            reader.ReadUInt(3);

            _isTradeable = reader.ReadBool();
            reader.ReadBool();

            _exchangeId = (int)reader.ReadVarByteULong();
            _currencyId = (int)reader.ReadVarByteULong();
            _foreignCurrencyId = (int)reader.ReadVarByteULong();
            // Instruments are not part of the stream, so any held ones are dropped and only their
            // count from the stream remains.
            _instruments.Clear();
            _instrumentsCount = (int)reader.ReadVarByteULong();

            // Skips a flag, an 8-bit field, another flag and two variable-length numbers, all
            // written as fixed zeros.
            reader.ReadBool();
            reader.ReadUInt(8);

            reader.ReadBool();
            reader.ReadVarByteULong();
            reader.ReadVarByteULong();

            //optional
            _priceCanBeNegative = reader.ReadBool();
            _contractVolumeForToday = reader.ReadBool();
            _isDomAllowed = reader.ReadBool();
            _isSendImpliedDom = reader.ReadBool();

            count = (int)reader.ReadVarByteULong();
            // Null the first time the stream constructor runs, or after a removal made the totals
            // unknown; otherwise the existing dictionary is reused.
            if (_instrumentsCountByType == null)
            {
                _instrumentsCountByType = new Dictionary<InstrumentType, int>();
            }
            else
            {
                _instrumentsCountByType.Clear();
            }
            for (int i = 0; i < count; i++)
            {
                InstrumentType instrumentType = (InstrumentType)reader.ReadUInt(INSTRUMENT_TYPE_WIDTH);
                int instrumentTypeCount = (int)reader.ReadVarByteULong();
                // A type repeated in the stream makes Dictionary.Add throw an ArgumentException
                // for the duplicate key.
                _instrumentsCountByType.Add(instrumentType, instrumentTypeCount);
            }

            // Reads the two zero values that serialize writes; both are overwritten before count
            // is used.
            count = (int)reader.ReadVarByteULong();
            count = (int)reader.ReadVarByteULong();

            //updated collections deserialization
            _tickSizeByDTE.Clear();
            count = (int)reader.ReadVarByteULong();
            for (int i = 0; i < count; i++)
            {
                // Each entry is built from its own counted block, the counterpart of
                // WriteCountedByteArray.
                _tickSizeByDTE.Add(new TickSizeByDTE(version, reader.GetCountedReader()));                
            }
            _tickSizeByPrice.Clear();
            count = (int)reader.ReadVarByteULong();
            for (int i = 0; i < count; i++)
            {
                _tickSizeByPrice.Add(new TickSizeByPrice(version, reader.GetCountedReader()));                
            }

            // A stream may end here or after any later field; each remaining field is read only if
            // bits remain, and a missing one keeps its current value.
            if(reader.AvailableBits > 0)
            {
                _description = reader.ReadString();
            }
            //New attributes
            if (reader.AvailableBits > 0)
            {
                _initialMargin = (int)reader.ReadVarByteULong();
            }
            if (reader.AvailableBits > 0)
            {
                _maintenanceMargin = (int)reader.ReadVarByteULong();
            }
            if (reader.AvailableBits > 0)
            {
                _limitMove = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _quotedIn = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _contractSize = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _note = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _optionStyle = (short)reader.ReadVarByteULong();
            }
            // MarketMetadata v3 - added country code after option style
            if (reader.AvailableBits > 0)
            {
                _countryCode = reader.ReadString();
            }
            // The prefix list is cleared only when its section is present; a stream that ends
            // earlier keeps the current entries.
            if (reader.AvailableBits > 0)
            {
                count = (int)reader.ReadVarByteULong();
                _prefixMetadata.Clear();
                for (int i = 0; i < count; i++)
                {
                    _prefixMetadata.Add(new PrefixMetadata(version, reader.GetCountedReader()));
                }
            }
        }
        #endregion Assign-Serialize-Deserialize

        #region Public methods / properties
        public int CommodityId
        {
            get { return _commodityId; }
        }

        public TickerPlantCommodityType CommodityType
        {
            get { return _commodityType; }
        }

        public ICurrencyMetadata Currency
        {
            get { return _currency; }
        }

        /// <summary>
        /// Stores the currency and, when it is not null, its CurrencyId; passing null clears the
        /// object but keeps the previous id.
        /// </summary>
        public void SetCurrency(ICurrencyMetadata currency)
        {
            lock (SyncRoot)
            {
                _currency = currency;
                if (currency != null)
                {
                    _currencyId = _currency.CurrencyId;
                }
            }
        }

        public int CurrencyId
        {
            get { return _currencyId; }
        }

        public DisplayScale DisplayScale
        {
            get { return _displayScale; }
        }

        public IExchangeMetadata Exchange
        {
            get { return _exchange; }
        }

        /// <summary>
        /// Same pattern as SetCurrency: null clears the exchange object and keeps _exchangeId.
        /// </summary>
        public void SetExchange(IExchangeMetadata exchange)
        {
            lock (SyncRoot)
            {
                _exchange = exchange;
                if (exchange != null)
                {
                    _exchangeId = _exchange.ExchangeId;
                }
            }
        }

        public int ExchangeId
        {
            get { return _exchangeId; }
        }

        public string ExchangeCommodityName
        {
            get { return _exchangeCommodityName; }
        }

        public string Description
        {
            get
            {
                return _description;
            }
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

        // MarketMetadata v3 - added country code after option style
        public string CountryCode
        {
            get { return _countryCode; }
        }

        public ICurrencyMetadata ForeignCurrency
        {
            get { return _foreignCurrency; }
        }

        /// <summary>
        /// Same pattern: null clears the object and keeps _foreignCurrencyId.
        /// </summary>
        public void SetForeignCurrency(ICurrencyMetadata foreignCurrency)
        {
            lock (SyncRoot)
            {
                _foreignCurrency = foreignCurrency;
                if (foreignCurrency != null)
                {
                    _foreignCurrencyId = _foreignCurrency.CurrencyId;
                }
            }
        }

        public int ForeignCurrencyId
        {
            get { return _foreignCurrencyId; }
        }

        /// <summary>
        /// Returns a snapshot array taken under the lock; it is fixed-size, and changes made to it
        /// never reach this commodity.
        /// </summary>
        public IList<IInstrumentMetadata> Instruments
        {
            get
            {
                lock (SyncRoot)
                {
                    IInstrumentMetadata[] instruments = new IInstrumentMetadata[_instruments.Count];
                    _instruments.Values.CopyTo(instruments, 0);
                    return instruments;
                }
            }
        }

        /// <summary>
        /// Returns null when no instrument has that id.
        /// </summary>
        public IInstrumentMetadata GetInstrument(int instrumentId)
        {
            lock (SyncRoot)
            {
                IInstrumentMetadata instrument;
                _instruments.TryGetValue(instrumentId, out instrument);
                return instrument;
            }
        }

        /// <summary>
        /// Adds the instrument under its InstrumentId. An id that is already held gives false and
        /// raises no event. Counts change only while they are calculated; with stream counts the
        /// stored totals are left as they are.
        /// </summary>
        public bool AddInstrument(IInstrumentMetadata instrument)
        {
            bool result;
            lock (SyncRoot)
            {
                result = !_instruments.ContainsKey(instrument.InstrumentId);
                if (result)
                {
                    _instruments.Add(instrument.InstrumentId, instrument);
                    if (CountsAreCalculated)
                    {
                        // This is lifted int? arithmetic, so a null count would stay null.
                        _instrumentsCount += 1;

                        int count;
                        // A type seen for the first time gets 0 from TryGetValue, so its entry
                        // becomes 1.
                        _instrumentsCountByType.TryGetValue(instrument.InstrumentType, out count);
                        _instrumentsCountByType[instrument.InstrumentType] = count + 1;
                    }
                }
            }
            // The event is raised after the lock is released, so handlers do not run while
            // SyncRoot is held.
            if (result)
            {
                onInstrumentChanged(InstrumentAdded, instrument);
            }
            return result;
        }

        /// <summary>
        /// Removes by InstrumentId, and the argument's InstrumentType decides which per-type total
        /// is lowered. An id that is not held gives false and raises no event.
        /// </summary>
        public bool RemoveInstrument(IInstrumentMetadata instrument)
        {
            bool result;
            lock (SyncRoot)
            {
                result = _instruments.Remove(instrument.InstrumentId);
                if (result)
                {
                    if (CountsAreCalculated)
                    {
                        _instrumentsCount -= 1;

                        int count;
                        _instrumentsCountByType.TryGetValue(instrument.InstrumentType, out count);
                        // Example: a type with a total of 2 drops to 1 and is kept; at 1 it drops
                        // to 0 and the entry is removed, so InstrumentsCountOfType reads it as 0
                        // from then on.
                        count -= 1;
                        if (count > 0)
                        {
                            _instrumentsCountByType[instrument.InstrumentType] = count;
                        }
                        else
                        {
                            _instrumentsCountByType.Remove(instrument.InstrumentType);
                        }
                    }
                    else
                    {
                        // Stream counts cannot be adjusted for one removal, so both become
                        // unknown: InstrumentsCount then returns null, and so does
                        // InstrumentsCountOfType for every type.
                        _instrumentsCount = null;
                        _instrumentsCountByType = null;
                    }
                }
            }
            if (result)
            {
                onInstrumentChanged(InstrumentRemoved, instrument);
            }
            return result;
        }

        /// <summary>
        /// Takes the event's current delegate as an argument, so the null check and the call use
        /// the same value even if subscribers change in between.
        /// </summary>
        private void onInstrumentChanged(EventHandler<InstrumentMetadataChangedEventArgs> handler, IInstrumentMetadata instrument)
        {
            if (handler != null)
            {
                InstrumentMetadataChangedEventArgs eventArgs = new InstrumentMetadataChangedEventArgs(instrument.InstrumentId);
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// null, if unknown.
        /// </summary>
        public int? InstrumentsCount
        {
            // Calculated counts come straight from the dictionary size, not from
            // _instrumentsCount.
            get { lock (SyncRoot) { return CountsAreCalculated ? _instruments.Count : _instrumentsCount; } }
        }

        /// <summary>
        /// Returns null when the per-type totals are unknown, and 0 for a type that has no entry.
        /// </summary>
        public int? InstrumentsCountOfType(InstrumentType instrumentType)
        {
            lock (SyncRoot)
            {
                if (_instrumentsCountByType == null)
                {
                    return null;
                }
                int count;
                _instrumentsCountByType.TryGetValue(instrumentType, out count);
                return count;
            }
        }

        public bool IsTradeable
        {
            get { return _isTradeable; }
        }

        public uint LegacyLookupExchangeId
        {
            get { return _legacyLookupExchangeId; }
        }

        public double MinTickSize
        {
            get { return _minTickSize; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The live list is returned, not a copy, so changes made through it are serialized and
        /// compared in Equals like the rest of the state.
        /// </summary>
        public IList<TickSizeByDTE> TickSizeByDTE
        {
            get { return _tickSizeByDTE; }
        }

        public IList<TickSizeByPrice> TickSizeByPrice
        {
            get { return _tickSizeByPrice; }
        }

        public double TickValue
        {
            get { return _tickValue; }
        }

        public bool PriceCanBeNegative
        {
            get { return _priceCanBeNegative; }
        }

        public bool ContractVolumeForToday
        {
            get { return _contractVolumeForToday; }
        }

        public bool IsDomAllowed
        {
            get { return _isDomAllowed; }
        }

        public bool IsSendImpliedDom
        {
            get { return _isSendImpliedDom; }
        }

        #region New Attributes

        /// <summary>
        /// int.MinValue when the constructor was given no margin; a stream too short to carry the
        /// margin leaves the previous value.
        /// </summary>
        public int InitialMargin
        {
            get { return _initialMargin; }
        }

        public int MaintenanceMargin
        {
            get { return _maintenanceMargin; }
        }

        public string LimitMove
        {
            get { return _limitMove; }
        }

        public string QuotedIn
        {
            get { return _quotedIn; }
        }

        public string ContractSize
        {
            get { return _contractSize; }
        }

        public string Note
        {
            get { return _note; }
        }

        /// <summary>
        /// short.MinValue when the constructor was given no option style.
        /// </summary>
        public short OptionStyle
        {
            get { return _optionStyle; }
        }

        #endregion

        /// <summary>
        /// Also the live list, which assign and deserialize refill in place.
        /// </summary>
        public IList<PrefixMetadata> PrefixMetadata
        {
            get { return _prefixMetadata; }
        }

        /// <summary>
        /// Raised by AddInstrument after a successful add, with the instrument's id and outside the
        /// lock; InstrumentRemoved is raised the same way by RemoveInstrument.
        /// </summary>
        public event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentAdded;

        public event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentRemoved;
        #endregion Public methods / properties

        #region ICloneable
        /// <summary>
        /// Copies obj's state into this instance under this instance's lock. obj must be a
        /// CommodityMetadata, or the cast throws InvalidCastException, and it must have the same
        /// CommodityId.
        /// </summary>
        public virtual void Assign(object obj)
        {
            lock (SyncRoot)
            {
                assign((CommodityMetadata)obj);
            }
        }

        /// <summary>
        /// Copies ids and attributes, but not the exchange or currency objects and not the
        /// instruments themselves. List contents go into this instance's own lists, while the list
        /// elements are shared with obj.
        /// </summary>
        private void assign(CommodityMetadata obj)
        {
            QUAREVIAUtils.VerifyArgument(_commodityId == obj._commodityId,
                "Assigned commodity has different CommodityId ({0}) than assignable ({1}).", obj._commodityId, _commodityId);
            // Copied first because it decides below whether the counts come from obj.
            CountsAreCalculated = obj.CountsAreCalculated;
            _exchangeId = obj._exchangeId;
            _currencyId = obj._currencyId;
            _foreignCurrencyId = obj._foreignCurrencyId;
            _commodityType = obj._commodityType;
            _displayScale = obj._displayScale;
            _isTradeable = obj._isTradeable;
            _legacyLookupExchangeId = obj._legacyLookupExchangeId;
            _minTickSize = obj._minTickSize;
            _name = obj._name;
            _tickValue = obj._tickValue;
            _priceCanBeNegative = obj._priceCanBeNegative;
            _contractVolumeForToday = obj._contractVolumeForToday;
            _isDomAllowed = obj._isDomAllowed;
            _isSendImpliedDom = obj._isSendImpliedDom;
            _exchangeCommodityName = obj._exchangeCommodityName;
            _description = obj._description;
            _extendedDescription = obj._extendedDescription;
            _cSpecType = obj._cSpecType;
            _cSpecTypeCode = obj._cSpecTypeCode;
            _countryCode = obj._countryCode;
            // With calculated counts nothing is copied here, so InstrumentsCount then reads this
            // instance's own dictionary.
            if (!CountsAreCalculated)
            {
                _instrumentsCount = obj._instrumentsCount;
                if (obj._instrumentsCountByType == null)
                {
                    _instrumentsCountByType = null;
                }
                else
                {
                    // The copy constructor leaves this dictionary shared with obj; clearing it
                    // would also empty obj's, and the loop would then copy nothing, so a new
                    // dictionary is made instead.
                    if (_instrumentsCountByType == null || ReferenceEquals(_instrumentsCountByType, obj._instrumentsCountByType))
                    {
                        _instrumentsCountByType = new Dictionary<InstrumentType, int>();
                    }
                    else
                    {
                        _instrumentsCountByType.Clear();
                    }
                    foreach (var pair in obj._instrumentsCountByType)
                    {
                        _instrumentsCountByType.Add(pair.Key, pair.Value);
                    }
                }
            }
            _tickSizeByDTE.Clear();
            foreach (TickSizeByDTE dte in obj._tickSizeByDTE)
            {
                _tickSizeByDTE.Add(dte);
            }
            _tickSizeByPrice.Clear();
            foreach (TickSizeByPrice price in obj._tickSizeByPrice)
            {
                _tickSizeByPrice.Add(price);
            }

            _initialMargin = obj._initialMargin;
            _maintenanceMargin = obj._maintenanceMargin;
            _limitMove = obj._limitMove;
            _quotedIn = obj._quotedIn;
            _contractSize = obj._contractSize;
            _note = obj._note;
            _optionStyle = obj._optionStyle;

            _prefixMetadata.Clear();
            foreach (PrefixMetadata prefixMetadata in obj._prefixMetadata)
            {
                _prefixMetadata.Add(prefixMetadata);
            }
        }

        /// <summary>
        /// Locks this instance while the copy constructor reads its fields.
        /// </summary>
        public virtual object Clone()
        {
            lock (SyncRoot)
            {
                return new CommodityMetadata(this);
            }
        }
        #endregion ICloneable

        #region Nonstandard methods
        /// <summary>
        /// Reads fields directly and without the lock; the count shown is the stored
        /// _instrumentsCount, not InstrumentsCount, so it can be null.
        /// </summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof(CommodityMetadata))
                .Append("CommodityId", _commodityId)
                .Append("CommodityType", _commodityType)
                .Append("DisplayScale", _displayScale)
                .Append("IsTradeable", _isTradeable)
                .Append("LegacyLookupExchangeId", _legacyLookupExchangeId)
                .Append("MinTickSize", _minTickSize)
                .Append("Name", _name)
                .Append("TickValue", _tickValue)
                .Append("CurrencyId", _currencyId)
                .Append("ExchangeId", _exchangeId)
                .Append("ForeignCurrencyId", _foreignCurrencyId)
                .Append("InstrumentsCount", _instrumentsCount)
                .Append("InstrumentsCountByType", _instrumentsCountByType)
                .Append("TickSizeByDTE", _tickSizeByDTE)
                .Append("TickSizeByPrice", _tickSizeByPrice)
                .Append("PriceCanBeNegative", _priceCanBeNegative)
                .Append("ContractVolumeForToday", _contractVolumeForToday)
                .Append("IsDomAllowed", _isDomAllowed)
                .Append("IsSendImpliedDom", _isSendImpliedDom)
                .Append("ExchangeCommodityName", _exchangeCommodityName)
                .Append("Description", _description)
                .Append("ExtendedDescription", _extendedDescription)
                .Append("CSpecType", _cSpecType)
                .Append("CSpecTypeCode", _cSpecTypeCode)
                .Append("CountryCode", _countryCode)
                .Append("InitialMargin", _initialMargin)
                .Append("MaintenanceMargin", _maintenanceMargin)
                .Append("LimitMove", _limitMove)
                .Append("QuotedIn", _quotedIn)
                .Append("ContractSize", _contractSize)
                .Append("Note", _note)
                .Append("OptionStyle", _optionStyle)
                .Append("CountryCode", _countryCode)
                .Append("PrefixMetadata", _prefixMetadata)
                .ToString();
        }

        /// <summary>
        /// Compares the fields that serialize writes. ExchangeCommodityName, ExtendedDescription,
        /// CSpecType, CSpecTypeCode, the exchange and currency objects and the instruments
        /// themselves are not compared, and strings are compared by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as CommodityMetadata;
            if (other == null)
            {
                return false;
            }

            if (this._commodityId != other._commodityId)
            {
                return false;
            }
            if (this._commodityType != other._commodityType)
            {
                return false;
            }
            if (this._currencyId != other._currencyId)
            {
                return false;
            }
            if (this._displayScale != other._displayScale)
            {
                return false;
            }
            if (this._exchangeId != other._exchangeId)
            {
                return false;
            }
            if (this._foreignCurrencyId != other._foreignCurrencyId)
            {
                return false;
            }
            if (this._isTradeable != other._isTradeable)
            {
                return false;
            }
            if (this._legacyLookupExchangeId != other._legacyLookupExchangeId)
            {
                return false;
            }
            if (this._minTickSize != other._minTickSize)
            {
                return false;
            }
            if (this._name != other._name)
            {
                return false;
            }
            if (this._tickValue != other._tickValue)
            {
                return false;
            }
            // Uses the property, so a calculated count is compared as the number of instruments
            // held and an unknown count is compared as null.
            if (this.InstrumentsCount != other.InstrumentsCount)
            {
                return false;
            }
            // Per-type totals, which may be null on either side, are compared through
            // ArrayUtil.DictionariesEquals.
            if (!ArrayUtil.DictionariesEquals(this._instrumentsCountByType, other._instrumentsCountByType))
            {
                return false;
            }
            if (!ArrayUtil.ListEquals(this._tickSizeByDTE, other._tickSizeByDTE))
            {
                return false;
            }
            if (!ArrayUtil.ListEquals(this._tickSizeByPrice, other._tickSizeByPrice))
            {
                return false;
            }
            if (this._priceCanBeNegative != other._priceCanBeNegative)
            {
                return false;
            }
            if (this._contractVolumeForToday != other._contractVolumeForToday)
            {
                return false;
            }
            if (this._isDomAllowed != other._isDomAllowed)
            {
                return false;
            }
            if (this._isSendImpliedDom != other._isSendImpliedDom)
            {
                return false;
            }
            if (this._description != other._description)
            {
                return false;
            }
            if (this._initialMargin != other._initialMargin)
            {
                return false;
            }
            if (this._maintenanceMargin != other._maintenanceMargin)
            {
                return false;
            }
            if (this._limitMove != other._limitMove)
            {
                return false;
            }
            if (this._quotedIn != other._quotedIn)
            {
                return false;
            }
            if (this._contractSize != other._contractSize)
            {
                return false;
            }
            if (this._note != other._note)
            {
                return false;
            }
            if (this._optionStyle != other._optionStyle)
            {
                return false;
            }
            if (this._countryCode != other._countryCode)
            {
                return false;
            }
            if (!ArrayUtil.ListEquals(this._prefixMetadata, other._prefixMetadata))
            {
                return false;
            }

            return true;
        }
        #endregion Overrides
    }
}
