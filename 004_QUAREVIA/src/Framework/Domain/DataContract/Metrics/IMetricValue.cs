/*
 * A timed metric value that holds aggregated figures for each aggregator type.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
    using System;
    using System.Collections.Generic;

    public interface IMetricValue : ITimeSeriesData, ISerializable, IComparable
    {
        IDictionary<AggregatorType, AggregatorData> Data { get; }
        ICollection<string> GetAggregatorKeys(AggregatorType aggregator);
        ICollection<AggregatorType> GetAggregatorTypes();
        int MetricId { get; }
        double this[AggregatorType aggregator] { get; }
        /// <summary>
        /// The two-argument indexer reads one keyed figure. GetAggregatorKeys lists an aggregator's
        /// keys, and GetAggregatorTypes lists the aggregators present.
        /// </summary>
        double this[AggregatorType aggregator, string key] { get; }
    }
}
