namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
	/// <summary>
	/// States of a logical session.
	/// </summary>
	public enum LogicalSessionStates : byte
	{
		/// <summary>
		/// Session is connected.
		/// </summary>
		Connected = 0,

		/// <summary>
		/// Session is connecting.
		/// </summary>
		Connecting = 1,

		/// <summary>
		/// Session is reconnecting.
		/// </summary>
		Reconnecting = 2,

		/// <summary>
		/// Session is logging off.
		/// </summary>
		LoggingOff = 3,

		/// <summary>
		/// Session is not connected.
		/// </summary>
		NotConnected = 4,

		/// <summary>
		/// Session is closed.
		/// </summary>
		Closed = 5
	}
}
