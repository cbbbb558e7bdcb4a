using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
	/// <summary>
	/// Enabled order durations.
	/// </summary>
	[Flags]
	public enum EnablementsOrderDuration
	{
		/// <summary>No duration.</summary>
		NONE = 0,
		/// <summary>Day.</summary>
		DAY = 1,
		/// <summary>Good till canceled.</summary>
		GTC = 2,
		/// <summary>Good till date.</summary>
		GTD = 4,
		/// <summary>On open.</summary>
		OO = 8,
		/// <summary>Fill and kill.</summary>
		FAK = 16,
		/// <summary>Fill or kill.</summary>
		FOK = 32,
		/// <summary>On close.</summary>
		OC = 64,
		/// <summary>Good till time.</summary>
		GTT = 128
	}

	/// <summary>
	/// Enabled order modifiers.
	/// </summary>
	[Flags]
	public enum EnablementsOrderModifier
	{
		/// <summary>No instructions.</summary>
		WITHOUTINSTRUCTIONS = 0,
		/// <summary>All or none.</summary>
		AON = 1,
		/// <summary>Iceberg.</summary>
		ICBRG = 2,
		/// <summary>Quantity triggered stop.</summary>
		QTS = 4,
		/// <summary>Trailing.</summary>
		TRAIL = 8,
		/// <summary>Reserved.</summary>
		RESERVED10 = 16,
		/// <summary>Funari.</summary>
		FUNARI = 32,
		/// <summary>Market if touched.</summary>
		MIT = 64
	}

	/// <summary>
	/// Enabled order types.
	/// </summary>
	public enum EnablementsOrderType
	{
		/// <summary>Market.</summary>
		Market = 1,
		/// <summary>Limit.</summary>
		Limit = 2,
		/// <summary>Stop.</summary>
		Stop = 3,
		/// <summary>Stop limit.</summary>
		StopLimit = 4,
		/// <summary>Synthetic market.</summary>
		SyntheticMarket = 5,
		/// <summary>Synthetic stop.</summary>
		SyntheticStop = 6,
		/// <summary>Synthetic stop limit.</summary>
		SyntheticStopLimit = 7,
		/// <summary>Synthetic limit.</summary>
		SyntheticLimit = 10
	}

	/// <summary>
	/// Trading interface enablements.
	/// </summary>
	[Flags]
	public enum TradingInterfaceEnablements : ushort
	{
		/// <summary>None.</summary>
		None = 0,
		/// <summary>No enablement known yet: nothing is enabled.</summary>
		Blank = None,
		/// <summary>Obsolete.</summary>
		Obsolete0 = 1,
		/// <summary>Obsolete.</summary>
		Obsolete1 = 2,
		/// <summary>Obsolete.</summary>
		Obsolete2 = 4,
		/// <summary>Skip confirmations outside fast click.</summary>
		SkipNonFastClickConfirmations = 8,
		/// <summary>Skip confirmations outside DOM trader fast click.</summary>
		SkipNonDDTFastClickConfirmations = 16,
		/// <summary>Heads up.</summary>
		HeadsUp = 32,
		/// <summary>Order view.</summary>
		OrderView = 64,
		/// <summary>Obsolete.</summary>
		Obsolete7 = 128,
		/// <summary>Responsive DOM trader.</summary>
		ResponsiveDOMTrader = 256,
		/// <summary>Dynamic DOM trader.</summary>
		DynamicDOMTrader = 512,
		/// <summary>Price fast click.</summary>
		PriceFastClick = 1024,
		/// <summary>Buy/sell fast click.</summary>
		BuySellFastClick = 2048,
		/// <summary>Skip DOM trader fast click confirmations.</summary>
		SkipDDTFastClickConfirmations = 4096,
		/// <summary>Obsolete.</summary>
		Obsolete13 = 8192,
		/// <summary>Obsolete.</summary>
		Obsolete14 = 16384,
		/// <summary>Obsolete.</summary>
		Obsolete15 = 32768,
		/// <summary>All non-obsolete enablements.</summary>
		All = SkipNonFastClickConfirmations | SkipNonDDTFastClickConfirmations | HeadsUp | OrderView
			| ResponsiveDOMTrader | DynamicDOMTrader | PriceFastClick | BuySellFastClick | SkipDDTFastClickConfirmations
	}
}
