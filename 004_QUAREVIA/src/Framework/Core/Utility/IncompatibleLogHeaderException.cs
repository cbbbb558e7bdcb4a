/*
 * Signals that a log's first line lacks the creation-time header;
 * CustomRollingFileAppender.GetLogCreationTimeUTC throws it, and Log.GetLogCreationTimeUtc catches
 * it and falls back to the file's creation time.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;


namespace QUAREVIA.Framework.Core.Utility
{
    [Serializable]
    public class IncompatibleLogHeaderException : QUAREVIAException
    {
        public IncompatibleLogHeaderException()
        {
        }

        public IncompatibleLogHeaderException(string message)
            : base(message)
        {
        }
        public IncompatibleLogHeaderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
