/*
 * Formats DateTime values for display in the current or the invariant culture. Patterns are built
 * from the culture's short date, short time and long time patterns. Two time-only patterns are
 * cached in static fields from the current time separator, and RefreshCachedDateTimeFormat
 * rebuilds them so they follow a culture change. Month-day patterns drop the year but keep the
 * short date pattern's month/day order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace QUAREVIA.Trader.Core.Utility
{
    public static class TimeUtilities
    {
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Sonarqube trader build issue with the CMQ origional trader")]
        public static string ShortDateStringFromUTCDateWithOptionalTime(DateTime date)
        {
            // Any time other than exactly midnight is treated as UTC and converted to local. A
            // midnight value is shown as is, as a date only.
            if (date.TimeOfDay.TotalMinutes != 0)
                date = DisplayTimeFromUtc(date);
            return date.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
        }

        public static DateTime DisplayTimeFromUtc(DateTime utcTime)
        {
            // A value already marked Local comes back unchanged; an Unspecified value is treated
            // as UTC.
            return utcTime.ToLocalTime();
        }

        public static string GetLocalizedFormattedTime(DateTime time)
        {
            // Uses the cached 24-hour pattern with seconds, whatever the culture's own time
            // pattern.
            return time.ToString(_defaultCQGTCaptionTimePattern);
        }

        public static string GetLocalizedFormattedTimeShort(DateTime time)
        {
            return time.ToString(_localizedTimePatternShort);
        }

        public static string GetInvariantFormattedTransactionTime(DateTime transactionTime,
            Boolean showMilliseconds)
        {
            return getCustomFormattedTransactionTime(transactionTime, showMilliseconds, DateTimeFormatInfo.InvariantInfo);
        }

        public static string GetLocalizedFormattedTransactionTime(DateTime transactionTime,
            Boolean showMilliseconds)
        {
            return getCustomFormattedTransactionTime(transactionTime, showMilliseconds, DateTimeFormatInfo.CurrentInfo);
        }

        public static string GetInvariantFormattedShortMonthDayTime(DateTime displayTime)
        {
            return getCustomShortMonthDayTime(displayTime, DateTimeFormatInfo.InvariantInfo);
        }

        public static string GetInvariantFormattedForGoodTillTime(DateTime displayTime)
		{
			return getInvariantFormattedForGttGtd(displayTime, true);
		}

        public static string GetInvariantFormattedForGoodTillDate(DateTime displayTime)
        {
            return getInvariantFormattedForGttGtd(displayTime, false);
        }

        public static string GetLocalizedFormattedShortMonthDayTime(DateTime displayTime)
        {
            return getCustomShortMonthDayTime(displayTime, DateTimeFormatInfo.CurrentInfo);
        }

		private static string getInvariantFormattedForGttGtd(DateTime displayTime, bool showTime)
		{
		    var format = DateTimeFormatInfo.InvariantInfo;
		    // Dates in the current year get month and day only; other years get the full short
		    // date.
		    var shortDatePattern = displayTime.Year == DateTime.Today.Year ? getShortMonthDayPattern(format) : format.ShortDatePattern;
			var shortDate = displayTime.ToString(shortDatePattern, CultureInfo.InvariantCulture);
            if (showTime)
                return string.Format("{0} {1}", shortDate, displayTime.ToString(getCustomTimeFormatPattern(false, format), CultureInfo.InvariantCulture));
		    
            return shortDate;
        }

        private static string getCustomFormattedTransactionTime(DateTime transactionTime,
            Boolean showMilliseconds,
            DateTimeFormatInfo dateTimeFormatInfo)
        {
            // Date and time are joined by a space, both formatted with the given culture's
            // patterns.
            return string.Format("{0} {1}",
                transactionTime.ToString(dateTimeFormatInfo.ShortDatePattern, dateTimeFormatInfo),
                transactionTime.ToString(getCustomTimeFormatPattern(showMilliseconds, dateTimeFormatInfo), dateTimeFormatInfo));
        }

        private static string getCustomShortMonthDayTime(DateTime displayTime,
            DateTimeFormatInfo dateTimeFormatInfo)
        {
            DateTime now = DateTime.Today;
            // Today is midnight, so values on today's date show only the time.
            // Values on any other date get a date prefix.
            if (displayTime.Date == now)
            {
                return displayTime.ToString(getCustomTimeFormatPattern(false, dateTimeFormatInfo), dateTimeFormatInfo);
            }

            string shortDatePattern;
            // Within the current year the year is left out of the date prefix.
            if (displayTime.Year == now.Year)
            {
                shortDatePattern = getShortMonthDayPattern(dateTimeFormatInfo);
            }
            else
            {
                shortDatePattern = dateTimeFormatInfo.ShortDatePattern;
            }

            string datePart = displayTime.ToString(shortDatePattern, dateTimeFormatInfo);
            return string.Format("{0} {1}", datePart, displayTime.ToString(getCustomTimeFormatPattern(false, dateTimeFormatInfo), dateTimeFormatInfo));
        }

	    [SuppressMessage("Microsoft.Naming", "CA1308:NormalizeStringsToUppercase")]
        private static string getShortMonthDayPattern(DateTimeFormatInfo dateTimeFormatInfo)
        {
            string shortDatePattern = dateTimeFormatInfo.ShortDatePattern;
            int monthIndex = shortDatePattern.IndexOf(_monthLetter);
            int dayIndex = shortDatePattern.IndexOf(_dayLetter);
            // With "MM/dd/yyyy" the month comes first, so the result is "M/d". With "dd.MM.yyyy"
            // the month index is larger, so the result is "d.M" with the current separator.
            string shortMonthDayPattern = monthIndex > dayIndex ?
                "{0}{2}{1}" : "{1}{2}{0}";
            return string.Format(shortMonthDayPattern, _dayLetter, _monthLetter, DateTimeFormatInfo.CurrentInfo.DateSeparator);
        }

        private static string getCustomTimeFormatPattern(Boolean showMilliseconds,
            DateTimeFormatInfo dateTimeFormatInfo)
        {
            if (!showMilliseconds)
            {
                return dateTimeFormatInfo.ShortTimePattern;
            }
            // ".fff" goes right after the last 's' of the long time pattern. "HH:mm:ss" becomes
            // "HH:mm:ss.fff" and "h:mm:ss tt" becomes "h:mm:ss.fff tt".
            string longTimePattern = dateTimeFormatInfo.LongTimePattern;
            int indexOfSeconds = longTimePattern.LastIndexOf(_secondsLetter);
            if (indexOfSeconds == -1)
            {
                // A long time pattern with no seconds falls back to "HH:mm:ss.fff".
                return _defaultTimePattern + _milisecondsPattern;
            }
            return longTimePattern.Insert(indexOfSeconds + 1, _milisecondsPattern);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1311:SpecifyCultureForChangeCasingForProcessedInput", Justification = "We deliberately need to work with a known culture here.  This is based upon the CMT")]
        private static string getCQGTCaptionTimeFormatPattern()
        {
            // With ':' as the separator this gives "HH:mm:ss", always 24-hour.
            return string.Format("HH{0}mm{0}ss", DateTimeFormatInfo.CurrentInfo.TimeSeparator);
        }

        private static string getLocalizedTimePatternShort()
        {
            return string.Format("HH{0}mm", DateTimeFormatInfo.CurrentInfo.TimeSeparator);
        }

        public static void RefreshCachedDateTimeFormat()
        {
            _defaultCQGTCaptionTimePattern = getCQGTCaptionTimeFormatPattern();
            _localizedTimePatternShort = getLocalizedTimePatternShort();
        }

        private static readonly String _milisecondsPattern = ".fff";
        private static readonly Char _monthLetter = 'M';
        private static readonly Char _dayLetter = 'd';
        private static readonly Char _secondsLetter = 's';
        private static readonly String _defaultTimePattern = "HH:mm:ss";
        /// <summary>
        /// Built from the culture current when the class is first used; they stay unchanged until
        /// RefreshCachedDateTimeFormat runs.
        /// </summary>
        private static String _defaultCQGTCaptionTimePattern = getCQGTCaptionTimeFormatPattern();
        private static String _localizedTimePatternShort = getLocalizedTimePatternShort();
    }
}
