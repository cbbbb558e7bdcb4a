using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	/// <summary>
	/// Proxy to the authentication service.
	/// </summary>
	[ComponentName("AuthServiceProxy")]
	public interface IAuthServiceProxy
	{
		/// <summary>
		/// Gets underling service's url.
		/// </summary>
		string Url { get; set; }

		/// <summary>
		/// Authenticate user's with the authService
		/// </summary>
		AuthenticationResult Authenticate(int gwTraderId, string gwTraderName, byte[] password, string gwLocationCode, string clientInfo);

		/// <summary>
		/// Reauhorizes item loggedout because of network error
		/// </summary>
		AuthenticationResult ReauthenticateCqgt(int gwTraderId, string gwTraderName, string gwLocationCode, uint previousRomNumber, string clientInfo);

		/// <summary>
		/// Balanced service
		/// </summary>
		BalancingResult BalanceClient(uint clientRomNumber, byte[] sessionInfo,
			ServiceTypes type, bool changeLocation);

		/// <summary>
		/// Get version.
		/// </summary>
		string GetVersion();

		/// <summary>
		/// Logout with service
		/// </summary>
		RequestStatus LogOut(uint clientRomNumber, byte[] sessionInfo);

		/// <summary>
		/// Report service, that client still logged in
		/// </summary>
		RequestStatus ReportClientActivity(uint clientRomNumber, byte[] sessionInfo);

		/// <summary>
		/// Tries to find new URL. 
		/// </summary>
		void Discover();
	}
}
