using System;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.Communication 
{
    /// <summary>
    /// This message is sent out by the first QUAREVIATrader when a second QUAREVIATrader sends a LogonRequest with 
    /// the replace flag set.  The receivers of this message should return any resources associated with 
    /// the specified login session key and if in the login phase drop the LogonRequest. 
    /// </summary>
    public class DetachLoginSessionMessage : ISerializable
    {
        /// <summary>
        /// Curent class instance if it is possibe to serialize, null otherwise.
        /// </summary>
        private ISerializable _me;

        /// <summary>
        /// System Key of the replaced QUAREVIATrader.
        /// </summary>
        private uint _replacedRtsSystemKey;

        /// <summary>
        /// ClientLoginSessionKey which is replaced.
        /// </summary>
        private int _clientLoginSessionKey;

        #region construtors
        private DetachLoginSessionMessage() 
		{
            // Explicit interface methods can only be reached through the interface type, so the
            // constructor keeps a self reference typed as ISerializable.
            _me = this;
		}

        public DetachLoginSessionMessage(uint replacedRtsSystemKey, int clienLoginSessionKey)
            : this()
        {
            _replacedRtsSystemKey = replacedRtsSystemKey;
            _clientLoginSessionKey = clienLoginSessionKey;
        }

        public DetachLoginSessionMessage(byte version, IBitReader reader)
            : this()
        {
            // The reading constructor reaches the explicit Deserialize through _me.
            _me.Deserialize(version, reader);
        }
        #endregion  // constructors

        #region properties
        /// <summary>
        ///  System Key of the replaced QUAREVIATrader.
        /// </summary>
        public uint ReplacedRtsSystemKey
        {
            get { return _replacedRtsSystemKey; }
        }

        /// <summary>
        /// ClientLoginSessionKey which is replaced. 
        /// </summary>
        public int ClientLoginSessionKey
        {
            get { return _clientLoginSessionKey; }
        }
        #endregion //Properties

        #region ToString
        public override string ToString()
        {
            return String.Format("DetachLoginSessionMessage: ReplacedRtsSystemKey={0}, ClientLoginSessionKey={1}",
                _replacedRtsSystemKey, _clientLoginSessionKey);
        }
        #endregion // ToString

        #region ISerializable implementation

        IBitWriter ISerializable.Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(version, writer);
            return writer;
        }

        private void serialize(byte version, IBitWriter writer)
        {
            // Variable-length encoding, so small keys take fewer bytes. Deserialize must read in
            // the same order: system key, then session key.
            writer.WriteVarByteULong(_replacedRtsSystemKey);
            writer.WriteVarByteLong(_clientLoginSessionKey);
        }

        void ISerializable.Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            _replacedRtsSystemKey = (uint)reader.ReadVarByteULong();
            // The session key is sign-extended to long on write and narrowed back to int here, so
            // negative keys round-trip.
            _clientLoginSessionKey = (int)reader.ReadVarByteLong();
        }
        #endregion // ISerializable implementation
    }
}
