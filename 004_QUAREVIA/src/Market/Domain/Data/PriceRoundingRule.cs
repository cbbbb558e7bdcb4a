/*
 * How to round a price: to the lesser, the greater or the nearest allowed value.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum PriceRoundingRule
    {
        ToLesser,
        ToGreater,
        ToNearest
    }
}
