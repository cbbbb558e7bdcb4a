/*
 * Holds two kinds of per-commodity tick settings and moves each to and from a bit stream: one is
 * keyed by a period start and a roll-days count, the other by a minimum price and an offset-price
 * flag. Each type can be built from explicit values or from an IBitReader, and that reader
 * constructor runs the same private deserialize that Deserialize uses. Serialize creates a new
 * BitWriter and fills it through the private serialize, so each type's record layout is set by one
 * pair of methods whose field order must match. Equals compares every field by exact value.
 */
using System.Linq;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>
    /// Callers can only read the fields, since the properties have getters alone; after
    /// construction, only Deserialize can overwrite them.
    /// </summary>
    public sealed class TickSizeByDTE : ISerializable
    {
        private int _commodityId;
        private double _tickSize;
        private double _tickValue;
        private int _periodStart;
        private int _rollPriorToExpirationDays;

        public TickSizeByDTE(int commodityId, double tickSize, double tickValue, int periodStart, int rollPriorToExpirationDays)
        {
            _commodityId = commodityId;
            _tickSize = tickSize;
            _tickValue = tickValue;
            _periodStart = periodStart;
            _rollPriorToExpirationDays = rollPriorToExpirationDays;
        }

        /// <summary>
        /// The reader must sit at the start of a record in the layout serialize writes, because the
        /// fields are read in place from its current position.
        /// </summary>
        public TickSizeByDTE(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public int CommodityId
        {
            get { return _commodityId; }
        }

        public double TickSize
        {
            get { return _tickSize; }
        }

        public double TickValue
        {
            get { return _tickValue; }
        }

        public int PeriodStart
        {
            get { return _periodStart; }
        }

        public int RollPriorToExpirationDays
        {
            get { return _rollPriorToExpirationDays; }
        }

        #region ISerializable
        public IBitWriter Serialize(byte version)
        {
            IBitWriter result = new BitWriter();
            serialize(result);
            return result;
        }
        public void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }
        /// <summary>
        /// The order here is the record format: commodity ID, tick size, tick value, period start,
        /// roll days. The ints go through a ulong cast into variable-length fields, so -1 is
        /// written as ulong.MaxValue and comes back as -1 through the unchecked int cast in
        /// deserialize.
        /// </summary>
        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong) _commodityId);
            writer.WriteDouble(_tickSize);
            writer.WriteDouble(_tickValue);
            writer.WriteVarByteULong((ulong)_periodStart);
            writer.WriteVarByteULong((ulong)_rollPriorToExpirationDays);
        }
        /// <summary>
        /// Must read in exactly the order serialize writes; if only one of the two is reordered,
        /// every later field is misread. A null reader fails the argument check before any field is
        /// touched.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _commodityId = (int)reader.ReadVarByteULong();
            _tickSize = reader.ReadDouble();
            _tickValue = reader.ReadDouble();
            _periodStart = (int)reader.ReadVarByteULong();
            _rollPriorToExpirationDays = (int)reader.ReadVarByteULong();
        }
        #endregion

        public override string ToString()
        {
            return new ToStringUtility(typeof (TickSizeByDTE))
                .Append("CommodityId", _commodityId)
                .Append("TickSize", _tickSize)
                .Append("TickValue", _tickValue)
                .Append("PeriodStart", _periodStart)
                .Append("RollPriorToExpirationDays", _rollPriorToExpirationDays)
                .ToString();
        }

        /// <summary>
        /// Equality covers all five fields, and the doubles are compared with !=, so two tick sizes
        /// that differ only in the last bit make the objects unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TickSizeByDTE compareTo = obj as TickSizeByDTE;
            if(compareTo == null)
                return false;
            if (_commodityId != compareTo._commodityId) 
                return false;
            if (_tickSize != compareTo._tickSize) 
                return false;
            if (_tickValue != compareTo._tickValue) 
                return false;
            if (_periodStart != compareTo._periodStart) 
                return false;
            if (_rollPriorToExpirationDays != compareTo._rollPriorToExpirationDays) 
                return false;
            return true;
        }
    }

    /// <summary>
    /// Shares the shape of TickSizeByDTE, but its record carries a minimum price as a double and
    /// the offset-price choice as a single bool in place of the two day counts.
    /// </summary>
    public sealed class TickSizeByPrice : ISerializable
    {
        private int _commodityId;
        private double _tickSize;
        private double _tickValue;
        private double _minimumPrice;
        private bool _useOffsetPrice;

        public TickSizeByPrice(int commodityId, double tickSize, double tickValue, double minimumPrice, bool useOffsetPrice)
        {
            _commodityId = commodityId;
            _tickSize = tickSize;
            _tickValue = tickValue;
            _minimumPrice = minimumPrice;
            _useOffsetPrice = useOffsetPrice;
        }

        public TickSizeByPrice(byte version, IBitReader reader)
        {
            this.deserialize(reader);
        }


        public int CommodityId
        {
            get { return _commodityId; }
        }

        public double TickSize
        {
            get { return _tickSize; }
        }

        public double TickValue
        {
            get { return _tickValue; }
        }

        public double MinimumPrice
        {
            get { return _minimumPrice; }
        }

        public bool UseOffsetPrice
        {
            get { return _useOffsetPrice; }
        }

        #region ISerializable
        public IBitWriter Serialize(byte version)
        {
            IBitWriter result = new BitWriter();
            serialize(result);
            return result;
        }
        public void Deserialize(byte version, IBitReader reader)
        {
            this.deserialize(reader);
        }
        /// <summary>
        /// Writes the commodity ID as a variable-length unsigned value, then tick size, tick value
        /// and minimum price as doubles, then the flag as a bool; deserialize must keep this order.
        /// </summary>
        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong) _commodityId);
            writer.WriteDouble(_tickSize);
            writer.WriteDouble(_tickValue);
            writer.WriteDouble(_minimumPrice);
            writer.WriteBool(_useOffsetPrice);

        }
        /// <summary>
        /// A null reader fails the argument check first, so the object keeps its earlier values;
        /// after that, the fields are read in the order serialize writes them.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _commodityId = (int)reader.ReadVarByteULong();
            _tickSize = reader.ReadDouble();
            _tickValue = reader.ReadDouble();
            _minimumPrice = reader.ReadDouble();
            _useOffsetPrice = reader.ReadBool();
        }
        #endregion

        public override string ToString()
        {
            return new ToStringUtility(typeof (TickSizeByPrice))
                .Append("CommodityId", _commodityId)
                .Append("TickSize", _tickSize)
                .Append("TickValue", _tickValue)
                .Append("MinimumPrice", _minimumPrice)
                .Append("UseOffsetPrice", _useOffsetPrice)
                .ToString();
        }

        /// <summary>
        /// Field-by-field comparison with exact double equality, so a price of 1.0 and one computed
        /// as 0.9999999999999999 are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TickSizeByPrice compareTo = obj as TickSizeByPrice;
            if (compareTo == null)
                return false;
            if (this._commodityId != compareTo._commodityId)
                return false;
            if (this._tickSize != compareTo._tickSize)
                return false;
            if (this._tickValue != compareTo._tickValue)
                return false;
            if (this._minimumPrice != compareTo._minimumPrice)
                return false;
            if (this._useOffsetPrice != compareTo._useOffsetPrice)
                return false;
            return true;
        }
    }
}
