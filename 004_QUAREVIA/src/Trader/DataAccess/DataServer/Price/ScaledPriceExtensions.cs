/*
 * Lets GetDecimalPriceSafe be called on a ScaledPrice value; it only forwards to the static
 * method.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Price
{
    /// <summary>Instance form of <see cref="ScaledPrice.GetDecimalPriceSafe(ScaledPrice)"/>.</summary>
    public static class ScaledPriceExtensions
    {
        public static decimal GetDecimalPriceSafe(this ScaledPrice scaledPrice)
        {
            return ScaledPrice.GetDecimalPriceSafe(scaledPrice);
        }
    }
}
