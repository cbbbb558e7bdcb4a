/*
 * Logging sink that takes a logger name, a level string, a message and an optional exception.
 */
using System;

namespace V.DB.Logging
{
    public interface IVLogger
    {
        void Log(string loggerName, string logLevel, string message, Exception exception = null);
    }
}
