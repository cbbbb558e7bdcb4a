/*
 * Side of an order; Buy is 0 and so the default.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum OrderSide
    {
        Buy,
        Sell
    }
}
