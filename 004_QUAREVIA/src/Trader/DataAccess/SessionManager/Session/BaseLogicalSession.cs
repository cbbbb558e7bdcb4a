/*
 * Binds one named unicaster channel to a login module and tracks the resulting logical session
 * state. Connect installs a login failover strategy, subscribes the subclass's payload types to
 * ProcessMessage, and listens for failover and connection-quality events; both event kinds are
 * posted to the synchronizer context before any state is touched. Failover events are dispatched
 * by connection status through a handler table: connect starts logon, disconnect resets the login
 * module, forced close and (when not logged in) network loss raise ConnectionFailed, and
 * reconfiguration requests are throttled. The login module reports back through ILoginModuleOwner,
 * and on success the relogin failover strategy replaces the login one.
 */
namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
	public abstract class BaseLogicalSession : QUAREVIA.Trader.DataAccess.SessionManager.Session.ILoginModuleOwner, QUAREVIA.Trader.DataAccess.SessionManager.Session.ILogicalSession
	{
		private const string CHANNEL_CLOSED_MESSAGE = "{0} connection unavailable, cannot send message!";
		/// <summary>
		/// Fallback port used when SetPortFromConfig finds no configured value and when it is never
		/// called.
		/// </summary>
		private const int DEFAULT_PORT_VALUE = 2823;
		/// <summary>
		/// Minimum spacing between two calls to ProcessChannelRequiresReconfiguration; requests
		/// arriving sooner are deferred, not dropped.
		/// </summary>
		private static readonly System.TimeSpan BALANCE_THROTTLING_DELAY = System.TimeSpan.FromMinutes(1d);

		private delegate void ConnectionStatusHandler();

		private readonly string _systemNameResourceId;
		private readonly string _systemName;
		/// <summary>
		/// Lookup uses the indexer, so each status the channel reports needs an entry in this
		/// table.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus, ConnectionStatusHandler> _connectionStatusHandlers;
		/// <summary>
		/// Identifies the single deferred reconfiguration call in PendingCalls, so it can be
		/// detected while queued and cancelled by Disconnect.
		/// </summary>
		private readonly System.Guid _rebalanceTimeGuardPendingCallKey = System.Guid.NewGuid();
		private QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule.BaseLoginModule _loginModule;
		private bool _changeLocation;
		/// <summary>
		/// Starts at DateTime.MinValue, so the first reconfiguration request computes a negative
		/// remaining time and runs at once.
		/// </summary>
		private System.DateTime _lastBalancingCallTimestamp;
		private System.EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.StateChangedEventArgs> _stateChanged;
		private System.EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.ConnectionFailedEventArgs> _connectionFailed;
		private string _hostName;
		private QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.ConnectionQuality _connectionQuality;
		private QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates _state = QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Closed;
		private int _defaultPort = DEFAULT_PORT_VALUE;

		protected BaseLogicalSession(string systemNameResourceId)
		{
			_connectionQuality = QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.ConnectionQuality.Unavailable;
			_systemNameResourceId = systemNameResourceId;
			// The name is resolved with the invariant culture, so it does not vary with the user's
			// UI language.
			_systemName = string.Intern(QUAREVIA.Trader.DataAccess.Resources.ResourceUtility.GetString(_systemNameResourceId, System.Globalization.CultureInfo.InvariantCulture));
			// Uninitialized maps to an empty handler so the lookup succeeds and the status is
			// ignored.
			_connectionStatusHandlers = new System.Collections.Generic.Dictionary<QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus, ConnectionStatusHandler>
			{
				{ QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus.Uninitialized, () => { } },
				{ QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus.Connected, processChannelConnected },
				{ QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus.Disconnected, processChannelDisconnected },
				{ QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus.ForcedClosed, processChannelClosed },
				{ QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus.NetworkUnavailable, processNetworkUnavailable },
				{ QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionStatus.RequiresReconfiguration, processChannelRequiresReconfigurationWithTimeGuard }
			};
		}

		/// <summary>
		/// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
		/// calls do not lose handlers.
		/// </summary>
		public event System.EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.StateChangedEventArgs> StateChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { _stateChanged += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { _stateChanged -= value; }
		}
		public event System.EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.ConnectionFailedEventArgs> ConnectionFailed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { _connectionFailed += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { _connectionFailed -= value; }
		}
		public QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates State { get { return _state; } }
		/// <summary>
		/// Created by the subclass on first access and reused afterwards.
		/// </summary>
		internal QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule.BaseLoginModule LoginModule { get { return _loginModule ?? (_loginModule = CreateLoginModule()); } }
		public string SystemName { get { return _systemName; } }
		/// <summary>
		/// Resolved from the framework on every access rather than cached.
		/// </summary>
		internal QUAREVIA.Trader.DataAccess.Network.Unicaster.IOutboundChannel Channel { get { return QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.DataAccess.Network.Unicaster.IUnicasterFramework>.GetComponent().GetChannel(ChannelName); } }
		/// <summary>
		/// Uses the overload with a false flag and tests for null, letting Disconnect skip all
		/// channel work when no channel is returned.
		/// </summary>
		internal bool ChannelExists { get { return QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.DataAccess.Network.Unicaster.IUnicasterFramework>.GetComponent().GetChannel(ChannelName, false) != null; } }
		public string SystemNameResourceId { get { return _systemNameResourceId; } }
		/// <summary>
		/// After login succeeds, the failover strategy is switched from the login factory to the
		/// relogin factory, so later channel failovers use relogin behaviour.
		/// </summary>
		void QUAREVIA.Trader.DataAccess.SessionManager.Session.ILoginModuleOwner.NotifySessionConnected()
		{
			onStateChanged(QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Connected);
			Channel.SetFailoverStrategy(CreateReloginFailoverStrategyFactory());
		}
		void QUAREVIA.Trader.DataAccess.SessionManager.Session.ILoginModuleOwner.NotifySessionClosed()
		{
			onStateChanged(QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Closed);
		}
		/// <summary>
		/// When the login module allows reconfiguration on a failed login, the session drops to
		/// NotConnected and forces a channel failover instead of closing. Otherwise
		/// OnConnectionFailed closes the session. The exception may be null; the debug log then
		/// shows an empty message.
		/// </summary>
		void QUAREVIA.Trader.DataAccess.SessionManager.Session.ILoginModuleOwner.NotifyConnectionFailed(System.Exception exception)
		{
			if (_loginModule != null && _loginModule.IsReconfigurationAllowedOnFailedLogin)
			{
				QUAREVIA.Trader.Core.Logger.ILogger logger = QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent();
				if (logger.IsDebugEnabled)
				{
					logger.Debug(string.Format("Session {0} got ConnectionFailed from login module but Login module is LoggedIn.Continue with force channel failover. Error details: {1}", SystemName, exception != null ? exception.Message : string.Empty));
				}
				onStateChanged(QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.NotConnected);
				((QUAREVIA.Trader.DataAccess.Network.Unicaster.IOutboundChannelInternal)Channel).ForceChannelFailover(true);
				return;
			}
			OnConnectionFailed(exception);
		}
		public string HostName { get { return _hostName ?? string.Empty; } }
		public QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.ConnectionQuality ConnectionQuality { get { return _connectionQuality; } }
		/// <summary>
		/// IsConnected needs the logical Connected state plus a valid channel session, while
		/// ConnectionAvailable also accepts Connecting, Reconnecting or LoggingOff, rejecting only
		/// Closed and NotConnected.
		/// </summary>
		public bool IsConnected { get { return _state == QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Connected && Channel.HasValidSession; } }
		public bool ConnectionAvailable { get { return _state != QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Closed && _state != QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.NotConnected && Channel.HasValidSession; } }
		public bool IsClosed { get { return _state == QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Closed; } }
		protected abstract QUAREVIA.Trader.DataAccess.Network.Unicaster.UnicasterChannels ChannelName { get; }
		protected abstract QUAREVIA.Trader.DataAccess.Network.PayloadDataType[] PayloadTypes { get; }
		internal abstract QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule.BaseLoginModule CreateLoginModule();
		protected abstract void ProcessMessage(QUAREVIA.Trader.DataAccess.Network.PayloadBase payload);
		protected abstract int Subsystem { get; }
		/// <summary>
		/// Ignored once the framework stops working; otherwise the host name and quality are
		/// updated on the synchronizer context before the status monitor is told.
		/// </summary>
		private void processConnectionQuality(QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionQualityEstimatedEventArgs e)
		{
			if (QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.ComponentFramework.IFrameworkLifecycle>.GetComponent().IsWorking)
			{
				QUAREVIA.Trader.Core.ComponentFramework.Synchronizer.Context.Post(state =>
				{
					_hostName = e.RemoteHostName;
					updateConnectionQuality(e);
					OnConnectionQualityUpdated();
				}, null);
			}
		}
		protected virtual void OnConnectionQualityUpdated()
		{
			QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.IConnectionStatusMonitor>.GetComponent().ReportStatus(SystemName, HostName, ConnectionQuality);
		}
		/// <summary>
		/// Quality is Unavailable if the estimate reports no connection or the session is
		/// unavailable. A roundtrip strictly above SlowNetworkThreshold gives Slow; one equal to it
		/// gives Normal.
		/// </summary>
		private void updateConnectionQuality(QUAREVIA.Trader.DataAccess.Network.Unicaster.ConnectionQualityEstimatedEventArgs e)
		{
			if (!e.Connected || !ConnectionAvailable)
			{
				_connectionQuality = QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.ConnectionQuality.Unavailable;
				return;
			}
			if (e.Roundtrip > QUAREVIA.Trader.Core.Config.Configuration.SlowNetworkThreshold)
			{
				_connectionQuality = QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.ConnectionQuality.Slow;
				return;
			}
			_connectionQuality = QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.ConnectionQuality.Normal;
		}
		/// <summary>
		/// The login failover strategy is set before anything else. If the channel already has a
		/// valid session, processChannelConnected runs synchronously so logon starts without
		/// waiting for a failover event. The quality handler is attached last.
		/// </summary>
		public virtual void Connect()
		{
			Channel.SetFailoverStrategy(CreateLoginFailoverStrategyFactory());
			Channel.ChannelFailover += processChannelFailover;
			subscribeToChannelData();
			if (Channel.IsConnectedAndHasValidSession)
			{
				processChannelConnected();
			}
			Channel.ConnectionQualityEstimated += processConnectionQuality;
		}
		/// <summary>
		/// Cancels any deferred reconfiguration and detaches the event handlers. A session not yet
		/// Closed moves to LoggingOff and asks the login module to log off; the Closed state
		/// arrives later through NotifySessionClosed.
		/// </summary>
		public virtual void Disconnect()
		{
			if (ChannelExists)
			{
				QUAREVIA.Trader.Core.Utility.PendingCalls.Remove(_rebalanceTimeGuardPendingCallKey);
				Channel.ChannelFailover -= processChannelFailover;
				Channel.ConnectionQualityEstimated -= processConnectionQuality;
				if (!IsClosed)
				{
					onStateChanged(QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.LoggingOff);
					LoginModule.Logoff();
				}
			}
		}
		private void subscribeToChannelData()
		{
			foreach (QUAREVIA.Trader.DataAccess.Network.PayloadDataType payloadType in PayloadTypes)
			{
				Channel.Subscribe(payloadType, ProcessMessage);
			}
		}
		/// <summary>
		/// Runs on the channel's thread; the event is dropped once the framework stops working,
		/// otherwise it is handled on the synchronizer context.
		/// </summary>
		private void processChannelFailover(QUAREVIA.Trader.DataAccess.Network.Unicaster.ChannelFailoverEventArgs e)
		{
			if (QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.ComponentFramework.IFrameworkLifecycle>.GetComponent().IsWorking)
			{
				QUAREVIA.Trader.Core.ComponentFramework.Synchronizer.Context.Post(state => processChannelFailoverSafe(e), null);
			}
		}
		private void processChannelFailoverSafe(QUAREVIA.Trader.DataAccess.Network.Unicaster.ChannelFailoverEventArgs e)
		{
			ConnectionStatusHandler handler = _connectionStatusHandlers[e.ConnectionStatus];
			if (handler != null)
			{
				QUAREVIA.Trader.Core.Logger.ILogger logger = QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent();
				if (logger.IsDebugEnabled)
				{
					logger.Debug(string.Format("Session [{0}, State={1}] received failover event [{2}] from Channel.", SystemName, _state, e.ConnectionStatus));
				}
				handler();
			}
		}
		/// <summary>
		/// A logged-in session is left as it is here; only a session that never logged in is
		/// failed.
		/// </summary>
		private void processNetworkUnavailable()
		{
			if (!LoginModule.IsLoggedIn)
			{
				OnConnectionFailed(new QUAREVIA.Trader.DataAccess.SessionManager.Session.NetworkUnavailableException());
			}
		}
		private void processChannelClosed()
		{
			OnConnectionFailed(new QUAREVIA.Trader.DataAccess.SessionManager.Session.ConnectionUnavailableException(_systemNameResourceId));
		}
		/// <summary>
		/// Reconnecting is chosen when the login module still reports being logged in, Connecting
		/// otherwise. When onStateChanged reports no change, Logon is skipped, so a repeated
		/// connect event does not log on twice.
		/// </summary>
		private void processChannelConnected()
		{
			QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates newState = LoginModule.IsLoggedIn ? QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Reconnecting : QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Connecting;
			if (!onStateChanged(newState))
			{
				return;
			}
			// ChangeLocation stays true only from ConfigureChannel until the next channel connect.
			// Subclasses read it when the channel asks for reconfiguration: true means the servers
			// given by ConfigureChannel never connected, so the balancing asks for a new location.
			_changeLocation = false;
			LoginModule.Logon();
		}
		/// <summary>
		/// The login module is reset only on an actual transition to NotConnected, not on repeated
		/// disconnect events.
		/// </summary>
		private void processChannelDisconnected()
		{
			if (!onStateChanged(QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.NotConnected))
			{
				return;
			}
			LoginModule.Reset();
		}
		/// <summary>
		/// Subclass hook, empty by default; reached only through the time guard below.
		/// </summary>
		protected virtual void ProcessChannelRequiresReconfiguration() { }
		/// <summary>
		/// While a deferred call is queued, new requests are dropped. Otherwise the method runs at
		/// once if the delay has passed, or queues itself for the remaining whole seconds. Example:
		/// last call 20 s ago gives remaining 40 s, delaySeconds 40, and the re-queued call then
		/// finds roughly zero remaining and runs. A remainder of 0.7 s truncates to 0 and runs
		/// immediately.
		/// </summary>
		private void processChannelRequiresReconfigurationWithTimeGuard()
		{
			QUAREVIA.Trader.Core.Logger.ILogger logger = QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent();
			if (QUAREVIA.Trader.Core.Utility.PendingCalls.Contains(_rebalanceTimeGuardPendingCallKey))
			{
				if (logger.IsInfoEnabled)
				{
					logger.Info(string.Format("Session: {0}. Reconfiguration call ignored because another request already in pending state.", SystemName));
				}
				return;
			}
			System.TimeSpan remaining = BALANCE_THROTTLING_DELAY - (System.DateTime.UtcNow - _lastBalancingCallTimestamp);
			int delaySeconds = (int)System.Math.Max(0d, remaining.TotalSeconds);
			if (delaySeconds == 0)
			{
				_lastBalancingCallTimestamp = System.DateTime.UtcNow;
				ProcessChannelRequiresReconfiguration();
				return;
			}
			QUAREVIA.Trader.Core.Utility.PendingCalls.Add(_rebalanceTimeGuardPendingCallKey, new System.Action(processChannelRequiresReconfigurationWithTimeGuard), QUAREVIA.Trader.Core.ComponentFramework.Synchronizer.Context, new object[0], delaySeconds);
			if (logger.IsInfoEnabled)
			{
				logger.Info(string.Format("Session: {0}. Reconfiguration call placed into pending calls queue ({1} sec delay).", SystemName, delaySeconds));
			}
		}
		/// <summary>
		/// Returns false and raises nothing when the state is unchanged; callers use this to avoid
		/// repeating side effects.
		/// </summary>
		private bool onStateChanged(QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates state)
		{
			if (_state == state)
			{
				return false;
			}
			QUAREVIA.Trader.Core.Logger.ILogger logger = QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent();
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Format("Session: {0}. State switched to {1} from {2}", SystemName, state, _state));
			}
			// The field is updated before the event fires, so handlers reading State see the new
			// value.
			_state = state;
			// Copying the delegate to a local keeps a concurrent unsubscribe from emptying it
			// between the null check and the call.
			System.EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.StateChangedEventArgs> handler = _stateChanged;
			if (handler != null)
			{
				handler(this, new QUAREVIA.Trader.DataAccess.SessionManager.Session.StateChangedEventArgs(_state));
			}
			return true;
		}
		protected virtual int DefaultPort { get { return _defaultPort; } }
		protected virtual bool IsCompressed { get { return true; } }
		protected virtual bool IsEncrypted { get { return false; } }
		protected bool ChangeLocation { get { return _changeLocation; } }
		/// <summary>
		/// Builds one target per non-empty server name using the current DefaultPort, Subsystem,
		/// compression and encryption settings. Empty entries are skipped after the count check.
		/// ChangeLocation is set before the framework reconfigures the channel.
		/// </summary>
		internal void ConfigureChannel(System.Collections.Generic.ICollection<string> servers, QUAREVIA.Trader.DataAccess.AuthServiceWebReference.SecurityToken securityToken)
		{
			if (servers == null || servers.Count == 0)
			{
				throw new System.ArgumentException("List of servers can not be null or empty.", "servers");
			}
			System.Collections.Generic.IList<QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration.TargetConfiguration> targets = new System.Collections.Generic.List<QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration.TargetConfiguration>(servers.Count);
			foreach (string server in servers)
			{
				if (!string.IsNullOrEmpty(server))
				{
					targets.Add(new QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration.TargetConfiguration(server, DefaultPort, Subsystem, IsCompressed, IsEncrypted));
				}
			}
			_changeLocation = true;
			QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.DataAccess.Network.Unicaster.IUnicasterFramework>.GetComponent().ConfigureChannel(ChannelName, targets, securityToken.ClientRomNumber, securityToken.SessionInfo);
		}
		protected virtual QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy.IFailoverStrategyFactory CreateReloginFailoverStrategyFactory() { return new QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy.ReloginFailoverStrategyFactory(); }
		protected virtual QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy.IFailoverStrategyFactory CreateLoginFailoverStrategyFactory() { return new QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy.LoginFailoverStrategyFactory(); }
		/// <summary>
		/// Sets Closed directly without onStateChanged, so StateChanged is not raised here;
		/// subscribers learn of the closure through ConnectionFailed.
		/// </summary>
		protected void OnConnectionFailed(System.Exception exception)
		{
			QUAREVIA.Trader.Core.Logger.ILogger logger = QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent();
			if (logger.IsErrorEnabled)
			{
				logger.Error(string.Format("Session: {0}. State switched to {1} from {2} because of connection failure. Details: {3}", SystemName, QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Closed, _state, exception));
			}
			_state = QUAREVIA.Trader.DataAccess.SessionManager.Session.LogicalSessionStates.Closed;
			System.EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.ConnectionFailedEventArgs> handler = _connectionFailed;
			if (handler != null)
			{
				handler(this, new QUAREVIA.Trader.DataAccess.SessionManager.Session.ConnectionFailedEventArgs(exception));
			}
		}
		protected void ReportProcessingError(System.Exception ex)
		{
			if (QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().IsErrorEnabled)
			{
				QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().Error(string.Format("Session {0} caught {1} while processing message.", SystemName, ex));
			}
		}
		/// <summary>
		/// Returns false silently when the framework is not working. It logs the closed-channel
		/// message both when the connection is unavailable and when Channel.Send reports failure.
		/// </summary>
		protected bool SendToChannel(QUAREVIA.Trader.DataAccess.Network.PayloadDataType payloadType, byte[] payloadData)
		{
			if (!QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.ComponentFramework.IFrameworkLifecycle>.GetComponent().IsWorking)
			{
				return false;
			}
			if (!ConnectionAvailable)
			{
				QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().Error(string.Format(CHANNEL_CLOSED_MESSAGE, SystemName));
				return false;
			}
			if (!Channel.Send(payloadType, payloadData))
			{
				QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().Error(string.Format(CHANNEL_CLOSED_MESSAGE, SystemName));
				return false;
			}
			return true;
		}
		/// <summary>
		/// The configuration key is "DefaultPort" followed by the channel name. Because
		/// ConfigureChannel reads DefaultPort when building targets, this must run before
		/// ConfigureChannel for the port to take effect.
		/// </summary>
		protected void SetPortFromConfig()
		{
			_defaultPort = QUAREVIA.Trader.Core.Config.Configuration.GetInt32("DefaultPort" + ChannelName, DEFAULT_PORT_VALUE);
		}
	}
}
