/*
 * Hands the handlers of a logical session's state change the new state, which is fixed when the
 * arguments are built.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>The new state of a logical session.</summary>
    public sealed class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(LogicalSessionStates state)
        {
            State = state;
        }

        public LogicalSessionStates State { get; private set; }
    }
}
