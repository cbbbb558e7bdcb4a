/*
 * Wraps authentication-service failures in one localizable exception type whose texts come from
 * resource strings looked up by a message id. Errors found in a reply are shared static instances,
 * built once when the class loads. Transport, server and client failures get a fresh instance per
 * call that carries the original exception as its inner exception. Every instance goes through
 * create, so the message id is the single key for both of its texts.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>An error of the authentication service or of the reply it gave.</summary>
    [Serializable]
    public sealed class AuthServiceException : QUAREVIALocalizableException
    {
        /// <summary>
        /// The same object is handed out every time one of these errors occurs, and none of them
        /// has an inner exception.
        /// </summary>
        public static readonly AuthServiceException NoMetadataServerAvailableError = create("AuthServiceException.NoMetadataServerAvailable", null);
        public static readonly AuthServiceException NoDataServerAvailableError = create("AuthServiceException.NoDataServerAvailable", null);
        public static readonly AuthServiceException NoROMNumberAvailableError = create("AuthServiceException.NoROMNumberAvailable", null);
        public static readonly AuthServiceException UnexpectedRequestStatusError = create("AuthServiceException.UnexpectedRequestStatus", null);
        public static readonly AuthServiceException NoRequestStatusError = create("AuthServiceException.NoRequestStatus", null);
        public static readonly AuthServiceException EmptyAuthServiceList = create("AuthServiceException.EmptyAuthServiceList", null);
        public static readonly AuthServiceException IncorrectAuthServiceList = create("AuthServiceException.IncorrectAuthServiceList", null);

        /// <summary>
        /// Private, so every instance is built through create.
        /// </summary>
        private AuthServiceException(string message, string localizedMessage, Exception innerException)
            : base(message, localizedMessage, innerException)
        {
        }

        /// <summary>The service could not be reached.</summary>
        public static AuthServiceException CreateAuthServiceUnavailableException(WebException exception)
        {
            return create("AuthServiceException.Unavailable", exception);
        }

        /// <summary>The service failed while processing the call.</summary>
        public static AuthServiceException CreateAuthServiceInternalException(SoapException exception)
        {
            return create("AuthServiceException.Internal", exception);
        }

        /// <summary>The call failed on the client side.</summary>
        public static AuthServiceException CreateAuthServiceInvocationException(Exception exception)
        {
            return create("AuthServiceException.Invocation", exception);
        }

        /// <summary>
        /// Looks the message up twice: the invariant-culture text becomes the message and the
        /// current-culture text becomes the localized message. When a lookup gives null, the id
        /// itself is used, so neither text is ever null.
        /// </summary>
        private static AuthServiceException create(string messageId, Exception innerException)
        {
            return new AuthServiceException(
                ResourceUtility.GetString(messageId, System.Globalization.CultureInfo.InvariantCulture) ?? messageId,
                ResourceUtility.GetString(messageId) ?? messageId,
                innerException);
        }
    }
}
