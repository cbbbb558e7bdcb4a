/*
 * A parsed message with its multicaster group id and its time series data.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface IParserMessage
    {
        int MulticasterGroupID { get; }
        ITimeSeriesData TimeSeriesData { get; }
    }
}
