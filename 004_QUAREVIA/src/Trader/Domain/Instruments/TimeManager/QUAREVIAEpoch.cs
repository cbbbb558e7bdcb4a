using System;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    /// <summary>
    /// Definition of QUAREVIA engines timestamp long data type.
    /// Defines constants of bitfield widths and time limits.
    /// </summary>
    public static class QUAREVIAEpoch
    {
        /// <summary>
        /// Year 1800 is both the epoch and the earliest time that can be represented; timestamps
        /// count forward from 1800-01-01 00:00 UTC.
        /// </summary>
        private static readonly int MINIMUM_YEAR = 1800;
        /// <summary>
        /// Minimum year for QUAREVIADateTime when initilizing instruments from configuration file
        /// </summary>
        public static readonly int MINIMUM_INSTRUMENT_YEAR = 1940;
        private static readonly int MAXIMUM_YEAR = 9000;

        /// <summary>
        /// Number of timestamp bits used for representation of 'days within month' part of timestamp
        /// </summary>
        public static readonly int DAYS_WIDTH = 17;

        /// <summary>
        /// Number of timestamp bits used for representation of 'months' part of timestamp
        /// </summary>
        public static readonly int MONTHS_WIDTH = 16;

        /// <summary>
        /// Number of timestamp bits used for representation of 'time of day' part of timestamp
        /// </summary>
        /// <remarks>
        /// Resolution of 'time of day' part is one millisecond.
        /// </remarks>
        public static readonly int TIMEOFDAY_MILLISECONDS_WIDTH = 27;

        /// <summary>
        /// Number of ticks per one timestamp 'time of day' unit in milliseconds resolution
        /// </summary>
        public static readonly long TICKS_PER_TIMEATOM = 10000;

        /// <summary>
        /// The number of bits used for 'date' part of QUAREVIA timestamp.
        /// </summary>
        public static readonly int QUAREVIA_DATETIME_BITS = 48;

        /// <summary>
        /// QUAREVIA engines time epoch value.
        /// Point of origin for QUAREVIA datetime timestamps.
        /// </summary>
        public static readonly DateTime EPOCH = new DateTime(MINIMUM_YEAR, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Earliest allowed .NET DateTime for QUAREVIA timestamp representation
        /// </summary>
        public static readonly DateTime EARLIEST_TIME = EPOCH;

        /// <summary>
        /// Latest allowed .NET DateTime for QUAREVIA timestamp representation
        /// </summary>
        public static readonly DateTime LATEST_TIME = new DateTime(MAXIMUM_YEAR, 12, 31, 23, 59, 59, 0, DateTimeKind.Utc);

        /// <summary>
        /// Invalid QUAREVIA engines timestamp value.
        /// </summary>
        public static readonly DateTime INVALID_TIME = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        /// <summary>
        /// Time resolution milliseconds default
        /// </summary>
        public static readonly TimeSpan RESOLUTION = TimeSpan.FromMilliseconds(1);
    }
}
