/*
 * Presents the data server and security buffer sub-sessions as one session, both to callers and to
 * the session manager. Connect, Disconnect and Configure go to both sub-sessions, data server
 * first, while each request goes to the sub-session that owns it. Sub-session events arrive
 * through three handlers, which recompute or reset the joined state and re-raise the event with
 * this object as sender. Message and timestamp subscriptions are instead passed straight through
 * to the sub-sessions' own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>
    /// Joins the data server and security buffer sub-sessions into one logical session: it
    /// connects, configures and disconnects both, and its state is the state of the sub-session
    /// furthest from being connected.
    /// </summary>
    internal sealed class DataServerSessionImpl : IDataServerSession, IConfigurableSession
    {
        private readonly DataServerSubSession _dataServer;
        private readonly SecBufSubSession _secBuf;
        /// <summary>
        /// Starts Closed and changes only in the sub-session handlers, never directly in Connect or
        /// Disconnect.
        /// </summary>
        private LogicalSessionStates _state = LogicalSessionStates.Closed;
        /// <summary>
        /// Backing delegate for the explicitly implemented BalancingRequired event, which has no
        /// field of its own.
        /// </summary>
        private EventHandler<BalancingRequiredEventArgs> _balancingRequired;

        public DataServerSessionImpl()
        {
            _dataServer = new DataServerSubSession();
            // The security buffer sub-session is built with the data server sub-session, so
            // _dataServer has to exist first.
            _secBuf = new SecBufSubSession(_dataServer);
            foreach (var session in subSessions)
            {
                session.StateChanged += processSubSessionStateChanged;
                session.ConnectionFailed += processSubSessionConnectionFailed;
                session.ReconfigurationRequired += processReconfigurationRequired;
            }
            // Forwarded with empty arguments and this object as sender.
            _secBuf.NeedResubscribe += (sender, args) => raise(NeedResubscribe, EventArgs.Empty);
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;

        public event EventHandler<ClientResponseEventArgs<IDataServerData[]>> DataServerMessage
        {
            // One handler is subscribed on both sub-sessions, so it receives data server messages
            // from either one; removing it through this event detaches it from both.
            add { _dataServer.DataServerMessageReceived += value; _secBuf.DataServerMessageReceived += value; }
            remove { _dataServer.DataServerMessageReceived -= value; _secBuf.DataServerMessageReceived -= value; }
        }

        public event EventHandler<ClientResponseEventArgs<LinkedList<object>>> SecBufMessage
        {
            add { _secBuf.SecBufMessageReceived += value; }
            remove { _secBuf.SecBufMessageReceived -= value; }
        }

        public event EventHandler<QUAREVIAEventArgs<DateTime>> FirstTimeStampReceived
        {
            add { _dataServer.FirstTimeStampReceived += value; }
            remove { _dataServer.FirstTimeStampReceived -= value; }
        }

        public event EventHandler NeedResubscribe;

        public LogicalSessionStates State
        {
            get { return _state; }
        }

        public bool IsConnected
        {
            // IsConnected and ConnectionAvailable query the sub-sessions on every read rather than
            // using _state, so between state events they can disagree with State.
            get { return subSessions.All(s => s.IsConnected); }
        }

        public bool ConnectionAvailable
        {
            get { return subSessions.All(s => s.ConnectionAvailable); }
        }

        public bool IsClosed
        {
            get { return _state == LogicalSessionStates.Closed; }
        }

        public string HostName
        {
            get { return _dataServer.HostName; }
        }

        public ConnectionQuality ConnectionQuality
        {
            get { return _dataServer.ConnectionQuality; }
        }

        public string SystemName
        {
            get { return _dataServer.SystemName; }
        }

        public void Connect()
        {
            foreach (var session in subSessions)
                session.Connect();
        }

        public void Disconnect()
        {
            foreach (var session in subSessions)
                session.Disconnect();
        }

        public uint SendDomRequest(bool subscribe, int invariantId)
        {
            // The token comes from the shared counter on BaseDataServerSubSession; the invariant
            // id is cast to uint, and the value SendRequest returns is passed back unchanged.
            return _secBuf.SendRequest(ClientRequestFactory.CreateDOMBookInfoRequest(BaseDataServerSubSession.NextToken(), (uint)invariantId, subscribe));
        }

        public uint SendRealTimeDataFilteringRequest(uint contractNumber, bool switchOn)
        {
            return _secBuf.SendRequest(ClientRequestFactory.CreateRealTimeDataFilteringRequest(BaseDataServerSubSession.NextToken(), contractNumber, switchOn));
        }

        public uint SendFilterListRequest(uint contractNumber, bool subscribe)
        {
            // A single contract is wrapped in a one-element array, the same batch form that
            // SendFilterListRequestForUnsubscribe uses.
            return _dataServer.SendFilterListRequest(subscribe ? FilterListTypes.Subscribe : FilterListTypes.Unsubscribe, new[] { contractNumber });
        }

        public uint SendFilterListRequestForUnsubscribe(uint[] contractNumbers)
        {
            return _dataServer.SendFilterListRequest(FilterListTypes.Unsubscribe, contractNumbers);
        }

        void IConfigurableSession.Configure(ICollection<string> servers, SecurityToken securityToken)
        {
            foreach (var session in subSessions)
                session.ConfigureChannel(servers, securityToken);
        }

        ServiceTypes IConfigurableSession.ServiceType
        {
            get { return ServiceTypes.DataServer; }
        }

        event EventHandler<BalancingRequiredEventArgs> IConfigurableSession.BalancingRequired
        {
            add { _balancingRequired += value; }
            remove { _balancingRequired -= value; }
        }

        private IEnumerable<BaseDataServerSubSession> subSessions
        {
            // Builds a new array on every read, which fixes the order, data server then security
            // buffer, for every loop over it.
            get { return new BaseDataServerSubSession[] { _dataServer, _secBuf }; }
        }

        private void processSubSessionStateChanged(object sender, StateChangedEventArgs e)
        {
            // LogicalSessionStates runs from Connected (0) to Closed (5), so the joined state is
            // the highest state of the two.
            var state = subSessions.Max(s => s.State);
            // A notification that leaves the joined state unchanged raises nothing.
            if (state == _state)
                return;
            _state = state;
            raise(StateChanged, new StateChangedEventArgs(state));
        }

        private void processSubSessionConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            // Sets Closed directly and raises ConnectionFailed, but not StateChanged.
            _state = LogicalSessionStates.Closed;
            raise(ConnectionFailed, e);
        }

        private void processReconfigurationRequired(object sender, BalancingRequiredEventArgs e)
        {
            raise(_balancingRequired, e);
        }

        private void raise<TArgs>(EventHandler<TArgs> handler, TArgs args) where TArgs : EventArgs
        {
            // The handler arrives as a parameter, which is a copy of the delegate, so an
            // unsubscribe after the null check cannot make it null before the call.
            if (handler != null)
                handler(this, args);
        }

        private void raise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
                handler(this, args);
        }
    }
}
