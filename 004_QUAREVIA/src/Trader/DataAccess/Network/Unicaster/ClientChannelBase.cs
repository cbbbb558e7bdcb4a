/*
 * Wraps one NETS session at a time. Outgoing payloads are sent as NETS messages whose type is the
 * payload type, and incoming messages are dispatched to subscribers registered per payload type.
 * Heartbeats are dropped, connection information messages go to OnConnectionInformationReceived,
 * and the rest become PayloadBase objects. Messages and close events from a session other than the
 * current one, or arriving while the framework is not working, are ignored. The subscriber table
 * doubles as SyncRoot and also guards the session reference, so derived classes share this one
 * lock.
 */
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    using System;
    using System.Collections.Generic;
    using QUAREVIA.DotNets;
    using QUAREVIA.DotNets.Payload;
    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Trader.Core.Utility;

    internal abstract class ClientChannelBase : IClientChannel, INetsSessionEventSink
    {
        private const int HEART_BEAT = 61438;

        /// <summary>
        /// One combined delegate per payload type, sorted by KeysComparer; this object is also
        /// SyncRoot.
        /// </summary>
        private readonly IDictionary<PayloadDataType, Action<PayloadBase>> _delegates = new SortedList<PayloadDataType, Action<PayloadBase>>(EnumHelper<PayloadDataType>.Size, new KeysComparer());
        private NetsSession _netsSession;

        public bool Send(PayloadDataType payloadType, byte[] payloadData)
        {
            // A skipped send reports true, so callers see success when there is no current session
            // or the framework has stopped.
            if(canSkipNetsMessage(_netsSession))
            {
                return true;
            }

            lock(SyncRoot)
            {
                // Goes through UInt16 so a negative Int16 type value keeps its 16-bit pattern: -1
                // is sent as 65535, and the receive path casts it back to -1.
                return Send(new NetsMessage((Int32)(UInt16)(Int16)payloadType, payloadData));
            }
        }

        protected bool Send(NetsMessage netsMessage)
        {
            return _netsSession.SendMessageNoThrow(netsMessage) == NetsErrorCode.Success;
        }

        #region client channel events
        bool INetsSessionEventSink.OnMessage(NetsSession session, NetsMessage message)
        {
            if (canSkipNetsMessage(session))
            {
                return true;
            }

            // Heartbeats only keep the link alive and never reach subscribers.
            if(message.MsgType == HEART_BEAT)
            {
                return true;
            }

            // Connection information is checked before dispatch so it never reaches payload
            // subscribers.
            if (ConnInfoMessagePayload.IsValidMessage(message))
            {
                OnConnectionInformationReceived(new ConnInfoMessagePayload(message));
                return true;
            }

            var payloadType = (PayloadDataType)(Int16) message.MsgType;
            Action<PayloadBase> handler;

            // The handler is fetched under the lock but run outside it, so a slow subscriber does
            // not block Send or subscription changes.
            if (tryGetHandler(payloadType, out handler))
            {
                handler(new PayloadBase(payloadType, message.Data));
            }                

            // Every message is acknowledged as handled, including types with no subscriber.
            return true;
        }

        void INetsSessionEventSink.OnClose(NetsSession session, NetsError? error)
        {
            // A close from a session that has already been replaced is ignored, so it cannot
            // trigger failover on the new one.
            if (canSkipNetsMessage(session))
            {
                return;
            }

            OnNetsSessionClosed(error);
        }
        #endregion

        [System.Diagnostics.DebuggerStepThrough]
        public void Subscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber)
        {
            lock(SyncRoot)
            {
                Action<PayloadBase> value;
                _delegates.TryGetValue(payloadDataType, out value);
                // Delegate combination works on a missing key too, since TryGetValue leaves the
                // value null.
                _delegates[payloadDataType] = value + subscriber;
            }
        }
        [System.Diagnostics.DebuggerStepThrough]
        public void Unsubscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber)
        {
            lock(SyncRoot)
            {
                Action<PayloadBase> value;
                _delegates.TryGetValue(payloadDataType, out value);
                // Removing the last subscriber leaves a null entry rather than removing the key;
                // tryGetHandler treats null as no handler.
                _delegates[payloadDataType] = value - subscriber;
            }
        }

        public bool HasValidSession
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _netsSession != null && _netsSession.IsValid;
            }
        }

        public object SyncRoot
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _delegates;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void CloseSession()
        {
            CloseSession(NetsDisconnectCode.Normal);
        }

        protected void CloseSession(NetsDisconnectCode disconnectCode)
        {
            lock(SyncRoot)
            {
                if(HasValidSession)
                {
                    // Closing is skipped when there is no session or it is no longer valid.
                    _netsSession.Close(disconnectCode);
                }
            }
        }

        protected void SetSession(NetsSession netsSession)
        {
            lock(SyncRoot)
            {
                _netsSession = netsSession;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The session is closed only on explicit disposal, not from a finalizer.
                CloseSession();
            }
        }

        protected virtual void OnNetsSessionClosed(NetsError? netsError)
        {
        }

        protected virtual void OnConnectionInformationReceived(ConnInfoMessagePayload connInfoMessagePayload)
        {
        }

        private bool canSkipNetsMessage(NetsSession session)
        {
            // True when the framework has stopped, when the event comes from a session other than
            // the current one, or when there is none.
            return !ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking || (object)_netsSession != (object)session || _netsSession == null;
        }

        private bool tryGetHandler(PayloadDataType payloadDataType, out Action<PayloadBase> handler)
        {
            lock(SyncRoot)
            {
                return _delegates.TryGetValue(payloadDataType, out handler) && handler != null;
            }
        }

        /// <summary>
        /// Compares two PayloadDataType dictionary keys for the SortedList
        /// </summary>
        private class KeysComparer : IComparer<PayloadDataType>
        {
            #region IComparer<PayloadDataType> Members

            public int Compare(PayloadDataType x, PayloadDataType y)
            {
                if (x == y)
                {
                    return 0;
                }
                // Orders keys by their signed 16-bit value, so negative types sort first.
                return ((Int16) x) > ((Int16) y) ? 1 : -1;
            }

            #endregion
        }
    }
}
