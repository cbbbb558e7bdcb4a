/*
 * Which sessions to keep: all 0, primary only 1, or custom 2.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public enum SessionFilterCode : byte
    {
        All = 0,
        PrimaryOnly = 1,
        Custom = 2
    }
}
