using System;

namespace QUAREVIA.Framework.Domain.Data
{
    public static class TimeConverter
    {
        public const string CENTRAL_STANDARD_TIME_ID = "Central Standard Time";
        /// <summary>
        /// The zone is looked up once, when the class is first used. If the system has no zone with
        /// this id, the type initializer fails.
        /// </summary>
        /// <summary>
        /// The same zone under the id that systems other than Windows (Mono on Linux) know.
        /// </summary>
        public const string CENTRAL_STANDARD_TIME_IANA_ID = "America/Chicago";
        private static readonly TimeZoneInfo _lineTimeTimeZoneInfo = findLineTimeZone();

        private static TimeZoneInfo findLineTimeZone()
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(CENTRAL_STANDARD_TIME_ID);
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById(CENTRAL_STANDARD_TIME_IANA_ID);
            }
        }

        public static DateTime ConvertLineTimeToUtc(DateTime linetime) 
        {
            // The kind is forced to Unspecified so ConvertTimeToUtc treats the value as wall-clock
            // line time. A Local or Utc kind that does not match the zone would make it throw.
            DateTime unspecifiedKindDateTime = DateTime.SpecifyKind(linetime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(unspecifiedKindDateTime, _lineTimeTimeZoneInfo);
        }

        public static DateTime ConvertUtcToLineTime(DateTime utcTime)
        {
            // The kind is forced to Utc, so the value is always taken as UTC whatever kind it
            // arrived with.
            DateTime utcKindDateTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utcKindDateTime, _lineTimeTimeZoneInfo);
        }
    }
}
