/*
 * Listens on a port through a NETS listening session and turns each accepted session into an
 * inbound channel. Start creates a subsystem from the cache and opens the listener. OnMessage
 * attaches every accepted session, records the channel and raises NewChannelAccepted. A closing
 * channel removes itself through channelClosed. Stop closes the listener, disposes the open
 * channels and frees the subsystem, so Start and Stop must pair. One lock on _channels guards the
 * list, the listening session and the configuration.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.DotNets;
using QUAREVIA.DotNets.Payload;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// Listens on a port through a NETS listening session; each session the listener accepts is
    /// attached and handed out as an inbound channel.
    /// </summary>
    internal sealed class ServerChannelImpl : IServerChannel, INetsSessionEventSink
    {
        private readonly SubsystemsCache _subsystemsCache;
        private readonly ILogger _logger;
        private readonly List<InboundChannelImpl> _channels = new List<InboundChannelImpl>();
        private ServerChannelConfiguration _configuration;
        private NetsSubsystem _subsystem;
        private NetsSession _listeningSession;

        public event Action<IInboundChannel> NewChannelAccepted;

        public ServerChannelImpl(SubsystemsCache subsystemsCache, ILogger logger)
        {
            _subsystemsCache = subsystemsCache;
            _logger = logger;
        }

        public void Start(ServerChannelConfiguration configuration)
        {
            lock (_channels)
            {
                // Only one active listener per instance; calling Start again without Stop throws
                // instead of leaking a subsystem.
                if (_listeningSession != null)
                    throw new InvalidOperationException("The server channel is already started.");

                _configuration = configuration;
                _subsystem = _subsystemsCache.CreateSubsystem(configuration.Source, _logger);
                // The listener is opened with default port security, and this object acts as its
                // event sink, so accept notifications arrive in OnMessage.
                _listeningSession = _subsystem.CreateListeningSession(configuration.Port, default(NetsPortSecurity),
                    configuration.Address, configuration.Properties, this);
            }
        }

        public void Stop()
        {
            List<InboundChannelImpl> channels;
            lock (_channels)
            {
                // Stop on a stopped or never-started channel does nothing, so Dispose can be
                // called any number of times and FreeSubsystem runs once per Start.
                if (_listeningSession == null)
                    return;

                _listeningSession.Close(NetsDisconnectCode.Normal);
                _listeningSession = null;
                // The list is copied and cleared under the lock; closed-callbacks that fire later
                // find nothing to remove.
                channels = new List<InboundChannelImpl>(_channels);
                _channels.Clear();
            }

            // Channels are disposed after the lock is released, so their own callbacks into
            // channelClosed don't run while this method holds it.
            foreach (var channel in channels)
                channel.Dispose();

            // Frees the subsystem obtained in Start, using the configuration kept then.
            _subsystemsCache.FreeSubsystem(_configuration.Source);
        }

        public void Dispose()
        {
            Stop();
        }

        bool INetsSessionEventSink.OnMessage(NetsSession session, NetsMessage message)
        {
            // Every message is acknowledged with true; anything other than a session-accepted
            // notification is ignored.
            if (!SessionAcceptedMessagePayload.IsValidMessage(message))
                return true;

            var accepted = new SessionAcceptedMessagePayload(message);
            InboundChannelImpl channel;
            lock (_channels)
            {
                // An accept that races with Stop is dropped, so no channel is added after the list
                // was cleared.
                if (_listeningSession == null)
                    return true;

                channel = new InboundChannelImpl(accepted.SessionID, accepted.IsIPC, channelClosed);
                // The new channel is the sink for its attached session, so its close notification
                // comes back to this instance via closedCallback.
                channel.Attach(_subsystem.AttachSession(accepted.SessionID, channel));
                _channels.Add(channel);
            }

            // Raised outside the lock, so subscribers can call back into this object without
            // running while the channel list is locked.
            var handler = NewChannelAccepted;
            if (handler != null)
                handler(channel);
            return true;
        }

        void INetsSessionEventSink.OnClose(NetsSession session, NetsError? error)
        {
            // A null error means the listener closed normally.
            _logger.Warn("Server channel listening session closed: " + (error.HasValue ? error.Value.ToString() : "normally"));
        }

        private void channelClosed(InboundChannelImpl channel)
        {
            lock (_channels)
            {
                _channels.Remove(channel);
            }
        }

        /// <summary>A channel that a client opened to this server.</summary>
        private sealed class InboundChannelImpl : ClientChannelBase, IInboundChannel
        {
            private readonly Action<InboundChannelImpl> _closedCallback;

            public InboundChannelImpl(uint channelId, bool isIpcChannel, Action<InboundChannelImpl> closedCallback)
            {
                ChannelId = channelId;
                IsIpcChannel = isIpcChannel;
                _closedCallback = closedCallback;
            }

            public bool IsIpcChannel { get; private set; }

            public uint ChannelId { get; private set; }

            public event Action<IInboundChannel> ChannelClosed;

            public void Attach(NetsSession session)
            {
                SetSession(session);
            }

            public void Close(NetsDisconnectCode code)
            {
                CloseSession(code);
            }

            protected override void OnNetsSessionClosed(NetsError? netsError)
            {
                // The server's list is updated before subscribers are told, so a ChannelClosed
                // handler never sees the channel still listed.
                _closedCallback(this);
                var handler = ChannelClosed;
                if (handler != null)
                    handler(this);
            }
        }
    }
}
