using System;

namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    /// <summary>
    /// Base exception class.
    /// </summary>
    [Serializable]
    public class QUAREVIAException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public QUAREVIAException()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public QUAREVIAException(string message)
            : base(message)
        { }

        /// <summary>
        /// Constructor with a wrapped cause.
        /// </summary>
        public QUAREVIAException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Constructor for remoting.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected QUAREVIAException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

    }

    /// <summary>
    /// Communication infrastructure should throw this exception to indicate that request made synchronously has 
    /// timed out (didn't receive response within the predefined timeout).
    /// </summary>
    [Serializable]
    public class QUAREVIATimeoutException : QUAREVIAException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public QUAREVIATimeoutException()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public QUAREVIATimeoutException(string message)
            : base(message)
        { }

        /// <summary>
        /// Constructor with a wrapped cause.
        /// </summary>
        public QUAREVIATimeoutException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Constructor for remoting.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QUAREVIATimeoutException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

    }

    /// <summary>
    /// Exception that is thrown to indicate that there was no installed data handler for the data received.
    /// </summary>
    [Serializable]
    public class NoResponseRouteException : QUAREVIAException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NoResponseRouteException()
        { }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public NoResponseRouteException(string message)
            : base(message)
        { }        

        /// <summary>
        /// Constructor with a wrapped cause.
        /// </summary>
        public NoResponseRouteException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Constructor for remoting.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public NoResponseRouteException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// This exception is thrown when something attempts to read past data in a reader.
    /// </summary>
    public class ReaderExhaustedException : QUAREVIAException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public ReaderExhaustedException(string message)
            : base(message) { }

        /// <summary>
        /// Constructor with a wrapped cause.
        /// </summary>
        public ReaderExhaustedException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    /// <summary>
    /// This exception is thrown when an object cannot recognize the message type in some data.
    /// </summary>
    public class UnrecognizedDataException : QUAREVIAException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public UnrecognizedDataException(string message)
            : base(message) { }

        /// <summary>
        /// Constructor with a wrapped cause.
        /// </summary>
        public UnrecognizedDataException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    /// <summary>
    /// Represents an exception that is meant to communicate a message to the user.
    /// </summary>
    public class UserMessageException : QUAREVIAException
    {
        /// <summary>
        /// Represents the user message.
        /// </summary>
        private readonly string _userMessage;

        /// <summary>
        /// Gets the user message for this exception.
        /// </summary>
        public string UserMessage { get { return _userMessage; } }

        /// <summary>
        /// Creates a new <see cref="UserMessageException"/> with the given exception and message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="userMessage">The user message. Cannot be null or empty.</param>
        /// <exception cref="ArgumentNullException"><c>userMessage</c> was null or empty.</exception>
        public UserMessageException(string message, string userMessage) 
            : base(message)
        {
            // Only this constructor rejects an empty user message; the overload with an inner
            // exception accepts any value.
            if (string.IsNullOrEmpty(userMessage))
            { throw new ArgumentNullException("userMessage", "Value cannot be null or empty."); }

            _userMessage = userMessage;
        }

        /// <summary>
        /// Creates a new <see cref="UserMessageException"/> with the given exception and message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="userMessage">The user message.</param>
        /// <param name="innerException">The inner exception.</param>
        public UserMessageException(string message, string userMessage, Exception innerException) 
            : base(message, innerException)
        {
            this._userMessage = userMessage;
        }
    }
}
