using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// This exception is thrown when component creation with help of ComponentManager got some problem.
    /// </summary>
    [Serializable]
    public sealed class ComponentCreationException : QUAREVIAException
    {
        private readonly string _className;

        /// <summary>
        /// Initializes a new instance of the ComponentCreationException class with a specified error message.
        /// </summary>
        /// <param name="className">The name of the specified class component.</param>
        /// <param name="message">The message that describes the error.</param>
        public ComponentCreationException(string className, string message)
            : base(message)
		{
            // The class name is kept apart from the message so callers can find out which
            // component failed.
            _className = className;
		}

        /// <summary>
        /// Initializes a new instance of the ComponentCreationException class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="className">The name of the specified class component.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">
        ///     The exception that is the cause of the current exception. If the innerException parameter is not a
        ///     null reference, the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public ComponentCreationException(string className, string message, Exception innerException)
            : base(message, innerException)
		{
            _className = className;
		}

        /// <summary>
        /// The name of the specified class component.
        /// </summary>
        public string ClassName
        {
            // The getter only returns a field, so the debugger steps over it.
            [DebuggerStepThrough]
            get
            {
                return _className;
            }
        }
    }
}
