/*
 * Talks to the SmartClient web service through one SmartClientServices proxy and keeps the state
 * that ties the calls together. CheckForUpdate stores the credentials and private label, starts a
 * CheckUpdateCommand over the chosen URL list and remembers the result on success.
 * GetFeatureEnablementsAsync reuses the stored credentials and GetGatewayServiceList reads the
 * remembered result, so both depend on an update check having run first. Only one check is current
 * at a time: starting another or calling CancelCurrentOperation cancels the previous one, and its
 * completion is then ignored. Every other call runs synchronously and reports through its callback
 * on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// The client of the SmartClient web service. The update check tries the configured URLs in
    /// turn; the other calls go to the URL whose update check succeeded, with the credentials
    /// that check used.
    /// </summary>
    internal sealed class SCWebServiceImpl : ISCWebService, IDisposable
    {
        private readonly SmartClientServices _service = new SmartClientServices();
        private readonly ILogger _logger;
        private List<string> _urls = new List<string>();
        private List<string> _demoUrls = new List<string>();
        /// <summary>
        /// The only update check whose completion is acted on; null when none is running.
        /// </summary>
        private CheckUpdateCommand _currentCommand;
        /// <summary>
        /// The result of the last successful check. A later failed check leaves it in place, so the
        /// gateway list survives failures.
        /// </summary>
        private CheckForUpdateResult _lastResult;
        /// <summary>
        /// Set by CheckForUpdate and reused by GetFeatureEnablementsAsync; all three stay at their
        /// defaults until the first check.
        /// </summary>
        private string _userName;
        private string _password;
        private int _privateLabel;

        [Microsoft.Practices.Unity.InjectionConstructor]
        public SCWebServiceImpl([Microsoft.Practices.Unity.Dependency("Logger")] ILogger logger)
        {
            _logger = logger;
        }

        public event Action<IWebProxy> HttpProxyAuthenticationFailed;

        public void Configure(IEnumerable<string> url, IEnumerable<string> demoUrl)
        {
            // Null arguments become empty lists. The lists are replaced rather than changed, so an
            // enumerator taken by a running check stays valid.
            _urls = (url ?? Enumerable.Empty<string>()).ToList();
            _demoUrls = (demoUrl ?? Enumerable.Empty<string>()).ToList();
        }

        public void CheckForUpdate(string username, string password, string version, int privateLabel, bool isDemo,
            Action<CheckForUpdateResult, Exception> processCheckForUpdate)
        {
            // Cancelling first makes the old check's Completed handler find a different current
            // command and return without calling back.
            CancelCurrentOperation();
            // The credentials are stored before the check runs, so they remain in place for later
            // calls even if this check fails.
            _userName = username;
            _password = password;
            _privateLabel = privateLabel;

            var command = new CheckUpdateCommand(_service, (isDemo ? _demoUrls : _urls).GetEnumerator(), username, password,
                version, privateLabel, processCheckForUpdate, raiseHttpProxyAuthenticationFailed);
            command.Completed += (sender, args) =>
            {
                // A command that was cancelled or replaced no longer matches and is dropped
                // silently; its callback never runs.
                if (!ReferenceEquals(_currentCommand, command))
                    return;
                _currentCommand = null;
                command.Dispose();
                // Only success updates _lastResult; the callback gets the result and the error
                // either way.
                if (args.Succeded)
                    _lastResult = command.Result;
                command.Callback(command.Result, command.Error);
            };
            // Assigned before Execute so that a completion raised during Execute still matches the
            // check above.
            _currentCommand = command;
            command.Execute();
        }

        /// <summary>
        /// The service call runs synchronously on the caller's thread, with three outcomes. A
        /// thrown exception goes to the callback as is. An error in the reply becomes an
        /// UpdateException. Otherwise the reply's entries, or an empty array when the reply or its
        /// list is null, are copied into TraderFeatureEnablement objects.
        /// </summary>
        public void GetFeatureEnablementsAsync(Action<TraderFeatureEnablement[], Exception> processFeatureEnablement)
        {
            GetFeatureEnablementsResult result;
            try
            {
                result = _service.GetFeatureEnablements(_userName, _password, _privateLabel);
            }
            catch (Exception ex)
            {
                processFeatureEnablement(null, ex);
                return;
            }

            if (result != null && result.Error != null)
            {
                // Both the service's own error message and a localized text built from the error
                // are passed on.
                processFeatureEnablement(null, new UpdateException(result.Error.Message, WebServiceResourceUtility.GetLocalizedErrorString(result.Error)));
                return;
            }

            processFeatureEnablement(
                (result == null || result.FeatureEnablements == null ? new QUAREVIA.Trader.DataAccess.SCWebService.FeatureEnablement[0] : result.FeatureEnablements)
                    .Select(e => new TraderFeatureEnablement(e.ID, e.GroupID, e.Name, e.InfoBit, e.InfoGroup)).ToArray(),
                null);
        }

        public void SetTraderAcceptance(string userName, string password, int privateLabel,
            Action<SmartClientWebServiceError, Exception> processSetTraderAcceptance)
        {
            invoke(() => _service.SetTraderAcceptance(userName, password, privateLabel), processSetTraderAcceptance);
        }

        public void RequestDemoLogin(string firstName, string lastName, string email, int privateLabel,
            Action<SmartClientWebServiceError, Exception> processRequestDemoLogin)
        {
            invoke(() => _service.RequestDemoLogin(firstName, lastName, email, privateLabel), processRequestDemoLogin);
        }

        public void ParseBatchOrders(int traderId, int privateLabel, string[] strings, Action<ParsedOrdersExtDS, Exception> processParseBatchOrders)
        {
            invoke(() => _service.ParseOrdersExt(traderId, privateLabel, strings), processParseBatchOrders);
        }

        /// <summary>
        /// Failures are only logged as a warning; the caller never sees them.
        /// </summary>
        public void SendErrorReport(string errorReport)
        {
            try
            {
                _service.ReportQUAREVIATraderError(errorReport);
            }
            catch (Exception ex)
            {
                _logger.Warn("Cannot send the error report to the web service: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the field before disposing and cancelling, so the pending Completed handler no
        /// longer matches and skips the callback. With no check running, it does nothing.
        /// </summary>
        public void CancelCurrentOperation()
        {
            var command = _currentCommand;
            _currentCommand = null;
            if (command != null)
            {
                command.Dispose();
                _service.CancelAsync(command);
            }
        }

        /// <summary>The gateway servers of the last successful update check.</summary>
        public TargetConfiguration[] GetGatewayServiceList()
        {
            // Before any successful check, the list is empty.
            if (_lastResult == null)
                return new TargetConfiguration[0];

            var servers = (_lastResult.GatewayServers ?? new ServiceInfo[0]).ToList();
            // The single GatewayServer is used only when the list is empty, unlike the log text in
            // DumpToStringUtil, which prints both.
            if (servers.Count == 0 && _lastResult.GatewayServer != null)
                servers.Add(_lastResult.GatewayServer);

            return servers.Select(s => new TargetConfiguration(s.Address, s.Port, parseSubsystem(s.TargetSubsystem), s.IsCompressed, s.IsEncrypted))
                .ToArray();
        }

        /// <summary>
        /// Cancels before disposing the proxy because CancelCurrentOperation still calls
        /// CancelAsync on it.
        /// </summary>
        public void Dispose()
        {
            CancelCurrentOperation();
            _service.Dispose();
        }

        /// <summary>
        /// A TargetSubsystem that is not an integer, including null, maps to the Gateway subsystem;
        /// "3" gives 3.
        /// </summary>
        private static int parseSubsystem(string subsystem)
        {
            int result;
            return int.TryParse(subsystem, out result) ? result : (int)QUAREVIA.Trader.DataAccess.Network.Subsystems.Gateway;
        }

        /// <summary>
        /// Reports exactly once: default(T) with the exception on failure, or the result with null
        /// otherwise. The callback sits outside the try, so an exception thrown by the callback
        /// itself is not reported back to it.
        /// </summary>
        private static void invoke<T>(Func<T> call, Action<T, Exception> callback)
        {
            T result;
            try
            {
                result = call();
            }
            catch (Exception ex)
            {
                callback(default(T), ex);
                return;
            }
            callback(result, null);
        }

        /// <summary>
        /// Copies the handler first so that an unsubscribe between the check and the call cannot
        /// leave a null delegate. The command receives this method as its way to raise the event.
        /// </summary>
        private void raiseHttpProxyAuthenticationFailed(IWebProxy proxy)
        {
            var handler = HttpProxyAuthenticationFailed;
            if (handler != null)
                handler(proxy);
        }
    }
}
