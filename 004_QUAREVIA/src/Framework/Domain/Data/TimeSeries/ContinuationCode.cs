/*
 * Continuation kinds as bytes; NoContinuation is 0 and so the default.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public enum ContinuationCode : byte
    {
        NoContinuation = 0,
        Standard = 1,
        Active = 2,
        Adjusted = 3
    }
}
