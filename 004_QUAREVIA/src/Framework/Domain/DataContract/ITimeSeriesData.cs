/*
 * A comparable, serializable time-series item with a settable UTC time.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using System;

    public interface ITimeSeriesData : ISerializable, IComparable
    {
        DateTime UtcDateTime { get; set; }
    }
}
