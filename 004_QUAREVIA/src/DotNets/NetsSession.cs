using System;
using System.Threading;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// A session of a subsystem: a connection to a peer subsystem, a listening port, or the
    /// subsystem's system session. Messages and the close are reported to its event sink, or to
    /// the subsystem's when it has none. A session closes once; the sink is then told.
    /// </summary>
    public sealed class NetsSession
    {
        private readonly NetsSubsystem _subsystem;
        private readonly uint _sessionId;
        private readonly INetsSessionEventSink _eventSink;
        private int _closed;

        private NetsSession(NetsSubsystem subsystem, uint sessionId, INetsSessionEventSink eventSink)
        {
            _subsystem = subsystem;
            _sessionId = sessionId;
            _eventSink = eventSink;
        }

        public uint SessionId
        {
            get { return _sessionId; }
        }

        public NetsSubsystem Subsystem
        {
            get { return _subsystem; }
        }

        /// <summary>
        /// True until the session or its subsystem is closed.
        /// </summary>
        public bool IsValid
        {
            get { return _closed == 0 && !_subsystem.IsDisposed; }
        }

        internal INetsSessionEventSink EventSink
        {
            get { return _eventSink; }
        }

        internal static NetsSession CreateClient(NetsSubsystem subsystem, string hostName, int port, uint targetSubsId, uint cookie,
            NetsSessionProperties props, INetsSessionEventSink eventSink)
        {
            NetsErrorCode errorCode;
            uint sessionId = Native.UnsafeNativeMethods.NETSCS_CreateClientSession(subsystem.Handle, hostName, port, targetSubsId, cookie, props, out errorCode);
            if (errorCode != NetsErrorCode.CMERR_SUCCESS)
            {
                throw new NetsException(string.Format("Client session creation failed. Host: {0}, Port: {1}", hostName, port), errorCode);
            }
            return new NetsSession(subsystem, sessionId, eventSink);
        }

        internal static NetsSession CreateListening(NetsSubsystem subsystem, int port, NetsPortSecurity options, uint ip,
            NetsSessionProperties props, INetsSessionEventSink eventSink)
        {
            NetsErrorCode errorCode;
            uint sessionId = Native.UnsafeNativeMethods.NETSCS_CreateListeningSession(subsystem.Handle, port, options, ip, props, out errorCode);
            if (errorCode != NetsErrorCode.CMERR_SUCCESS)
            {
                throw new NetsException(string.Format("Listening session creation failed. Port: {0}", port), errorCode);
            }
            return new NetsSession(subsystem, sessionId, eventSink);
        }

        /// <summary>
        /// Wraps a session the library already has, such as one a listening session accepted,
        /// or the system session before the subsystem starts.
        /// </summary>
        internal static NetsSession Attach(NetsSubsystem subsystem, uint sessionId, INetsSessionEventSink eventSink)
        {
            if (subsystem.Handle != null && sessionId != NetsSubsystem.GetSystemSessionId())
            {
                NetsErrorCode errorCode = Native.UnsafeNativeMethods.NETSCS_AttachSession(subsystem.Handle, sessionId);
                if (errorCode != NetsErrorCode.CMERR_SUCCESS)
                {
                    throw new NetsException(string.Format("Session attach failed. SessionId: {0}", sessionId), errorCode);
                }
            }
            return new NetsSession(subsystem, sessionId, eventSink);
        }

        public void SendMessage(NetsMessage message)
        {
            NetsErrorCode errorCode = SendMessageNoThrow(message);
            if (errorCode != NetsErrorCode.CMERR_SUCCESS)
            {
                throw new NetsException(string.Format("Sending failed. SessionId: {0}, MsgType: {1}", _sessionId, message.MsgType), errorCode);
            }
        }

        public NetsErrorCode SendMessageNoThrow(NetsMessage message)
        {
            if (!IsValid)
            {
                return NetsErrorCode.CMERR_INVALID_SESSION;
            }
            return Native.UnsafeNativeMethods.NETSCS_SendMessage(_subsystem.Handle, _sessionId, message);
        }

        public void Close()
        {
            Close(NetsDisconnectCode.Normal);
        }

        /// <summary>
        /// Closes the session; the peer is told the code, and the sink is told with no error.
        /// </summary>
        public void Close(NetsDisconnectCode disconnectCode)
        {
            close((uint)disconnectCode, null);
        }

        /// <summary>
        /// Closes the session after the library reported it ended.
        /// </summary>
        internal void Close(NetsError error, bool remote)
        {
            close(error.SubCode, error);
        }

        private void close(uint disconnectCode, NetsError? error)
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }
            // The system session has no connection of its own and no sink to tell.
            if (_sessionId == NetsSubsystem.GetSystemSessionId())
            {
                return;
            }
            Native.UnsafeNativeMethods.NETSCS_CloseSession(_subsystem.Handle, _sessionId, disconnectCode);
            _subsystem.OnSessionClosed(this, error);
        }
    }
}
