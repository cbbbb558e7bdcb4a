using System;
using System.Runtime.Serialization;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    /// <summary>
    /// Exception that is occurred when information about time zone is unavailable.
    /// </summary>
    [Serializable]
    public sealed class TimeNotAvailableException : QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        public TimeNotAvailableException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public TimeNotAvailableException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Inner Exceptoin.</param>
        public TimeNotAvailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization context.</param>
        public TimeNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
