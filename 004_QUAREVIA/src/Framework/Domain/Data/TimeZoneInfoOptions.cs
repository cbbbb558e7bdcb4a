/*
 * Internal flags with one bit each, None 1 and NoThrowOnInvalidTime 2; set together they make 3.
 */
namespace QUAREVIA.Framework.Domain.Data
{
    using System;

    [Flags]
    internal enum TimeZoneInfoOptions
    {
        None = 1,
        NoThrowOnInvalidTime = 2
    }
}
