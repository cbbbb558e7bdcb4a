using System;

namespace QUAREVIA.Framework.Domain.DataContract
{
    /// <summary>
    /// QUAREVIA epoch is 1/1/1800 00:00:00.000 Utc.
    /// </summary>
    public static class QUAREVIAEpoch
    {
        /// <summary>
        /// The year part of the QUAREVIA epoch constant.
        /// </summary>
        private static readonly int MINIMUM_YEAR = 1800;

        /// <summary>
        /// The year into which 2-digit year 00 is transformed for the 20th century.
        /// </summary>
        public static readonly int START_20TH_CENTURY_YEAR = 1900;

        /// <summary>
        /// The minimum year allowed in QUAREVIA instruments.
        /// </summary>
        public static readonly int MINIMUM_INSTRUMENT_YEAR = 1940;

        /// <summary>
        /// The year into which 2-digit year 00 is transformed for the 21st century.
        /// </summary>
        public static readonly short START_21ST_CENTURY_YEAR = 2000;

        /// <summary>
        /// The maximum year allowed in QUAREVIA instruments.
        /// </summary>
        public static readonly int MAXIMUM_INSTRUMENT_YEAR = 9000;

        /// <summary>
        /// The number of bits of days in an encoded DateTime.
        /// </summary>
        public static readonly int DAYS_WIDTH = 17;

        /// <summary>
        /// The number of bits of months in an encoded DateTime.
        /// </summary>
        public static readonly int MONTHS_WIDTH = 16;

        /// <summary>
        /// The number of bits of milliseconds since the start of day in an encoded DateTime.
        /// </summary>
        public static readonly int TIMEOFDAY_MILLISECONDS_WIDTH = 27;

        /// <summary>
        /// Ticks in one timeAtom.
        /// </summary>
        public static readonly long TICKS_PER_TIMEATOM = 10000;

        /// <summary>
        /// The number of bits in encoded int64 representation of QUAREVIA DateTime.
        /// </summary>
        public static readonly int QUAREVIA_DATETIME_BITS = 48;

        /// <summary>
        /// QUAREVIA epoch.
        /// </summary>
        public static readonly DateTime EPOCH = new DateTime(MINIMUM_YEAR, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Earliest time we can represent (same as EPOCH, but needed to demonstrate that epoch is the algorithm boundary, not calculated time limit).
        /// </summary>
        public static readonly DateTime EARLIEST_TIME = EPOCH;

        /// <summary>
        /// Earliest time for instruments.
        /// </summary>
        public static readonly DateTime EARLIEST_INSTRUMENT_TIME = new DateTime(MINIMUM_INSTRUMENT_YEAR, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Latest time we can represent.
        /// </summary>
        public static readonly DateTime LATEST_TIME = new DateTime(MAXIMUM_INSTRUMENT_YEAR, 12, 31, 23, 59, 59, 0, DateTimeKind.Utc);

        /// <summary>
        /// This is the latest time we can represent if the months component is not supported.
        /// </summary>
        public static readonly DateTime LATEST_TIME_WITHOUT_MONTHS = new DateTime(MAXIMUM_INSTRUMENT_YEAR, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// This is the latest time we can represent if the hours component is not supported.
        /// </summary>
        public static readonly DateTime LATEST_TIME_WITHOUT_HOURS = new DateTime(MAXIMUM_INSTRUMENT_YEAR, 12, 31, 23, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// This is the latest time we can represent if the seconds component is not supported.
        /// </summary>
        public static readonly DateTime LATEST_TIME_WITHOUT_SECONDS = new DateTime(MAXIMUM_INSTRUMENT_YEAR, 12, 31, 23, 59, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// An invalid time marker. This may be useful for populating data structures that may not always have a "DateTime" value without having to use a nullable object or
        /// in other cases where invalid time needs to be specified.
        /// </summary>
        public static readonly DateTime INVALID_TIME = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        /// <summary>
        /// The resolution of timeAtom.
        /// </summary>
        public static readonly TimeSpan RESOLUTION = TimeSpan.FromMilliseconds(1);

        /// <summary>
        /// The maximum number of days represented in a date encoded in QUAREVIAQuotePoint.
        /// Equals (2^16)-1, approximately 180 years.
        /// </summary>
        public static readonly int QP_MAX_DAYS_FROM_20TH_CENTURY_START = 65535;
    }
}
