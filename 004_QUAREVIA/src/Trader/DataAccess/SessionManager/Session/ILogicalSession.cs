using System;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
	/// <summary>
	/// The flag tells handlers whether the quality actually changed or was only re-reported.
	/// </summary>
	public delegate void ConnectionQualityHandler(bool isChanged);

	/// <summary>
	/// Provides session interface for session manager users
	/// </summary>
	public interface ILogicalSession
	{
		/// <summary>
		/// Occurs when state is changed
		/// </summary>
		event EventHandler<StateChangedEventArgs> StateChanged;

		/// <summary>
		///Occurs when logical channel could not be connected
		/// </summary>
		event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;

		/// <summary>
		/// Gets current state value.
		/// </summary>
		LogicalSessionStates State { get;}

		/// <summary>
		/// Gets value indicating if client is connected or not.
		/// </summary>
		bool IsConnected { get;}

		/// <summary>
		/// Gets value indicating if the session has a connection available should try to connect/reconnect
		/// </summary>
		bool ConnectionAvailable { get; }

		/// <summary>
		/// Gets value indicating if client is closed or not.
		/// </summary>
		bool IsClosed { get;}

		/// <summary>
		/// Gets the name of a host we are connected to
		/// </summary>
		string HostName { [System.Diagnostics.DebuggerStepThrough] get; }

		/// <summary>
		/// Gets connection quality.
		/// </summary>
		ConnectionQuality ConnectionQuality { [System.Diagnostics.DebuggerStepThrough] get; }

		/// <summary>
		/// Connects client to session
		/// </summary>
		void Connect();

		/// <summary>
		/// Disconnect with session
		/// </summary>
		void Disconnect();

		/// <summary>
		/// Gets system name
		/// </summary>
		string SystemName { get;}
	}
}
