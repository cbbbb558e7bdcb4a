using System;

namespace QUAREVIA.DotNets
{
    /// <summary>Receives what happens on sessions.</summary>
    public interface INetsSessionEventSink
    {
        /// <summary>A message arrived; returns true when it was handled.</summary>
        bool OnMessage(NetsSession session, NetsMessage message);

        /// <summary>The session closed; the error is null when it was closed locally.</summary>
        void OnClose(NetsSession session, NetsError? error);
    }

    /// <summary>Receives a group's log lines and the exceptions of its message handling.</summary>
    public interface INetsGroupEventSink
    {
        void LogString(LogSeverity severity, string message);

        void OnException(NetsSession session, Exception ex);
    }
}
