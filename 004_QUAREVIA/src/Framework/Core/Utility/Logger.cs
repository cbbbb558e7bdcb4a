using System;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Logger wrapper.
    /// </summary>
    public sealed class Logger
    {
        /// <summary>
        /// Wrapped log4net logger; every write method is routed through it and checked against its
        /// level first.
        /// </summary>
        private log4net.ILog _logger;

        internal Logger(log4net.ILog logger)
        {
            if (logger == null)
            {
                // Failing here keeps every later call from meeting a null logger.
                throw new ArgumentNullException("logger", "logger cannot be null");
            }

            _logger = logger;
        }

        /// <summary>
        /// Creates a named scope.
        /// Use it to wrap a group of operations so that each such group can be
        /// traced clearly in the log file.
        /// </summary>
        /// <param name="scopeName">Scope name.</param>
        /// <returns>IDisposable object (to be wrapped in a using statement).</returns>
        public IDisposable CreateScope(string scopeName)
        {
            // Pushes onto the per-thread "NDC" stack, so the scope covers only messages from this
            // thread and ends when the returned object is disposed.
            return log4net.ThreadContext.Stacks["NDC"].Push(scopeName);
        }

        /// <summary>
        /// Writes debug information to the log.
        /// </summary>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Debug(string format, params Object[] args)
        {
            // The level is checked first so that formatting and ToString calls on the arguments
            // are skipped when DEBUG is off.
            if (_logger.IsDebugEnabled)
            {
                // SafeFormat never throws on a bad format or mismatched arguments, so a malformed
                // message cannot break the caller.
                _logger.Debug(SafeFormatter.SafeFormat(format, args));
            }
        }

        /// <summary>
        /// Writes debug information related to the specified exception to the log.
        /// </summary>
        /// <param name="t">Exception object associated with the message.</param>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Debug(Exception t, string format, params Object[] args)
        {
            if (_logger.IsDebugEnabled)
            {
                // The exception goes to log4net separately, so its stack trace is rendered by the
                // appender rather than by the format string.
                _logger.Debug(SafeFormatter.SafeFormat(format, args), t);
            }
        }

        /// <summary>
        /// Writes informational data to the log.
        /// </summary>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Info(string format, params Object[] args)
        {
            // Same pattern as Debug: no formatting work happens unless INFO is enabled.
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(SafeFormatter.SafeFormat(format, args));
            }
        }

        /// <summary>
        /// Writes information related to the specified exception to the log.
        /// </summary>
        /// <param name="t">Exception object associated with the message.</param>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Info(Exception t, string format, params Object[] args)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(SafeFormatter.SafeFormat(format, args), t);
            }
        }

        /// <summary>
        /// Writes warning data to the log.
        /// </summary>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Warn(string format, params Object[] args)
        {
            // Same pattern: formatting is skipped when WARN is disabled.
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn(SafeFormatter.SafeFormat(format, args));
            }
        }

        /// <summary>
        /// Writes warning related to the specified exception to the log.
        /// </summary>
        /// <param name="t">Exception object associated with the message.</param>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Warn(Exception t, string format, params Object[] args)
        {
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn(SafeFormatter.SafeFormat(format, args), t);
            }
        }

        /// <summary>
        /// Writes error data to the log.
        /// </summary>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Error(string format, params Object[] args)
        {
            // Same pattern: formatting is skipped when ERROR is disabled.
            if (_logger.IsErrorEnabled)
            {
                _logger.Error(SafeFormatter.SafeFormat(format, args));
            }
        }

        /// <summary>
        /// Writes error related to the specified exception to the log.
        /// </summary>
        /// <param name="t">Exception object associated with the message.</param>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Error(Exception t, string format, params Object[] args)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error(SafeFormatter.SafeFormat(format, args), t);
            }
        }

        /// <summary>
        /// Writes fatal error data to the log.
        /// </summary>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Fatal(string format, params Object[] args)
        {
            // Same pattern: formatting is skipped when FATAL is disabled.
            if (_logger.IsFatalEnabled)
            {
                _logger.Fatal(SafeFormatter.SafeFormat(format, args));
            }
        }

        /// <summary>
        /// Writes fatal error related to the specified exception to the log.
        /// </summary>
        /// <param name="t">Exception object associated with the message.</param>
        /// <param name="format">A message format.
        /// Use the same syntax as you would for a format string for String.Format.</param>
        /// <param name="args">Zero or more insertion parameters.</param>
        public void Fatal(Exception t, string format, params Object[] args)
        {
            if (_logger.IsFatalEnabled)
            {
                _logger.Fatal(SafeFormatter.SafeFormat(format, args), t);
            }
        }

        /// <summary>
        /// Gets a bool value specifying whether DEBUG level is enabled.
        /// </summary>
        public bool IsDebugEnabled
        {
            // Lets callers skip building costly arguments before calling Debug.
            get { return _logger.IsDebugEnabled; }
        }

        /// <summary>
        /// Gets a bool value specifying whether INFO level is enabled.
        /// </summary>
        public bool IsInfoEnabled
        {
            get { return _logger.IsInfoEnabled; }
        }

        /// <summary>
        /// Gets a bool value specifying whether WARN level is enabled.
        /// </summary>
        public bool IsWarnEnabled
        {
            get { return _logger.IsWarnEnabled; }
        }

        /// <summary>
        /// Gets a bool value specifying whether ERROR level is enabled.
        /// </summary>
        public bool IsErrorEnabled
        {
            get { return _logger.IsErrorEnabled; }
        }

        /// <summary>
        /// Gets a bool value specifying whether FATAL level is enabled.
        /// </summary>
        public bool IsFatalEnabled
        {
            get { return _logger.IsFatalEnabled; }
        }
    }
}
