/*
 * Sends the client-activity report as an asynchronous command and routes the answer by outcome. A
 * returned status is logged and passed to the proxy holder. A failed call is logged with no status
 * and its error is checked, but the resulting exception is not kept. No callback runs in either
 * case.
 */
using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;


namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>Tells the authentication service that the client is still active.</summary>
    internal sealed class ReportClientActivityCommand : AuthServiceAsyncCommand<RequestStatus>
    {
        public ReportClientActivityCommand(uint clientROMNumber, byte[] sessionInfo, IAuthServiceProxyHolder proxyHolder)
            : base(proxyHolder.ProxyExecutionStrategy, "ReportClientActivity")
        {
            _clientROMNumber = clientROMNumber;
            _sessionInfo = sessionInfo;
            _proxyHolder = proxyHolder;
        }

        protected override RequestStatus ExecuteWebMethod()
        {
            // The session info is written as ***** in the log; only the ROM number appears.
            AuthServiceErrorLoggingUtility.LogWebMethodCall(string.Format("{0}({1},*****)", CommandName, _clientROMNumber), ExecutionUrl);
            return ComponentHome<IAuthServiceProxy>.GetComponent().ReportClientActivity(_clientROMNumber, _sessionInfo);
        }

        protected override void ProcessCommandResult(CommandCompletedEventArgs args)
        {
            AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, args.Error == null ? args.CommandResult : (RequestStatus?)null);
            // On error the command result is never read, so the holder only sees statuses that
            // actually came back from the service.
            if (args.Error == null)
                _proxyHolder.ProcessReportingRequestStatus(args.CommandResult);
            else
                AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, null, true, ExecutionUrl);
        }

        private readonly uint _clientROMNumber;
        private readonly byte[] _sessionInfo;
        private readonly IAuthServiceProxyHolder _proxyHolder;
    }
}
