using System.Globalization;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>
    /// Represents an exception that occurs when the call to QUAREVIA ended by the timeout.
    /// </summary>
    public sealed class QUAREVIATimeoutException : QUAREVIALocalizableException
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of <b>QUAREVIATimeoutException</b> class.
        /// </summary>
        public QUAREVIATimeoutException()
            : base("QUAREVIATimeoutException.Default", ResourceUtility.ResourceManager)
        {}

        /// <summary>
        /// The invariant text and the localized text are passed separately so that logs stay
        /// culture-independent while users see their own language.
        /// </summary>
        private QUAREVIATimeoutException(string invariantMessage, string localizedMessage)
            : base(invariantMessage, localizedMessage)
        { }

        /// <summary>
        /// Name is a resource key, resolved through the data access resource manager.
        /// </summary>
        private QUAREVIATimeoutException(string name)
            : base(name, ResourceUtility.ResourceManager)
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates an instance of <b>QUAREVIATimeoutException</b> class for logon timeout.
        /// </summary>
        public static QUAREVIATimeoutException CreateGatewayLogonTimeoutException()
        {
            return new QUAREVIATimeoutException("QUAREVIATimeoutException.GatewayLogon");
        }

        /// <summary>
        /// Creates an instance of <b>QUAREVIATimeoutException</b> class for enablements timeout.
        /// </summary>
        public static QUAREVIATimeoutException CreateGatewayEnablementsTimeoutException()
        {
            return new QUAREVIATimeoutException("QUAREVIATimeoutException.Enablements");
        }

        /// <summary>
        /// Creates an instance of <b>QUAREVIATimeoutException</b> class for symbol resolution timeout.
        /// </summary>
        /// <param name="proposedSymbol">
        /// The name of symbol proposed to resolve.
        /// <see cref="IDataAccessManager.ResolveSymbol(string)"/>
        /// </param>
        public static QUAREVIATimeoutException CreateSymbolResolutionTimeoutException(string proposedSymbol)
        {
            // The resource string must contain a {0} placeholder, which receives proposedSymbol;
            // both texts are formatted with the same argument.
            var localized = string.Format(ResourceUtility.GetString("QUAREVIATimeoutException.SymbolResolution"), proposedSymbol);
            var invariant = string.Format(ResourceUtility.GetString("QUAREVIATimeoutException.SymbolResolution", CultureInfo.InvariantCulture), proposedSymbol);
            return new QUAREVIATimeoutException(invariant, localized);
        }

        /// <summary>
        /// Creates an instance of <b>QUAREVIATimeoutException</b> class for data query timeout.
        /// </summary>
        public static QUAREVIATimeoutException CreateQueryTimeoutException()
        {
            return new QUAREVIATimeoutException("QUAREVIATimeoutException.Query");
        }

        #endregion
    }
}
