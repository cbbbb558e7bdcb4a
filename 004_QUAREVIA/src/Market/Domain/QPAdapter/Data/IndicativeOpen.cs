/*
 * Immutable snapshot of an instrument's indicative opening price and volume, with a flag saying
 * whether the value is valid. All fields are set once in the constructor and exposed through
 * read-only properties.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.QPAdapter.Data
{
    /// <summary>
    /// Indicative opening price and volume of an instrument.
    /// </summary>
    public sealed class IndicativeOpen
    {
        private readonly double _price;
        private readonly ulong _volume;
        private readonly bool _valid;
        private readonly int _instrumentId;
        private readonly DateTime _utcDateTime = QUAREVIAEpoch.EARLIEST_TIME;

        /// <summary>
        /// The time passes through TimeUtilities.Truncate before it is stored, so UtcDateTime may
        /// differ from the value given.
        /// </summary>
        public IndicativeOpen(int instrumentId, DateTime utcDateTime, double price, ulong volume, bool valid)
        {
            _instrumentId = instrumentId;
            _utcDateTime = TimeUtilities.Truncate(utcDateTime);
            _price = price;
            _volume = volume;
            _valid = valid;
        }

        /// <summary>
        /// Price and Volume are returned as given even when Valid is false.
        /// </summary>
        public double Price
        {
            [DebuggerStepThrough]
            get { return _price; }
        }

        public ulong Volume
        {
            [DebuggerStepThrough]
            get { return _volume; }
        }

        public DateTime UtcDateTime
        {
            [DebuggerStepThrough]
            get { return _utcDateTime; }
        }

        public int InstrumentId
        {
            [DebuggerStepThrough]
            get { return _instrumentId; }
        }

        public bool Valid
        {
            [DebuggerStepThrough]
            get { return _valid; }
        }

        /// <summary>
        /// The time is formatted as year-month-day hours:minutes:seconds.milliseconds.
        /// </summary>
        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(IndicativeOpen))
                .Append("InstrumentId", InstrumentId)
                .Append("UtcDateTime", UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("Price", Price)
                .Append("Volume", Volume)
                .Append("Valid", Valid);
            return builder.ToString();
        }
    }
}
