using System;
using System.Collections.Generic;
using System.ComponentModel;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SCWebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
	/// <summary>
	/// Represent a session manager
	/// </summary>
	[ComponentName("SessionManager")]
	public interface ISessionManager
	{
		/// <summary>
		/// Occurs when web authentification fails
		/// </summary>
		event Action<CancelEventArgs> OnReauthenticationError;

		/// <summary>
		/// Authentificated user's name. Empty string if not authenticated.
		/// </summary>
		string UserName { get; }

		/// <summary>
		/// Gets or sets the user's password 
		/// </summary>
		string Password { get; set; }

		/// <summary>
		/// Gets or sets flag indicating whether one-time password is needed
		/// to authenticate the user with the specified credentials.
		/// </summary>
		bool OneTimePasswordNeeded { get; set; }

		/// <summary>
		/// Gets the user's trade id number.
		/// </summary>
		int GatewayTraderId { get; }

		/// <summary>
		/// Gets the list of URL spots for network news.
		/// </summary>
		IEnumerable<string> NewsServers { get; }

		/// <summary>
		/// Gets or sets the user's ftp client ID.
		/// </summary>
		string ClientId { get; set; }

		/// <summary>
		/// Gets a value indicating whether started in demo mode.
		/// If not authenticated returns true.
		/// </summary>
		bool DemoMode { get; }

		/// <summary>
		/// Authentication result of last authentication or default result
		/// if not authenticated.
		/// </summary>
		AuthenticationResult AuthResult { get; }

		/// <summary>
		/// Logon as a user with specified parameters
		/// </summary>
		void Logon(string userName, string password, bool demo, EventHandler<SessionManagerResponseArgs> processLogOnFinished);

		/// <summary>
		/// Logoff authenticated user
		/// </summary>
		void Logoff(EventHandler<SessionManagerResponseArgs> processLogOffFinished);

		/// <summary>
		/// Logoff authenticated user and close all sockets
		/// </summary>
		void LogoffAndCloseChannels();

		/// <summary>
		/// Send logoff request to auth service only
		/// </summary>
		void LogoffFromAuthService();

		/// <summary>
		/// Set urls that will be used for authentification
		/// </summary>
		void SetSCWebService(ICollection<string> urls, ICollection<string> demoUrls);

		/// <summary>
		/// Sends a "set trader acceptance" request.
		/// </summary>
		/// <param name="processSetTraderAcceptance">The processSetTraderAcceptance.</param>
		void SetTraderAcceptance(Action<SmartClientWebServiceError, Exception> processSetTraderAcceptance);

		/// <summary>
		/// Gets a value indicating whether the smart client logged in HTTP web service.
		/// </summary>
		bool IsAuthenticated { get; }
	}
}
