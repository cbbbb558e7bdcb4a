/*
 * When to recalculate, as bytes 0 to 3: no updates, every tick, end of bar, or end of bar and
 * period.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public enum RecalculationModeCode : byte
    {
        NoUpdates = 0,
        EveryTick = 1,
        EndOfBar = 2,
        EndOfBarAndPeriod = 3
    }
}
