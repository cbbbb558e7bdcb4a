namespace VeltaLia.Cbi
{
	/// <summary>
	/// What a connection's adapter supports; adapters list theirs in Connection.Features.
	/// </summary>
	public enum Feature
	{
		Bars1Minute,
		BarsDaily,
		BarsTick,
		BarsTickIntraday,
		ExtendedExecutionsLookback,
		FundamentalData,
		InstrumentLookup,
		MarketData,
		MarketDepth,
		NativeOcoOrders,
		NativeRealizedProfitLoss,
		News,
		Order,
		OrderChange,
		Quotes1Minute,
		QuotesDaily,
		QuotesTick,
		RequiresExactOrderAction,
		StartOfDayExecutions,
		SynchronousInstrumentLookup
	}
}
