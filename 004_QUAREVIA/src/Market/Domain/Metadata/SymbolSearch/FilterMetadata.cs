/*
 * Holds a symbol-search filter's id, name and description, and writes or reads them in that order:
 * the id as a varint, then two strings. The version argument of the reader constructor, Serialize
 * and Deserialize is accepted but does not change the layout. Serialize and Deserialize are
 * virtual, so a subclass can extend the stream.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.SymbolSearch
{
    public class FilterMetadata : ISerializable
    {
        private int _filterId;
        private string _name;
        private string _description;

        public FilterMetadata(int filterId, string name, string description)
        {
            _filterId = filterId;
            _name = name;
            _description = description;
        }

        public FilterMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public int FilterId
        {
            get { return _filterId; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(writer);
            return writer;
        }

        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong)_filterId);
            writer.WriteString(_name);
            writer.WriteString(_description);
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        /// <summary>
        /// Reads the fields in the order serialize writes them; reordering one side only would
        /// misread every later field.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _filterId = (int)reader.ReadVarByteULong();
            _name = reader.ReadString();
            _description = reader.ReadString();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(FilterMetadata))
                .Append("FilterId", _filterId)
                .Append("Name", _name)
                .Append("Description", _description)
                .ToString();
        }

        /// <summary>
        /// A same-reference check returns true early. Otherwise all three fields must match, with
        /// strings compared by value, and null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            FilterMetadata other = obj as FilterMetadata;
            if (other == null)
                return false;

            if (_filterId != other._filterId)
                return false;
            if (_name != other._name)
                return false;
            if (_description != other._description)
                return false;

            return true;
        }
    }
}
