/*
 * Session options as uint bits, one per flag, so they combine: IncludeHolidays | AlignToClock is
 * 5.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    using System;

    [Flags]
    public enum SessionFlags : uint
    {
        None = 0,
        IncludeHolidays = 1,
        DailyFromIntraday = 2,
        AlignToClock = 4,
        SymbolDefault = 8
    }
}
