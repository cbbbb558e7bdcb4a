/*
 * Tick kinds as uint bit flags; Default 0 sets none, and Bid | Ask | Trade is 7.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    using System;

    [Flags]
    public enum TickFilters : uint
    {
        Default = 0,
        Bid = 1,
        Ask = 2,
        Trade = 4,
        Settlement = 8,
        BidHigh = 0x10,
        AskLow = 0x20
    }
}
