/*
 * Provides three shared, preset web-service errors, each with WebExceptionStatus.UnknownError and
 * a message id resolved through WebServiceResourceUtility's resource manager. The private
 * constructor prevents other instances, so callers throw these same objects.
 */
using System.Resources;
using QUAREVIA.Trader.Core.Exceptions;
using System.Net;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    public sealed class QUAREVIAWebServiceException : QUAREVIALocalizableException
    {
        /// <summary>
        /// Exposes a network status alongside the localized message; all three instances carry
        /// UnknownError.
        /// </summary>
        public readonly WebExceptionStatus Status;

        private QUAREVIAWebServiceException(WebExceptionStatus status, string messageId, ResourceManager rm) :
            base(messageId, rm)
        {
            Status = status;
        }

        public static readonly QUAREVIAWebServiceException WebServiceUnavailableError =
            new QUAREVIAWebServiceException(WebExceptionStatus.UnknownError, "WebServiceUnavailableError", WebServiceResourceUtility.ResourceManager);

        public static QUAREVIAWebServiceException WebServiceInternalError =
            new QUAREVIAWebServiceException(WebExceptionStatus.UnknownError, "WebServiceInternalError", WebServiceResourceUtility.ResourceManager);

        public static QUAREVIAWebServiceException WebServiceListIsEmptyError =
            new QUAREVIAWebServiceException(WebExceptionStatus.UnknownError, "WebServiceListIsEmpty", WebServiceResourceUtility.ResourceManager);

    }


}
