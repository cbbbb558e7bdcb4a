/*
 * Byte-valued ways to express a price, numbered 0 to 6 with Default as 0.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    using System;

    public enum PriceScale : byte
    {
        Default = 0,
        Decimal = 1,
        Normalized = 2,
        Currency = 3,
        True = 4,
        Display = 5,
        FormattedString = 6
    }
}
