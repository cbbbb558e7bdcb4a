/*
 * Adds an exchange id and a display type to the category metadata used in symbol search. The
 * serialized form nests the base category bytes as a counted block, followed by the exchange id as
 * a varint and the display type as one byte. The reader constructor and Deserialize hand the
 * counted block to the base and read the two fields from the bytes that follow. Assign, ToString
 * and Equals each run the base version first and then handle these two fields.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.SymbolSearch
{
    public class ExchangeCategoryMetadata : CategoryMetadata
    {
        private int _exchangeId;
        private ExchangeDisplayType _exchangeDisplayType;

        public ExchangeCategoryMetadata(int categoryId, string name, string description, bool isSearchable, int? parentCategoryId, int exchangeId, ExchangeDisplayType exchangeDisplayType)
            : base(categoryId, name, description, isSearchable, parentCategoryId)
        {
            _exchangeId = exchangeId;
            _exchangeDisplayType = exchangeDisplayType;
        }

        /// <summary>
        /// GetCountedReader is evaluated in the base call before this body runs, so deserialize
        /// continues from the bytes after the base block.
        /// </summary>
        public ExchangeCategoryMetadata(byte version, IBitReader reader)
            : base(version, reader.GetCountedReader())
        {
            deserialize(reader);
        }

        public int ExchangeId
        {
            get { return _exchangeId; }
        }

        public ExchangeDisplayType ExchangeDisplayType
        {
            get { return _exchangeDisplayType; }
        }

        public override IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteCountedByteArray(base.Serialize(version).Bytes);
            serialize(writer);
            return writer;
        }

        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong)_exchangeId);
            // The cast keeps a single byte, so only display type values from 0 to 255 round-trip.
            writer.WriteByte((byte)_exchangeDisplayType);
        }

        public override void Deserialize(byte version, IBitReader reader)
        {
            base.Deserialize(version, reader.GetCountedReader());
            deserialize(reader);
        }

        /// <summary>
        /// Reads the id and then the display byte, in the same order serialize writes them.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _exchangeId = (int)reader.ReadVarByteULong();
            _exchangeDisplayType = (ExchangeDisplayType)reader.ReadByte();
        }

        public override void Assign(object obj)
        {
            base.Assign(obj);
            assign((ExchangeCategoryMetadata)obj);
        }

        /// <summary>
        /// Copies both fields without an id check, so Assign can move a category onto another
        /// exchange.
        /// </summary>
        private void assign(ExchangeCategoryMetadata obj)
        {
            _exchangeId = obj._exchangeId;
            _exchangeDisplayType = obj._exchangeDisplayType;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(ExchangeCategoryMetadata))
                .AppendBase(base.ToString())
                .Append("ExchangeId", _exchangeId)
                .Append("ExchangeDisplayType", _exchangeDisplayType)
                .ToString();
        }

        /// <summary>
        /// Base equality runs first, so a false result there ends the check before the type test.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            ExchangeCategoryMetadata other = obj as ExchangeCategoryMetadata;
            if (other == null)
                return false;

            if (_exchangeId != other._exchangeId)
                return false;
            if (_exchangeDisplayType != other._exchangeDisplayType)
                return false;

            return true;
        }
    }
}
