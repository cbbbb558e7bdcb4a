using System;
using System.Globalization;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Contains utilities to work with all kind of date/times objects and its conversions.
    /// </summary>
    public static class TimeUtilities
    {
        /// <summary>
        /// Date formatting string that represents the default month-day-year date notation,
        /// which is locale-independent.
        /// </summary>
        public const string MONTH_DAY_YEAR_DATE_NOTATION_STRING_FORMAT = "MM/dd/yyyy";

        #region Tick constants
        /// <summary>
        /// The number of ticks in a centisecond.
        /// </summary>
        private const long TICKS_PER_CENTISECOND = 100000L;
        #endregion

        #region Dates and times
        /// <summary>
        /// Appended to the long time pattern so times show three fractional-second digits.
        /// </summary>
        private static readonly string _millisecondsPattern = ".fff";
        private static readonly Char _monthLetter = 'M';
        private static readonly Char _dayLetter = 'd';

        /// <summary>
        /// Returns a short date string representation for specific time according to the currect native culture.
        /// </summary>
        /// <param name="date">UTC date with optional time which will be formatted using a LCID.</param>
        /// <returns>Short date string representing the specified date.</returns>
        /// <remarks>If the time is not zero than specified <see cref="DisplayTimeFromUtc(System.DateTime)"/> 
        /// will be used to convert date from UTC into a local time.
        /// </remarks>
        public static string ShortDateStringFromUTCDateWithOptionalTime(DateTime date)
        {
            // Only a value with a time part is shifted to local; a bare midnight date is taken as
            // a calendar date and kept as is.
            if (date.TimeOfDay.TotalMinutes != 0)
            {
                date = DisplayTimeFromUtc(date);
            }
            return date.ToShortDateString();
        }
        
        /// <summary>
        /// Converts date from UTC to a local time (the time zone of the computer on which the user interface is running).
        /// </summary>
        /// <param name="utcTime">UTC date to be converted.</param>
        /// <returns>Date in a local system time.</returns>
        /// <remarks>UTC stands for Universal Time Zero, also known as Greenwich Mean Time (GMT).
        /// Not to be confused with <see cref="DateTime.UtcNow"/> which returns the current time on this computer expressed as Coordinated Universal Time.
        /// </remarks>
        public static DateTime DisplayTimeFromUtc(DateTime utcTime)
        {
            // A Local value is rejected because ToLocalTime would return it unchanged; Unspecified
            // is treated as UTC.
            QUAREVIAUtils.VerifyArgument(utcTime.Kind == DateTimeKind.Utc || utcTime.Kind == DateTimeKind.Unspecified, "utcTime kind must be UTC or Unspecified.");
            return utcTime.ToLocalTime();
        }

        /// <summary>
        /// Converts specified local (the time zone of the computer on which the UI is running) date to UTC.
        /// </summary>
        /// <param name="displayTime">Local date to be converted.</param>
        /// <returns>UTC date.</returns>
        /// <remarks>UTC stands for Universal Time Zero, also known as Greenwich Mean Time (GMT).</remarks>
        public static DateTime UtcFromDisplayTime(DateTime displayTime)
        {
            QUAREVIAUtils.VerifyArgument(displayTime.Kind == DateTimeKind.Local, "displayTime kind must be Local.");
            // Only Local is accepted, since ToUniversalTime would treat Unspecified as local
            // without saying so.
            return displayTime.ToUniversalTime();
        }

        /// <summary>
        /// Returns a formatted transaction time string representation for specific time according to the currect native culture.
        /// </summary>
        /// <param name="transactionTime">Date and time which will be formatted using a LCID and converted into a string representation.</param>
        /// <param name="showMilliseconds">Determines if milliseconds should appear in the string.</param>
        /// <returns>Formatted transaction time string representing the specified date.</returns>
        public static String GetFormattedTransactionTime(DateTime transactionTime, Boolean showMilliseconds)
        {
            QUAREVIAUtils.VerifyArgument(transactionTime.Kind == DateTimeKind.Local, "transactionTime kind  must be Local.");
            // For example "3/5/2021 14:03:07.123" in a culture whose long time pattern is
            // "HH:mm:ss".
            return transactionTime.ToShortDateString() + " " + transactionTime.ToString(TimeFormatPattern(showMilliseconds));
        }

        /// <summary>
        /// Returns a formatted date time string representation for specific time according to the currect native culture.
        /// </summary>
        /// <param name="displayTime">Local (the time zone of the computer on which the user interface is running) date
        /// and time which will be formatted using a LCID and converted into a string representation.</param>
        /// <param name="utcTime">UTC date and time which will be formatted using a LCID and converted into a string representation
        /// and compared with the local one.</param>
        /// <returns>Formatted date time string representing the specified date.</returns>
        public static String GetFormattedShortMonthDayTime(DateTime displayTime, DateTime utcTime)
        {
            QUAREVIAUtils.VerifyArgument(displayTime.Kind == DateTimeKind.Local, "displayTime kind must be Local.");
            // Same calendar date: only the time. Same year: month, day and time. Otherwise: full
            // short date and time.
            if (displayTime.Date == utcTime.Date)
            {
                return displayTime.ToString(TimeFormatPattern(false));
            }
            else if (displayTime.Year == utcTime.Year)
            {
                return displayTime.ToString(ShortMonthDayPattern() + " " + TimeFormatPattern(false));
            }
            else
            {
                return displayTime.ToShortDateString() + " " + displayTime.ToString(TimeFormatPattern(false));
            }
        }

        /// <summary>
        /// Returns a formatted local time string representation for specific time according to the currect native culture.
        /// </summary>
        /// <param name="displayTime">Local (the time zone of the computer on which the user interface is running) date and time which will be formatted using
        /// a LCID and converted into a string representation.</param>
        /// <returns>Formatted local time string representing the specified date.</returns>
        public static String GetFormattedTime(DateTime displayTime)
        {
            QUAREVIAUtils.VerifyArgument(displayTime.Kind == DateTimeKind.Local, "displayTime kind must be Local.");
            return displayTime.ToString(TimeFormatPattern(false));
        }

        /// <summary>
        /// Returns a formatted local time string representation for specific time according to the currect native culture.
        /// </summary>
        /// <param name="displayTime">UTC date and time which will be formatted using a LCID and converted into a string representation.</param>
        /// <returns>Formatted local time string representing the specified date.</returns>
        public static String GetFormattedLocalTime(DateTime displayTime)
        {
            QUAREVIAUtils.VerifyArgument(displayTime.Kind == DateTimeKind.Utc || displayTime.Kind == DateTimeKind.Unspecified, "displayTime kind must be UTC or Unspecified.");
            // Midnight UTC is treated as a date with no time part and gives an empty string.
            if (displayTime.TimeOfDay.TotalMinutes != 0)
            {
                return displayTime.ToLocalTime().ToString(TimeFormatPattern(false));
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns a date string representation without time for the specific date in local time according to the currect native culture.
        /// </summary>
        /// <param name="displayTime">Local (the time zone of the computer on which the user interface is running) date and time which will be
        /// formatted using a LCID and converted into a string representation.</param>
        /// <param name="utcTime">UTC date and time which will be formatted using a LCID and converted into a string representation
        /// and compared with the local one.</param>
        /// <returns>Formatted short date string representing the specified date.</returns>
        public static string GetFormattedShortMonthDayWithoutTime(DateTime displayTime, DateTime utcTime)
        {
            // Unlike the other formatters, this one places no check on the Kind of either value.
            if (displayTime.Year == utcTime.Year)
            {
                return displayTime.ToString(ShortMonthDayPattern());
            }
            else
            {
                return displayTime.ToShortDateString();
            }
        }

        /// <summary>
        /// Creates a short date pattern for the current culture.
        /// </summary>
        /// <returns>Created short month/day date pattern.</returns>
        public static String ShortMonthDayPattern()
        {
            String shortDatePattern = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            // Only the relative position of 'M' and 'd' matters; if a pattern lacks either,
            // IndexOf returns -1 and that letter counts as first.
            Int32 firstMonthLetterIndex = shortDatePattern.IndexOf(_monthLetter);
            Int32 firstDayLetterIndex = shortDatePattern.IndexOf(_dayLetter);

            // With "M/d/yyyy" and separator "/", month comes first and gives "M/d"; with
            // "dd.MM.yyyy" and separator ".", it gives "d.M".
            String format = firstMonthLetterIndex > firstDayLetterIndex ? "{0}{2}{1}" : "{1}{2}{0}";
            return String.Format(format, _dayLetter, _monthLetter, DateTimeFormatInfo.CurrentInfo.DateSeparator);
        }

        /// <summary>
        /// Creates the format pattern specific for the current culture.
        /// </summary>
        /// <param name="showMilliseconds">Determined if Milliseconds should be included into format.</param>
        /// <returns>Created format pattern with optional Milliseconds included.</returns>
        public static String TimeFormatPattern(Boolean showMilliseconds)
        {
            if (showMilliseconds)
            {
                return DateTimeFormatInfo.CurrentInfo.LongTimePattern + _millisecondsPattern;
            }
            else
            {
                return DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
            }
        }
        #endregion

        #region Conversion to times

        /// <summary>
        /// Converts specific DateTime object to QUAREVIA time (same as years since the epoch).
        /// </summary>
        /// <param name="time">DateTime object to be converted.</param>
        /// <returns>A 64-bit signed integer representing the QUAREVIA Time for that DateTime.</returns>
        /// <exception cref="ArgumentException"> is thrown when specified time is out of bounds.</exception>
        public static Int64 ToYears(DateTime time)
        {
            // The bounds and the epoch are QUAREVIAEpoch members defined elsewhere.
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }

            // Whole calendar years only: with an epoch in 1970, any date in 1975 gives 5
            // regardless of month.
            return (Int64)time.Year - (Int64)QUAREVIAEpoch.EPOCH.Year;
        }

        /// <summary>
        /// Converts specific DateTime object to QUAREVIA time (same as months since the epoch).
        /// </summary>
        /// <param name="time">DateTime object to be converted.</param>
        /// <returns>A 64-bit signed integer representing the QUAREVIA Time for that DateTime.</returns>
        /// <exception cref="ArgumentException"> is thrown when specified time is out of bounds.</exception>
        public static Int64 ToMonths(DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }

            // With an epoch in 1970, March 1971 gives 1*12 + 3 - 1 = 14, assuming the epoch falls
            // in January.
            return ToYears(time) * 12 + time.Month - 1;
        }

        /// <summary>
        /// Converts specific DateTime object to QUAREVIA time (same as days since the epoch).
        /// </summary>
        /// <param name="time">DateTime object to be converted.</param>
        /// <returns>A 64-bit signed integer representing the QUAREVIA Time for that DateTime.</returns>
        /// <exception cref="ArgumentException"> is thrown when specified time is out of bounds.</exception>
        public static Int64 ToDays(DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            TimeSpan difference = time - QUAREVIAEpoch.EPOCH;
            // The cast truncates toward zero, so a time 1.9 days after the epoch gives 1 and one
            // 0.5 days before it gives 0.
            return (Int64)difference.TotalDays;
        }

        /// <summary>
        /// Converts specific DateTime object to QUAREVIA time (same as seconds since the epoch).
        /// </summary>
        /// <param name="time">DateTime object to be converted.</param>
        /// <returns>A 64-bit signed integer representing the QUAREVIA Time for that DateTime.</returns>
        /// <exception cref="ArgumentException"> is thrown when specified time is out of bounds.</exception>
        public static Int64 ToSeconds(DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            TimeSpan ts = time - QUAREVIAEpoch.EPOCH;
            // Fractional seconds are dropped by the cast, toward zero.
            return (Int64)ts.TotalSeconds;
        }

        /// <summary>
        /// Converts specific DateTime object to QUAREVIA time (same as milliseconds since the epoch).
        /// </summary>
        /// <param name="time">DateTime object to be converted.</param>
        /// <returns>A 64-bit signed integer representing the QUAREVIA Time for that DateTime.</returns>
        /// <exception cref="ArgumentException"> is thrown when specified time is out of bounds.</exception>
        public static Int64 ToQUAREVIATimeAtoms(DateTime time)
        {
            return ToMilliseconds(time);
        }

        /// <summary>
        /// Converts specific DateTime object to milliseconds since the epoch.
        /// </summary>
        /// <param name="time">DateTime object to be converted.</param>
        /// <returns>A 64-bit signed integer representing the .NET Time for that DateTime.</returns>
        /// <exception cref="ArgumentException"> is thrown when specified time is out of bounds.</exception>
        public static Int64 ToMilliseconds(DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            TimeSpan ts = time - QUAREVIAEpoch.EPOCH;
            // Sub-millisecond ticks are dropped: 15,000 ticks after the epoch gives 1.
            return (Int64)ts.TotalMilliseconds;
        }
        #endregion

        #region Creation of specific times
        /// <summary>
        /// Creates specific DateTime object from a QUAREVIA time (same as years since the epoch).
        /// </summary>
        /// <param name="years">64-bit signed integer, representing the number of years since the epoch.</param>
        /// <returns>A DateTime object converted from a QUAREVIA time.</returns>
        public static DateTime FromYears(Int64 years)
        {
            DateTime result = System.Convert.ToDateTime(QUAREVIAEpoch.EPOCH);
            // The cast to int silently wraps values beyond Int32; AddYears throws if the result
            // leaves the DateTime range.
            result = result.AddYears((int)years);
            return result;
        }

        /// <summary>
        /// Creates specific DateTime object from a QUAREVIA time (same as months since the epoch).
        /// </summary>
        /// <param name="months">64-bit signed integer, representing the number of months since the epoch.</param>
        /// <returns>A DateTime object converted from a QUAREVIA time.</returns>
        public static DateTime FromMonths(Int64 months)
        {
            DateTime result = System.Convert.ToDateTime(QUAREVIAEpoch.EPOCH);
            // AddMonths clamps the day, so an epoch on the 31st plus one month lands on the 30th
            // or the 28th or 29th.
            result = result.AddMonths((int)months);
            return result;
        }

        /// <summary>
        /// Creates specific DateTime object from a QUAREVIA time (same as days since the epoch).
        /// </summary>
        /// <param name="days">64-bit signed integer, representing the number of days since the epoch.</param>
        /// <returns>A DateTime object converted from a QUAREVIA time.</returns>
        public static DateTime FromDays(Int64 days)
        {
            DateTime result = System.Convert.ToDateTime(QUAREVIAEpoch.EPOCH);
            // AddDays takes a double, so a long counts whole days exactly within the DateTime
            // range.
            result = result.AddDays(days);
            return result;
        }

        /// <summary>
        /// Creates specific DateTime object from a QUAREVIA time (same as seconds since the epoch).
        /// </summary>
        /// <param name="seconds">64-bit signed integer, representing the number of seconds since the epoch.</param>
        /// <returns>A DateTime object converted from a QUAREVIA time.</returns>
        public static DateTime FromSeconds(Int64 seconds)
        {
            DateTime result = System.Convert.ToDateTime(QUAREVIAEpoch.EPOCH);
            result = result.AddSeconds(seconds);
            return result;
        }

        /// <summary>
        /// Creates specific DateTime object from a QUAREVIA time in milliseconds.
        /// </summary>
        /// <param name="timeAtoms">64-bit signed integer, representing QUAREVIA Time (same as milliseconds since the epoch).</param>
        /// <returns>A DateTime object converted from a QUAREVIA time.</returns>
        public static DateTime FromQUAREVIATimeAtoms(Int64 timeAtoms)
        {
            return FromMilliseconds(timeAtoms);
        }

        /// <summary>
        /// Creates specific DateTime object from milliseconds since the epoch.
        /// </summary>
        /// <param name="milliseconds">64-bit signed integer, representing .NET Time (same as milliseconds since the epoch).</param>
        /// <returns>A DateTime object converted from a QUAREVIA time.</returns>
        public static DateTime FromMilliseconds(Int64 milliseconds)
        {
            DateTime result = QUAREVIAEpoch.EPOCH;
            // AddMilliseconds rounds to whole milliseconds; the result keeps the Kind of the epoch
            // value.
            result = result.AddMilliseconds(milliseconds);
            return result;
        }
        #endregion

        #region Truncations

        /// <summary>
        /// Truncates specific DateTime object to have accuracy in milliseconds.
        /// </summary>
        /// <param name="time">A DateTime object to be truncated.</param>
        /// <returns>A truncated DateTime object; the invalid time is returned unchanged.</returns>
        public static DateTime Truncate(DateTime time)
        {
            // The sentinel is passed through unchanged so it still compares equal to INVALID_TIME
            // after truncation.
            if (time == QUAREVIAEpoch.INVALID_TIME)
            {
                return time;
            }
            // Removes the sub-millisecond ticks: ticks ending in ...12,345 lose 2,345 and end in
            // ...10,000.
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMillisecond));
        }

        /// <summary>
        /// Truncates specified time to have accuracy of minutes.
        /// </summary>
        /// <param name="time">The time to truncate.</param>
        /// <returns>The truncated time.</returns>
        public static DateTime TruncateToMinutes(DateTime time)
        {
            if (time == QUAREVIAEpoch.INVALID_TIME)
            {
                return time;
            }
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMinute));
        }

        /// <summary>
        /// Truncates specified time to have accuracy of centiseconds.
        /// </summary>
        /// <param name="time">The time to truncate.</param>
        /// <returns>The truncated time.</returns>
        public static DateTime TruncateToCentiseconds(DateTime time)
        {
            if (time == QUAREVIAEpoch.INVALID_TIME)
            {
                return time;
            }
            // 100,000 ticks is 10 ms: 12:00:00.0567 becomes 12:00:00.05.
            return time.AddTicks(-(time.Ticks % TICKS_PER_CENTISECOND));
        }

        #endregion

        #region Specific times creation

        /// <summary>
        /// Creates specific DateTime object. Delegates the call to <see cref="CreateTime(int, int, int, int, int, int)"/> method.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        /// <param name="day">Day.</param>
        /// <returns>Created DateTime object.</returns>
        public static DateTime CreateTime(Int32 year, Int32 month, Int32 day)
        {
            return CreateTime(year, month, day, 0, 0, 0);
        }

        /// <summary>
        /// Creates specific DateTime object. Delegates the call to <see cref="CreateTime(int, int, int, int, int, int, int)"/> method.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        /// <param name="day">Day.</param>
        /// <param name="hour">Hour.</param>
        /// <param name="min">Minute.</param>
        /// <param name="sec">Second.</param>
        /// <returns>Created DateTime object.</returns>
        public static DateTime CreateTime(Int32 year, Int32 month, Int32 day, Int32 hour, Int32 min, Int32 sec)
        {
            return CreateTime(year, month, day, hour, min, sec, 0);
        }

        /// <summary>
        /// Creates specific DateTime object.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        /// <param name="day">Day.</param>
        /// <param name="hour">Hour.</param>
        /// <param name="minute">Minute.</param>
        /// <param name="second">Second.</param>
        /// <param name="millisecond">Millisecond.</param>
        /// <returns>Created DateTime object.</returns>
        public static DateTime CreateTime(
            Int32 year, 
            Int32 month, 
            Int32 day, 
            Int32 hour, 
            Int32 minute, 
            Int32 second, 
            Int32 millisecond)
        {
            // Always UTC, whatever zone the caller meant; out-of-range parts throw
            // ArgumentOutOfRangeException.
            DateTime result = new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
            return result;
        }

        /// <summary>
        /// Creates specific DateTime object. Accepts tick value as a parameter.
        /// </summary>
        /// <param name="ticks">Tick value for creating a time.</param>
        /// <returns>Created DateTime object.</returns>
        public static DateTime CreateTime(Int64 ticks)
        {
            DateTime result = new DateTime(ticks, DateTimeKind.Utc);
            return result;
        }

        /// <summary>
        /// Creates special sentinel value to denote something is unknown or invalid.
        /// </summary>
        /// <param name="ticks">Tick value for creating a time.</param>
        /// <returns>Created UTC DateTime object that indicates a sentinel time.</returns>
        public static DateTime CreateInvalidSentinelTime(Int64 ticks)
        {
            // Built the same way as CreateTime(long); only the name marks it as the sentinel.
            DateTime result = new DateTime(ticks, DateTimeKind.Utc);
            return result;
        }
        
        /// <summary>
        /// Creates specific DateTime object from a date presented as year/month/week day position combination. 
        /// </summary>
        /// <param name="year">The year part of the date.</param>
        /// <param name="month">The month part of the date.</param>
        /// <param name="weekDay">The asked week day part of the date.</param>
        /// <param name="dayOfWeekPositionInMonth">The asked week day position part of the date.</param>
        /// <param name="dateTimeKind">Will this time be created as local,UTC or unspecified</param>
        /// <returns>Created DateTime object.</returns>
        /// <remarks>For example, the 3rd Friday of a month. If the requested position falls outside the month,
        /// the last such week day of the month is returned.</remarks>

        public static DateTime CreateDate(
            Int32 year,
            Int32 month,
            DayOfWeek weekDay,
            DayOfWeekPositionInMonth dayOfWeekPositionInMonth,
            DateTimeKind dateTimeKind)
        {
            DateTime result = new DateTime(year, month, 1, 0, 0, 0, dateTimeKind);

            // Days from the 1st to the first requested week day: if the 1st is a Wednesday (3) and
            // Friday (5) is asked, r = 2, giving the 3rd.
            int r = (int)weekDay - (int)result.DayOfWeek; //days until the first requested week day
            DateTime date = result.AddDays(r < 0 ? r + 7 : r);
            // The position is assumed to count from 1; the 3rd Friday is the first one plus 14
            // days.
            date = date.AddDays((((int)dayOfWeekPositionInMonth) - 1) * 7);
            if (date.Month != month) //the requested position is not in 'this' month
            {
                // One week back is enough only when the requested position is at most one week
                // past the month's end, as with a fifth position.
                return date.AddDays(-7); //Substracting the week to land on the last such week day in the month.
            }
            else
            {
                return date;
            }
        }
        #endregion

        /// <summary>
        /// Local system UTC time.
        /// </summary>
        public static DateTime LocalSystemUtcTime
        {
            // Always from the system clock in UTC.
            get { return DateTime.UtcNow; }
        }
    }
}
