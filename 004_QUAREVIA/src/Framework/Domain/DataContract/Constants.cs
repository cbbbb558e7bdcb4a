using System;

namespace QUAREVIA.Framework.Domain.DataContract
{
    /// <summary>
    /// Class containing common constants for QUAREVIA.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Format string to convert a DateTime object into logical sortable string, not subject to locale change.
        /// </summary>
        public const string DateTimeFormatSpec = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Standard email suffix for QUAREVIA.
        /// </summary>
        public const string QUAREVIA_EMAIL_POSTFIX = "@vendor.example";

        /// <summary>
        /// Minimum value for double.
        /// </summary>
        public const double MinDoubleValue = -1e28;

        /// <summary>
        /// Maximum value for double.
        /// </summary>
        public const double MaxDoubleValue = 1e28;

        /// <summary>
        /// One to compare against for double number.
        /// </summary>
        public const double DoubleOne = 1.0;

        /// <summary>
        /// Zero to compare against for double number.
        /// </summary>
        public const double DoubleZero = 0.0;

        /// <summary>
        /// This is an IPC channel port setting key, not the port number.
        /// </summary>
        public static readonly string CustomerExperienceExternalDataSinkPort = "ExternalDataSinkIpcServerChannelPort";

        /// <summary>
        /// Minus one to compare against for double number.
        /// </summary>
        public const double DoubleMinusOne = -1.0;

        /// <summary>
        /// Smallest float value that we care about.
        /// </summary>
        public const double MinFloatValue = -3.40282346638528859e38;

        /// <summary>
        /// Largest float value that we care about.
        /// </summary>
        public const double MaxFloatValue = 3.40282346638528859e38;

        /// <summary>
        /// Smallest integer value that we care about.
        /// </summary>
        public const int MinIntValue = -2147483648;

        /// <summary>
        /// Largest integer value that we care about.
        /// </summary>
        public const int MaxIntValue = 2147483647;

        /// <summary>
        /// Smallest unsigned integer value that we care about.
        /// </summary>
        public const uint MinUIntValue = 0;

        /// <summary>
        /// Largest unsigned integer value that we care about.
        /// </summary>
        public const uint MaxUIntValue = 4294967295;

        /// <summary>
        /// Smallest long value that we care about.
        /// </summary>
        public const long MinLongValue = -9223372036854775808;

        /// <summary>
        /// Biggest long value that we care about.
        /// </summary>
        public const long MaxLongValue = 9223372036854775807;

        /// <summary>
        /// Smallest unsigned long value that we care about.
        /// </summary>
        public const ulong MinULongValue = 0;

        /// <summary>
        /// Biggest unsigned long value that we care about.
        /// </summary>
        public const ulong MaxULongValue = 10000000000000000000;

        /// <summary>
        /// Smallest byte value that we care about.
        /// </summary>
        public const byte MinByteValue = 0;

        /// <summary>
        /// Biggest byte value that we care about.
        /// </summary>
        public const byte MaxByteValue = 255;

    }
}
