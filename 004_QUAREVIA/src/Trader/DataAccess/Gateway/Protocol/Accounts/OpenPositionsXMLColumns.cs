namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Column names for the open positions query, named by RequestName. The values must match the
	/// column names the gateway returns, character for character. "gwacctid", "stmtdate", "ctype",
	/// "currency", "qty", "side", "price" and "dprice" are shared with CurrentDayFillsXMLColumns;
	/// this query uses "tradedate" where fills use "gmttime".
	/// </summary>
	static public class OpenPositionsXMLColumns 
	{	
		/// <summary>
		/// Open positions request name
		/// </summary>
		public const string RequestName = "getpreviousclosepositions";
		
		/// <summary>
		/// Account ID column name
		/// </summary>
		public const string GWAccountID_columnName = "gwacctid";
		/// <summary>
		/// Statement date column name
		/// </summary>
		public const string StatementDate_columnName = "stmtdate";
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
		/// Trade date column name
		/// </summary>
		public const string TradeDate_columnName = "tradedate";
		/// <summary>
		/// Price column name
		/// </summary>
		public const string Price_columnName = "price";
		/// <summary>
		/// Open positions display price column name
		/// </summary>
		public const string DisplayPrice_columnName = "dprice";
	}
}
