/*
 * Holds the fields every market tracking update shares: instrument id, UTC time, trading date and
 * day offset. Subclasses pass these through the base constructors and call base.Equals before
 * comparing their own fields. They also use the NotSet markers declared here as the starting
 * values of their own fields.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.QPAdapter.Data
{
    /// <summary>
    /// Common part of all market tracking updates of one instrument.
    /// </summary>
    public abstract class MTUpdateBase
    {
        private int _instrumentId;
        private DayOffsetType _dayOffset;
        private DateTime _utcDateTime = QUAREVIAEpoch.EARLIEST_TIME;
        /// <summary>
        /// Stays at QUAREVIAEpoch.INVALID_TIME until the setter or a copy changes it; no
        /// constructor takes a trading date.
        /// </summary>
        private DateTime _tradingDate = QUAREVIAEpoch.INVALID_TIME;

        /// <summary>
        /// The time is truncated through TimeUtilities.Truncate, while the UtcDateTime setter
        /// stores its value without truncating.
        /// </summary>
        public MTUpdateBase(int instrumentId, DateTime utcDateTime)
        {
            _instrumentId = instrumentId;
            _utcDateTime = TimeUtilities.Truncate(utcDateTime);
        }

        public MTUpdateBase(int instrumentId, DateTime utcDateTime, DayOffsetType dot)
            : this(instrumentId, utcDateTime)
        {
            _dayOffset = dot;
        }

        /// <summary>
        /// Copies the stored values directly, so the time is not truncated a second time.
        /// </summary>
        public MTUpdateBase(MTUpdateBase copy)
        {
            _utcDateTime = copy.UtcDateTime;
            _instrumentId = copy.InstrumentId;
            _dayOffset = copy.DayOffset;
            _tradingDate = copy._tradingDate;
        }

        public DateTime UtcDateTime
        {
            get { return _utcDateTime; }
            set { _utcDateTime = value; }
        }

        public DateTime TradingDate
        {
            get { return _tradingDate; }
            set { _tradingDate = value; }
        }

        public int InstrumentId
        {
            get { return _instrumentId; }
            set { _instrumentId = value; }
        }

        public DayOffsetType DayOffset
        {
            get { return _dayOffset; }
            set { _dayOffset = value; }
        }

        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(MTUpdateBase))
                .Append("InstrumentId", InstrumentId)
                .Append("UtcDateTime", UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("TradingDate", TradingDate.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("DayOffset", DayOffset);
            return builder.ToString();
        }

        /// <summary>
        /// Accepts any MTUpdateBase, so a ContractMTData and a SessionMTData with the same base
        /// fields are equal here. Each subclass adds its own type check after calling this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            MTUpdateBase other = obj as MTUpdateBase;
            return other != null
                && InstrumentId == other.InstrumentId
                && UtcDateTime == other.UtcDateTime
                && TradingDate == other.TradingDate
                && DayOffset == other.DayOffset;
        }

        /// <summary>
        /// Shared markers for unset values; 0 serves as the unset volume, open interest, tick count
        /// and time.
        /// </summary>
        public static readonly double PriceNotSet = -1e+28;
        public static readonly ulong VolumeNotSet = 0ul;
        public static readonly ulong OpenInterestNotSet = 0ul;
        public static readonly uint TicksCountNotSet = 0u;
        public static readonly uint TimeNotSet = 0u;
    }
}
