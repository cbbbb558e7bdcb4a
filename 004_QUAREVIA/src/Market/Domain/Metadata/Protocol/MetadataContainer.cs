/*
 * Holds six dictionaries of market metadata keyed by integer id (exchanges, currencies,
 * commodities, instruments, option series and instrument sessions) and writes or reads them as one
 * serialized block. Serialization walks the dictionaries in a fixed order. Each dictionary goes
 * out as a count followed by its entries, and each entry is wrapped through SerializationFactory
 * in a length-prefixed byte array. Deserialization reads the same order back, clears each
 * dictionary and re-keys every entry by an id taken from the entry itself. The dictionaries are
 * exposed directly through properties, so callers fill them before Serialize and read them after
 * deserializing.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public sealed class MetadataContainer : ISerializable
    {
        #region Private fields and methods

        /// <summary>
        /// Extracts the dictionary key from a deserialized entry; readMessages needs it because the
        /// stream carries only the entries, not their keys.
        /// </summary>
        private delegate int GetMessageIdDelegate<T>(T message);

        /// <summary>
        /// The six dictionaries are created once in the parameterless constructor and never
        /// replaced; deserialization clears and refills them in place, so references handed out
        /// through the properties stay valid.
        /// </summary>
        private readonly IDictionary<int, IExchangeMetadata> _exchanges;
        private readonly IDictionary<int, ICurrencyMetadata> _currencies;
        private readonly IDictionary<int, ICommodityMetadata> _commodities;
        private readonly IDictionary<int, IInstrumentMetadata> _instruments;
        private readonly IDictionary<int, IOptionSeriesMetadata> _optionSeries;
        private readonly IDictionary<int, IInstrumentSessionMetadata> _sessions;

        #endregion

        #region Constructor and destructor

        public MetadataContainer()
        {
            _exchanges = new Dictionary<int, IExchangeMetadata>();
            _currencies = new Dictionary<int, ICurrencyMetadata>();
            _commodities = new Dictionary<int, ICommodityMetadata>();

            _instruments = new Dictionary<int, IInstrumentMetadata>();
            _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();

            _sessions = new Dictionary<int, IInstrumentSessionMetadata>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the dictionaries exist before
        /// deserialize fills them.
        /// </summary>
        public MetadataContainer(byte version, IBitReader reader)
            : this()
        {
            deserialize(version, reader);
        }

        #endregion

        #region Properties

        public IDictionary<int, IExchangeMetadata> Exchanges
        {
            get { return _exchanges; }
        }

        public IDictionary<int, ICurrencyMetadata> Currencies
        {
            get { return _currencies; }
        }

        public IDictionary<int, ICommodityMetadata> Commodities
        {
            get { return _commodities; }
        }

        public IDictionary<int, IInstrumentMetadata> Instruments
        {
            get { return _instruments; }
        }

        public IDictionary<int, IOptionSeriesMetadata> OptionSeries
        {
            get { return _optionSeries; }
        }

        public IDictionary<int, IInstrumentSessionMetadata> Sessions
        {
            get { return _sessions; }
        }

        /// <summary>
        /// Sum of the entries across all six dictionaries; for example, 2 exchanges, 3 currencies
        /// and 10 instruments with the rest empty give 15.
        /// </summary>
        public int EntitiesCount
        {
            get { return _exchanges.Count + _currencies.Count + _commodities.Count + _instruments.Count + _optionSeries.Count + _sessions.Count; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns a fresh writer holding the whole container; the version is passed down to every
        /// entry's serialization.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(version, writer);
            return writer;
        }

        /// <summary>
        /// Replaces the current contents with what the reader holds, since each dictionary is
        /// cleared before its entries are read.
        /// </summary>
        public void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        /// <summary>
        /// Serializes one entry through SerializationFactory and writes the resulting bytes with a
        /// length prefix, which lets the reading side cut out exactly that entry with
        /// GetCountedReader.
        /// </summary>
        private static void writeMessage<T>(byte version, IBitWriter writer, T message) where T : ISerializable
        {
            IBitWriter messageWriter = SerializationFactory.SerializeObject(
                version, SerializationFactory.NewSerializationObject(message));
            writer.WriteCountedByteArray(messageWriter.Bytes);
        }
               
        /// <summary>
        /// Reads one length-prefixed entry and casts the deserialized object to T; the counted
        /// reader keeps an entry's size from shifting the entries that follow it.
        /// </summary>
        private static T readMessage<T>(IBitReader reader)
        {
            IBitReader messageReader = reader.GetCountedReader();
            return (T) SerializationFactory.DeserializeObject(messageReader).SerializationData;
        }

        /// <summary>
        /// Writes the collection size as a variable-length unsigned number, then each entry; an
        /// empty collection produces just the count 0.
        /// </summary>
        private static void writeMessages<T>(byte version, IBitWriter writer, ICollection<T> messages) where T : ISerializable
        {
            writer.WriteVarByteULong((ulong) messages.Count);
            foreach (T message in messages)
            {
                writeMessage(version, writer, message);
            }
        }
         
        /// <summary>
        /// Clears the target dictionary, then reads the count and that many entries, keying each by
        /// getMessageId. Dictionary.Add throws if two entries yield the same key, so a stream with
        /// duplicate ids stops mid-read and leaves the dictionary partly filled.
        /// </summary>
        private static void readMessages<T>(IBitReader reader, IDictionary<int, T> messages, GetMessageIdDelegate<T> getMessageId)
        {
            messages.Clear();
            // The count is cast to int without a range check.
            int items = (int) reader.ReadVarByteULong();
            for (int i = 0; i < items; i++)
            {
                T message = readMessage<T>(reader);
                int messageId = getMessageId(message);
                messages.Add(messageId, message);
            }
        }

        /// <summary>
        /// The order of these calls defines the wire layout and must match deserialize step for
        /// step.
        /// </summary>
        private void serialize(byte version, IBitWriter writer)
        {
            writeMessages(version, writer, _exchanges.Values);
            writeMessages(version, writer, _currencies.Values);
            writeMessages(version, writer, _commodities.Values);
            writeMessages(version, writer, _instruments.Values);
            writeMessages(version, writer, _optionSeries.Values);
            // Writes a count of zero after the option series and again after the sessions;
            // deserialize reads each of these slots and discards the value.
            writer.WriteVarByteULong(0);
            writeMessages(version, writer, _sessions.Values);
            writer.WriteVarByteULong(0);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            readMessages(reader, _exchanges, (exchange => exchange.ExchangeId));
            readMessages(reader, _currencies, (currency => currency.CurrencyId));
            readMessages(reader, _commodities, (commodity => commodity.CommodityId));
            readMessages(reader, _instruments, (instrument => instrument.InstrumentId));
            readMessages(reader, _optionSeries, (optionSeries => optionSeries.OptionSeriesId));
            // Skips the zero count that serialize writes after the option series.
            reader.ReadVarByteULong();
            // Sessions are keyed by each session's CommodityId.
            readMessages(reader, _sessions, (session => session.CommodityId));
            reader.ReadVarByteULong();
        }
        #endregion

        #region Object overrides

        public override string ToString()
        {
            return new ToStringUtility(typeof(MetadataContainer))
                .Append("Exchanges", _exchanges.Values)
                .Append("Currencies", _currencies.Values)
                .Append("Commodities", _commodities.Values)
                .Append("Instruments", _instruments.Values)
                .Append("OptionSeries", _optionSeries.Values)
                .Append("Sessions", _sessions.Values)
                .ToString();
        }

        /// <summary>
        /// Two containers are equal when all six dictionaries match pairwise through
        /// ArrayUtil.DictionariesEquals; the checks stop at the first mismatch.
        /// </summary>
        public override bool Equals(object obj)
        {
            MetadataContainer other = obj as MetadataContainer;
            if (other == null)
            {
                return false;
            }

            if (!ArrayUtil.DictionariesEquals(_exchanges, other._exchanges))
            {
                return false;
            }

            if (!ArrayUtil.DictionariesEquals(_currencies, other._currencies))
            {
                return false;
            }

            if (!ArrayUtil.DictionariesEquals(_commodities, other._commodities))
            {
                return false;
            }

            if (!ArrayUtil.DictionariesEquals(_instruments, other._instruments))
            {
                return false;
            }

            if (!ArrayUtil.DictionariesEquals(_optionSeries, other._optionSeries))
            {
                return false;
            }

            if (!ArrayUtil.DictionariesEquals(_sessions, other._sessions))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
