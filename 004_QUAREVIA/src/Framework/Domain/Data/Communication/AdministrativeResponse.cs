/*
 * Reply to an administrative request, pairing the responding system id with a result code; it
 * serializes to a 32-bit system id followed by the code as one byte and reads back in the same
 * order.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public class AdministrativeResponse : ISerializable
    {
        private int _systemId;
        private AdministrativeResponseCode _errorCode;

        #region properties

        public int SystemId
        {
            get { return _systemId; }
        }
        public AdministrativeResponseCode ErrorCode
        {
            get { return _errorCode; }
        }
        #endregion //Properties

        #region constructors

        public AdministrativeResponse(int systemId, AdministrativeResponseCode errorCode)
        {
            _systemId = systemId;
            _errorCode = errorCode;
        }

        /// <summary>
        /// Reads both fields straight from the reader; version is passed along but does not change
        /// the layout.
        /// </summary>
        public AdministrativeResponse(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        #endregion //Constructors


        #region ISerialize methods

        /// <summary>
        /// Writes inline rather than through a helper, so any change here must be mirrored in
        /// deserialize.
        /// </summary>
        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteULong((ulong)_systemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            writer.WriteByte((byte)_errorCode);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }
        #endregion //ISerialize methods

        #region overridden methods

        /// <summary>
        /// Compares system id and error code; null or a different type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(object.ReferenceEquals(this, obj))
                return true;

            var other = obj as AdministrativeResponse;

            return other != null && other.SystemId == SystemId && other.ErrorCode == ErrorCode;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(AdministrativeResponse))
                .Append("SystemID", _systemId)
                .Append("Timestamp", _errorCode.ToString())
                .ToString();
        }
        #endregion

        /// <summary>
        /// Both the reader constructor and Deserialize route through this method, so it alone
        /// defines the read order.
        /// </summary>
        public void deserialize(byte version, IBitReader reader)
        {
            _systemId = (int)reader.ReadULong(CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            _errorCode = (AdministrativeResponseCode)reader.ReadByte();
        }
    }
}
