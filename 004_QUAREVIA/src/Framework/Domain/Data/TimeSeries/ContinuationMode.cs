/*
 * Continuation mode as a byte: none 0, by commodity 1, by contract 2.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public enum ContinuationMode : byte
    {
        None = 0,
        Commodity = 1,
        Contract = 2
    }
}
