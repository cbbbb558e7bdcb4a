/*
 * Holds an instrument's display name and description for one dialect code and moves them to and
 * from the bit stream. The code goes out as one byte, then the two texts as counted UTF-8 strings.
 * Reading takes the same order, and the version byte does not change the layout. Equality compares
 * all three fields.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>
    /// An instrument's name and description in one symbol dialect.
    /// </summary>
    public class DialectMetadata : ISerializable
    {
        private byte _dialectCode;
        private string _displayName;
        private string _instrumentDescription;

        public DialectMetadata(byte dialectCode, string displayName, string instrumentDescription)
        {
            _dialectCode = dialectCode;
            _displayName = displayName;
            _instrumentDescription = instrumentDescription;
        }

        public DialectMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public byte DialectCode
        {
            get { return _dialectCode; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string InstrumentDescription
        {
            get { return _instrumentDescription; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteByte(_dialectCode);
            // Null texts go out as empty strings, so they read back as empty strings, not null.
            writer.WriteString(_displayName ?? string.Empty);
            writer.WriteString(_instrumentDescription ?? string.Empty);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            // Read in the order written: code, name, description.
            _dialectCode = reader.ReadByte();
            _displayName = reader.ReadString();
            _instrumentDescription = reader.ReadString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as DialectMetadata;
            // Strings compare by value, so two instances read from the same bytes are equal.
            return other != null && _dialectCode == other._dialectCode && _displayName == other._displayName
                   && _instrumentDescription == other._instrumentDescription;
        }

        public override int GetHashCode()
        {
            // Hashes only code and name; equal instances always share these, so the hash stays
            // consistent with Equals.
            return HashCodeUtility.SEED.hash(_dialectCode).hash(_displayName);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(DialectMetadata))
                .Append("DialectCode", _dialectCode)
                .Append("DisplayName", _displayName)
                .Append("InstrumentDescription", _instrumentDescription)
                .ToString();
        }
    }
}
