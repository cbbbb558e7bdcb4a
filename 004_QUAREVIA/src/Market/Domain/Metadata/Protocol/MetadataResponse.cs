/*
 * Carries the answer to a metadata request over the bit protocol as a presence flag, followed by
 * the container's own serialized bytes only when a container is present. Reading mirrors this: the
 * container is built from a counted sub-reader, and an absent container round-trips as null.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// The metadata a <see cref="MetadataRequest"/> asked for; none when it was not found.
    /// </summary>
    public class MetadataResponse : ISerializable
    {
        private MetadataContainer _metadata;

        public MetadataResponse(MetadataContainer metadata)
        {
            _metadata = metadata;
        }

        public MetadataResponse(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        public MetadataContainer Metadata
        {
            get { return _metadata; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteBool(_metadata != null);
            if (_metadata != null)
            {
                // Embeds the container's own bytes with a count, and deserialize reads them back
                // through GetCountedReader with the same version.
                writer.WriteCountedByteArray(_metadata.Serialize(version).Bytes);
            }
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            _metadata = reader.ReadBool() ? new MetadataContainer(version, reader.GetCountedReader()) : null;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(MetadataResponse)).Append("Metadata", _metadata).ToString();
        }
    }
}
