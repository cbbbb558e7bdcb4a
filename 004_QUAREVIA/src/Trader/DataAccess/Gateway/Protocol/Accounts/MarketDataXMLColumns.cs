namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Market data request and column names.
	/// </summary>
	public static class MarketDataXMLColumns 
	{
		/// <summary>
		/// Market data request name
		/// </summary>
		public const string RequestName = "getalloweddata";
		/// <summary>
		/// Instrument column name
		/// </summary>
		public const string Instrument_columnName = "instrument";
		/// <summary>
		/// Display scale column name
		/// </summary>
		public const string DisplayScale_columnName = "displaypricescale";
	}
}
