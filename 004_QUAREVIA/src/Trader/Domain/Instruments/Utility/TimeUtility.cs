using System;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;

namespace QUAREVIA.Trader.Domain.Instruments.Utility
{
    /// <summary>
    /// Domain time utility class
    /// </summary>
    public static class TimeUtility
    {
        /// <summary>
        /// Time zone for line operations in nav bar
        /// </summary>
        private static readonly TimeZoneInfo _lineTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(CENTRAL_STANDARD_TIME_ID);

        /// <summary>
        /// The identifier is looked up in the platform time zone store when the class is first
        /// used, so it has to match that store's key exactly.
        /// </summary>
        private const string CENTRAL_STANDARD_TIME_ID = "Central Standard Time";

        #region [ Public methods ]
        /// <summary>
        /// Convert specifier time UTC to NavBar line timestamp
        /// </summary>
        /// <param name="time">Specified time UTC or NavBar line timestamp kind</param>
        /// <returns>NavBar timestamp [LT]</returns>
        public static DateTime GetLineTime(DateTime time)
        {
            // Only UTC input is converted; Local or Unspecified values are taken to be line time
            // already and returned unchanged, so a local-clock DateTime is never shifted.
            if (time.Kind != DateTimeKind.Utc)
                return time;
            return TimeZoneInfo.ConvertTimeFromUtc(time, _lineTimeZoneInfo);
        }

        /// <summary>
        /// Get time UTC from specified NavBar line timestamp
        /// </summary>
        /// <param name="lineTime">Time [LT]</param>
        /// <returns>Time UTC</returns>
        public static DateTime GetUTC(DateTime lineTime)
        {
            // Kind is forced to Unspecified because converting to UTC with an explicit source zone
            // rejects a Local-kind value whose zone differs from that source zone.
            var lineTimeUnspecified = DateTime.SpecifyKind(lineTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(lineTimeUnspecified, _lineTimeZoneInfo);
        }

        /// <summary>
        /// Get UTC from specified Midnight LT minutes
        /// </summary>
        /// <param name="minutes">Minutes from Midnight LT</param>
        /// <returns>Specified time UTC</returns>
        public static DateTime MinutesFromMidnightLtToUtc(int minutes)
        {
            // The current date is taken in central time, not UTC, so the minutes count from the
            // exchange-local midnight; for example, 90 means 01:30 central time on today's central
            // date.
            var timeLt = GetLineTime(DateTime.UtcNow);
            var todayDate = timeLt.Date.AddMinutes(minutes);
            return GetUTC(todayDate);
        }
        #endregion
    }
}
