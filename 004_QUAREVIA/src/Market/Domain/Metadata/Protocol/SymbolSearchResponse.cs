/*
 * Encodes the outcome of a symbol search as a status byte, a symbol count, then that many strings,
 * and reads them back in the same order. The version is accepted but used neither when reading nor
 * when writing, so every version shares this layout.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// The symbols a <see cref="SymbolSearchRequest"/> found, and how the search went.
    /// </summary>
    public class SymbolSearchResponse : ISerializable
    {
        private SymbolSearchStatus _status;
        private IList<string> _symbols;

        public SymbolSearchResponse(SymbolSearchStatus status, IList<string> symbols)
        {
            _status = status;
            _symbols = symbols;
        }

        public SymbolSearchResponse(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public SymbolSearchStatus Status
        {
            get { return _status; }
        }

        public IList<string> Symbols
        {
            get { return _symbols; }
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            // The status goes out as a single byte, so an enum value only survives a round trip if
            // it fits in 0 to 255.
            writer.WriteByte((byte)_status);
            // Needs a non-null symbol list; an empty one is sent as a zero count with no strings.
            writer.WriteVarByteULong((ulong)_symbols.Count);
            foreach (string symbol in _symbols)
            {
                writer.WriteString(symbol);
            }
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            _status = (SymbolSearchStatus)reader.ReadByte();
            int count = (int)reader.ReadVarByteULong();
            // Always builds a new list, so a decoded response holds an empty list rather than null
            // when nothing was found.
            _symbols = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                _symbols.Add(reader.ReadString());
            }
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(SymbolSearchResponse)).Append("Status", _status).Append("Symbols", _symbols).ToString();
        }
    }
}
