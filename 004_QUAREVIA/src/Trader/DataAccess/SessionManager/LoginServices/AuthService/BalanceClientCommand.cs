/*
 * Asynchronous command that asks the auth service to balance a client onto servers for the
 * requested service types, identified by ROM number and session bytes; the logged call hides the
 * session bytes behind asterisks. After completion the proxy holder decides whether the client is
 * still authenticated. If it is not, the callback is never invoked, and with suppressException set
 * the status is first replaced by NoAvailableRomNumbers before the exception is derived.
 */
using System;

using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;


namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    internal sealed class BalanceClientCommand : AuthServiceAsyncCommand<BalancingResult>
    {
        #region Constructor

        #pragma warning disable 1573

        public BalanceClientCommand(uint clientROMNumber,
                                    byte[] sessionInfo,
                                    ServiceTypes serviceTypeFlags,
                                    bool changeLocation,
                                    bool suppressException,
                                    BalancingCallback callback,
                                    IAuthServiceProxyHolder proxyHolder)
            : base(proxyHolder.ProxyExecutionStrategy, "BalanceClient")
        {
            _clientROMNumber = clientROMNumber;
            _sessionInfo = sessionInfo;
            _serviceTypeFlags = serviceTypeFlags;
            _changeLocation = changeLocation;
            _suppressException = suppressException;
            _callback = callback;
            _proxyHolder = proxyHolder;
        }


        #pragma warning restore 1573
        #endregion


        #region AuthServiceAsyncCommand<BalancingResult> overrides

        protected override BalancingResult ExecuteWebMethod()
        {
            AuthServiceErrorLoggingUtility.LogWebMethodCall(
                string.Format("{0}({1},*****, {2}, ChangeLocation = {3})",
                              CommandName, _clientROMNumber, _serviceTypeFlags, _changeLocation),
                ExecutionUrl);
            // Resolves the proxy component at execution time rather than going through the stored
            // proxy holder.
            return ComponentHome<IAuthServiceProxy>.GetComponent().BalanceClient(_clientROMNumber, _sessionInfo,
                                                                                 _serviceTypeFlags, _changeLocation);
        }

        protected override void ProcessCommandResult(CommandCompletedEventArgs args)
        {
            // Stays null when no result arrived, so logging and the checks below see a missing
            // status.
            RequestStatus? requestStatus = null;
            if (args.CommandResult != null)
                requestStatus = args.CommandResult.RequestStatus;

            AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, requestStatus);

            // Called for every status, including null; its answer gates the callback below.
            bool authenticatedState = _proxyHolder.CheckNotAuthenticatedState(requestStatus);
            // The status is replaced only when the client is not authenticated and exceptions are
            // suppressed; otherwise the real status feeds the error check.
            if (!authenticatedState && _suppressException)
                requestStatus = RequestStatus.NoAvailableRomNumbers;

            // The third argument is true when suppressException is set, or when the status is
            // NoAvailableDataServers or NoAvailableMetadataServers.
            Exception exception = AuthServiceErrorLoggingUtility.
                CheckWebServiceExceptionAndRequestStatus(args.Error, requestStatus,
                                                         applyNoServersErrorToSuppressException(requestStatus, _suppressException),
                                                         ExecutionUrl);

            // In a non-authenticated state the callback is skipped entirely, so the caller gets no
            // completion call from this command.
            if (authenticatedState)
            {
                // Balancing details are logged only on success, but the callback gets the result
                // and exception either way.
                if (requestStatus == RequestStatus.Success)
                    AuthServiceErrorLoggingUtility.LogBalancingResult(CommandName, ExecutionUrl, args.CommandResult);

                _callback(args.CommandResult, exception);
            }
        }

        /// <summary>
        /// Truth table: suppressException true gives true; otherwise a null status gives false and
        /// only NoAvailableDataServers or NoAvailableMetadataServers give true. E.g.
        /// suppressException false with status Success gives false.
        /// </summary>
        private static bool applyNoServersErrorToSuppressException(RequestStatus? requestStatus, bool suppressException)
        {
            if (!suppressException)
            {
                if (requestStatus != null)
                {
                    if (requestStatus == RequestStatus.NoAvailableDataServers)
                        return true;
                    return requestStatus == RequestStatus.NoAvailableMetadataServers;
                }

                return false;
            }
            return true;
        }

        #endregion


        #region Local Data

        private readonly uint _clientROMNumber;
        private readonly byte[] _sessionInfo;
        private readonly ServiceTypes _serviceTypeFlags;
        private readonly bool _changeLocation;
        private readonly BalancingCallback _callback;
        private readonly bool _suppressException;
        private readonly IAuthServiceProxyHolder _proxyHolder;

        #endregion
    }
}
