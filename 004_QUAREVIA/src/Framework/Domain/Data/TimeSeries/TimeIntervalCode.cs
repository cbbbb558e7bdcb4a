/*
 * Bar interval codes as bytes; values rise with period length, from Minutely 0 to Yearly 6.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public enum TimeIntervalCode : byte
    {
        Minutely = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3,
        Quarterly = 4,
        Semiannual = 5,
        Yearly = 6
    }
}
