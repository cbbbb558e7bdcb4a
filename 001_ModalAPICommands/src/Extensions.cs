/*
 * Turns values into path keys and aligns times to fixed steps. A default value (null, zero, an
 * empty string or DateTime.MinValue) becomes a wildcard, "*" unless another default is given.
 * Truncate rounds a time down to a whole multiple of a span.
 */
using System;

namespace Modal.API.Commands
{
    public static class Extensions
    {
        public static string ToKey<T>(this T value, string defaultValue = "*")
        {
            // For value types the default counts as empty too, so an account of 0 becomes "*". The
            // default itself goes through ToKey, so a null or empty defaultValue also ends up as
            // "*".
            if (Object.Equals(value, default(T)))
            {
                return defaultValue.ToKey();
            }
            else
            {
                return value.ToString();
            }
        }
    
        public static string ToKey(this string value, string defaultValue = "*")
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue.ToKey();
            }
            else
            {
                return value;
            }
        }
    
        public static string ToKey(this DateTime value, string format, string defaultValue = "*")
        {
            if (value == DateTime.MinValue)
            {
                return defaultValue.ToKey();
            }
            else
            {
                return value.ToString(format);
            }
        }
         
        public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
        {
            if (timeSpan == TimeSpan.Zero) return dateTime;
            if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue) return dateTime; // do not modify "guard" values
            // Drops the remainder of ticks. For example, 125 ticks with a 10-tick span gives 125 %
            // 10 = 5, so the result is 120.
            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }
    }
}
