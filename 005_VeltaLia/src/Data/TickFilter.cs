namespace VeltaLia.Data
{
	/// <summary>
	/// Tick filter of a market data stream; MarketData.Start creates the one named
	/// "VeltaLia.Data.DefaultTickFilter" and hands it the TickFilterOffset setting (seconds between
	/// the start and end of a market data push that still belong to the initial bar).
	/// </summary>
	public abstract class TickFilter
	{
		internal double filterOffset;
	}

	public class DefaultTickFilter : TickFilter
	{
	}
}
