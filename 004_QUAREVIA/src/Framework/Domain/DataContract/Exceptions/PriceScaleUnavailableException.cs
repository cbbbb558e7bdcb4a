using System;

namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    /// <summary>
    /// Exception thrown when some price scale cannot be found for translation from slim to price.
    /// </summary>
    public class PriceScaleUnavailableException : QUAREVIAException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public PriceScaleUnavailableException(string message) : base(message)
        { }

        /// <summary>
        /// Constructor with a wrapped cause.
        /// </summary>
        public PriceScaleUnavailableException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
