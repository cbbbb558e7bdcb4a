/*
 * Encodes a symbol search as the search text, then the category id, then a count followed by that
 * many filter ids, with every number as a variable-length unsigned value. Both the reading
 * constructor and Deserialize call one private method that ignores the version, so every version
 * uses this layout.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Searches symbols by text within a category of the search conditions, narrowed by
    /// their filters.
    /// </summary>
    public class SymbolSearchRequest : ISerializable
    {
        private string _searchText;
        private int _categoryId;
        private IList<int> _filterIds;

        public SymbolSearchRequest(string searchText, int categoryId, IList<int> filterIds)
        {
            _searchText = searchText;
            _categoryId = categoryId;
            _filterIds = filterIds;
        }

        public SymbolSearchRequest(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public string SearchText
        {
            get { return _searchText; }
        }

        public int CategoryId
        {
            get { return _categoryId; }
        }

        public IList<int> FilterIds
        {
            get { return _filterIds; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteString(_searchText);
            writer.WriteVarByteULong((ulong)_categoryId);
            // Needs a non-null filter list; an empty one writes just a zero count and no ids.
            writer.WriteVarByteULong((ulong)_filterIds.Count);
            foreach (int filterId in _filterIds)
            {
                writer.WriteVarByteULong((ulong)filterId);
            }
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            // Fields are read in exactly the order Serialize writes them, so changing one side
            // alone breaks the format.
            _searchText = reader.ReadString();
            _categoryId = (int)reader.ReadVarByteULong();
            // Numbers are read as unsigned and cast back to int; the list is sized from the count,
            // so a request with no filters decodes to an empty list, never null.
            int count = (int)reader.ReadVarByteULong();
            _filterIds = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                _filterIds.Add((int)reader.ReadVarByteULong());
            }
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(SymbolSearchRequest))
                .Append("SearchText", _searchText)
                .Append("CategoryId", _categoryId)
                .Append("FilterIds", _filterIds)
                .ToString();
        }
    }
}
