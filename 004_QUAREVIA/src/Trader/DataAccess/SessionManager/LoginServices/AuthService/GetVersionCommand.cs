/*
 * Fetches the authentication service's version as an asynchronous command: ExecuteWebMethod makes
 * the call and ProcessCommandResult hands the outcome to the callback. The caller always receives
 * a usable Version, because both an unparsable reply and a failed call fall back to the initial
 * version given to the constructor.
 */
using System;

using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;


namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>
    /// Asks the authentication service for its version; a reply that is no version gives the
    /// initial version.
    /// </summary>
    internal sealed class GetVersionCommand : AuthServiceAsyncCommand<Version>
    {
        public GetVersionCommand(Version initialVersion, VersionCallback callback, IAuthServiceProxyHolder proxyHolder)
            : base(proxyHolder.ProxyExecutionStrategy, "GetVersion")
        {
            _initialVersion = initialVersion;
            _callback = callback;
        }

        protected override Version ExecuteWebMethod()
        {
            AuthServiceErrorLoggingUtility.LogWebMethodCall(CommandName + "()", ExecutionUrl);
            string version = ComponentHome<IAuthServiceProxy>.GetComponent().GetVersion();
            Version result;
            // A null or malformed string fails TryParse and yields the initial version; "2.1"
            // parses, "beta" does not.
            return Version.TryParse(version, out result) ? result : _initialVersion;
        }

        protected override void ProcessCommandResult(CommandCompletedEventArgs args)
        {
            // Null is passed as the request status because this call returns none; on error the
            // callback gets the fallback version together with the checked exception.
            Exception exception = args.Error == null
                ? null
                : AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, null, true, ExecutionUrl);
            _callback(args.Error == null ? args.CommandResult : _initialVersion, exception);
        }

        private readonly Version _initialVersion;
        private readonly VersionCallback _callback;
    }
}
