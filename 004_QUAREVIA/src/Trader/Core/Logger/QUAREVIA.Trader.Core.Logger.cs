/*
 * Logging contract: one method pair per level, with and without an exception, and IsXEnabled
 * checks that let callers skip building a message. It also has extra switches for quote, GW and
 * Ims logging, and LogByLevel driven by the LogLevel enum.
 */
namespace QUAREVIA.Trader.Core.Logger
{
    using QUAREVIA.Trader.Core.ComponentFramework;
    using System;

    [ComponentName("Logger")]
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsVerboseEnabled { get; }
        /// <summary>
        /// IsQuotesLoggingEnabled is the only switch with a setter.
        /// </summary>
        bool IsQuotesLoggingEnabled { get; set; }
        bool IsGWLoggingEnabled { get; }
        bool IsImsLoggingEnabled { get; }
        string LogFilesFolder { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void Verbose(object message);
        void Verbose(object message, Exception exception);
        void LogByLevel(LogLevel level, object message);
    }

    /// <summary>
    /// Lower numbers are more severe (Fatal 0 to Debug 4) and None is 100; there is no Verbose
    /// member, so LogByLevel cannot select Verbose.
    /// </summary>
    public enum LogLevel : byte
    {
        Fatal = 0,
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4,
        None = 100,
    }
}
