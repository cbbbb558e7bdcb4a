/*
 * Carries a NETS error code alongside a message that has the error's text appended, so a reader
 * sees the text and a handler can branch on ErrorCode.
 */
using System;

namespace QUAREVIA.DotNets
{
    /// <summary>A NETS call failed.</summary>
    [Serializable]
    public class NetsException : Exception
    {
        private readonly NetsErrorCode _errorCode;

        public NetsException(string message, NetsErrorCode errorCode)
            : base(message + " Error: " + new NetsError(errorCode))
        {
            _errorCode = errorCode;
        }

        public NetsErrorCode ErrorCode
        {
            get { return _errorCode; }
        }
    }
}
