namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Account instruments request and column names.
	/// </summary>
	public static class AccountInstrumentsXMLColumns
	{
		/// <summary>
		/// Account instruments request name
		/// </summary>
		public const string RequestName = "allowedinstruments";

		/// <summary>
		/// Account ID column name
		/// </summary>
		public const string AccountID_columnName = "acctid";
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
