/*
 * Owns one native subsystem started inside a NetsGroup and keeps the NetsSession objects opened on
 * it, keyed by session id. The constructor attaches the system session, starts the native
 * subsystem with processRawMessage as its message callback and only then registers with the group.
 * Incoming messages are looked up by session id. Error payloads close the session, and other
 * messages go to the session's event sink or, if that is null, the subsystem's. Close runs its
 * steps once, closing every session before releasing the group registration, the wait handle and
 * the native handle.
 */
using System;
using System.Net;
using QUAREVIA.DotNets.Payload;
using System.Collections.Generic;
using System.Threading;

namespace QUAREVIA.DotNets
{
    public sealed class NetsSubsystem : IDisposable
    {
        private const uint NETS_SYSTEM_SESSION = 0U;

        /// <summary>
        /// 0 while open and 1 once Close has started; set with Interlocked.Exchange so that only
        /// the first Close call does the shutdown.
        /// </summary>
        private int _disposed;
        private EventWaitHandle _messageAvailable;

        readonly NetsGroup _group;
        readonly uint _subsystemId;
        readonly string _subsystemName;
        readonly Native.NetsSubsystemHandle _handle;
        readonly INetsSessionEventSink _eventSink;
        /// <summary>
        /// Every read and write of this dictionary locks on the dictionary itself.
        /// </summary>
        readonly Dictionary<uint,NetsSession> _sessions = new Dictionary<uint, NetsSession>();

        public uint SubsystemId { get { return _subsystemId; } }
        public string SubsystemName { get { return _subsystemName; } }
        public NetsGroup Group { get { return _group; } }

        public WaitHandle MessageAvailableHandle
        {
            get
            {
                // Created lazily on first access. If the native call returns null, the field stays
                // null and a later access tries again; after Close it is never created.
                if (_messageAvailable == null && !IsDisposed)
                {
                    var safeEventHandle = Native.UnsafeNativeMethods.NETSCS_GetMsgEventSafe(Handle);
                    if (safeEventHandle != null)
                    {
                        // A fresh auto-reset event has its SafeWaitHandle replaced by the native
                        // one, so waiting on it waits on the native event.
                        var eventHande = new EventWaitHandle(false, EventResetMode.AutoReset);
                        eventHande.SafeWaitHandle = safeEventHandle;
                        _messageAvailable = eventHande;
                    }
                }

                return _messageAvailable;
            }
        }

        internal bool IsDisposed { get { return _disposed != 0; } }
        internal INetsSessionEventSink EventSink { get { return _eventSink; } }
        internal Native.NetsSubsystemHandle Handle { get { return _handle; } }

        internal NetsSubsystem(NetsGroup netsGroup, uint subsystemId, string subsystemName, NetsNotificationModel options, INetsSessionEventSink eventSink)
        {
            _group = netsGroup;
            _subsystemId = subsystemId;
            _subsystemName = subsystemName;
            _eventSink = eventSink;
            // Session 0 is registered before the native start, so any message for it that reaches
            // processRawMessage finds a session. It has no sink of its own and relies on the
            // subsystem's.
            _sessions.Add(GetSystemSessionId(), NetsSession.Attach(this, GetSystemSessionId(), null));
            NetsErrorCode errorCode;
            _handle = Native.UnsafeNativeMethods.NETSCS_StartSubsystem(
                netsGroup.Handle,
                subsystemId,
                subsystemName,
                options,
                processRawMessage,
                out errorCode);
            // Throwing here skips OnSubsystemCreated, so the group never learns of a subsystem
            // that failed to start.
            if (errorCode != NetsErrorCode.CMERR_SUCCESS)
            {
                throw new NetsException(
                    string.Format("Subsystem start failed. SubsystemId: {0}, SubsystemName: {1}, Options: {2}",
                                  subsystemId, subsystemName, options), errorCode);
            }
            _group.OnSubsystemCreated(this);
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                // Sessions are copied under the lock and closed outside it. The loop therefore
                // never enumerates _sessions while OnSessionClosed removes entries from it.
                List<NetsSession> sessions = new List<NetsSession>();
                lock (_sessions)
                {
                    sessions.AddRange(_sessions.Values);
                }
                foreach (var session in sessions)
                {
                    session.Close();
                }
                // Order matters: sessions first, then the group registration, the wait handle, and
                // the native handle last.
                _group.OnSubsystemRemoved(this);
                if (_messageAvailable != null)
                {
                    _messageAvailable.Close();
                }
                _handle.Close();
            }
        }

        #region IDisposable Members
        void IDisposable.Dispose()
		{
		    Close();
		}
        #endregion

        public int ProcessIncoming(int count)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("NetsSession");
            }
            // The count and the result pass through to the native dispatch call unchanged.
            return Native.UnsafeNativeMethods.NETSCS_DispatchWaitingMsgs(Handle, count);
        }

        public int ProcessIncoming()
        {
            // Passes -1 as the count.
            return ProcessIncoming(-1);
        }

        public NetsSession CreateClientSession(string hostName,
            int port,
            uint targetSubsId,
            uint cookie,
            NetsSessionProperties props,
            INetsSessionEventSink eventSink)
        {
            lock (_sessions)
            {
                // The flag is checked inside the lock, so a session added here is either refused
                // or included in Close's snapshot.
                if(IsDisposed)
                {
                    throw new ObjectDisposedException("NetsSubsystem");
                }

                // A sink is required on the session, the subsystem or both; message and close
                // handling prefer the session's.
                if (EventSink == null && eventSink == null)
                {
                    throw new ArgumentException("EventSink should be defined at least on the subsystem level");
                }
                var netsSession = NetsSession.CreateClient(this, hostName, port, targetSubsId, cookie, props, eventSink);
                // The indexer overwrites any session already stored under the same id; only
                // AttachSession rejects duplicates.
                _sessions[netsSession.SessionId] = netsSession;
                return netsSession;
            }
        }

        public NetsSession AttachSession(uint sessionId, INetsSessionEventSink eventSink)
        {
            lock (_sessions)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("NetsSubsystem");
                }

                // This also rejects id 0, since the system session is always present from
                // construction until it is closed.
                if(_sessions.ContainsKey(sessionId))
                {
                    throw new ArgumentException(string.Format("NetsSession with SesssionId {0} already created", sessionId), "sessionId");
                }

                if(EventSink == null && eventSink == null)
                {
                    throw new ArgumentException("EventSink should be defined at least on the subsystem level");
                }
                var netsSession = NetsSession.Attach(this, sessionId, eventSink);
                _sessions[netsSession.SessionId] = netsSession;
                return netsSession;
            }
        }

        public NetsSession CreateListeningSession(int port,
            NetsPortSecurity options,
            IPAddress itf2bind,
            NetsSessionProperties props,
            INetsSessionEventSink eventSink)
        {
            lock (_sessions)
            {
                if(IsDisposed)
                {
                    throw new ObjectDisposedException("NetsSubsystem");
                }

                if(EventSink == null && eventSink == null)
                {
                    throw new ArgumentException("EventSink should be defined at least on the subsystem level");
                }

                if(itf2bind != null && itf2bind.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    throw new ArgumentException("Only ipv4 addresses allowed", "itf2bind");
                }

                var ip = itf2bind != null ? BitConverter.ToUInt32(itf2bind.GetAddressBytes(), 0) : 0;
                var netsSession = NetsSession.CreateListening(this, port, options, ip, props, eventSink);
                _sessions[netsSession.SessionId] = netsSession;
                return netsSession;
            }
        }

        public static uint GetSystemSessionId()
        {
            return NETS_SYSTEM_SESSION;
        }

        public NetsSession GetSessionById(uint sessionId)
        {
            lock (_sessions)
            {
                NetsSession netsSession;
                // Returns null for an unknown id.
                _sessions.TryGetValue(sessionId, out netsSession);
                return netsSession;
            }
        }

        internal void OnSessionClosed(NetsSession netsSession, NetsError? error)
        {
            lock (_sessions)
            {
                // The entry is removed under the lock, and the sink is notified outside it.
                _sessions.Remove(netsSession.SessionId);
            }
            processSessionClosed(netsSession, error);
        }

        internal void LogString(LogSeverity severity, string message)
        {
            _group.LogString(severity, message);
        }

        private bool processRawMessage(uint sessionID, NetsMessage message)
        {
            // A message for an unknown session is logged and answered with true.
            var session = GetSessionById(sessionID);
            if (session != null)
            {
                try
                {
                    return processMessage(session, message);
                }
                catch (Exception ex)
                {
                    // Exceptions from handling go to the group's OnException, and the message is
                    // still answered with true.
                    processException(session, ex);
                    return true;
                }
            };
            LogString(LogSeverity.Error, string.Format("Failed to process message: session is unknown. SessionId:{0}, Subsystem:{1}", sessionID, _subsystemName));
            return true;
        }

        private bool processMessage(NetsSession session, NetsMessage message)
        {
            // An error payload closes the session with the payload's NetsError instead of reaching
            // the sink, and returns true.
            if (ErrorMessagePayload.IsValidMessage(message))
            {
                var closePayload = new ErrorMessagePayload(message);
                session.Close(closePayload.NetsError, true);
                return true;
            }

            return (session.EventSink ?? EventSink).OnMessage(session, message);
        }

        private void processException(NetsSession session, Exception ex)
        {
            _group.OnException(session, ex);
        }

        private void processSessionClosed(NetsSession session, NetsError? error)
        {
        	// Uses the same fallback as processMessage: the session's sink if set, else the
        	// subsystem's.
        	INetsSessionEventSink eventSink = session.EventSink ?? EventSink;
			eventSink.OnClose(session, error);
	    }
    }
}
