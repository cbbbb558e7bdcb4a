using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.Core.Events
{
    /// <summary>
    /// QUAREVIA event arguments.
    /// </summary>
    /// <remarks>
    /// Represents argument for events that should notify its subscribers about
    /// fatal technical failures (Gateway connection is unexpectedly closed, order identifier cannot be generated).
    /// </remarks>
    [DebuggerStepThrough]
    public class QUAREVIAEventArgs : EventArgs
    {
        /// <summary>
        /// Exception that indicates about the failure.
        /// </summary>
        public readonly Exception Exception;

        /// <summary>
        /// Initializes a new instance of the <see cref="QUAREVIAEventArgs"/> class.
        /// </summary>
        public QUAREVIAEventArgs()
            : this(null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="QUAREVIAEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public QUAREVIAEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// Gets a value indicating whether event args contain a valid result.
        /// </summary>
        public bool HasException
        {
            get { return Exception != null; }
        }

        /// <summary>
        /// Check that event args are valid. If <see cref="HasException"/> is <code>true</code>, then throws <see cref="Exception"/>
        /// </summary>
        /// <exception cref="Exception">Inner exception.</exception>
        public void CheckValid()
        {
            if (HasException) {
                // Rethrowing the stored exception replaces its original stack trace.
                throw Exception;
            }
        }
    }

    /// <summary>
    /// QUAREVIA event arguments.
    /// </summary>
    /// <typeparam name="TData">Data type.</typeparam>
    /// <remarks>
    /// Represents argument for events that can notify its subscribers not only about
    /// a fatal technical failures (Gateway connection is unexpectedly closed, order identifier cannot be generated)
    /// but provides a aggregated event-specific data (Updates of market data).
    /// </remarks>
    [DebuggerStepThrough]
    public class QUAREVIAEventArgs<TData> : QUAREVIAEventArgs
    {
        private readonly TData _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="QUAREVIAEventArgs{TData}"/> class.
        /// </summary>
        /// <param name="data">The data to provide to listener.</param>
        public QUAREVIAEventArgs(TData data) 
        {
            _data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QUAREVIAEventArgs{TData}"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public QUAREVIAEventArgs(Exception exception) 
            : base(exception)
        { }

        /// <summary>
        /// Gets event-specific data.
        /// </summary>
        public TData Data
        {
            get 
            {
                // Reading Data on args built from an exception throws that exception and returns
                // no data.
                CheckValid();
                return _data;
            }
        }
    }
}
