/*
 * Carries an administrative command from a system together with a timestamp, and writes it as a
 * bit stream: a 32-bit system id, a 64-bit timestamp, then the command as a single byte. Reading
 * consumes the fields in the same order, and the version argument does not change the layout.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public class AdministrativeRequest : ISerializable
    {
        private int _systemId;
        private ulong _timestamp;
        private AdministrativeCommand _command;

        public AdministrativeRequest(int systemId, AdministrativeCommand command, ulong timestamp)
        {
            _systemId = systemId;
            _command = command;
            _timestamp = timestamp;
        }

        /// <summary>
        /// Calls the private deserialize rather than the virtual Deserialize, so a derived override
        /// does not run on a partly constructed object.
        /// </summary>
        public AdministrativeRequest(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        public int SystemId
        {
            get { return _systemId; }
        }

        public ulong Timestamp
        {
            get { return _timestamp; }
        }

        public AdministrativeCommand Command
        {
            get { return _command; }
        }

        #region overridden methods

        /// <summary>
        /// Equal when system id, command and timestamp all match, even for distinct instances; null
        /// or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(object.ReferenceEquals(this, obj))
                return true;

            var other = obj as AdministrativeRequest;

            return
                other != null && other.SystemId == SystemId && other.Command == Command && other.Timestamp == Timestamp;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(AdministrativeRequest))
                .Append("SystemID", _systemId)
                .Append("Timestamp", _timestamp)
                .Append("Command", Command.ToString())
                .ToString();
        }
        #endregion
        #region ISerialize methods
        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(version, writer);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        #region private methods
        /// <summary>
        /// Field order and widths here must stay in step with deserialize, since the stream carries
        /// no field tags.
        /// </summary>
        private void serialize(byte version, IBitWriter writer)
        {
            writer.WriteULong((ulong)_systemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            writer.WriteULong(Timestamp, CommunicationWidths.TIMESTAMP);
            writer.WriteByte((byte)Command);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            // The 32 bits read back are cast to int to restore the system id.
            _systemId = (int)reader.ReadULong(CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            _timestamp = reader.ReadULong(CommunicationWidths.TIMESTAMP);
            _command = (AdministrativeCommand)reader.ReadByte();
        }
        #endregion private methods
        #endregion ISerialize methods
    }
}
