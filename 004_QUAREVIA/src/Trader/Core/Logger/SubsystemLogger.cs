using System;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Core.Logger
{
    /// <summary>
    /// Base class for subsystem loggers, e.g. classes that shows messages per each test component
    /// Each message uses the prefix to notify Ui layer on subsystem it belongs to.
    /// </summary>
    public abstract class SubsystemLogger
    {
        private readonly string _messagePrefix;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="logger">Logger instance to be used for logging messages.</param>
        /// <param name="messagePrefix">The prefix of each posted message.</param>
        protected SubsystemLogger(ILogger logger, string messagePrefix)
        {
            // Neither argument is checked here; a null logger fails on the first log call.
            _logger = logger;
            _messagePrefix = messagePrefix;
        }

        /// <summary>
        /// Gets the logger object specified during the class initialization.
        /// </summary>
        // ReSharper disable InconsistentNaming
        public ILogger InternalLogger
        {
            get { return _logger; }
        }
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Logs a debug message if the logger is set to debug level.
        /// </summary>
        /// <param name="message">The message string to log.</param>
        public void Debug(string message)
        {
            // The level is checked first, so the prefix is not joined when debug output is off.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(appendLogPrefix(message));
            }
        }

        /// <summary>
        /// Logs a debug message if the logger is set to debug level.
        /// </summary>
        /// <param name="messageFunctor">The functor to generate a message string to log.</param>
        public void Debug(Func<string> messageFunctor)
        {
            // The functor runs only when debug is enabled, so costly messages are built only when
            // needed.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(appendLogPrefix(messageFunctor()));
            }
        }

        /// <summary>
        /// Logs the error messages if the error entries are being logged.
        /// </summary>
        /// <param name="message">The error message to log.</param>
        public void Error(string message)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error(appendLogPrefix(message));
            }
        }

        /// <summary>
        /// Logs the error messages if the error entries are being logged.
        /// </summary>
        /// <param name="messageFunctor">The functor to generate a message string to log.</param>
        public void Error(Func<string> messageFunctor)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error(appendLogPrefix(messageFunctor()));
            }
        }

        /// <summary>
        /// Logs an info message if the logger is set to info level.
        /// </summary>
        /// <param name="message">The message string to log.</param>
        public void Info(string message)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(appendLogPrefix(message));
            }
        }

        /// <summary>
        /// Logs an info message if the logger is set to info level.
        /// </summary>
        /// <param name="messageFunctor">The functor to generate a message string to log.</param>
        public void Info(Func<string> messageFunctor)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(appendLogPrefix(messageFunctor()));
            }
        }

        /// <summary>
        /// Returns string with the log prefix in it.
        /// </summary>
        /// <param name="message">Input message.</param>
        /// <returns>A string with log prefix in it.</returns>
        private string appendLogPrefix(string message)
        {
            // The prefix is joined directly with no separator, so it should carry its own.
            return _messagePrefix + message;
        }
    }
}
