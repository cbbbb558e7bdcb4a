namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Account balance request and column names.
	/// </summary>
	public static class AccountBalanceXMLColumns
	{
		/// <summary>
		/// Account balance request name
		/// </summary>
		public const string RequestName = "getpreviousbalances";

		/// <summary>
		/// Account ID column name
		/// </summary>
		public const string GWAccountID_columnName = "gwacctid";
		/// <summary>
		/// Statement date column name
		/// </summary>
		public const string StatementDate_columnName = "stmtdate";
		/// <summary>
		/// Currency column name
		/// </summary>
		public const string Currency_columnName = "currency";
		/// <summary>
		/// Balance column name
		/// </summary>
		public const string Balance_columnName = "balance";
		/// <summary>
		/// Total value column name
		/// </summary>
		public const string TotalValue_columnName = "totalvalue";
		/// <summary>
		/// OTE column name
		/// </summary>
		public const string OTE_columnName = "ote";
		/// <summary>
		/// UPL column name
		/// </summary>
		public const string UPL_columnName = "upl";
		/// <summary>
		/// MVO column name
		/// </summary>
		public const string MVO_columnName = "mvo";
		/// <summary>
		/// Cash excess column name
		/// </summary>
		public const string CashExcess_columnName = "cashexcess";
		/// <summary>
		/// Collaterals column name
		/// </summary>
		public const string Collaterals_columnName = "collaterals";
		/// <summary>
		/// Initial margin column name
		/// </summary>
		public const string InitMargin_columnName = "initmargin";
		/// <summary>
		/// Maintenance margin column name
		/// </summary>
		public const string MaintMargin_columnName = "maintmargin";
	}
}
