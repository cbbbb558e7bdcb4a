/*
 * Runs one asynchronous check-for-update call against a list of web service URLs, moving to the
 * next URL whenever the call fails with a network error. Execute takes the next URL, optionally
 * probes the proxy, and starts the async call. The service's completion event is marshalled onto
 * the synchronizer context, where the result is sorted into success or a specific error. The
 * outcome is stored in Result, WsVersion or Error, and the Completed event is raised with the
 * success flag. Dispose must be called to unhook the service event the constructor subscribes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Services.Protocols;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.SCWebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// Carries only whether the command ended successfully; details are read from the command's
    /// Result and Error.
    /// </summary>
    sealed class CommandCompletedEventArg : EventArgs
    {
        public CommandCompletedEventArg
            (
            bool succeeded
            )
        {
            Succeded = succeeded;
        }

        public bool Succeded { get; set; }
    }

    sealed class CheckUpdateCommand : IDisposable
    {
        private static readonly Version DEFAULT_WS_VERSION = new Version(1, 0);
        private const int PASSWORD_EXPIRED_ERROR_CODE = 17;

        private readonly string _username;
        private readonly string _password;
        private readonly string _version;
        private readonly int _label;

        /// <summary>
        /// The enumerator is shared across retries and never reset: each Execute uses up one URL,
        /// and once the list is exhausted the command reports the service as unavailable.
        /// </summary>
        private readonly IEnumerator<string> _urls;

        private readonly SmartClientServices _service;
        private readonly Action<IWebProxy> _httpProxyAuthenticationFailed;

        private bool _disposed;

        public CheckUpdateCommand(SmartClientServices service, IEnumerator<string> urls, string username, string password, string version, int label, Action<CheckForUpdateResult, Exception> callback, Action<IWebProxy> httpProxyAuthenticationFailed)
        {
            if (urls == null)
                throw new ArgumentNullException("urls");

            if (username == null)
                throw new ArgumentNullException("username");

            if (password == null)
                throw new ArgumentNullException("password");

            if (version == null)
                throw new ArgumentNullException("version");

            if (callback == null)
                throw new ArgumentNullException("callback");

            _urls = urls;
            _username = username;
            _password = password;
            _version = version;
            _label = label;
            Callback = callback;
            _httpProxyAuthenticationFailed = httpProxyAuthenticationFailed;

            _service = service;
            // This subscription keeps the command reachable from the service until Dispose removes
            // it.
            _service.CheckForUpdateCompleted += onCheckForUpdateCompletedAsync;
        }

        public event EventHandler<CommandCompletedEventArg> Completed;

        public CheckForUpdateResult Result { get; set; }
        public Exception Error { get; set; }
        public Version WsVersion { get; set; }
        public Action<CheckForUpdateResult, Exception> Callback { get; private set; }

        public bool Execute()
        {
            if (_urls.MoveNext())
            {
                _service.Url = _urls.Current;

                // The proxy probe runs against the URL just assigned, before the update request is
                // issued.
                checkConnectionThroughProxy();

                ILogger logger = ComponentHome<ILogger>.GetComponent();
                if (logger.IsInfoEnabled)
                {
                    logger.Info(string.Format("Checking for update for user {0}, running {1} on private label {2} at web service url {3}", _username, _version, _label, _service.Url));
                }

                // Passing this as user state tags the async call with the command that started it.
                _service.CheckForUpdateAsync(_username, _password, _version, _label, this);
                return true;
            }

            // Reached when no URLs remain, including when the list was empty from the start.
            Error = QUAREVIAWebServiceException.WebServiceUnavailableError;
            onCompleted(false);
            return false;
        }

        private void logException(Exception ex)
        {
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsWarnEnabled)
            {
                logger.Warn("Web service '" + _service.Url + "' return exception " + ex.Message);
            }
        }

        private void onCompleted(bool result)
        {
            // Copying the handler to a local avoids a race if a subscriber detaches between the
            // null check and the call.
            EventHandler<CommandCompletedEventArg> completed = Completed;
            if (completed != null)
                completed(this, new CommandCompletedEventArg(result));
        }

        private void onCheckForUpdateCompletedAsync(object sender, CheckForUpdateCompletedEventArgs e)
        {
            IFrameworkLifecycle lifecycle = ComponentHome<IFrameworkLifecycle>.GetComponent();
            if (lifecycle.IsWorking)
            {
                // Results are handled only while the framework lifecycle reports it is working;
                // otherwise the result is dropped and Completed is never raised.
                Synchronizer.Context.Post(obj => onCheckForUpdateCompleted(e), null);
            }
        }

        private void onCheckForUpdateCompleted(CheckForUpdateCompletedEventArgs e)
        {
            // A cancelled call ends silently with no Completed event.
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                if (e.Error is WebException)
                {
                    // Network failures retry on the next URL. For example, with URLs a and b: a
                    // fails here, b is tried; if b also fails, MoveNext returns false and Error
                    // becomes WebServiceUnavailableError.
                    Execute();
                    return;
                }

                if (e.Error is SoapException)
                {
                    // SOAP faults are not retried, since the server was reached; they are logged
                    // and reported as an internal service error.
                    logException(e.Error);
                    Error = QUAREVIAWebServiceException.WebServiceInternalError;
                    onCompleted(false);
                    return;
                }

                Error = e.Error;
                onCompleted(false);
                return;
            }

            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsInfoEnabled)
            {
                logger.Info("Received results from web service:" + DumpToStringUtil.DumpWebServiceResults(e.Result));
                logger.Info("Servers and services: " + DumpToStringUtil.ServicesInformationToString(e.Result));
            }

            if (e.Result == null)
            {
                Error = new QUAREVIALocalizableException("WebServiceUnavailableError", WebServiceResourceUtility.ResourceManager);
                onCompleted(false);
                return;
            }

            // Error number 17 does not stop the flow: a password-expired answer is stored as a
            // successful Result, so the caller must check Result.Error itself.
            if (e.Result.Error != null && e.Result.Error.Number != PASSWORD_EXPIRED_ERROR_CODE)
            {
                Error = new UpdateException(e.Result.Error.Message, WebServiceResourceUtility.GetLocalizedErrorString(e.Result.Error));
                onCompleted(false);
                return;
            }

            Result = e.Result;
            // A missing version string is treated as 1.0; otherwise it is parsed with the Version
            // constructor, so "2.1" becomes 2.1.
            WsVersion = Result.Version == null ? DEFAULT_WS_VERSION : new Version(Result.Version);

            onCompleted(true);
        }

        private void checkConnectionThroughProxy()
        {
            if (_httpProxyAuthenticationFailed != null)
            {
                // With no default proxy there is nothing to probe, so the check is skipped and the
                // request proceeds directly.
                if (WebRequest.DefaultWebProxy == null)
                {
                    ComponentHome<ILogger>.GetComponent().Warn("Automatic proxy detection disable. WebRequest.DefaultWebProxy is null.");
                    return;
                }

                _service.TryToEstablishConnectionToCurrentUrl(_httpProxyAuthenticationFailed);
            }
        }

        #region IDisposable implementation
        public void Dispose()
        {
            // Repeated calls do nothing, so the handler is removed exactly once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            _service.CheckForUpdateCompleted -= onCheckForUpdateCompletedAsync;
        }
        #endregion
    }
}
