/*
 * Holds a symbol prefix for one dialect code. It is serialized as the code byte followed by the
 * prefix as a counted UTF-8 string. Reading takes the same order, and the version byte does not
 * change it.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>
    /// A symbol prefix of a commodity in one symbol dialect.
    /// </summary>
    public class PrefixMetadata : ISerializable
    {
        private byte _dialectCode;
        private string _prefix;

        public PrefixMetadata(byte dialectCode, string prefix)
        {
            _dialectCode = dialectCode;
            _prefix = prefix;
        }

        public PrefixMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public byte DialectCode
        {
            get { return _dialectCode; }
        }

        public string Prefix
        {
            get { return _prefix; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteByte(_dialectCode);
            // A null prefix goes out as an empty string and reads back as empty, not null.
            writer.WriteString(_prefix ?? string.Empty);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            _dialectCode = reader.ReadByte();
            // Read in the order written: code, then prefix.
            _prefix = reader.ReadString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as PrefixMetadata;
            // Equal instances have the same code and prefix, which is all GetHashCode combines.
            return other != null && _dialectCode == other._dialectCode && _prefix == other._prefix;
        }

        public override int GetHashCode()
        {
            return HashCodeUtility.SEED.hash(_dialectCode).hash(_prefix);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(PrefixMetadata))
                .Append("DialectCode", _dialectCode)
                .Append("Prefix", _prefix)
                .ToString();
        }
    }
}
