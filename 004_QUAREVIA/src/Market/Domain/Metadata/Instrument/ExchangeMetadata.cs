/*
 * Describes an exchange by id, abbreviation, name and a supported CSpec types value, and keeps a
 * map of its commodities keyed by CommodityId. Every method that reads or changes the map locks on
 * the map itself through SyncRoot, as do Serialize, Deserialize, Assign and Clone. Serialization
 * writes only the scalar fields, plus an empty string and a zero count. Commodities are never
 * written, and on read any counted sections are skipped. Copies made through Clone or the copy
 * constructor share the original's commodity map and therefore its lock.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class ExchangeMetadata : IExchangeMetadata
    {
        private int _exchangeId;
        private string _abbreviation;
        private string _name;
        private readonly IDictionary<int, ICommodityMetadata> _commodities;
        private SupportedCSpecType _supportedCSpecTypes;

        /// <summary>
        /// The commodity dictionary doubles as the lock object, so every instance that shares the
        /// dictionary also shares the lock.
        /// </summary>
        protected object SyncRoot
        {
            get { return _commodities; }
        }

        public ExchangeMetadata(int exchangeId, string abbreviation, string name, int supportedCSpecTypes)
        {
            _commodities = new Dictionary<int, ICommodityMetadata>();

            _exchangeId = exchangeId;
            _abbreviation = abbreviation;
            _name = name;
            _supportedCSpecTypes = (SupportedCSpecType)supportedCSpecTypes;
        }

        /// <summary>
        /// Reuses the source's dictionary instead of copying it, so commodities added to or removed
        /// from either object appear in both. The id is set before assign so that the id check
        /// passes.
        /// </summary>
        public ExchangeMetadata(ExchangeMetadata obj)
        {
            _commodities = obj._commodities;

            _exchangeId = obj._exchangeId;

            assign(obj);
        }

        /// <summary>
        /// The version is not passed on; deserialize reads one layout for every version.
        /// </summary>
        public ExchangeMetadata(byte version, IBitReader reader)
        {
            _commodities = new Dictionary<int, ICommodityMetadata>();
            deserialize(reader);
        }

        public int ExchangeId
        {
            get { return _exchangeId; }
        }

        public string Abbreviation
        {
            get { return _abbreviation; }
        }

        public string Name
        {
            get { return _name; }
        }

        public SupportedCSpecType SupportedCSpecTypes
        {
            get { return _supportedCSpecTypes; }
        }

        /// <summary>
        /// Returns an array copied under the lock; later Add or Remove calls on the exchange do not
        /// change an array already handed out.
        /// </summary>
        public IList<ICommodityMetadata> Commodities
        {
            get
            {
                lock (SyncRoot)
                {
                    ICommodityMetadata[] commodities = new ICommodityMetadata[_commodities.Count];
                    _commodities.Values.CopyTo(commodities, 0);
                    return commodities;
                }
            }
        }

        /// <returns>
        ///     true if given commodity is added to this exchange or false if this commodity already been added.
        /// </returns>
        public bool AddCommodity(ICommodityMetadata commodity)
        {
            bool added;
            // The ContainsKey check and the Add share one lock, so two threads cannot both add the
            // same id. A duplicate id returns false and keeps the commodity stored first.
            lock (SyncRoot)
            {
                added = !_commodities.ContainsKey(commodity.CommodityId);
                if (added)
                {
                    _commodities.Add(commodity.CommodityId, commodity);
                }
            }
            return added;
        }

        /// <returns>
        ///     true if given commodity is removed from this exchange or false if this commodity was not found.
        /// </returns>
        public bool RemoveCommodity(ICommodityMetadata commodity)
        {
            lock (SyncRoot)
            {
                // Removal is by CommodityId, so any commodity object with the same id removes the
                // stored entry.
                return _commodities.Remove(commodity.CommodityId);
            }
        }

        public IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {

            IBitWriter writer = new BitWriter();
            serialize(writer);
            return writer;

            }
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {

            deserialize(reader);

            }
        }

        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong)_exchangeId);
            writer.WriteString(_abbreviation);
            writer.WriteString(_name);
            // The empty string and zero count fill the two positions that deserialize reads and
            // discards, so the supported types value lands where deserialize expects it.
            writer.WriteString("");
            writer.WriteVarByteULong((ulong)0);
            writer.WriteVarByteULong((ulong)_supportedCSpecTypes);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _exchangeId = (int)reader.ReadVarByteULong();
            _abbreviation = reader.ReadString();
            _name = reader.ReadString();
            reader.ReadString();

            // Each counted section in this count is read and dropped; with the zero count that
            // serialize writes, the loop does nothing.
            int s_count = (int)reader.ReadVarByteULong();
            for (int s = 0; s < s_count; ++s)
            {
                reader.GetCountedReader();
            }

            // A stream that ends after the sections leaves _supportedCSpecTypes untouched. That is
            // zero for an object built from the reader constructor, and the previous value when
            // Deserialize is called on an existing object.
            if (reader.AvailableBits > 0)
            {
                _supportedCSpecTypes = (SupportedCSpecType)reader.ReadVarByteULong();
            }
        }

        public void Assign(object obj)
        {
            lock (SyncRoot)
            {

            assign((ExchangeMetadata)obj);

            }
        }

        /// <summary>
        /// Rejects a source with another ExchangeId through VerifyArgument; otherwise copies the
        /// scalar fields and leaves the commodity map alone.
        /// </summary>
        private void assign(ExchangeMetadata obj)
        {
            QUAREVIAUtils.VerifyArgument(_exchangeId == obj._exchangeId, "Assigned exchange has different ExchangeId ({0}) than assignable ({1}).", obj._exchangeId, _exchangeId);

            _abbreviation = obj._abbreviation;
            _name = obj._name;
            _supportedCSpecTypes = obj._supportedCSpecTypes;
        }

        public object Clone()
        {
            lock (SyncRoot)
            {

            return new ExchangeMetadata(this);

            }
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(ExchangeMetadata))
                .Append("ExchangeId", _exchangeId)
                .Append("Abbreviation", _abbreviation)
                .Append("Name", _name)
                .Append("SupportedCSpecTypes", _supportedCSpecTypes)
                .ToString();
        }

        /// <summary>
        /// Compares only the scalar fields; commodity maps are not part of equality, so exchanges
        /// with different commodities can be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExchangeMetadata other = obj as ExchangeMetadata;
            if (other == null)
                return false;

            if (_exchangeId != other._exchangeId)
                return false;
            if (_abbreviation != other._abbreviation)
                return false;
            if (_name != other._name)
                return false;
            if (_supportedCSpecTypes != other._supportedCSpecTypes)
                return false;

            return true;
        }
    }
}
