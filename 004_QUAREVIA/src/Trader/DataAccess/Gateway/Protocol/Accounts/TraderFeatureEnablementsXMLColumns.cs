namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Trader feature enablements request and column names.
	/// </summary>
	public static class TraderFeatureEnablementsXMLColumns
	{
		/// <summary>
		/// Feature enablements request name
		/// </summary>
		public const string RequestName = "traderfeatureenablements";

		/// <summary>
		/// Enablement id column name
		/// </summary>
		public const string EnablementId_columnName = "enablementid";
	}
}
