/*
 * Carries a client's login to the metadata server: dialect code, trader id and client version.
 * Serialize and deserialize use the same field order. The version numbers travel as unsigned
 * var-byte numbers and the trader id as a signed one.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Logs a trader on to the metadata server: the symbol dialect the client uses, the
    /// trader's gateway id and the client's version.
    /// </summary>
    public class LoginRequest : ISerializable
    {
        private byte _dialectCode;
        private int _traderId;
        private int _majorVersion;
        private int _minorVersion;

        public LoginRequest(byte dialectCode, int traderId, int majorVersion, int minorVersion)
        {
            _dialectCode = dialectCode;
            _traderId = traderId;
            _majorVersion = majorVersion;
            _minorVersion = minorVersion;
        }

        public LoginRequest(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public byte DialectCode
        {
            get { return _dialectCode; }
        }

        public int TraderId
        {
            get { return _traderId; }
        }

        public int MajorVersion
        {
            get { return _majorVersion; }
        }

        public int MinorVersion
        {
            get { return _minorVersion; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            // Layout: code byte, trader id as sign bit plus var-byte magnitude, then major and
            // minor versions as unsigned var-byte numbers.
            writer.WriteByte(_dialectCode);
            writer.WriteVarByteLong(_traderId);
            // The cast to ulong keeps the int's bits; reading casts back to int.
            writer.WriteVarByteULong((ulong)_majorVersion);
            writer.WriteVarByteULong((ulong)_minorVersion);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            _dialectCode = reader.ReadByte();
            // Read in the written order; each value is cast back to int.
            _traderId = (int)reader.ReadVarByteLong();
            _majorVersion = (int)reader.ReadVarByteULong();
            _minorVersion = (int)reader.ReadVarByteULong();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(LoginRequest))
                .Append("DialectCode", _dialectCode)
                .Append("TraderId", _traderId)
                .Append("Version", _majorVersion + "." + _minorVersion)
                .ToString();
        }
    }
}
