namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
	/// <summary>
	/// How open trade equity (or market value of options) counts in the purchasing power.
	/// </summary>
	public enum PurchasingPowerCalculationMode
	{
		/// <summary>No value received yet: margins are not calculated on the client.</summary>
		Disabled,
		/// <summary>The trading system's own figure is used as it is.</summary>
		TradingSystem,
		/// <summary>Open equity does not count.</summary>
		NrlegNone,
		/// <summary>Only losses count; gains do not add purchasing power.</summary>
		NrlegGains,
		/// <summary>Gains and losses count.</summary>
		NrlegAll
	}
}
