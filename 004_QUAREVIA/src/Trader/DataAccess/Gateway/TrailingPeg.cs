namespace QUAREVIA.Trader.DataAccess.Gateway
{
	/// <summary>
	/// Price a trailing order is pegged to.
	/// </summary>
	public enum TrailingPeg
	{
		/// <summary>
		/// Best bid price.
		/// </summary>
		BestBid,

		/// <summary>
		/// Best ask price.
		/// </summary>
		BestAsk,

		/// <summary>
		/// Last trade price.
		/// </summary>
		LastTrade,

		/// <summary>
		/// Undefined peg.
		/// </summary>
		Undefined
	}
}
