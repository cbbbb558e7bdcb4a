namespace QUAREVIA.Trader.Domain.Instruments.Data.Communication
{
	/// <summary>
	/// Level of quote data an instrument is subscribed to, from its listeners' point of view
	/// (the data server's own levels are QUAREVIA.Market.Domain.Metadata.Protocol.Enums).
	/// Unsubscribe &lt; RealTimeTicks &lt; RealTimeBestBidAskWithVolume &lt; RealTimeDOM.
	/// </summary>
	public enum InstrumentSubscriptionLevel
	{
		/// <summary>Nothing was ever requested.</summary>
		None,
		/// <summary>The level is not known (reset before a full rebuild).</summary>
		Unknown,
		Unsubscribe,
		RealTimeTicks,
		RealTimeBestBidAskWithVolume,
		RealTimeDOM,
		/// <summary>Only master table data is available (nothing subscribed on resubscribe).</summary>
		MasterTableOnly,
		/// <summary>Restore the last explicit level.</summary>
		Resubscribe
	}
}
