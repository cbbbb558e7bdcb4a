/*
 * Default order kind: Limit 0, Stop 1, SweepLimit 2.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum DefaultOrderType
    {
        Limit,
        Stop,
        SweepLimit
    }
}
