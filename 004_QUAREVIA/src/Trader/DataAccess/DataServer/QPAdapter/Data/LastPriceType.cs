namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
    /// <summary>The side the last price was on.</summary>
    public enum LastPriceType
    {
        Trade = 0,
        Bid = 1,
        Ask = 2,
        Settlement = 3
    }

    /// <summary>Direction of the last price change.</summary>
    public enum PriceDirection
    {
        Flat = 0,
        Up = 1,
        Down = 2
    }
}
