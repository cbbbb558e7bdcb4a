using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.Core.ComponentFramework;
using log4net;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	/// <summary>
	/// The provider of auth service proxy
	/// </summary>
	internal interface IAuthServiceProxyHolder
	{
		/// <summary>
		/// Strategy that decides which failover URL to call next and how long to wait between
		/// attempts.
		/// </summary>
		IProxyExecutionStrategy ProxyExecutionStrategy { get; }

		/// <summary>
		/// Processes authentification result
		/// </summary>
		/// <param name="authResult">What should be precessed</param>
		void ProcessNewAuthenticationResult(AuthenticationResult authResult);

		/// <summary>
		/// Handles "not authenticated" connection errors.
		/// </summary>
		/// <param name="requestStatus">Response from Balancer Service.</param>
		bool CheckNotAuthenticatedState(RequestStatus? requestStatus);

		/// <summary>
		/// Handles error code from response.
		/// </summary>
		void ProcessReportingRequestStatus(RequestStatus requestStatus);
	}

}
