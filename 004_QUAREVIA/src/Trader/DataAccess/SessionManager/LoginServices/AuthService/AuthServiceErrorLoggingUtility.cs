/*
 * Central logging and error routing for auth service calls, with every log line prefixed by "ASLU:
 * ". Failures are handled in one of three ways: log only (non-critical), an
 * InvalidOperationException passed to ExceptionProcessor (critical), or an abnormal-state report
 * built from an AuthServiceException. CheckWebServiceExceptionAndRequestStatus turns a thrown
 * exception or returned RequestStatus into an AuthServiceException, where null means no error, and
 * reports it unless told not to. The status table is built once by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public static class AuthServiceErrorLoggingUtility
    {
        private static readonly string LOG_PREFIX = "ASLU: ";

        /// <summary>
        /// A null value marks a status that needs no report; statuses missing from the table are
        /// treated as unexpected by CheckWebServiceExceptionAndRequestStatus.
        /// </summary>
        private static readonly IDictionary<RequestStatus, AuthServiceException> _messageByRequestStatus;

        static AuthServiceErrorLoggingUtility()
        {
            // Success, NotAuthenticated and AlreadyLoggedIn map to null, so they pass without a
            // report. InternalSystemError maps to the same exception used for unknown statuses.
            _messageByRequestStatus = new SortedList<RequestStatus, AuthServiceException>(EnumHelper<RequestStatus>.Size)
                                      	{
                                      		{RequestStatus.Success, null},
                                      		{RequestStatus.NotAuthenticated, null},
                                      		{RequestStatus.AlreadyLoggedIn, null},
                                      		{RequestStatus.NoAvailableMetadataServers, AuthServiceException.NoMetadataServerAvailableError},
                                      		{RequestStatus.NoAvailableDataServers, AuthServiceException.NoDataServerAvailableError},
                                      		{RequestStatus.NoAvailableRomNumbers, AuthServiceException.NoROMNumberAvailableError},
                                      		{RequestStatus.InternalSystemError, AuthServiceException.UnexpectedRequestStatusError}
                                      	};
        }

        /// <summary>
        /// Only logs; a null or empty message does nothing.
        /// </summary>
        internal static void HandleNonCriticalError(string errorMessage, string url)
        {
            if (!String.IsNullOrEmpty(errorMessage))
            {
                LogError(errorMessage);
            }
        }

        /// <summary>
        /// The message is logged only when present, but the exception is always raised, with
        /// generic text when the message is empty and ex kept as the inner exception when given.
        /// </summary>
        internal static void HandleCriticalError(string errorMessage, Exception ex, string url)
        {
            string exMessage;
            if (!String.IsNullOrEmpty(errorMessage))
            {
                LogError(errorMessage);
                exMessage = wrapWithErrorReportingTemplate(errorMessage, url);
            }
            else
            {
                exMessage = wrapWithErrorReportingTemplate("Unexpected auth service wrapper behavior!", url);
            }

            InvalidOperationException exToHandle = ex == null
                ? new InvalidOperationException(exMessage)
                : new InvalidOperationException(exMessage, ex);
            ExceptionProcessor.Instance.ExceptionOccurred(exToHandle, String.Empty);
        }

        /// <summary>
        /// A null ex does nothing, which is how table entries mapped to null end without a report.
        /// </summary>
        internal static void HandleAbnormalStateError(AuthServiceException ex, string url)
        {
            if (ex != null)
            {
                LogError(ex.ToString());
                ExceptionProcessor.Instance.AbnormalApplicationStateOccured(ex.LocalizedMessage,
                    wrapWithErrorReportingTemplate(ex.ToString(), url));
            }
        }

        /// <summary>
        /// The {4} placeholder formats the whole exception, including its stack trace, into the log
        /// line.
        /// </summary>
        internal static void HandleCommandExecutionException<T>(
            Exception ex, string authServiceUrl, int attemptNumber, AuthServiceAsyncCommand<T> command)
        {
            if (ex != null)
            {
                string errorMessage = String.Format("Execution of {0}:{1} (attempt: {2}) at {3} returned an error:\n{4}",
                    command.CommandName, command.CommandId, attemptNumber, authServiceUrl, ex);
                LogError(errorMessage);
            }
        }

        private static string wrapWithErrorReportingTemplate(string msg, string url)
        {
            return String.Format("Unexpected error during interaction with auth service at {0}: {1}", url, msg);
        }

        private static string getFormattedLogMessage(string message)
        {
            return LOG_PREFIX + message;
        }

        /// <summary>
        /// The format string is expanded only when info logging is on; literal braces in it must be
        /// doubled for String.Format.
        /// </summary>
        internal static void LogInfo(string format, params object[] args)
        {
            if (ComponentHome<ILogger>.GetComponent().IsInfoEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Info(getFormattedLogMessage(String.Format(format, args)));
            }
        }

        internal static void LogWarn(string format, params object[] args)
        {
            if (ComponentHome<ILogger>.GetComponent().IsWarnEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Warn(getFormattedLogMessage(String.Format(format, args)));
            }
        }

        /// <summary>
        /// No level check here, unlike LogInfo and LogWarn.
        /// </summary>
        internal static void LogError(string errorMessage)
        {
            ComponentHome<ILogger>.GetComponent().Error(getFormattedLogMessage(errorMessage));
        }

        public static void LogWebMethodCall(string methodWithParams, string authServiceUrl)
        {
            LogInfo("{0} method calling at {1} auth service", methodWithParams, authServiceUrl);
        }

        /// <summary>
        /// A null status is logged as the text "NULL".
        /// </summary>
        internal static void LogRequestStatus(string methodName, string authServiceUrl, RequestStatus? status)
        {
            LogInfo("{0} method at {1} returned request status: {2}",
                methodName, authServiceUrl, status == null ? "NULL" : status.ToString());
        }

        /// <summary>
        /// A null server list logs "&lt;No server&gt;", while an empty list logs nothing after
        /// "replied:".
        /// </summary>
        internal static void LogBalancingResult(string methodName, string authServiceUrl, BalancingResult balancingResult)
        {
            StringBuilder resultBuilder = new StringBuilder();
            if (balancingResult.Servers != null)
            {
                foreach (ServerInfo serverInfo in balancingResult.Servers)
                {
                    resultBuilder.AppendFormat("<ServerType: {0}, Address: {1}>;", serverInfo.ServiceType, serverInfo.ExternalAddress);
                }
            }
            else
            {
                resultBuilder.Append("<No server>");
            }
            LogInfo("{0} method at {1} replied: {2}",
                methodName, authServiceUrl, resultBuilder);
        }

        /// <summary>
        /// The ROM number is logged first; a null SessionInfo then raises a critical error through
        /// HandleCriticalError.
        /// </summary>
        internal static void CheckAndLogAuthenticationResult(string methodName, string authServiceUrl, AuthenticationResult authResult)
        {
            LogInfo("{0} method at {1} replied with ROM {2}",
                methodName, authServiceUrl, authResult.Token.ClientRomNumber);

            if (authResult.Token.SessionInfo == null)
            {
                HandleCriticalError("AuthenticateResult.Token.SessionInfo should not be null!", null, authServiceUrl);
            }
        }

        /// <summary>
        /// An exception takes priority over the status. WebException and SoapException become
        /// unavailable and internal errors, an AuthServiceException is returned as is (even as the
        /// inner exception), and anything else is wrapped. With no exception, a null status gives
        /// NoRequestStatusError, an unknown status gives UnexpectedRequestStatusError, and a table
        /// status gives its entry. For example, Success gives null, so nothing is raised and null
        /// is returned. When suppressRaising is true, the result is returned without reporting.
        /// </summary>
        internal static AuthServiceException CheckWebServiceExceptionAndRequestStatus(
            Exception ex, RequestStatus? nullableRequestStatus, bool suppressRaising, string url)
        {
            AuthServiceException result;

            if (ex != null)
            {
                if (ex is WebException)
                {
                    result = AuthServiceException.CreateAuthServiceUnavailableException((WebException)ex);
                }
                else if (ex is SoapException)
                {
                    result = AuthServiceException.CreateAuthServiceInternalException((SoapException)ex);
                }
                else if (ex is AuthServiceException)
                {
                    result = (AuthServiceException)ex;
                }
                else if (ex.InnerException is AuthServiceException)
                {
                    result = (AuthServiceException)ex.InnerException;
                }
                else
                {
                    result = AuthServiceException.CreateAuthServiceInvocationException(ex);
                }

                if (ComponentHome<ILogger>.GetComponent().IsErrorEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Error(ex);
                }
            }
            else if (nullableRequestStatus == null)
            {
                result = AuthServiceException.NoRequestStatusError;
            }
            else if (!_messageByRequestStatus.TryGetValue(nullableRequestStatus.Value, out result))
            {
                result = AuthServiceException.UnexpectedRequestStatusError;
            }

            if (!suppressRaising)
            {
                HandleAbnormalStateError(result, url);
            }

            return result;
        }
    }
}
