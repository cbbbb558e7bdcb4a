/*
 * Carries the metadata server's login result as a single error level, written and read as a signed
 * var-byte number so negative levels round-trip.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// The metadata server's answer to a login; an error level of 0 means success.
    /// </summary>
    public class LoginResponse : ISerializable
    {
        private int _errorLevel;

        public LoginResponse(int errorLevel)
        {
            _errorLevel = errorLevel;
        }

        public LoginResponse(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public int ErrorLevel
        {
            get { return _errorLevel; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            // The only field: one sign bit, then the magnitude.
            writer.WriteVarByteLong(_errorLevel);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            // The cast to int keeps the low 32 bits of the value read.
            _errorLevel = (int)reader.ReadVarByteLong();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(LoginResponse)).Append("ErrorLevel", _errorLevel).ToString();
        }
    }
}
