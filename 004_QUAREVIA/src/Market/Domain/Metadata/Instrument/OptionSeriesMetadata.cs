using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{

	/// <summary>
	/// Represents metadata for option series.
	/// </summary>
	public class OptionSeriesMetadata : IOptionSeriesMetadata, ISerializable, IAssignable, ICloneable
	{
		private int _optionSeriesId;
		private DateTime _expirationDate;
		private readonly IDictionary<int, IBaseOptionInstrumentMetadata> _instruments;
		private Nullable<int> _instrumentsCount = 0;
		private bool _countsAreCalculated = true;
		private DisplayScale _strikePriceScale;
		private string _symbol;
		private IOptionCommodityMetadata _commodity;
		private int _commodityId;
		private int _leadingDigitsRemovedFromStrikeSymbol;
		private int _trailingDigitsRemovedFromStrikeSymbol;
		private int _derivedFromInstrumentKey;
		private int _relativeOrder;

		///  <summary>Constructs the object</summary>
		///  <param name='optionSeriesId'>Option series ID</param>
		///  <param name='expirationDate'>Expiration date for the option series</param>
		///  <param name='strikePriceScale'>Denominator for strike price in the option series</param>
		///  <param name='symbol'>Option series symbol</param>
		///  <param name='leadingDigitsRemovedFromStrikeSymbol'>Number of characters removed from beginning of a strike symbol to convert to strike value. Used for non-whole strike values.</param>
		///  <param name='trailingDigitsRemovedFromStrikeSymbol'>Number of characters removed from end of a strike symbol to convert to strike value. Used for non-whole strike values.</param>
		///  <param name='derivedFromInstrumentKey'>The instrument key of the instrument from which the option series was derived</param>
		///  <param name='commodity'>Commodity for the instruments in the option series</param>
		///  <param name='relativeOrder'>When the Option series is sorted, this field represents
		///  the priority of the option series against similar option series
		///  which have no value in <see cref="IOptionSeriesMetadata.ExpirationDate" />
		/// </param>
		public OptionSeriesMetadata(int optionSeriesId, DateTime expirationDate, DisplayScale strikePriceScale, string symbol, int leadingDigitsRemovedFromStrikeSymbol, int trailingDigitsRemovedFromStrikeSymbol, int derivedFromInstrumentKey, 
		IOptionCommodityMetadata commodity, int? relativeOrder)
		{
            // The dictionary also serves as the lock object, so it must exist before SetCommodity
            // below takes that lock.
            this._instruments = new Dictionary<int, IBaseOptionInstrumentMetadata>();
			this._optionSeriesId = optionSeriesId;
			// Only the date part is kept, so two expiries on the same day with different times
			// compare equal.
			this._expirationDate = expirationDate.Date;
			this._strikePriceScale = strikePriceScale;
			this._symbol = symbol;
			this._leadingDigitsRemovedFromStrikeSymbol = leadingDigitsRemovedFromStrikeSymbol;
			this._trailingDigitsRemovedFromStrikeSymbol = trailingDigitsRemovedFromStrikeSymbol;
			this._derivedFromInstrumentKey = derivedFromInstrumentKey;
			// A null relative order is stored as int.MinValue, which is also what deserialize uses
			// when the field is absent from the stream.
			this._relativeOrder = (relativeOrder == null ? int.MinValue : relativeOrder.Value);
			// Passing null leaves the commodity ID at zero here; the ID-based constructor sets it
			// after this call.
			this.SetCommodity(commodity);		
		}

		/// <summary>Constructs the object</summary>
		/// <param name="optionSeriesId">Option series ID</param>
		/// <param name="expirationDate">Expiration date for the option series</param>
		/// <param name="strikePriceScale">Denominator for strike price in the option series</param>
		/// <param name="symbol">Option series symbol</param>
		/// <param name="leadingDigitsRemovedFromStrikeSymbol">Number of characters removed from beginning of a strike symbol to convert to strike value. Used for non-whole strike values.</param>
		/// <param name="trailingDigitsRemovedFromStrikeSymbol">Number of characters removed from end of a strike symbol to convert to strike value. Used for non-whole strike values.</param>
		/// <param name="derivedFromInstrumentKey">The instrument key of the instrument from which the option series was derived</param>
		/// <param name="commodityId">Commodity ID for the instruments in the option series</param>
		/// <param name="relativeOrder">When the Option series is sorted, this field represents
		///  the priority of the option series against similar option series
		///  which have no value in <see cref="IOptionSeriesMetadata.ExpirationDate" /></param>
		public OptionSeriesMetadata(int optionSeriesId, DateTime expirationDate, DisplayScale strikePriceScale, string symbol, int leadingDigitsRemovedFromStrikeSymbol, int trailingDigitsRemovedFromStrikeSymbol, int derivedFromInstrumentKey, int commodityId,
		int? relativeOrder)
			: this(optionSeriesId, expirationDate, strikePriceScale, symbol, leadingDigitsRemovedFromStrikeSymbol, trailingDigitsRemovedFromStrikeSymbol, derivedFromInstrumentKey, (IOptionCommodityMetadata)null, relativeOrder)
		{
			// Runs after the chained constructor, so this ID survives even though no commodity
			// object is held.
			this._commodityId = commodityId;
		}

		/// <summary>Copy constructor.</summary>
		/// <param name="obj">Object to construct a copy of.</param>
		public OptionSeriesMetadata(OptionSeriesMetadata obj)
		{
			// The copy gets its own dictionary, and therefore its own lock, holding the source's
			// members; adding or removing on either object leaves the other's member set alone.
			this._instruments = new Dictionary<int, IBaseOptionInstrumentMetadata>(obj._instruments);
            // Copied before assign so the count is kept even when the source still counts its own
            // members, because assign copies the count only when counts are not calculated.
            this._instrumentsCount = obj._instrumentsCount;
			this._optionSeriesId = obj._optionSeriesId;
			this.assign(obj);
		}

		/// <summary>Constructs the metadata from the serialized data.</summary>
		/// <param name="version">Data Contract Version Number of serialized data</param>
		/// <param name="reader">Reader for serialized data</param>
		public OptionSeriesMetadata(byte version, IBitReader reader)
		{
			// Created before deserialize because deserialize clears it.
			_instruments = new Dictionary<int, IBaseOptionInstrumentMetadata>();
			this.deserialize(reader);
		}

        /// <summary>
        /// All locking goes through the member dictionary, which each object, including copies
        /// made by the copy constructor or Clone, owns separately.
        /// </summary>
        private object syncRoot
        {
            get
            {
                return _instruments;
            }
        }

		/// <summary>The ID of the option series the instrument is based on.</summary>
		public int OptionSeriesId
		{
			get
			{
				return this._optionSeriesId;
			}
		}

		/// <summary>The Expiration date of the instruments in the option series.</summary>
		public DateTime ExpirationDate
		{
			get
			{
				return this._expirationDate;
			}
		}

		/// <summary>The instruments in the option series.</summary>
		public IList<IBaseOptionInstrumentMetadata> Instruments
		{
			get
        {
                lock (syncRoot) {
                    // Returns a snapshot array taken under the lock; later adds and removes do not
                    // show up in it, and changing the array does not change the series.
                    var instruments = new IBaseOptionInstrumentMetadata[_instruments.Count];
                    _instruments.Values.CopyTo(instruments, 0);
                return instruments;
                }
            }
        }

        /// <summary>
        ///     Adds a new instrument to the set of instruments in the subscription.
        /// </summary>
        /// <param name="instrument">An instrument to add to the subscription.</param>
        /// <returns>
        ///     True if the given instrument was not previously part of the subscription,
        ///     otherwise False.
        /// </returns>
        public bool AddInstrument(IBaseOptionInstrumentMetadata instrument)
        {
            bool result;
            lock (syncRoot)
            {
                // Members are keyed by InstrumentId, so a second instrument with an ID already
                // present is rejected even if it is a different object.
                result = !_instruments.ContainsKey(instrument.InstrumentId);
                if (result)
                {
                    _instruments.Add(instrument.InstrumentId, instrument);
                    // After deserialization the count comes from the stream, not from the members
                    // held here, so adding does not change it.
                    if (_countsAreCalculated)
                        _instrumentsCount = _instrumentsCount + 1;
                }
            }

            // The event is raised outside the lock so handlers cannot deadlock against another
            // thread calling into this series.
            if (result)
                onInstrumentChanged(InstrumentAdded, instrument);

            return result;
        }

        /// <summary>Removes an instrument from the set of instruments in the subscription.</summary>
        /// <param name="instrument">An instrument to remove from the subscription.</param>
        /// <returns>True if the given instrument was previously part of the subscription, 
        /// otherwise False.</returns>
        public bool RemoveInstrument(IBaseOptionInstrumentMetadata instrument)
        {
            bool result;
            lock (syncRoot)
            {
                result = _instruments.Remove(instrument.InstrumentId);
                if (result)
                {
                    // When the count came from the stream, a removal makes it unknown, so it
                    // becomes null rather than a value that may be wrong.
                    if (_countsAreCalculated)
                        _instrumentsCount = _instrumentsCount - 1;
                    else
                        _instrumentsCount = null;
                }
            }

            if (result)
                onInstrumentChanged(InstrumentRemoved, instrument);

            return result;
        }



	    private void onInstrumentChanged(EventHandler<InstrumentMetadataChangedEventArgs> handler, IInstrumentMetadata instrument)
	    {
	        // Handlers are passed in as a captured value, so an unsubscribe between the null check
	        // and the call cannot clear it.
	        if (handler != null) // then only continue
	        {
	            InstrumentMetadataChangedEventArgs args = new InstrumentMetadataChangedEventArgs(instrument.InstrumentId);
	            handler(this, args);
	        }
	    }

		/// <summary>
		/// Null once a member was removed from a series whose count came from deserialization or
		/// from a copy of one.
		/// </summary>
		public int? InstrumentsCount
		{
			get
			{
                return this._instrumentsCount;
			}
		}

		/// <summary>
		/// Denominator use for the strike price values converted from this option series.
		/// IOW, if actual strike price if "373.75" and this is "4", then strike value will be 
		/// "93.4375" ("373.75" / "4").
		/// </summary>
		public DisplayScale StrikePriceScale
		{
			get
			{
				return this._strikePriceScale;
			}

		}

		/// <summary>The option series symbol.</summary>
		public string Symbol
		{
			get
			{
				return this._symbol;
			}

		}

		/// <summary>The option series commodity.</summary>
		public IOptionCommodityMetadata Commodity
		{
			get
			{
				return this._commodity;
			}

		}

		///  <summary>Sets commodity</summary>
		///  <param name='commodity'>The option series commodity.</param>
		public void SetCommodity(IOptionCommodityMetadata commodity)
		{
		    lock (syncRoot)
		    {
				this._commodity = commodity;
				// A null commodity leaves the previous commodity ID in place.
				if (commodity != null)
				{
					this._commodityId = this._commodity.CommodityId;
				}
		    }
		}

		/// <summary>The option series commodity ID.</summary>
		public int CommodityId
		{
			get
			{
				return this._commodityId;
			}
		}

		/// <summary>
		/// If non-zero indicates the number of relative Instrument Symbol Variation characters
		/// removed from the beginning of an option series member's symbol in order to convert
		/// it to a strike value (used for certain purity formats).
		/// </summary>
		public int LeadingDigitsRemovedFromStrikeSymbol
		{
			get
			{
				return this._leadingDigitsRemovedFromStrikeSymbol;
			}
		}

		/// <summary>
		/// If non-zero indicates the number of relative Instrument Symbol Variation characters
		/// removed from the end of an option series member's symbol in order to convert it 
		/// to a strike price value (used for certain purity formats).
		/// </summary>
		public int TrailingDigitsRemovedFromStrikeSymbol
		{
			get
			{
				return this._trailingDigitsRemovedFromStrikeSymbol;
			}

		}

        public int DerivedFromInstrumentKey
		{
			get
			{
				return this._derivedFromInstrumentKey;
			}
		}

        /// <summary>
        /// Raised after instrument was associated with option series.
        /// </summary>
        public event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentAdded;


        /// <summary>
        /// Raised after instrument was removed from option series.
        /// </summary>
        public event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentRemoved;

        public int RelativeOrder
		{
			get
			{
				return this._relativeOrder;
			}
		}


		/// <summary>
		/// Serializes <see cref="OptionSeriesMetadata" /> into <see cref="IBitWriter" />
		/// </summary>
		/// <param name="version">Version number of data contract</param>
		/// <returns>Serialized data</returns>
		public IBitWriter Serialize(byte version)
		{
            lock (syncRoot)
            {
                IBitWriter _result = new BitWriter();
                this.serialize(_result);
                return _result;
            }
		}

		/// <summary>
		/// Deserializes <see cref="OptionSeriesMetadata" /> from <see cref="IBitReader" />
		/// </summary>
		/// <param name="version">Version number of data contract</param>
		/// <param name="reader">Reader that provides serialized data to de-serialize</param>
		public void Deserialize(byte version, IBitReader reader)
		{
            lock (syncRoot)
            {
                this.deserialize(reader);
            }
		}

		private void serialize(IBitWriter writer)
		{
		    // Taken into a local once; a null count, after a removal from a deserialized series, is
		    // written as the number of members held.
		    var instrumentsCount = _instrumentsCount ?? _instruments.Count;

			writer.WriteVarByteULong((ulong)this._optionSeriesId);
			writer.WriteQUAREVIADate((this._expirationDate));
			writer.WriteVarByteULong((ulong)this._strikePriceScale);
			writer.WriteString(this._symbol);
			writer.WriteVarByteULong((ulong)this._commodityId);
		    // The count, not the members, goes into the stream; members are never written.
		    writer.WriteVarByteULong((ulong)instrumentsCount);
			writer.WriteVarByteULong((ulong)this._leadingDigitsRemovedFromStrikeSymbol);
			writer.WriteVarByteULong((ulong)this._trailingDigitsRemovedFromStrikeSymbol);
			writer.WriteVarByteULong((ulong)this._derivedFromInstrumentKey);
			// Cast through uint so int.MinValue, meaning no relative order, is written as
			// 2147483648 rather than sign-extended to 64 bits.
			writer.WriteVarByteULong((uint)_relativeOrder);
		}


		private void deserialize(IBitReader reader)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
			// From here on the count is trusted as read and is no longer kept in step with adds
			// and removes.
			this._countsAreCalculated = false;
			this._optionSeriesId = (int)reader.ReadVarByteULong();
			this._expirationDate = reader.ReadQUAREVIADate();
			this._strikePriceScale = (DisplayScale)(int)reader.ReadVarByteULong();
			this._symbol = reader.ReadString();
			this._commodityId = (int)reader.ReadVarByteULong();
			// Members from before are dropped; the stream carries only their count.
			this._instruments.Clear();
			this._instrumentsCount = (int)reader.ReadVarByteULong();
			this._leadingDigitsRemovedFromStrikeSymbol = (int)reader.ReadVarByteULong();
			this._trailingDigitsRemovedFromStrikeSymbol = (int)reader.ReadVarByteULong();
			this._derivedFromInstrumentKey = (int)reader.ReadVarByteULong();
			// Older streams end before the relative order, so with no bits left it defaults to
			// int.MinValue, the same as a null relative order.
			this._relativeOrder = (reader.AvailableBits > 0) ? (int)reader.ReadVarByteULong() : int.MinValue;
		}

		/// <summary>
		/// Copies data internally.
		/// </summary>
		/// <param name="obj">An object to copy.</param>
		public void Assign(object obj)
		{
            lock (syncRoot)
            {
                this.assign((OptionSeriesMetadata)obj);
            }
		}

		private void assign(OptionSeriesMetadata obj)
		{
			// Assign only copies between objects for the same series; a different ID fails here
			// before any field changes.
			QUAREVIAUtils.VerifyArgument(this._optionSeriesId == obj._optionSeriesId, "Assigned option series has different OptionSeriesId ({0}) than assignable ({1}).", new object[] { obj._optionSeriesId, this._optionSeriesId });
			// This flag must be copied first because the count copy below depends on it.
			this._countsAreCalculated = obj._countsAreCalculated;
			this._expirationDate = obj._expirationDate;
			this._strikePriceScale = obj._strikePriceScale;
			this._symbol = obj._symbol;
			this._commodityId = obj._commodityId;
			this._leadingDigitsRemovedFromStrikeSymbol = obj._leadingDigitsRemovedFromStrikeSymbol;
			this._trailingDigitsRemovedFromStrikeSymbol = obj._trailingDigitsRemovedFromStrikeSymbol;
			this._derivedFromInstrumentKey = obj._derivedFromInstrumentKey;
            // When counts are calculated, this object keeps its own count, which matches its own
            // members.
            if (!_countsAreCalculated)
			    this._instrumentsCount = obj._instrumentsCount;
			this._relativeOrder = obj._relativeOrder;
		}

		/// <summary>
		/// Constructs a copy of this object.
		/// </summary>
		/// <returns>A copy of this object.</returns>
		public object Clone()
		{
            lock (syncRoot)
            {
                return new OptionSeriesMetadata(this);
            }
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(OptionSeriesMetadata))
				.Append("OptionSeriesId", _optionSeriesId)
				.Append("ExpirationDate", _expirationDate)
				.Append("StrikePriceScale", _strikePriceScale)
				.Append("Symbol", _symbol)
				.Append("CommodityId", _commodityId)
				.Append("InstrumentsCount", _instrumentsCount)
				.Append("LeadingDigitsRemovedFromStrikeSymbol", _leadingDigitsRemovedFromStrikeSymbol)
				.Append("TrailingDigitsRemovedFromStrikeSymbol", _trailingDigitsRemovedFromStrikeSymbol)
				.Append("DerivedFromInstrumentKey", _derivedFromInstrumentKey)
                .Append("RelativeOrder", _relativeOrder)
				.ToString();
		}

		/// <summary>
		/// Members are not compared, only their count, so two series holding different instruments
		/// with equal counts are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			OptionSeriesMetadata compareTo = obj as OptionSeriesMetadata;
			if (compareTo == null)
				return false;
			if (_optionSeriesId != compareTo._optionSeriesId)
				return false;
			if (_expirationDate != compareTo._expirationDate)
				return false;
			if (_strikePriceScale != compareTo._strikePriceScale)
				return false;
			if (_symbol != compareTo._symbol)
				return false;
			if (_commodityId != compareTo._commodityId)
				return false;
			if (_instrumentsCount != compareTo._instrumentsCount)
				return false;
			if (_leadingDigitsRemovedFromStrikeSymbol != compareTo._leadingDigitsRemovedFromStrikeSymbol)
				return false;
			if (_trailingDigitsRemovedFromStrikeSymbol != compareTo._trailingDigitsRemovedFromStrikeSymbol)
				return false;
			if (_derivedFromInstrumentKey != compareTo._derivedFromInstrumentKey)
				return false;
			if (_relativeOrder != compareTo._relativeOrder)
				return false;
			return true;
		}

	}

}
