/*
 * Hands the handlers of a session's failed connection the exception that caused it; the exception
 * is fixed at construction.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>Why a logical session failed to connect.</summary>
    public sealed class ConnectionFailedEventArgs : EventArgs
    {
        public ConnectionFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
