using System;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.Core.ComponentFramework;
using log4net;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	/// <summary>
	/// This interface allows to cover AuthenticationResult with different
	/// execution strategies
	/// </summary>
	public interface IProxyExecutionStrategy
	{
		/// <summary>
		/// Current URL that are going to be used
		/// </summary>
		string CurrentUrl { get; set; }

		/// <summary>
		/// Urls for connecting
		/// </summary>
		FailoverUrlList Urls { get; }

		/// <summary>
		/// if true then infinite failover loop will be used
		/// </summary>
		bool UseInfinitFailoverLoop { get; }

		/// <summary>
		/// Renews connection
		/// It is used to prevent connection to be caching if URL is changed
		/// </summary>
		void RenewConnection();

		/// <summary>
		/// Indicates that last call was successful
		/// This method can be used to set strategy-specific variables
		/// </summary>
		void ReportSucessfulCall();

		/// <summary>
		/// Returns interval between
		/// different authentication attempts
		/// </summary>
		int GetFailoverInterval(Random random);
	}
}
