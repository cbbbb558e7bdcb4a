/*
 * Declares authentication, reauthentication, balancing, version and logout operations that report
 * through the AuthServiceCallbacks delegates instead of return values; synchronous and Async
 * variants share one callback shape.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.Core.ComponentFramework;
using log4net;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	/// <summary>
	/// AuthServiceWrapper component interface
	/// </summary>
	[ComponentName("AuthServiceWrapper")]
	internal interface IAuthServiceWrapper
	{
		/// <summary>
		/// Plain EventHandler, so subscribers get nothing beyond the sender and empty event data.
		/// </summary>
		event EventHandler NotAuthenticated;

		void GetVersion(VersionCallback callback);

		void SetAuthServiceUrls(ICollection<string> urls);

		void Authenticate(
			int gwTraderId,
			string gwTraderName,
			string password,
			string gwLocationName,
			AuthenticateCallback callback);

		/// <summary>
		/// Unlike Authenticate, takes no password, only a previous ROM number alongside the trader
		/// identity.
		/// </summary>
		void Reauthenticate(
			int gwTraderId,
			string gwTraderName,
			string gwLocationName,
			uint previousROMNumber,
			bool suppressException,
			AuthenticateCallback callback);
		
		void ReauthenticateAsync(
			int gwTraderId,
			string gwTraderName,
			string gwLocationName,
			uint previousROMNumber,
			bool suppressException,
			AuthenticateCallback callback);

		void BalanceClientAsync(
			uint clientROMNumber,
			byte[] sessionInfo,
			ServiceTypes serviceTypeFlags,
			bool changeLocation,
			bool suppressException,
			BalancingCallback callback);

		void BalanceClient(
			uint clientROMNumber,
			byte[] sessionInfo,
			ServiceTypes serviceTypeFlags,
			bool changeLocation,
			bool suppressException,
			BalancingCallback callback);

		/// <summary>
		/// The only operation without a callback, so callers receive no result or exception from
		/// the logout.
		/// </summary>
		void LogoutAsync(uint clientROMNumber, byte[] sessionInfo);
	}
}
