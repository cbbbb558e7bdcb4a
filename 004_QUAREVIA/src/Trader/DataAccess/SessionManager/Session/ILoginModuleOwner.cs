using System;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
	/// <summary>
	/// Represents an owner for login module service (i.e. a class that can own a module).
	/// </summary>
	internal interface ILoginModuleOwner
	{
		/// <summary>
		/// Gets resource id of name of the system that module logins to (i.e. gateway, timeseries quotes, ims).
		/// </summary>
		string SystemNameResourceId { get;}
		
		/// <summary>
		/// Notifies owner that session has been sucessfully connected.
		/// </summary>
		void NotifySessionConnected();

		/// <summary>
		/// Notifies owner that session has been closed.
		/// </summary>
		void NotifySessionClosed();

		/// <summary>
		/// Notifies owner that connection to session has been failed.
		/// </summary>
		void NotifyConnectionFailed(Exception exception);
	}
}
