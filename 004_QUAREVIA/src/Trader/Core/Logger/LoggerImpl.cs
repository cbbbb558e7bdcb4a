/*
 * Sets up log4net for the executing assembly's repository once, in the constructor, and then
 * forwards every logging call to one logger named "QUAREVIA". Configuration runs before that
 * logger is fetched and before old log files are cleaned up, so both work with the final set of
 * appenders. The traffic flags read the debug level of separate named loggers in the same
 * repository. The quotes flag is captured once at construction and can be overwritten afterwards,
 * while the GW and IMS flags are looked up on every read.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using QUAREVIA.Trader.Core.Config;

namespace QUAREVIA.Trader.Core.Logger
{
    /// <summary>
    /// The Logger component: writes through log4net. The log4net settings come from
    /// Log4NetConfig.xml next to the assembly; without it messages go to the console. Quote,
    /// gateway and IMS traffic are logged when their loggers ("Quotes", "GW", "IMS") are at
    /// debug level.
    /// </summary>
    public sealed class LoggerImpl : ILogger
    {
        /// <summary>
        /// File name of the log4net settings.
        /// </summary>
        public const string CONFIG_FILE_NAME = "Log4NetConfig.xml";

        private readonly ILog _log;
        private readonly ILoggerRepository _repository;

        public LoggerImpl()
        {
            _repository = LogManager.GetRepository(Assembly.GetExecutingAssembly());
            string configFile = Path.Combine(Configuration.GetAssemblyPath(), CONFIG_FILE_NAME);
            if (File.Exists(configFile))
            {
                XmlConfigurator.Configure(_repository, new FileInfo(configFile));
            }
            else if (!_repository.Configured)
            {
                BasicConfigurator.Configure(_repository);
            }
            _log = LogManager.GetLogger(_repository.Name, "QUAREVIA");
            // Read only once, here, so a later change of that logger's level has no effect unless
            // the property is set again.
            IsQuotesLoggingEnabled = isDebugEnabled("Quotes");
            // Runs after configuration because it receives the appenders that exist at this point;
            // the basic console setup has no file appender for it to act on.
            new LogFileCleanupTask(_repository.GetAppenders()).Execute();
        }

        public bool IsDebugEnabled { get { return _log.IsDebugEnabled; } }
        public bool IsInfoEnabled { get { return _log.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return _log.IsWarnEnabled; } }
        public bool IsErrorEnabled { get { return _log.IsErrorEnabled; } }
        public bool IsFatalEnabled { get { return _log.IsFatalEnabled; } }
        public bool IsVerboseEnabled { get { return _log.Logger.IsEnabledFor(Level.Verbose); } }
        public bool IsQuotesLoggingEnabled { get; set; }
        public bool IsGWLoggingEnabled { get { return isDebugEnabled("GW"); } }
        public bool IsImsLoggingEnabled { get { return isDebugEnabled("IMS"); } }

        /// <summary>
        /// Folder of the first file appender, or the assembly folder when none writes to a file.
        /// </summary>
        public string LogFilesFolder
        {
            get
            {
                foreach (var appender in _repository.GetAppenders())
                {
                    var fileAppender = appender as log4net.Appender.FileAppender;
                    // Skips appenders that are not file appenders or have no file set. For
                    // example, a console appender followed by a file appender writing
                    // C:\Logs\trader.log yields C:\Logs.
                    if (fileAppender != null && !string.IsNullOrEmpty(fileAppender.File))
                    {
                        return Path.GetDirectoryName(fileAppender.File);
                    }
                }
                return Configuration.GetAssemblyPath();
            }
        }

        public void Debug(object message) { _log.Debug(message); }
        public void Debug(object message, Exception exception) { _log.Debug(message, exception); }
        public void Info(object message) { _log.Info(message); }
        public void Info(object message, Exception exception) { _log.Info(message, exception); }
        public void Warn(object message) { _log.Warn(message); }
        public void Warn(object message, Exception exception) { _log.Warn(message, exception); }
        public void Error(object message) { _log.Error(message); }
        public void Error(object message, Exception exception) { _log.Error(message, exception); }
        public void Fatal(object message) { _log.Fatal(message); }
        public void Fatal(object message, Exception exception) { _log.Fatal(message, exception); }
        public void Verbose(object message) { Verbose(message, null); }

        public void Verbose(object message, Exception exception)
        {
            // Goes through the underlying logger because ILog has no verbose method. Passing
            // LoggerImpl as the boundary type lets log4net report the caller of this wrapper as
            // the location.
            _log.Logger.Log(typeof(LoggerImpl), Level.Verbose, message, exception);
        }

        public void LogByLevel(LogLevel level, object message)
        {
            // A value without a case here is dropped without logging anything.
            switch (level)
            {
                case LogLevel.Fatal: Fatal(message); break;
                case LogLevel.Error: Error(message); break;
                case LogLevel.Warn: Warn(message); break;
                case LogLevel.Info: Info(message); break;
                case LogLevel.Debug: Debug(message); break;
            }
        }

        private bool isDebugEnabled(string loggerName)
        {
            // Fetches the named logger from the same repository on each call, so the result
            // follows that logger's level in the loaded configuration.
            return LogManager.GetLogger(_repository.Name, loggerName).IsDebugEnabled;
        }
    }
}
