/*
 * Callback signatures for auth service calls; each delegate takes a result together with an
 * exception in one call.
 */
using System;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	internal delegate void AuthenticateCallback(AuthenticationResult result, Exception exception);
	internal delegate void BalancingCallback(BalancingResult result, Exception exception);
	internal delegate void VersionCallback(Version result, Exception exception);
}
