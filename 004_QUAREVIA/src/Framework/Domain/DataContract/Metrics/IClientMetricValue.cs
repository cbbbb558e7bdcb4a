/*
 * Serializable pairing of a client system id with a metric value.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
    public interface IClientMetricValue : ISerializable
    {
        int ClientSystemId { get; }
        IMetricValue MetricValue { get; }
    }
}
