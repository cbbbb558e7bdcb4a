using System;
using System.Globalization;
using System.Threading;
using QUAREVIA.Trader.Core.Exceptions;

using MessageResourceUtility = QUAREVIA.Trader.DataAccess.Resources.ResourceUtility;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// Represents exception that is thrown when an system field that allows automatic failover is not configured.
    /// </summary>
    public sealed class ConnectionUnavailableException : QUAREVIALocalizableException
    {
        /// <summary>
        /// Message gets invariant-culture text for logs, and LocalizedMessage gets UI-culture text.
        /// The resource text takes the system name as {0}.
        /// </summary>
        private const String MESSAGE = "Failover.NotSupported.Error";

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionUnavailableException"/> class.
        /// </summary>
        /// <param name="systemNameResourceId">System name resource identifier.</param>
        public ConnectionUnavailableException(String systemNameResourceId)
            : base(getMessageForSystem(systemNameResourceId, CultureInfo.InvariantCulture), getMessageForSystem(systemNameResourceId))
        {
        }

        private static String getMessageForSystem(String systemNameResourceId, CultureInfo cultureInfo)
        {
            String localizedMessage = MessageResourceUtility.GetString(MESSAGE, cultureInfo);
            String systemName = MessageResourceUtility.GetString(systemNameResourceId, cultureInfo);
            return String.Format(localizedMessage, systemName);
        }

        private static String getMessageForSystem(String systemNameResourceId)
        {
            // The UI culture of the constructing thread decides the display language.
            return getMessageForSystem(systemNameResourceId, Thread.CurrentThread.CurrentUICulture);
        }
    }
}
