/*
 * Wraps a single metadata object of type Metadata so it can travel as a message of its own.
 * Serialize writes the object through SerializationFactory as one length-prefixed byte array, and
 * Deserialize reads that array back and casts the result to Metadata.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class MetadataUpdate<Metadata> : ISerializable  where Metadata : ISerializable
    {
        #region Private fields
        private Metadata _newMetadata;
        #endregion

        #region Constructors

        public MetadataUpdate(Metadata newMetadata)
        {
            _newMetadata = newMetadata;
        }

        public MetadataUpdate(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }
        #endregion

        #region Properties

        public Metadata NewMetadata
        {
            get { return _newMetadata; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The version argument is not used here; the counted reader limits SerializationFactory to
        /// the bytes of the wrapped object.
        /// </summary>
        public void Deserialize(byte version, IBitReader reader)
        {
            _newMetadata = (Metadata)SerializationFactory.DeserializeObject(reader.GetCountedReader()).SerializationData;
        }

        /// <summary>
        /// Produces the same layout as one entry in MetadataContainer: a length prefix followed by
        /// the factory-serialized object.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            IBitWriter objWriter = SerializationFactory.SerializeObject(
                version, SerializationFactory.NewSerializationObject(_newMetadata));
            writer.WriteCountedByteArray(objWriter.Bytes);

            return writer;
        }
        #endregion

        #region Object overrides

        /// <summary>
        /// Equality delegates to the wrapped object's Equals, so two updates match exactly when
        /// their payloads do.
        /// </summary>
        public override bool Equals(object obj)
        {
            MetadataUpdate<Metadata> other = obj as MetadataUpdate<Metadata>;
            if (other == null)
            {
                return false;
            }

            return _newMetadata.Equals(other._newMetadata);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(MetadataUpdate<Metadata>))
                .Append("Metadata", _newMetadata)
                .ToString();
        }
        #endregion
    }
}
