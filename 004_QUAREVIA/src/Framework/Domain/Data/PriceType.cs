/*
 * Price side with explicit values; Undefined is 0 and therefore what an unset field holds.
 */
namespace QUAREVIA.Framework.Domain.Data
{
    public enum PriceType
    {
        Undefined = 0,
        Ask = 0x41,
        Bid = 0x42
    }
}
