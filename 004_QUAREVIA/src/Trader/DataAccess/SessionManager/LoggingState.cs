namespace QUAREVIA.Trader.DataAccess.SessionManager
{
	/// <summary>
	/// Logging state of the user.
	/// </summary>
	public enum LoggingState
	{
		/// <summary>
		/// User is logged on.
		/// </summary>
		LoggedOn = 0,

		/// <summary>
		/// User is logged off.
		/// </summary>
		LoggedOff = 1
	}
}
