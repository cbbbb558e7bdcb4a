/*
 * Keeps one outbound NETS session open to one of the configured targets and reports its state
 * through ChannelFailover and connection quality through ConnectionQualityEstimated. A new session
 * subscribes to connection information, and the first report that says connected stops failover
 * tracking and raises Connected. When an established or new session closes abnormally, the
 * failover strategy picks the next address and a thread pool item reconnects and restarts
 * tracking. The strategy's own callback reconnects the same way without raising Disconnected.
 * Changes in network availability are posted to Synchronizer.Context and, once the network
 * returns, force a reconfiguration.
 */
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    using System;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using QUAREVIA.DotNets;
    using QUAREVIA.DotNets.Payload;
    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;

    internal sealed class OutboundChannelImpl : ClientChannelBase, IOutboundChannelInternal
    {
        private const string FAILOVER_MESSAGE = "Channel name: {0}. Address: {1}. State: {2}";

        private readonly UnicasterChannels _channelName;
        private readonly SubsystemsCache _subsystemsCache;
        private readonly ILogger _logger;

        private IFailoverStrategy _failoverStrategy;
        private ConnectionStatus _connectionState;
        private Configuration.ChannelConfiguration _configuration;
        /// <summary>
        /// Index into _configuration.Targets for the session currently in use; it is reset to 0
        /// whenever the configuration changes.
        /// </summary>
        private int _currentAddressIndex;
        private bool _restrictReconnection;
        private Action<ChannelFailoverEventArgs> _channelFailover;
        private Action<ConnectionQualityEstimatedEventArgs> _connectionQualityEstimatedEvent;
        /// <summary>
        /// True only while a forced failover runs its CloseSession call; it makes even a normal
        /// close lead to failover.
        /// </summary>
        private bool _isForcedFailoverStarted;
        private bool _isDisposed;

        public OutboundChannelImpl(UnicasterChannels channelName, Configuration.ChannelConfiguration configuration, SubsystemsCache subsystemsCache, ILogger logger)
        {
            _subsystemsCache = subsystemsCache;
            // The configuration is stored before the strategy is made, since the factory call
            // reads the target count from it.
            _configuration = configuration;
            _channelName = channelName;
            _logger = logger;
            SetFailoverStrategy(new LoginFailoverStrategyFactory());

            // A static system event; Dispose unsubscribes, otherwise it would keep this channel
            // reachable.
            NetworkChange.NetworkAvailabilityChanged += processNetworkAvailabilityChanged;
            
            createSession();
        }

        public event Action<ChannelFailoverEventArgs> ChannelFailover
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _channelFailover += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _channelFailover -= value;
            }
        }

        public event Action<ConnectionQualityEstimatedEventArgs> ConnectionQualityEstimated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _connectionQualityEstimatedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _connectionQualityEstimatedEvent -= value;
            }
        }

        public void ForceChannelFailover(bool emulateConnectionTimeout)
        {
            if(emulateConnectionTimeout)
            {
                // The flag is cleared as soon as CloseSession returns, so it affects
                // OnNetsSessionClosed only if the close is reported within that call.
                _isForcedFailoverStarted = true;
                CloseSession(NetsDisconnectCode.TimedOut); // the rest will be handled in OnClose
                _isForcedFailoverStarted = false;
            }
            else
            {
                // Reconnects to the same target index without raising any state change.
                safeCloseCurrentSession();
                createSession();
            }
        }

        public void StopReconnectingChannel()
        {
            _restrictReconnection = true;
        }

        public void SetConfiguration(Configuration.ChannelConfiguration configuration)
        {
            lock(SyncRoot)
            {
                // Disconnected is raised only when subscribers last saw a live or reconfiguring
                // state.
                if(_connectionState == ConnectionStatus.Connected || _connectionState == ConnectionStatus.RequiresReconfiguration)
                {
                    onFailover(ConnectionStatus.Disconnected);
                }

                safeCloseCurrentSession();
                _configuration = configuration;
                // Starts again from the first target, since the new list may be shorter than the
                // old index.
                _currentAddressIndex = 0;
                createSession();
            }
        }

        public void SetFailoverStrategy(IFailoverStrategyFactory failoverStrategyFactory)
        {
            lock (SyncRoot)
            {
                if(_failoverStrategy != null)
                {
                    _failoverStrategy.Dispose();
                }
                // The callback reconnects to the address the strategy names but does not raise
                // Disconnected first.
                _failoverStrategy = failoverStrategyFactory.CreateFailoverStrategy(_configuration.Targets.Count, _channelName.ToString(), info => processConnectionDown(info.AllowReconnection, info.AddressIndex, true, false));
            }
        }

        public bool IsConnectedAndHasValidSession
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _connectionState == ConnectionStatus.Connected && HasValidSession;
            }
        }

        private void createSession()
        {
            // Set first so that a close of the new session is still handled by
            // OnNetsSessionClosed, which accepts only Connected or Uninitialized.
            _connectionState = ConnectionStatus.Uninitialized;
            try
            {
                NetsSubsystem netsSubsystem = _subsystemsCache.CreateSubsystem(_configuration.Source, _logger);
                Configuration.TargetConfiguration targetInfo = _configuration.Targets[_currentAddressIndex];
                NetsSession netsSession = netsSubsystem.CreateClientSession(targetInfo.HostName, targetInfo.Port, (UInt32)targetInfo.Subsystem, 0u, targetInfo.Properties, this);
                SetSession(netsSession);
            }
            catch(Exception exception)
            {
                _logger.Error("Unable to create NETS subsystem or session.", exception);
                // On failure no session is set and the state stays Uninitialized until another
                // reconfiguration or failover.
                return;
            }
            // The connection information reply is what later moves the state to Connected.
            Send(NetsMessageCreator.CreateGetConnInfoMessage(NetsMessageCreator.ConnInfoMode.Subscribe));
        }

        private void safeCloseCurrentSession()
        {
            CloseSession();
            // The subsystem for this source is freed after closing, and createSession asks the
            // cache for it again.
            _subsystemsCache.FreeSubsystem(_configuration.Source);
        }

        private void processNetworkAvailabilityChanged(Object sender, NetworkAvailabilityEventArgs e)
        {
            // Checked here and again after posting, since disposal may come in between.
            if (_isDisposed)
            {
                return;
            }

            // Raised on a system thread; the work is posted so it runs on the synchronizer
            // context.
            Synchronizer.Context.Post(state => processNetworkAvailabilityChangedSafe(((NetworkAvailabilityEventArgs)state).IsAvailable), e);
        }

        private void processNetworkAvailabilityChangedSafe(Boolean isNetworkAvailable)
        {
            if (_isDisposed)
            {
                return;
            }

            lock (SyncRoot)
            {
                checkStrategyIsNotNull();

                // While this flag is false, processConnectionDown does nothing, so reconnection
                // waits for the network to return.
                _failoverStrategy.NetworkAvailable = isNetworkAvailable;

                if (isNetworkAvailable)
                {
                    // Once the network returns, the old session is dropped and subscribers are
                    // asked to reconfigure, rather than reconnecting at once.
                    safeCloseCurrentSession();
                    onFailover(ConnectionStatus.RequiresReconfiguration);
                }
            }
        }

        /// <summary>
        /// Checks run in order: disposed, then reconnection not allowed (ForcedClosed), then no
        /// network (nothing), then a needed configuration (RequiresReconfiguration). Only if all
        /// pass does it optionally raise Disconnected, switch address and restart tracking.
        /// </summary>
        private void processConnectionDown(Boolean allowReconnection, Int32 nextAddressIndex, Boolean switchNext, Boolean raiseDisconnected)
        {
            if (_isDisposed)
            {
                return;
            }
            if (_restrictReconnection || !allowReconnection)
            {
                onFailover(ConnectionStatus.ForcedClosed);
                return;
            }

            checkStrategyIsNotNull();

            if (!_failoverStrategy.NetworkAvailable)
            {
                return;
            }

            if (switchNext && _failoverStrategy.RequiresConfiguration)
            {
                onFailover(ConnectionStatus.RequiresReconfiguration);
                return;
            }
            // The drop is reported before the next connection starts, whose Connected may follow
            // at once.
            if (raiseDisconnected)
            {
                onFailover(ConnectionStatus.Disconnected);
            }
            if (switchNext)
            {
                getNextChannel(nextAddressIndex);
            }
            _failoverStrategy.StartChannelTracking();
        }

        private void checkStrategyIsNotNull()
        {
        }

        private void getNextChannel(Int32 nextAddressIndex)
        {
            // Logged before the index changes, so the message names both the old and the new
            // server.
            if(_logger.IsInfoEnabled)
            {
                logServerSwitching(nextAddressIndex);
            }

            // Set outside the lock; the close and create below then use the new target.
            _currentAddressIndex = nextAddressIndex;
            try
            {
                lock (SyncRoot)
                {
                    safeCloseCurrentSession();
                    createSession();
                }
            }
            catch(Exception exception)
            {
                // A failure here is only logged at info level and does not stop tracking from
                // restarting.
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("An exception was thrown while failover over channel" + Environment.NewLine + exception);
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private String getHostNameByIndex(Int32 index)
        {
            return _configuration.Targets[index].HostName;
		}

        private void logServerSwitching(Int32 nextAddressIndex)
        {
            String currentServer = getHostNameByIndex(_currentAddressIndex);
            String nextServer = getHostNameByIndex(nextAddressIndex);
            if(_logger.IsInfoEnabled)
            {
                // Only host names are compared, so a move to another port on the same host is
                // logged as a retry.
                if (currentServer != nextServer)
                {
                    _logger.Info(String.Format("{0} channel switched from '{1}' to '{2}' during failover.", _channelName, currentServer, nextServer));
                }
                else
                {
                    _logger.Info(String.Format("{0} channel try to reconnect to '{1}' during failover.", _channelName, currentServer));
                }
            }
        }

        protected override void OnConnectionInformationReceived(ConnInfoMessagePayload connInfoMessagePayload)
        {
            if (_isDisposed)
            {
                return;
            }
            var connectionQualityEstimatedEventArgs = new ConnectionQualityEstimatedEventArgs(_channelName, connInfoMessagePayload);
            // Quality is reported for every connection information message, not only on state
            // changes.
            onConnectionQualityEstimated(connectionQualityEstimatedEventArgs);
            checkStrategyIsNotNull();
            // Connected is raised only on the transition, so repeated reports while connected
            // raise only quality events.
            if(connectionQualityEstimatedEventArgs.Connected && _connectionState != ConnectionStatus.Connected)
            {
                // Under the lock SetFailoverStrategy takes, so a strategy being replaced at this
                // moment is not used after its disposal.
                lock (SyncRoot)
                {
                    _failoverStrategy.StopChannelTracking();
                }
                onFailover(ConnectionStatus.Connected);
            }  
        }

        private void onConnectionQualityEstimated(ConnectionQualityEstimatedEventArgs e)
        {
            try
            {
                var handler = _connectionQualityEstimatedEvent;
                if (handler != null)
                {
                    handler(e);
                }
            }
            catch (Exception exception)
            {
                reportExceptionInEventHandler("ConnectionQualityEstimated", exception);
            }
        }

        private void onFailover(ConnectionStatus state)
        {
            // The state is stored before subscribers run, so they see the new value in the event
            // args and in IsConnectedAndHasValidSession.
            _connectionState = state;
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(String.Format(FAILOVER_MESSAGE, _channelName, _configuration.Targets[_currentAddressIndex].HostName, _connectionState));
            }
            try
            {
                var handler = _channelFailover;
                if (handler != null)
                {
                    handler(new ChannelFailoverEventArgs(this, _connectionState));
                }
            }
            catch (Exception exception)
            {
                // Subscriber exceptions are logged as warnings and not rethrown, so failover
                // handling goes on.
                reportExceptionInEventHandler("ChannelFailover (" + state + ")", exception);
            }
        }

        protected override void OnNetsSessionClosed(NetsError? netsError)
        {
            // Closes in any other state, such as Disconnected or RequiresReconfiguration, are
            // ignored.
            if ((_connectionState != ConnectionStatus.Connected && _connectionState != ConnectionStatus.Uninitialized) || _isDisposed)
            {
                return;
            }
            onConnectionQualityEstimated(new ConnectionQualityEstimatedEventArgs(_channelName, false, getHostNameByIndex(_currentAddressIndex), TimeSpan.MaxValue));
                //MaxValue is used to don't affect the previous success connection times
            checkStrategyIsNotNull();
            _failoverStrategy.ReportFailoverEvent("connectionClose");

            // A normal close leads to no reconnection unless the strategy requires configuration
            // or a forced failover is running.
            if (!isNormalDisconnect(netsError) || _failoverStrategy.RequiresConfiguration || _isForcedFailoverStarted)
            {
                // The next index is taken now, while AllowReconnection is read when the queued
                // work runs.
                Int32 nextAddressIndex = _failoverStrategy.GetNextAddressIndex();

                // Runs on the thread pool, so the reconnect does not happen within the closing
                // session's callback.
                ThreadPool.QueueUserWorkItem(args => processConnectionDown(_failoverStrategy.AllowReconnection, nextAddressIndex, true, true));
            }
        }

        private static Boolean isNormalDisconnect(NetsError? netsError)
        {
            // A null error counts as normal; otherwise only a Disconnect code with subcode 0 does.
            if(netsError.HasValue)
            {
                return netsError.Value.Code == NetsErrorCode.Disconnect && netsError.Value.SubCode == 0u;
            }
            return true;
        }

        private void reportExceptionInEventHandler(String eventName, Exception exception)
        {
            var message = "A delegate subscribed to " + eventName + " event raised an exception: " + exception;
            _logger.Warn(message);
        }

        public override String ToString()
        {
            var target = _configuration.Targets[_currentAddressIndex];
            return String.Format("Client Channel '{0}'. Remote host: {1}:{2}. Remote subsystem: {3}", _channelName, target.HostName, target.Port, target.Subsystem);
        }

        protected override void Dispose(Boolean disposing)
        {
            // Repeated calls do nothing, so the session and strategy are released only once.
            if(_isDisposed)
            {
                return;
            }
            if (disposing)
            {
                NetworkChange.NetworkAvailabilityChanged -= processNetworkAvailabilityChanged;
                safeCloseCurrentSession();
                if (_failoverStrategy != null)
                {
                    _failoverStrategy.Dispose();
                }
            }

            // Set even when not disposing, which stops any later network, close or connection
            // callbacks.
            _isDisposed = true;
        }
    }
}
