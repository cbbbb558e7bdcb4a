/*
 * Carries a client's ROM number and session Guid for a logout, written by Serialize and read by
 * the reader constructor or Deserialize in the same order, with the same layout for every version
 * byte.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Ends a client's login session on a server: the client's ROM number and the session
    /// it logged in with.
    /// </summary>
    public class LogoutMessage : ISerializable
    {
        private int _clientRomNumber;
        private Guid _sessionInfo;

        public LogoutMessage(int clientRomNumber, Guid sessionInfo)
        {
            _clientRomNumber = clientRomNumber;
            _sessionInfo = sessionInfo;
        }

        public LogoutMessage(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public int ClientRomNumber
        {
            get { return _clientRomNumber; }
        }

        public Guid SessionInfo
        {
            get { return _sessionInfo; }
        }

        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            // The number goes out as a sign bit and a var-byte magnitude, then the Guid's 16 bytes
            // follow on a byte boundary.
            writer.WriteVarByteLong(_clientRomNumber);
            writer.WriteByteArray(_sessionInfo.ToByteArray());
            return writer;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            // The cast to int keeps the low 32 bits of the value read.
            _clientRomNumber = (int)reader.ReadVarByteLong();
            // Reads exactly the 16 bytes Guid.ToByteArray produces; with BitReader, fewer bytes
            // left throws ArgumentOutOfRangeException.
            _sessionInfo = new Guid(reader.ReadByteArray(16));
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(LogoutMessage))
                .Append("ClientRomNumber", _clientRomNumber)
                .Append("SessionInfo", _sessionInfo)
                .ToString();
        }
    }
}
