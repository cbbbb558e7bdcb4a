namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Order enablements request and column names.
	/// </summary>
	public static class OrderEnablementsXMLColumns 
	{
		/// <summary>
		/// Order enablements request name
		/// </summary>
		public const string RequestName = "orderenablements";

		/// <summary>
		/// FCM ID column name
		/// </summary>
		public const string FCMID_columnName = "fcmid";
		/// <summary>
		/// Instrument column name
		/// </summary>
		public const string Instrument_columnName = "instrument";
		/// <summary>
		/// Enablements column name
		/// </summary>
		public const string Enablements_columnName = "enablement";
	}
}
