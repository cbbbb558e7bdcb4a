/*
 * Turns data updates on or off; Enable is 0 and therefore the default.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public enum DataUpdateMode : byte
    {
        Enable,
        Disable
    }
}
