/*
 * Session group choice: QuareviaStandard 0 or Custom 1.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public enum SessionGroupCode : byte
    {
        QuareviaStandard = 0,
        Custom = 1
    }
}
