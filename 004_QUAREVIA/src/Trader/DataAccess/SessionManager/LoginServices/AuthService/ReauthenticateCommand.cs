/*
 * Runs the reauthentication web call as an asynchronous command that holds the trader's identity,
 * the previous ROM number and the client info. ExecuteWebMethod logs the call and invokes the
 * proxy. ProcessCommandResult reads the request status, derives an exception from the error and
 * status, and on success hands the new result to the proxy holder. The callback always runs last,
 * with the raw result and that exception, which may be null.
 */
using System;

using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;


namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>Authenticates again after the connection was lost, keeping the previous ROM number when it can.</summary>
    internal sealed class ReauthenticateCommand : AuthServiceAsyncCommand<AuthenticationResult>
    {
        public ReauthenticateCommand(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber,
            bool suppressException, AuthenticateCallback callback, IAuthServiceProxyHolder proxyHolder, string clientInfo)
            : base(proxyHolder.ProxyExecutionStrategy, "ReauthenticateCqgtExt")
        {
            _gwTraderId = gwTraderId;
            _gwTraderName = gwTraderName;
            _gwLocationName = gwLocationName;
            _previousROMNumber = previousROMNumber;
            _suppressException = suppressException;
            _callback = callback;
            _proxyHolder = proxyHolder;
            _clientInfo = clientInfo;
        }

        protected override AuthenticationResult ExecuteWebMethod()
        {
            AuthServiceErrorLoggingUtility.LogWebMethodCall(
                string.Format("{0}({1},{2},{3},{4},{5})", CommandName, _gwTraderName, _gwLocationName, _gwTraderId, _previousROMNumber, _clientInfo),
                ExecutionUrl);
            return ComponentHome<IAuthServiceProxy>.GetComponent().ReauthenticateCqgt(_gwTraderId, _gwTraderName, _gwLocationName, _previousROMNumber, _clientInfo);
        }

        protected override void ProcessCommandResult(CommandCompletedEventArgs args)
        {
            // Without a result, either because the call failed or because the reply was null, the
            // status stays null, and the logging and checks below receive it that way.
            RequestStatus? requestStatus = null;
            if (args.CommandResult != null)
                requestStatus = args.CommandResult.RequestStatus;

            AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, requestStatus);

            // The exception is worked out before the success branch so the callback gets it in
            // every case; _suppressException is passed through unchanged to the check.
            Exception exception =
                AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, requestStatus, _suppressException, ExecutionUrl);
            // Only a Success status reaches the proxy holder, so after any other outcome the
            // holder gets no new authentication result from this command.
            if (requestStatus == RequestStatus.Success)
            {
                // The result is checked and logged before the holder takes it.
                AuthServiceErrorLoggingUtility.CheckAndLogAuthenticationResult(CommandName, ExecutionUrl, args.CommandResult);
                _proxyHolder.ProcessNewAuthenticationResult(args.CommandResult);
            }

            _callback(args.CommandResult, exception);
        }

        private readonly int _gwTraderId;
        private readonly string _gwTraderName;
        private readonly string _gwLocationName;
        private readonly uint _previousROMNumber;
        private readonly bool _suppressException;
        private readonly AuthenticateCallback _callback;
        private readonly IAuthServiceProxyHolder _proxyHolder;
        private readonly string _clientInfo;
    }
}
