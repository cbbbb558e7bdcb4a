using System;
using QUAREVIA.Trader.DataAccess.SCWebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>The outcome of a logon or logoff of the session manager: the web service's answer or the error.</summary>
    public sealed class SessionManagerResponseArgs : EventArgs
    {
        public SessionManagerResponseArgs(CheckForUpdateResult result)
        {
            Result = result;
        }

        public SessionManagerResponseArgs(Exception error)
        {
            Error = error;
        }

        /// <summary>The answer of the SmartClient web service to the logon; null after a logoff or an error.</summary>
        public CheckForUpdateResult Result { get; private set; }

        /// <summary>Why the operation failed; null when it succeeded.</summary>
        public Exception Error { get; private set; }
    }
}
