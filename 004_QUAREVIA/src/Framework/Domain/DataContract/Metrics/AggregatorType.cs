/*
 * Byte-valued ways to aggregate metric values; these are the keys of IMetricValue.Data and of its
 * indexers.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
    public enum AggregatorType : byte
    {
        ValueCurrent,
        ValueAverage,
        ValueCount,
        ValueMax,
        ValueMin,
        ValueSum,
        ValueText,
        ValueMedian
    }
}
