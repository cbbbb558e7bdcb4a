/*
 * Extends the commodity description with an exercise type, a map of option series keyed by
 * OptionSeriesId and a nullable series count. Adding or removing a series changes the map under
 * SyncRoot and adjusts the count according to the base's CountsAreCalculated. It then raises
 * OptionSeriesAdded or OptionSeriesRemoved outside the lock. The serialized form is the base
 * commodity's bytes as a counted block, followed by the exercise type in 4 bits and the series
 * count. The series themselves are not written, so a deserialized object starts with an empty map
 * and only a count. Copies share the source's series map.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class OptionCommodityMetadata : CommodityMetadata, IOptionCommodityMetadata
    {
        /// <summary>
        /// Number of bits used for the exercise type, so only values 0 to 15 round-trip.
        /// </summary>
        public const int EXERCISE_TYPE_WIDTH = 4;

        private ExerciseType _exerciseType;
        private readonly IDictionary<int, IOptionSeriesMetadata> _optionSeries;
        /// <summary>
        /// Starts at 0; null marks an unknown count, which RemoveOptionSeries sets when
        /// CountsAreCalculated is false.
        /// </summary>
        private int? _optionSeriesCount = 0;

        public OptionCommodityMetadata(int commodityId, string name, TickerPlantCommodityType commodityType, IExchangeMetadata exchange, uint legacyLookupExchangeId, ICurrencyMetadata currency, ICurrencyMetadata foreignCurrency,
            double minTickSize, double tickValue, DisplayScale displayScale, bool isTradeable, bool priceCanBeNegative, bool contractVolumeForToday, bool isDomAllowed, bool isSendImpliedDom,
            string exchangeCommodityName, string description, string extendedDescription, CSpecType cSpecType, string cSpecTypeCode, string countryCode, int? initialMargin, int? maintenanceMargin,
            string limitMove, string quotedIn, string contractSize, string note, short? optionStyle, ExerciseType exerciseType)
            : base(commodityId, name, commodityType, exchange, legacyLookupExchangeId, currency, foreignCurrency, minTickSize,
            tickValue, displayScale, isTradeable, priceCanBeNegative, contractVolumeForToday, isDomAllowed, isSendImpliedDom,
            exchangeCommodityName, description, extendedDescription, cSpecType, cSpecTypeCode, countryCode, initialMargin, maintenanceMargin,
            limitMove, quotedIn, contractSize, note, optionStyle)
        {
            _exerciseType = exerciseType;

            _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
        }

        public OptionCommodityMetadata(int commodityId, string name, TickerPlantCommodityType commodityType, int exchangeId, uint legacyLookupExchangeId, int currencyId, int foreignCurrencyId,
            double minTickSize, double tickValue, DisplayScale displayScale, bool isTradeable, bool priceCanBeNegative, bool contractVolumeForToday, bool isDomAllowed, bool isSendImpliedDom,
            string exchangeCommodityName, string description, string extendedDescription, CSpecType cSpecType, string cSpecTypeCode, string countryCode, int? initialMargin, int? maintenanceMargin,
            string limitMove, string quotedIn, string contractSize, string note, short? optionStyle, ExerciseType exerciseType)
            : base(commodityId, name, commodityType, exchangeId, legacyLookupExchangeId, currencyId, foreignCurrencyId, minTickSize,
            tickValue, displayScale, isTradeable, priceCanBeNegative, contractVolumeForToday, isDomAllowed, isSendImpliedDom,
            exchangeCommodityName, description, extendedDescription, cSpecType, cSpecTypeCode, countryCode, initialMargin, maintenanceMargin,
            limitMove, quotedIn, contractSize, note, optionStyle)
        {
            _exerciseType = exerciseType;

            _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
        }

        /// <summary>
        /// Shares the source's series dictionary instead of copying it. It takes the count
        /// directly, even where assign skipped it because CountsAreCalculated was true.
        /// </summary>
        public OptionCommodityMetadata(OptionCommodityMetadata obj)
            : base(obj)
        {
            assign(obj);
            _optionSeries = obj._optionSeries;
            _optionSeriesCount = obj._optionSeriesCount;
        }

        /// <summary>
        /// The base reads its fields from a counted sub-reader, so this class's fields start right
        /// after that block. This matches Serialize, which writes the base bytes as a counted array
        /// first.
        /// </summary>
        public OptionCommodityMetadata(byte version, IBitReader reader)
            : base(version, reader.GetCountedReader())
        {
            _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
            deserialize(reader);
        }

        public ExerciseType ExerciseType
        {
            get { return _exerciseType; }
        }

        /// <summary>
        /// Returns an array copied under the lock; later adds and removes do not change an array
        /// already returned.
        /// </summary>
        public IList<IOptionSeriesMetadata> OptionSeries
        {
            get
            {
                lock (SyncRoot)
                {
                    IOptionSeriesMetadata[] result = new IOptionSeriesMetadata[_optionSeries.Count];
                    _optionSeries.Values.CopyTo(result, 0);
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns null when no series has this id.
        /// </summary>
        public IOptionSeriesMetadata GetOptionSeries(int optionSeriesId)
        {
            lock (SyncRoot)
            {
                IOptionSeriesMetadata optionSeries;
                _optionSeries.TryGetValue(optionSeriesId, out optionSeries);
                return optionSeries;
            }
        }

        public bool AddOptionSeries(IOptionSeriesMetadata optionSeries)
        {
            bool added;
            lock (SyncRoot)
            {
                // The check and the add share one lock, so a duplicate id returns false, keeps the
                // stored series and raises no event.
                added = !_optionSeries.ContainsKey(optionSeries.OptionSeriesId);
                if (added)
                {
                    _optionSeries.Add(optionSeries.OptionSeriesId, optionSeries);
                    // Nullable increment: a count of 3 becomes 4, but a null count stays null.
                    if (CountsAreCalculated)
                        ++_optionSeriesCount;
                }
            }
            if (added)
            {
                // Raised after the lock is released, so other threads are not blocked while
                // handlers run.
                OnOptionSeriesChanged(OptionSeriesAdded, optionSeries);
            }
            return added;
        }

        public bool RemoveOptionSeries(IOptionSeriesMetadata optionSeries)
        {
            bool removed;
            lock (SyncRoot)
            {
                removed = _optionSeries.Remove(optionSeries.OptionSeriesId);
                if (removed)
                {
                    // When counts are calculated the count drops by one, for example from 4 to 3;
                    // otherwise it is set to null to mark it unknown.
                    if (CountsAreCalculated)
                        --_optionSeriesCount;
                    else
                        _optionSeriesCount = null;
                }
            }
            if (removed)
            {
                OnOptionSeriesChanged(OptionSeriesRemoved, optionSeries);
            }
            return removed;
        }

        /// <summary>
        /// Takes the event delegate as a parameter, so the null check and the call use the same
        /// copy even if a subscriber detaches in between.
        /// </summary>
        private void OnOptionSeriesChanged(EventHandler<OptionSeriesEventArgs> handler, IOptionSeriesMetadata optionSeries)
        {
            if (handler != null)
            {
                OptionSeriesEventArgs args = new OptionSeriesEventArgs(optionSeries.OptionSeriesId);
                handler(this, args);
            }
        }

        public int? OptionSeriesCount
        {
            get { return _optionSeriesCount; }
        }

        public event EventHandler<OptionSeriesEventArgs> OptionSeriesAdded;
        public event EventHandler<OptionSeriesEventArgs> OptionSeriesRemoved;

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

        public override void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                base.Deserialize(version, reader.GetCountedReader());
            deserialize(reader);
            }
        }

        #region Serialization

        private void serialize(IBitWriter writer)
        {
            // A null count is written as the number of loaded series, so serialization always
            // has a known count.
            var optionSeriesCount = _optionSeriesCount ?? _optionSeries.Count;

            // The order of exercise type then count must match deserialize.
            writer.WriteUInt((uint)_exerciseType, EXERCISE_TYPE_WIDTH);

            writer.WriteVarByteULong((ulong)optionSeriesCount);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _exerciseType = (ExerciseType)reader.ReadUInt(EXERCISE_TYPE_WIDTH);

            // The stream carries only a count, not the series, so loaded series are dropped and
            // the count comes from the stream. OptionSeries stays empty until series are added
            // again.
            _optionSeries.Clear();
            _optionSeriesCount = (int)reader.ReadVarByteULong();
        }

        #endregion

        /// <summary>
        /// Base fields are assigned first and this class's fields second, both under the same lock.
        /// </summary>
        public override void Assign(object obj)
        {
            lock (SyncRoot)
            {
                base.Assign(obj);
            assign((OptionCommodityMetadata)obj);
        }

        }
        /// <summary>
        /// The series map is never copied. The count is copied only when CountsAreCalculated is
        /// false, so a count that AddOptionSeries and RemoveOptionSeries keep current is left as it
        /// is.
        /// </summary>
        private void assign(OptionCommodityMetadata obj)
        {
            _exerciseType = obj._exerciseType;
            if (!CountsAreCalculated)
                _optionSeriesCount = obj._optionSeriesCount;
        }

        public override object Clone()
        {
            lock (SyncRoot)
            {

            return new OptionCommodityMetadata(this);
            }
        }

        public override string ToString()
        {

            return new ToStringUtility(typeof(OptionCommodityMetadata))
                       .AppendBase(base.ToString())
                .Append("ExerciseType", _exerciseType)
                .Append("OptionSeriesCount", _optionSeriesCount)
                .ToString();
        }

        /// <summary>
        /// Series maps are not compared. Counts are compared as nullable values, so null equals
        /// only null and differs from 0.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            OptionCommodityMetadata other = obj as OptionCommodityMetadata;
            if (other == null)
                return false;

            if (_exerciseType != other._exerciseType)
                return false;
            if (_optionSeriesCount != other._optionSeriesCount)
                return false;

            return true;
        }
    }
}
