/*
 * Holds session-level figures for an instrument on top of the shared update fields. These are
 * high, low, open, close, settlement, opening and closing ranges, daily volume, times of high and
 * low, and a marker price. Every field starts at a not-set marker from MTUpdateBase. ToString,
 * Equals and the copy constructor cover the ten price and volume fields but not TimeOfHigh,
 * TimeOfLow or MarkerPrice.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Market.Domain.QPAdapter.Data
{
    /// <summary>
    /// Market tracking data of a trading session.
    /// </summary>
    public sealed class SessionMTData : MTUpdateBase
    {
        /// <summary>
        /// Prices start at PriceNotSet and the volume and times at zero, so a real zero volume or
        /// time cannot be told apart from an unset one.
        /// </summary>
        private double _high = PriceNotSet;
        private double _low = PriceNotSet;
        private double _open = PriceNotSet;
        private double _close = PriceNotSet;
        private ulong _dailyVolume = VolumeNotSet;
        private double _openRangeLow = PriceNotSet;
        private double _openRangeHigh = PriceNotSet;
        private double _closeRangeHigh = PriceNotSet;
        private double _closeRangeLow = PriceNotSet;
        private double _settlement = PriceNotSet;
        private uint _timeOfHigh = TimeNotSet;
        private uint _timeOfLow = TimeNotSet;
        private double _markerPrice = PriceNotSet;

        public SessionMTData(int instrumentId, DateTime utcDateTime)
            : base(instrumentId, utcDateTime)
        {
        }

        public SessionMTData(int instrumentId, DateTime utcDateTime, DayOffsetType dot)
            : base(instrumentId, utcDateTime, dot)
        {
        }

        /// <summary>
        /// TimeOfHigh, TimeOfLow and MarkerPrice are not copied, so in the copy they keep their
        /// not-set starting values.
        /// </summary>
        public SessionMTData(SessionMTData copy)
            : base(copy)
        {
            _closeRangeLow = copy._closeRangeLow;
            _closeRangeHigh = copy._closeRangeHigh;
            _openRangeHigh = copy._openRangeHigh;
            _openRangeLow = copy._openRangeLow;
            _dailyVolume = copy._dailyVolume;
            _close = copy._close;
            _open = copy._open;
            _low = copy._low;
            _high = copy._high;
            _settlement = copy._settlement;
        }

        /// <summary>
        /// Each field is appended only when it differs from its marker; with nothing set, only the
        /// base fields appear.
        /// </summary>
        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(SessionMTData)).AppendBase(base.ToString());
            if (_high != PriceNotSet)
            {
                builder.Append("High", _high);
            }
            if (_low != PriceNotSet)
            {
                builder.Append("Low", _low);
            }
            if (_open != PriceNotSet)
            {
                builder.Append("Open", _open);
            }
            if (_close != PriceNotSet)
            {
                // Reads through the Close property, which returns the same field the other lines
                // read directly.
                builder.Append("Close", Close);
            }
            if (_dailyVolume != VolumeNotSet)
            {
                builder.Append("DailyVolume", _dailyVolume);
            }
            if (_openRangeLow != PriceNotSet)
            {
                builder.Append("OpenRangeLow", _openRangeLow);
            }
            if (_openRangeHigh != PriceNotSet)
            {
                builder.Append("OpenRangeHigh", _openRangeHigh);
            }
            if (_closeRangeHigh != PriceNotSet)
            {
                builder.Append("CloseRangeHigh", _closeRangeHigh);
            }
            if (_closeRangeLow != PriceNotSet)
            {
                builder.Append("CloseRangeLow", _closeRangeLow);
            }
            if (_settlement != PriceNotSet)
            {
                builder.Append("Settlement", _settlement);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Checks the base fields first, then uses exact == on each price and the volume. A
        /// difference in TimeOfHigh, TimeOfLow or MarkerPrice alone does not make two updates
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            SessionMTData other = obj as SessionMTData;
            return other != null
                && _high == other._high
                && _low == other._low
                && _open == other._open
                && _close == other._close
                && _dailyVolume == other._dailyVolume
                && _openRangeLow == other._openRangeLow
                && _openRangeHigh == other._openRangeHigh
                && _closeRangeHigh == other._closeRangeHigh
                && _closeRangeLow == other._closeRangeLow
                && _settlement == other._settlement;
        }

        public double High
        {
            get { return _high; }
            set { _high = value; }
        }

        public double Low
        {
            get { return _low; }
            set { _low = value; }
        }

        public double Open
        {
            get { return _open; }
            set { _open = value; }
        }

        public double Close
        {
            get { return _close; }
            set { _close = value; }
        }

        public ulong DailyVolume
        {
            get { return _dailyVolume; }
            set { _dailyVolume = value; }
        }

        public double OpenRangeLow
        {
            get { return _openRangeLow; }
            set { _openRangeLow = value; }
        }

        public double OpenRangeHigh
        {
            get { return _openRangeHigh; }
            set { _openRangeHigh = value; }
        }

        public double CloseRangeHigh
        {
            get { return _closeRangeHigh; }
            set { _closeRangeHigh = value; }
        }

        public double CloseRangeLow
        {
            get { return _closeRangeLow; }
            set { _closeRangeLow = value; }
        }

        /// <summary>
        /// Assigning PriceNotSet makes the settlement count as unset again.
        /// </summary>
        public double Settlement
        {
            get { return _settlement; }
            set { _settlement = value; }
        }

        /// <summary>
        /// Zero is the unset value, taken from TimeNotSet.
        /// </summary>
        public uint TimeOfHigh
        {
            get { return _timeOfHigh; }
            set { _timeOfHigh = value; }
        }

        public uint TimeOfLow
        {
            get { return _timeOfLow; }
            set { _timeOfLow = value; }
        }

        /// <summary>
        /// Starts at PriceNotSet like the other prices but is left out of ToString and Equals.
        /// </summary>
        public double MarkerPrice
        {
            get { return _markerPrice; }
            set { _markerPrice = value; }
        }
    }
}
