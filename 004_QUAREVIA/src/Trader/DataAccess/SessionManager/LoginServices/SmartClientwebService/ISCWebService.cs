using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.Core.ComponentFramework;
using System.Web.Services.Protocols;
using System.Net;
using log4net;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
	/// <summary>
	/// SCWebService component interface
	/// </summary>
	[ComponentName("SCWebService")]
	public interface ISCWebService
	{
		/// <summary>
		/// Occurs when http proxy authentication fails
		/// </summary>
		event Action<IWebProxy> HttpProxyAuthenticationFailed;

		/// <summary>
		/// Checks for update (connection's is asynchronous)
		/// </summary>
		void CheckForUpdate(
			string username,
			string password,
			string version,
			int privateLabel,
			bool isDemo,
			Action<CheckForUpdateResult, Exception> processCheckForUpdate);
		/// <summary>
		/// Gets the feature enablements.
		/// </summary>
		/// <param name="processFeatureEnablement">The process feature enablement.</param>
		void GetFeatureEnablementsAsync(Action<TraderFeatureEnablement[], Exception> processFeatureEnablement);
		
		/// <summary>
		/// Sets the trader acceptance.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="password">The password.</param>
		/// <param name="privateLabel">The private label.</param>
		/// <param name="processSetTraderAcceptance">The process set trader acceptance.</param>
		void SetTraderAcceptance(
			string userName,
			string password,
			int privateLabel,
			Action<SmartClientWebServiceError, Exception> processSetTraderAcceptance);

		/// <summary>
		/// Cancel current operation
		/// </summary>
		void CancelCurrentOperation();
		
		/// <summary>
		/// Gets list of gateway services.
		/// </summary>
		TargetConfiguration[] GetGatewayServiceList();

		/// <summary>
		/// Configures http data to call
		/// </summary>
		void Configure(IEnumerable<string> url, IEnumerable<string> demoUrl);

		/// <summary>
		/// Sends error report
		/// </summary>
		/// <param name="errorReport">The error report</param>
		void SendErrorReport(string errorReport);
		/// <summary>
		/// Requests the demo login.
		/// </summary>
		/// <param name="firstName">The first name.</param>
		/// <param name="lastName">The last name.</param>
		/// <param name="email">The email.</param>
		/// <param name="privateLabel">The private label.</param>
		/// <param name="processRequestDemoLogin">The process request demo login.</param>
		void RequestDemoLogin(string firstName, string lastName, string email, int privateLabel, Action<SmartClientWebServiceError, Exception> processRequestDemoLogin);

		/// <summary>
		/// Parses orders
		/// </summary>
		/// <param name="traderId">Trader Id</param>
		/// <param name="privateLabel">The private label.</param>
		/// <param name="strings">List of string urls</param>
		/// <param name="processParseBatchOrders">Callback function</param>
		void ParseBatchOrders(int traderId, int privateLabel, string[] strings, Action<ParsedOrdersExtDS, Exception> processParseBatchOrders);
	}

}
