/*
 * Asks for the metadata of one item, identified by a type and an id. The type travels as a single
 * byte and the id as an unsigned var-byte number, in that order both ways.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Asks the metadata server for the metadata of one instrument, commodity or exchange.
    /// </summary>
    public class MetadataRequest : ISerializable
    {
        private MetadataType _metadataType;
        private int _id;

        public MetadataRequest(MetadataType metadataType, int id)
        {
            _metadataType = metadataType;
            _id = id;
        }

        public MetadataRequest(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public MetadataType MetadataType
        {
            get { return _metadataType; }
        }

        public int Id
        {
            get { return _id; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            // The cast keeps only the low 8 bits of the enum's value, so MetadataType values must
            // fit 0–255 to survive the round trip.
            writer.WriteByte((byte)_metadataType);
            writer.WriteVarByteULong((ulong)_id);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            // Any byte is cast to MetadataType, including values the enum does not define.
            _metadataType = (MetadataType)reader.ReadByte();
            // The id is read unsigned and cast back to int.
            _id = (int)reader.ReadVarByteULong();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(MetadataRequest)).Append("MetadataType", _metadataType).Append("Id", _id).ToString();
        }
    }
}
