namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Current day fills request and column names.
	/// </summary>
	public static class CurrentDayFillsXMLColumns 
	{		
		/// <summary>
		/// Current day fills request name
		/// </summary>
		public const string RequestName = "getcurrentdayfills";

		/// <summary>
		/// Account ID column name
		/// </summary>
		public const string GWAccountID_columnName = "gwacctid";
		/// <summary>
		/// Contract column name
		/// </summary>
		public const string Contract_columnName = "contract";
		/// <summary>
		/// OptFut column name
		/// </summary>
		public const string FutOpt_columnName = "ctype";
		/// <summary>
		/// Currency column name
		/// </summary>
		public const string Currency_columnName = "currency";
		/// <summary>
		/// Quantity column name
		/// </summary>
		public const string Quantity_columnName = "qty";
		/// <summary>
		/// Side column name
		/// </summary>
		public const string Side_columnName = "side";
		/// <summary>
		/// GMT column name
		/// </summary>
		public const string TradeDate_columnName = "gmttime";
		/// <summary>
		/// Price column name
		/// </summary>
		public const string Price_columnName = "price";
		/// <summary>
		/// Trade ID column name
		/// </summary>
		public const string TradeID_columnName = "gwtradeid";
		/// <summary>
		/// Order ID column name
		/// </summary>
		public const string OrderID_columnName = "gworderid";
		/// <summary>
		/// Transaction ID column name
		/// </summary>
		public const string TransactionID_columnName = "gwtransid";
		/// <summary>
		/// Statement date column name
		/// </summary>
		public const string StatementDate_columnName = "stmtdate";
		/// <summary>
		/// Current day fill display price column name
		/// </summary>
		public const string DisplayPrice_columnName = "dprice";
		/// <summary>
		/// Leg number column name
		/// </summary>
		public const string LegNumber_columnName = "legnum";
		/// <summary>
		/// Unmapped contract name
		/// </summary>
		public const string ExchangeContractName_columnName = "unmapped_contract";
		/// <summary>
		/// Trader full name
		/// </summary>
		public const string TraderFullName_columnName = "trader_name";
	}
}
