namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// Which quotes may set an instrument's session high and low.
	/// </summary>
	public enum HighLowRule
	{
		/// <summary>A bid above the high or an ask below the low sets it, except as the first quote.</summary>
		BidHighAskLowButNotFirst,
		/// <summary>A bid above the high or an ask below the low sets it, even as the first quote.</summary>
		BidHighAskLowCanBeFirst,
		/// <summary>Trades, bids and asks all set the high and low.</summary>
		BidOrAskHighOrLow,
		/// <summary>Only trades set the high and low.</summary>
		NoBidHighOrAskLow
	}
}
