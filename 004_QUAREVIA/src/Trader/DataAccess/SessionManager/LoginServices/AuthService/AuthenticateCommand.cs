/*
 * Asynchronous command that authenticates a gateway trader with the auth service. ExecuteWebMethod
 * logs the call and invokes Authenticate on the IAuthServiceProxy component. ProcessCommandResult
 * then logs the returned request status, derives an exception from any web error and the status,
 * and on success checks and logs the result and passes it to the proxy holder before the callback
 * runs. The callback receives the raw result and that exception whatever the outcome.
 */
using System;

using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;


namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    internal sealed class AuthenticateCommand : AuthServiceAsyncCommand<AuthenticationResult>
    {
        #region Constructor

        public AuthenticateCommand(int gwTraderId, string gwTraderName, byte[] password, string gwLocationName, AuthenticateCallback callback, IAuthServiceProxyHolder proxyHolder, string clientInfo)
            : base(proxyHolder.ProxyExecutionStrategy, "AuthenticateCqgtExt")
        {
            _gwTraderId = gwTraderId;
            _gwTraderName = gwTraderName;
            _password = password;
            _gwLocationName = gwLocationName;
            _callback = callback;
            _proxyHolder = proxyHolder;
            _clientInfo = clientInfo;
        }

        #endregion


        #region AuthServiceAsyncCommand<AuthenticationResult> overrides

        protected override AuthenticationResult ExecuteWebMethod()
        {
            // The logged text includes trader name, location, ID and client info, but not the
            // password.
            AuthServiceErrorLoggingUtility.LogWebMethodCall(
                string.Format("{0}({1},{2},{3},{4})", CommandName, _gwTraderName, _gwLocationName, _gwTraderId, _clientInfo),
                ExecutionUrl);
            // Resolves the proxy component at execution time rather than going through the proxy
            // holder given to the constructor.
            return ComponentHome<IAuthServiceProxy>.GetComponent().Authenticate(_gwTraderId, _gwTraderName, _password, _gwLocationName, _clientInfo);
        }

        protected override void ProcessCommandResult(CommandCompletedEventArgs args)
        {
            // Stays null when no result arrived, so logging and the error check see a missing
            // status.
            RequestStatus? requestStatus = null;
            if(args.CommandResult != null)
                requestStatus = args.CommandResult.RequestStatus;

            AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, requestStatus);

            Exception exception =
                AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, requestStatus, true,
                                                                                        ExecutionUrl);
            // A nullable compared with Success is false when null, so a missing result skips this
            // block.
            if (requestStatus == RequestStatus.Success)
            {
                AuthServiceErrorLoggingUtility.CheckAndLogAuthenticationResult(CommandName, ExecutionUrl,
                                                                               args.CommandResult);
                // Only successful results reach the proxy holder.
                _proxyHolder.ProcessNewAuthenticationResult(args.CommandResult);
            }

            _callback(args.CommandResult, exception);
        }

        #endregion


        #region Local Data

        private readonly int _gwTraderId;
        private readonly string _gwTraderName;
        private readonly byte[] _password;
        private readonly string _gwLocationName;
        private readonly string _clientInfo;
        private readonly AuthenticateCallback _callback;
        private readonly IAuthServiceProxyHolder _proxyHolder;

        #endregion
    }
}
