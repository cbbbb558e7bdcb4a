using System;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
    /// <summary>
    /// Represents exceptions caused by busines logic, like in case when
    /// we call goig selectProfile(null);
    /// </summary>
    [Serializable]
    public class LocalConfiguratorException : QUAREVIAException
    {
        #region ctors

        /// <summary>
        /// Initializes a new instance of the LocalConfiguratorException class.
        /// </summary>
        /// <param name="message">A System.String that describes the error.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validatearguments", Justification = "It's ok, it this case obviously that argument shouldnt be checked")]
        public LocalConfiguratorException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LocalConfiguratorException class.
        /// </summary>
        /// <param name="message">A System.String that describes the error.</param>
        /// <param name="innerException">A reference to the inner System.Exception that was thrown.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validatearguments", Justification = "It's ok, it this case obviously that argument shouldnt be checked")]
        public LocalConfiguratorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
