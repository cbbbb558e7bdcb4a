/*
 * Holds one collected value of a metric: its id, a UTC time and, per aggregator type, an
 * AggregatorData with a main value and optional string-keyed values. Callers fill it through
 * SetValue and read it through the indexers, which return double.MinValue for some absent entries.
 * CompareTo orders instances by time. Serialize writes a time header followed by a counted byte
 * block holding the id, the time in seconds and every aggregator entry. Deserialize reads the same
 * layout back and takes the time from the block, not from the header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Metrics;

namespace QUAREVIA.Framework.Domain.Data.Metrics
{
    public class MetricValue : IMetricValue, ITimeSeriesData, ISerializable, IComparable
    {
        /// <summary>
        /// Set from a seconds count in the constructor and in Deserialize, but the public setter
        /// stores any value as given.
        /// </summary>
        private DateTime _utcDateTime;
        private int _metricId;

        /// <summary>
        /// One entry per aggregator type; SetValue replaces single entries and Deserialize rebuilds
        /// the whole dictionary.
        /// </summary>
        private IDictionary<AggregatorType, AggregatorData> _data;

        /// <summary>
        /// The id of the metric for which this value was collected.
        /// </summary>
        public int MetricId
        {
            get { return _metricId; }
        }
    
        /// <summary>
        /// Gets the value of default key for the given aggregator type
        /// </summary>
        /// <param name="aggregator">The aggregator for which we need the data</param>
        /// <returns>The value of the default key</returns>
        public double this[AggregatorType aggregator] {
            get {
                // A missing aggregator yields double.MinValue rather than an exception, so an
                // aggregator absent from two values reads the same on both sides, which Equals
                // depends on.
                if (_data.ContainsKey(aggregator)) {
                    return _data[aggregator].Value;
                } else {
                    return double.MinValue;
                }
            }
        }

        /// <summary>
        /// Gets the value for the given aggregator and key
        /// </summary>
        public double this[AggregatorType aggregator, string key]
        {
            get
            {
                // The dictionary indexer throws KeyNotFoundException when the aggregator has no
                // entry; only a missing key table or a missing key gives double.MinValue.
                AggregatorData aggregatorData = _data[aggregator];
                if (aggregatorData.KeyValues == null)
                {
                    return double.MinValue;
                }
                else
                {
                    if (!aggregatorData.KeyValues.ContainsKey(key))
                    {
                        return double.MinValue;
                    }
                    return aggregatorData.KeyValues[key];
                }
            }
        }

        public ICollection<string> GetAggregatorKeys(AggregatorType aggregator)
        {
            AggregatorData data = _data[aggregator];
            // Gives null rather than an empty collection when the aggregator has no key table; an
            // aggregator with no entry throws from the dictionary indexer, as in the keyed
            // indexer.
            if (data.KeyValues == null)
            {
                return null;
            }
            return data.KeyValues.Keys;
        }

        public ICollection<AggregatorType> GetAggregatorTypes()
        {
            // Dictionary.Keys is a live view, so the returned collection reflects later SetValue
            // calls.
            return _data.Keys;
        }

        public IDictionary<AggregatorType, AggregatorData> Data
        {
            // Exposes the internal dictionary itself, so changes made through it change this
            // value.
            get { return _data; }
        }

        /// <summary>
        /// Constructs the metric value for the specified
        /// metric id and time.
        /// </summary>
        /// <param name="metricId">The id of the metric for 
        /// which this value was collected.</param>
        /// <param name="time">The datetime for the metric.</param>
        public MetricValue(int metricId, DateTime time)
        {
            _metricId = metricId;
            // The time goes through TimeUtilities.ToSeconds and back, so only what that seconds
            // count keeps is stored; Serialize writes the time into the counted block with the
            // same ToSeconds conversion.
            _utcDateTime = TimeUtilities.FromSeconds(TimeUtilities.ToSeconds(time));

            _data = new Dictionary<AggregatorType, AggregatorData>();
        }

        #region ISerializable Members
        /// <summary>
        /// Constructs the metric value using the specified archive.
        /// </summary>
        public MetricValue(byte serializationVersion, IBitReader reader) 
        {
            // Every field, including _data, is assigned inside Deserialize, which must consume
            // exactly the layout Serialize produced for the same version.
            Deserialize(serializationVersion, reader);
        }
        #endregion

        #region Methods
        public void SetValue(AggregatorType aggType, double value)
        {
            // Removing first lets SetValue replace an existing entry, since Dictionary.Add throws
            // ArgumentException on a duplicate key; the new entry carries only Value, so any keyed
            // values of the old entry are dropped.
            if (_data.ContainsKey(aggType))
            {
                _data.Remove(aggType);
            }

            AggregatorData aData = new AggregatorData();
            aData.Value = value;
            _data.Add(aggType, aData);
        }

        public void SetValue(AggregatorType aggType, AggregatorData dataByAggregator)
        {
            if (_data.ContainsKey(aggType))
            {
                _data.Remove(aggType);
            }

            // Stores the result of Clone() rather than the argument object.
            _data.Add(aggType, dataByAggregator.Clone());
        }

        #endregion

        #region ITimeSeriesData Members

        public DateTime UtcDateTime
        {
            get { return _utcDateTime; }
            set { _utcDateTime = value; }
        }

        #endregion


        #region ISerializable Members
        public IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = new BitWriter();

            // Version 3 writes the time in one call; every other version writes the time of day in
            // milliseconds, then the day count from TimeUtilities.ToDays, each in its fixed bit
            // width.
            if (serializationVersion == 3)
            {
                writer.WriteQUAREVIADateTime(this._utcDateTime);
            }
            else
            {
                writer.WriteUInt((uint)_utcDateTime.TimeOfDay.TotalMilliseconds,
                    QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH);
                writer.WriteUInt((uint)TimeUtilities.ToDays(_utcDateTime.Date),
                    QUAREVIAEpoch.DAYS_WIDTH);
            }

            // The body is built in a separate writer so it can be emitted as one length-prefixed
            // byte array, which Deserialize reads back through GetCountedReader.
            IBitWriter tempWriter = new BitWriter();
            tempWriter.WriteVarByteULong((uint)_metricId);
            tempWriter.WriteVarByteULong((ulong)TimeUtilities.ToSeconds(this.UtcDateTime));
            // The count takes 8 bits, which holds 0 to 255 entries.
            tempWriter.WriteUInt((uint)this._data.Count, 8);
            foreach (KeyValuePair<AggregatorType, AggregatorData> keyValue in _data)
            {
                tempWriter.WriteByte((byte)keyValue.Key);
                AggregatorData aggregatorData = keyValue.Value;
                double value = aggregatorData.Value;
                tempWriter.WriteBinaryDouble(value);
                // Null and empty key tables are both written as a zero count, so a reader can't
                // tell them apart.
                if (aggregatorData.KeyValues != null && aggregatorData.KeyValues.Count > 0)
                {
                    tempWriter.WriteVarByteULong((ulong)aggregatorData.KeyValues.Count);
                    foreach (KeyValuePair<string, double> keyKeyValue in aggregatorData.KeyValues)
                    {
                        tempWriter.WriteString(keyKeyValue.Key);
                        tempWriter.WriteBinaryDouble(keyKeyValue.Value);
                    }
                }
                else
                {
                    tempWriter.WriteVarByteULong(0);
                }
            }
            writer.WriteCountedByteArray(tempWriter.Bytes);
            return writer;
        }

        public void Deserialize(byte serializationVersion, IBitReader reader)
        {
            // The header time is read only to move past it; the time kept is the one inside the
            // counted block.
            if (serializationVersion == 3)
            {
                reader.ReadQUAREVIADateTime();
            }
            else
            {
                reader.ReadUInt(QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH);
                reader.ReadUInt(QUAREVIAEpoch.DAYS_WIDTH);
            }
            // From here on every read is confined to the counted block written by Serialize.
            reader = reader.GetCountedReader();
            _metricId = (int)reader.ReadVarByteULong();
            UtcDateTime = TimeUtilities.FromSeconds((long)reader.ReadVarByteULong());
            this._data = new Dictionary<AggregatorType, AggregatorData>();
            UInt32 counter = reader.ReadUInt(8);
            for (int i = 0; i < counter; i++)
            {
                AggregatorData aggregatorData = new AggregatorData();
                AggregatorType type = (AggregatorType)reader.ReadByte();
                aggregatorData.Value = reader.ReadBinaryDouble();
                // A zero count leaves KeyValues as a freshly constructed AggregatorData has it.
                ulong length = reader.ReadVarByteULong();
                if (length > 0)
                {
                    for (ulong j = 0; j < length; j++)
                    {
                        string key = reader.ReadString();
                        double value = reader.ReadBinaryDouble();
                        aggregatorData.KeyValues.Add(key, value);
                    }
                }
                this._data.Add(type, aggregatorData);
            }
        }
        #endregion

        #region IToStringFormattable Members

        /// <summary>
        /// Format "G" gives only the id, e.g. "MetricId = 7"; any other format falls back to the
        /// full ToString.
        /// </summary>
        public string ToString(string format)
        {
            if (format == "G")
            {
                return string.Format("MetricId = {0}", this.MetricId);
            }

            return ToString();
        }

        #endregion

        #region Overriden functions
        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(MetricValue));
            builder.Append("MetricId", this.MetricId);
            builder.Append("UtcDateTime", this.UtcDateTime);
            var iterator = _data.GetEnumerator();
            while (iterator.MoveNext())
            {
                var data = iterator.Current.Value;
                // Each aggregator becomes one entry whose text is the main value followed by its
                // keyed values in braces, e.g. value 1.5 with keys a=2 and b=3 gives
                // 1.5{'a'=2,'b'=3}; the invariant culture keeps '.' as the decimal point.
                string outString = data.Value.ToString(CultureInfo.InvariantCulture);
                if (data.KeyValues != null && data.KeyValues.Count > 0)
                {
                    bool firstKeyValue = true;
                    outString += "{";
                    foreach (var key in data.KeyValues.Keys)
                    {
                        if (firstKeyValue)
                        {
                            firstKeyValue = false;
                        }
                        else
                        {
                            outString += ",";
                        }
                        outString += "\'" + key + "\'" + "=" + data.KeyValues[key].ToString(CultureInfo.InvariantCulture);
                    }
                    outString += "}";
                }
                builder.Append(iterator.Current.Key.ToString(), outString);
            }
            return builder.ToString();
        }

        public override bool Equals(object obj)
        {
            // A null or an object of another type is never equal.
            MetricValue other = obj as MetricValue;
            if (other == null)
            {
                return false;
            }

            // Checks run cheapest first: id, then time, then entry count, then aggregator values.
            if (other.MetricId != this.MetricId)
            {
                return false;
            }
            if (other.UtcDateTime != this.UtcDateTime)
            {
                return false;
            }
            if (this._data.Count != other.Data.Count)
            {
                return false;
            }
            
            var iterator = this._data.GetEnumerator();
            while (iterator.MoveNext())
            {
                // Every AggregatorType member is compared through the one-argument indexer, so
                // only main values count and keyed values are never compared; an aggregator absent
                // from both sides reads double.MinValue on each and matches.
                AggregatorType[] aggTypes = (AggregatorType[])Enum.GetValues(typeof(AggregatorType));
                foreach (var aggregator in aggTypes)
                {
                    if (this[aggregator] != other[aggregator])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            var result = 0;
            // The hash combines the metric id and time, which Equals compares too.
            result = result.hash(_metricId);
            result = result.hash(_utcDateTime);
            return result;
        }

        #endregion

        /// <summary>
        /// Orders by UtcDateTime alone, against another time series item or a bare DateTime, e.g. a
        /// value at 10:00 against DateTime 10:05 gives a negative result. Any other type throws
        /// InvalidOperationException, and null throws NullReferenceException from the GetType call.
        /// </summary>
        public int CompareTo(object objToCompare)
        {
            DateTime dateTimeToCompare;

            if (objToCompare is ITimeSeriesData)
            {
                dateTimeToCompare = ((ITimeSeriesData)objToCompare).UtcDateTime;
            }
            else if (objToCompare is DateTime)
            {
                dateTimeToCompare = (DateTime)objToCompare;
            }
            else
            {
                throw new InvalidOperationException("Cannot compare a MetricValue with a " + objToCompare.GetType());
            }

            return this.UtcDateTime.CompareTo(dateTimeToCompare);
        }
    }
}
