/*
 * Holds a currency's numeric id and name and moves them through a bit stream. Serialize creates a
 * BitWriter and writes the id, the name and a trailing zero varint. The reader-based constructor
 * and Deserialize read those same three values back. The copy constructor, Assign and Clone keep
 * the id fixed and replace only the name, and Assign rejects a source whose id differs.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class CurrencyMetadata : ICurrencyMetadata
    {
        private int _currencyId;
        private string _currencyName;

        public CurrencyMetadata(int currencyId, string currencyName)
        {
            _currencyId = currencyId;
            _currencyName = currencyName;
        }

        /// <summary>
        /// Sets the id before calling assign, so assign's id check compares equal values and
        /// passes; only the name is copied after that.
        /// </summary>
        public CurrencyMetadata(CurrencyMetadata obj)
        {
            _currencyId = obj._currencyId;
            assign(obj);
        }

        public CurrencyMetadata(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        public int CurrencyId
        {
            get { return _currencyId; }
        }

        public string CurrencyName
        {
            get { return _currencyName; }
        }

        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(version, writer);
            return writer;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        private void serialize(byte version, IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong)CurrencyId);
            writer.WriteString(CurrencyName);

            // The trailing zero varint keeps the layout in step with deserialize, which reads and
            // discards one varint after the name.
            writer.WriteVarByteULong(0);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _currencyId = (int)reader.ReadVarByteULong();
            _currencyName = reader.ReadString();

            // Read only to move past the trailing value; its content is ignored.
            reader.ReadVarByteULong();
        }

        public void Assign(object obj)
        {
            // The cast throws InvalidCastException when obj is another type; a null obj passes the
            // cast and then fails when assign reads its id.
            assign((CurrencyMetadata)obj);
        }

        private void assign(CurrencyMetadata obj)
        {
            QUAREVIAUtils.VerifyArgument(_currencyId == obj._currencyId, "Assigned currency has different CurrencyId ({0}) than assignable ({1}).", obj._currencyId, _currencyId);

            _currencyName = obj._currencyName;
        }

        public virtual object Clone()
        {
            return new CurrencyMetadata(this);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(CurrencyMetadata))
                .Append("CurrencyId", _currencyId)
                .Append("CurrencyName", _currencyName)
                .ToString();
        }

        /// <summary>
        /// Equal only when both the id and the name match; null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            CurrencyMetadata other = obj as CurrencyMetadata;
            if (other == null)
                return false;

            if (_currencyId != other._currencyId)
                return false;
            if (_currencyName != other._currencyName)
                return false;

            return true;
        }
    }
}
