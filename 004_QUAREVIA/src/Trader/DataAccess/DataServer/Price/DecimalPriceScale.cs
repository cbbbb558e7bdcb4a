namespace QUAREVIA.Trader.DataAccess.DataServer.Price
{
    /// <summary>Number of decimal places of a scaled price (0 to 7); None is a whole price.</summary>
    public enum DecimalPriceScale
    {
        None = 0
    }
}
