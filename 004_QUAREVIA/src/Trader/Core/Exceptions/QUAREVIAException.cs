using System;
using System.Runtime.Serialization;

namespace QUAREVIA.Trader.Core.Exceptions
{
    /// <summary>
    /// The base class for QUAREVIA API exceptions
    /// </summary>
    [Serializable]
    public class QUAREVIAException : Exception
    {
        #region QUAREVIAException Ctor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        public QUAREVIAException() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The message describes the exception</param>
        public QUAREVIAException(string message) : base(message) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The message describes the exception</param>
        /// <param name="innerException">The inner exception contains information for this exception</param>
        public QUAREVIAException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected QUAREVIAException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
