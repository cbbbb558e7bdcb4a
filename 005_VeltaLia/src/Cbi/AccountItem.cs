namespace VeltaLia.Cbi
{
	/// <summary>
	/// This property enum defines possible per-account data points returned on connect.
	/// </summary>
	public enum AccountItem
	{
		/// <summary>
		/// The account balance is available for order initiation.
		/// </summary>
		BuyingPower,

		/// <summary>
		/// The account's cash value.
		/// </summary>
		CashValue,

		/// <summary>
		/// The account's excess cash.
		/// </summary>
		ExcessEquity,

		/// <summary>
		/// The account's initial margin requirement, continually updated.
		/// </summary>
		InitialMargin,

		/// <summary>
		/// The account's initial margin for customer margin at close of trading day.
		/// </summary>
		InitialMarginOvernight,

		/// <summary>
		/// The account's maintenance margin requirement, continually updated.
		/// </summary>
		MaintenanceMargin,

		/// <summary>
		/// The account's maintenance margin for customer margin at close of trading day.
		/// </summary>
		MaintenanceMarginOvernight,

		/// <summary>
		/// The account's net liquidation.
		/// </summary>
		NetLiquidation,

		/// <summary>
		/// NetLiquidationByCurrency.
		/// </summary>
		NetLiquidationByCurrency,

		/// <summary>
		/// The account's cumulative realized profit.
		/// </summary>
		RealizedProfitLoss,

		/// <summary>
		/// The DVP and DFP cash that is in the account.
		/// </summary>
		TotalCashBalance,
		
		/// <summary>
		/// Unknown is pinned to 99, leaving a gap after TotalCashBalance (10), so items appended
		/// before it do not move Unknown. Earlier members have implicit values, so inserting one
		/// mid-list shifts all later ones.
		/// </summary>
		Unknown	= 99
	}
}
