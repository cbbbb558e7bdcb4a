namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
	/// <summary>
	/// Severity of a gateway message.
	/// </summary>
	public enum MessageSeverity
	{
		/// <summary>
		/// Log message.
		/// </summary>
		Log = 0,

		/// <summary>
		/// Information message.
		/// </summary>
		Info = 1,

		/// <summary>
		/// Warning message.
		/// </summary>
		Warning = 2,

		/// <summary>
		/// Error message.
		/// </summary>
		Error = 3
	}
}
