/*
 * Runs one gateway session over a unicaster channel, sending XML to the gateway and routing its
 * replies. Commands and queries go into a queue that a one-shot timer drains one message per tick,
 * while logon, logoff, password change and raw messages are sent at once. Incoming payloads are
 * deserialized and offered first to the commands dispatcher; any the dispatcher does not consume
 * are decoded and posted to the synchronization context. On that thread they are checked against
 * the session id and handed to events, per-type callbacks or query callbacks. Sending a logoff
 * sets a flag that drops outgoing traffic and every reply but the logoff ack until the next logon.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Performance;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;
using QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Internal Gateway session implementation.
    /// </summary>
    internal sealed class GatewaySessionImpl: BaseLogicalSession, IGatewaySession
    {
        #region Static fields

        /// <summary>
        /// Matches a password="..." attribute with a non-empty value, in any letter case. It is
        /// applied only when a message is flagged as holding a password and info logging is on. For
        /// example, password="abc" is logged as password="****".
        /// </summary>
        private static readonly Regex _replacePasswordRegex = new Regex("password=\"[^\"]+\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private const String SYSTEM_NAME_RESOURCE_ID = "LoginModule.TradeRoutingSystemName";

        /// <summary>
        /// A session id of 0 counts as "no session". CMessages carrying it are accepted whatever
        /// the current SessionId is.
        /// </summary>
        private const int NULL_SESSION_ID = 0;

        /// <summary>
        /// Milliseconds between queued sends. Each timer tick sends one queued message, so the
        /// queue drains at about 100 messages per second at most.
        /// </summary>
        private const int OUTBOUND_MESSAGES_THROTTLING_INTERVAL = 10;
        #endregion
        #region Fields

        /// <summary>
        /// Built with no due time, so it stays idle until enqueueOutboundMessage arms it. It fires
        /// once per arming and is re-armed by dequeueOutboundMessage while items remain.
        /// </summary>
        private readonly Timer                        _outboundMessagesThrottlingTimer;
        /// <summary>
        /// Shared by caller threads and the timer's thread pool thread, so every access locks on
        /// the queue itself.
        /// </summary>
        private readonly Queue<GatewayXmlRoot>        _outboundMessagesQueue = new Queue<GatewayXmlRoot>();

        private readonly CounterWrapper               _gwInboundCounter      = Counters.GWInboundPerSec.Get();
        private readonly CounterWrapper               _gwOutboundCounter     = Counters.GWOutboundPerSec.Get();

        /// <summary>
        /// Maps a query's message Guid to its callback. The entry lives until the last chunk of the
        /// response arrives.
        /// </summary>
        private readonly DelegateMap                  _queryResponseMap     = new DelegateMap(typeof(Action<S2CQueryResponse>));
        /// <summary>
        /// Holds one pending delegate chain per expected response type. Most entries are removed on
        /// the first matching reply, but the LogonAckMessage entry waits for the last chunk.
        /// </summary>
        private readonly Dictionary<Type, Action<GatewayResponseMessage>> _callbacks = new Dictionary<Type, Action<GatewayResponseMessage>>();

        /// <summary>
        /// Commands are registered here before they are queued. The dispatcher then sees each
        /// incoming root before decoding, and any root it accepts goes no further.
        /// </summary>
        private readonly GatewayCommandsDispatcher    _commandsDispatcher = new GatewayCommandsDispatcher();

        private readonly string _passwordPlaceholder = "password=\"****\"";

        /// <summary>
        /// Keeps the new password until a successful PasswordChangeAckMessage arrives, when it is
        /// copied into the session manager.
        /// </summary>
        private string                                _passwordForChange;
        /// <summary>
        /// Set right after a logoff is sent and cleared only by SendLogonMessage. While it is set,
        /// outgoing sends are dropped with a warning and incoming messages other than the logoff
        /// ack are ignored.
        /// </summary>
        private bool                                  _ignoreMessagesAfterLogoff;

        private readonly ILogger                      _logger;
        private readonly IGatewayTransformer          _gatewayTransformer;
        private readonly IGatewayAuthentificationManager
                                                      _authentificationManager;
        private readonly ISessionManager              _sessionManager;
        #endregion

        #region Events
        public event Action<QUAREVIALocalizableException>                                        ForcedLogoffEvent;

        public event Action<GatewayOrderStatus[], GatewayTrailingPrice[]>                   OrderEvent;

        public event Action<Byte[]>                                                         OrderEventMessageReceived;

        public event Action<CMessageMessage>                                                CMessageEvent;

        public event Action<RejectMessage>                                                  RejectMessage;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        [Microsoft.Practices.Unity.InjectionConstructor]
        public GatewaySessionImpl([Microsoft.Practices.Unity.Dependency("SessionManager")]ISessionManager sessionManager,
            [Microsoft.Practices.Unity.Dependency("GatewayAuthentificationManager")]IGatewayAuthentificationManager authentificationManager,
            [Microsoft.Practices.Unity.Dependency("Logger")]ILogger logger,
            [Microsoft.Practices.Unity.Dependency("GatewayTransformer")]IGatewayTransformer gatewayTransformer) : base(SYSTEM_NAME_RESOURCE_ID)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(authentificationManager, "authentificationManager");
            QUAREVIAUtils.VerifyArgumentNotNull(sessionManager, "sessionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(gatewayTransformer, "gatewayTransformer");

            _logger = logger;
            _authentificationManager = authentificationManager;
            _sessionManager = sessionManager;
            _gatewayTransformer = gatewayTransformer;

            _outboundMessagesThrottlingTimer = new Timer(dequeueOutboundMessage);
        }

        #region IGatewaySession Members

        /// <summary>
        /// Stamped onto outgoing messages and compared with the id on incoming ones in
        /// shallDispatch.
        /// </summary>
        public int SessionId { get; internal set; }

        public int TraderId  { get; internal set; }

        public event Action ConnectStarted;

        private void onConnectStarted()
        {
            Action action = ConnectStarted;
            if (action != null)
                action();
        }

        /// <summary>
        /// ConnectStarted subscribers are notified before the error flag is cleared and the base
        /// connection starts.
        /// </summary>
        public override void Connect()
        {
            onConnectStarted();

            ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = false;
            base.Connect();
        }

        public override void Disconnect()
        {
            // The login module is reset only when the session is already closed.
            if (IsClosed)
                LoginModule.Reset();

            base.Disconnect();
        }

        /// <summary>
        /// The command is registered with the dispatcher before it is queued, so its reply can be
        /// matched. SessionId is read when the command is queued, not when it is sent.
        /// </summary>
        public void ExecuteCommand(IGatewayCommand gatewayCommand)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing command " + gatewayCommand.GetType().Name);

                return;
            }

            _commandsDispatcher.AddCommand(gatewayCommand);

            GatewayXmlRoot xmlMessage = new GatewayXmlRoot(new GatewayClientToServer(SessionId, gatewayCommand.GetRequestMessage()));

            enqueueOutboundMessage(xmlMessage);
        }

        /// <summary>
        /// Stamps the current SessionId and sends at once, bypassing the throttling queue.
        /// </summary>
        public void SendMessageToGateway(GatewayRequestMessage message)
        {
            message.SessionId = SessionId;

            QUAREVIAUtils.VerifyArgumentNotNull(message, "message");

            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing message " + message.GetType().Name);

                return;
            }

            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(message.GetXmlRoot()), false);
        }

        /// <summary>
        /// The XML is sent exactly as given, with no session id stamping and no queueing.
        /// </summary>
        public void SendRawXmlMessage(String xmlGatewayMessage)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing xml message (1) " + xmlGatewayMessage);

                return;
            }

            sendAndLogGatewayMessage(xmlGatewayMessage, false);
        }

        /// <summary>
        /// The callback is stored under messageId so that onQueryResponseMessage can find it. The
        /// message itself is sent at once rather than queued.
        /// </summary>
        public void SendRawXmlMessageWithCallback(Guid messageId, String xmlGatewayMessage, Action<S2CQueryResponse> callback)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing xml message (2) " + xmlGatewayMessage);

                return;
            }

            _queryResponseMap.Add(messageId, callback);

            sendAndLogGatewayMessage(xmlGatewayMessage, false);
        }
        #endregion

        #region BaseLogicalSession overrides

        protected override UnicasterChannels ChannelName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return UnicasterChannels.Gateway; }
        }

        protected override PayloadDataType[] PayloadTypes
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return new PayloadDataType[] { PayloadDataType.Gateway }; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        internal override BaseLoginModule CreateLoginModule()
        {
            return new GatewayLoginModule(this, _logger, _authentificationManager, _sessionManager);
        }

        protected override void ProcessMessage(PayloadBase payload)
        {
            GatewayXmlRoot gatewayXmlRoot;

            // Receive pipeline: log, deserialize, filter after logoff, offer the root to the
            // dispatcher, decode, then post for processing.
            using (Stream stream = new MemoryStream(payload.Data))
            {
                if (_logger.IsInfoEnabled)
                {
                    // The reader is left undisposed because disposing it would also close the
                    // stream that is still needed below.
                    _logger.Info("Received XML from Gateway: " + new StreamReader(stream).ReadToEnd());
                    // Reading for the log leaves the position at the end, so it is rewound for the
                    // deserializer.
                    stream.Position = 0;
                }

                gatewayXmlRoot = _gatewayTransformer.DeserializeGatewayXmlRoot(stream);
            }

            // Log deserialization error
            if (gatewayXmlRoot == null)
            {
                _logger.Error("Failed to deserialize gateway message");

                return;
            }

            // After a logoff only the acknowledgement gets through, and every other message is
            // dropped.
            if (_ignoreMessagesAfterLogoff && !messageIsLogoffAck(gatewayXmlRoot))
            {
                _logger.Warn("GatewaySession ignores incoming message, waiting only LogoffAckMessage.");

                return;
            }

            // A reply that a registered command consumes is never decoded or raised as an event.
            if (_commandsDispatcher.Dispatch(gatewayXmlRoot))
                return;

            GatewayResponseMessage message = _gatewayTransformer.DecodeGatewayXmlRoot(gatewayXmlRoot);

            // Log decoding error
            if (message == null)
            {
                _logger.Error("Failed to deserialize gateway message");

                return;
            }

            // Keeps the original bytes with the decoded message for handlers that need them.
            message.RawData = payload.Data;

            try
            {
                // Processing is posted to the synchronizer's context only while the framework is
                // working, and is dropped otherwise. This try covers only the lifecycle lookup and
                // the post. Failures inside the handler are caught in processGatewayMessageSafe.
                if (ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                {
                    Synchronizer.Context.Post(arg => processGatewayMessageSafe(message), null);
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort is passed on rather than reported as a processing error.
                throw;
            }
            catch (Exception ex)
            {
                reportProcessingError(ex, message);
            }

            // Raw order event bytes are posted separately, whether or not the framework is
            // working.
            if (message is OrderEventMessage)
            {
                Synchronizer.Context.Post(arg => onOrderEventMessageReceived(payload.Data), null);
            }
        }

        /// <summary>
        /// Looks two levels deep: the root must hold a server-to-client item, and that item must
        /// hold a logoff ack. A null root gives false.
        /// </summary>
        private static bool messageIsLogoffAck(GatewayXmlRoot gatewayXmlRoot)
        {
            return gatewayXmlRoot != null && gatewayXmlRoot.Item is GatewayServerToClient && ((GatewayServerToClient)gatewayXmlRoot.Item).Item is GatewayLogOffAck;
        }

        protected override int Subsystem
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return (int)Subsystems.Gateway; }
        }
        #endregion

        internal void FireForcedLogoff(QUAREVIALocalizableException exception)
        {
            // Reconnecting channels are stopped before subscribers hear of the forced logoff.
            ComponentHome<IUnicasterFramework>.GetComponent().StopReconnectingChannels();

            if (ForcedLogoffEvent != null)
                ForcedLogoffEvent(exception);
        }

        private void onForcedLogoff(ForcedLogoffMessage msg)
        {
            FireForcedLogoff(new QUAREVIALocalizableException(msg.Message, msg.LocalizedMessage));
        }

        /// <summary>
        /// OrderEvent is raised only when orders or trailing prices are present. The reject is
        /// checked on its own, even when OrderEvent has no subscribers or both arrays are empty.
        /// </summary>
        private void onOrderEvent(OrderEventMessage msg)
        {
            if (OrderEvent != null)
            {
                if (!msg.Orders.IsNullOrEmpty() || !msg.TrailingPrices.IsNullOrEmpty())
                {
                    OrderEvent(msg.Orders, msg.TrailingPrices);
                }
            }

            if (msg.Reject != null && msg.Reject.RejectCode != RejectCode.Success)
                onRejectMessage(msg);
        }

        private void onRejectMessage(OrderEventMessage rejectMessage)
        {
            Action<RejectMessage> action = RejectMessage;

            if (action != null)
                action(rejectMessage.Reject);
        }

        public event Action<EnvironmentChangeMessage> EnvironmentEventReceived;

        private void onEnvironmentEventReceived(EnvironmentChangeMessage message)
        {
            // Environment changes of an unsupported type are dropped without notifying anyone.
            if (message.EnvChangeType == EnvironmentChangeType.UNSUPPORTED)
                return;

            Action<EnvironmentChangeMessage> action = EnvironmentEventReceived;
            if (action != null)
                action(message);
        }

        private void onCMessage(CMessageMessage msg)
        {
            if (CMessageEvent != null)
            {
                CMessageEvent(msg);
            }
        }

        /// <summary>
        /// The new password is remembered before sending so the ack handler can store it. The
        /// message is flagged as holding a password, so the log shows it masked.
        /// </summary>
        public void SendChangePasswordMessage(string oldPassword, string newPassword, Action<GatewayResponseMessage> callback)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing PasswordChangeMessage.");

                return;
            }

            _passwordForChange = newPassword;

            registerCallbackForResponse<PasswordChangeAckMessage>(callback);

            PasswordChangeMessage passwordChangeMessage = new PasswordChangeMessage(oldPassword, newPassword);
            
            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(passwordChangeMessage.GetXmlRoot()), true);
        }

        /// <summary>
        /// Clears the logoff flag first, so logging on after a logoff works again.
        /// </summary>
        public void SendLogonMessage(LogonMessage message, Action<GatewayResponseMessage> callback)
        {
            _ignoreMessagesAfterLogoff = false;

            registerCallbackForResponse<LogonAckMessage>(callback);

            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(message.GetXmlRoot()), true);
        }

        /// <summary>
        /// The callback is registered before sending so an early ack is not missed. The flag is set
        /// only after the logoff goes out, and every later send is then dropped.
        /// </summary>
        public void SendLogoffMessage(Action<GatewayResponseMessage> callback)
        {
            registerCallbackForResponse<LogoffAckMessage>(callback);

            sendAndLogGatewayMessage(_gatewayTransformer
              .SerializeGatewayXmlRoot(new LogoffMessage().GetXmlRoot()), false);

            _ignoreMessagesAfterLogoff = true;
        }

        /// <summary>
        /// Removing the callback before adding it keeps one callback from being chained twice for
        /// the same type. Different callbacks build up: registering A and then A leaves [A], while
        /// A and then B leaves [A, B].
        /// </summary>
        private void registerCallbackForResponse<TResponseMessage>(Action<GatewayResponseMessage> callback) where TResponseMessage : GatewayResponseMessage
        {
            Action<GatewayResponseMessage> action;
            if (_callbacks.TryGetValue(typeof(TResponseMessage), out action))
            {
                action = Delegate.RemoveAll(action, callback) as Action<GatewayResponseMessage>;
                action += callback;
            }
            else
            {
                action = callback;
            }

            _callbacks[typeof(TResponseMessage)] = action;
        }

        /// <summary>
        /// Looks up by the message's exact runtime type. The entry is removed before the callback
        /// runs, so a callback that registers again for the same type keeps its new entry.
        /// </summary>
        private void processCallbackForResponse(GatewayResponseMessage message)
        {
            Action<GatewayResponseMessage> action;
            Type messageType = message.GetType();

            if (!_callbacks.TryGetValue(messageType, out action))
                return;

            _callbacks.Remove(messageType);

            if (action != null)
                action(message);
        }

        /// <summary>
        /// A logon ack can arrive in chunks. The callback runs for every chunk and is removed only
        /// with the last one.
        /// </summary>
        private void processLogonAckMessageCallback(LogonAckMessage message)
        {
            if (_callbacks.TryGetValue(typeof(LogonAckMessage), out var callback))
            {
                if (message.IsLastChunk)
                {
                    _callbacks.Remove(typeof(LogonAckMessage));
                }

                callback?.Invoke(message);
            }
        }


        /// <summary>
        /// The callback is keyed by the query's MessageId, and the query goes through the
        /// throttling queue.
        /// </summary>
        public void Query(C2SQueryMessage queryMessage, Action<S2CQueryResponse> callback)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing query " + queryMessage.GetType().Name);

                return;
            }

            _queryResponseMap.Add(queryMessage.MessageId, callback);

            enqueueOutboundMessage(queryMessage.GetXmlRoot());
        }

        private void onQueryResponseMessage(S2CQueryResponse queryResponseMessage)
        {
            // The exception is caught and reported by processGatewayMessageSafe.
            if (queryResponseMessage.MessageId == Guid.Empty)
                throw new ArgumentException("queryResponseMessage must have the client assigned ID");

            Action<S2CQueryResponse> action        = _queryResponseMap[queryResponseMessage.MessageId] as Action<S2CQueryResponse>;

            if (action == null)
            {
                if (_logger.IsWarnEnabled)
                    _logger.Warn("Received a QueryResponseMessage, but the ClientID does not map to a QueryResponseEventHandler");
                return;
            }

            // A broken query manager marks application-level errors on the status monitor. Connect
            // clears that mark.
            if (queryResponseMessage.IsQueryManagerBroken)
            {
                ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
            }

            // The callback runs for every chunk. The entry is removed only after the last chunk,
            // and if the callback throws, the entry stays.
            action(queryResponseMessage);

            if (queryResponseMessage.IsLastChunk())
                _queryResponseMap.Remove(queryResponseMessage.MessageId);
        }

        private void reportAboutIncorrectSessionId(int sessionId, string lastMessage)
        {
            _logger.Error(string.Format("Message with incorrect session ID is received, current session ID is {0}, message: {1}", sessionId.ToString(System.Globalization.CultureInfo.InvariantCulture), lastMessage));
        }

        private void reportProcessingError(Exception ex, GatewayResponseMessage message)
        {
            ReportProcessingError(ex);

            ExceptionProcessor.Instance.ExceptionOccurred(ex, message.ToString());
        }

        /// <summary>
        /// Runs on the synchronizer's context. Every posted message is counted, even ones that
        /// shallDispatch later rejects. Exceptions are reported, not rethrown.
        /// </summary>
        private void processGatewayMessageSafe(GatewayResponseMessage message)
        {
            _gwInboundCounter.Increment();

            try
            {
                if (!shallDispatch(message))
                {
                    return;
                }

                if (message is LogoffAckMessage)
                {
                    processCallbackForResponse(message);
                }
                else if (message is PasswordChangeAckMessage)
                {
                    PasswordChangeAckMessage pwdChangeAck = (PasswordChangeAckMessage)message;
                    if (pwdChangeAck.Success)
                    {
                        // The stored password changes only on success, but the callback is invoked
                        // either way.
                        ComponentHome<ISessionManager>.GetComponent().Password = _passwordForChange;
                    }
                    this.processCallbackForResponse(pwdChangeAck);
                }
                else if (message is OrderEventMessage)
                {
                    onOrderEvent((OrderEventMessage)message);
                }
                else if (message is CMessageMessage)
                {
                    onCMessage((CMessageMessage)message);
                }
                else if (message is S2CQueryResponse)
                {
                    onQueryResponseMessage((S2CQueryResponse)message);
                }
                else if (message is EnvironmentChangeMessage)
                {
                    onEnvironmentEventReceived((EnvironmentChangeMessage)message);
                }
                else if (message is ForcedLogoffMessage)
                {
                    onForcedLogoff((ForcedLogoffMessage)message);
                }
                else if (message is LogonAckMessage)
                {
                    // LogonAckMessage is already handled in shallDispatch while the session is not
                    // initialized. Once the session is initialized, further logon acks are ignored
                    // here.
                    return;
                }
            }
            catch (Exception ex)
            {
                reportProcessingError(ex, message);
            }
        }

        /// <summary>
        /// Decides whether a decoded message may be routed. CMessages are accepted with the current
        /// id or id 0; other messages need an initialized session and an exact id match. For
        /// example, with SessionId 42, a CMessage with id 0 passes, one with id 7 is rejected and
        /// logged, and an OrderEventMessage with id 0 is rejected.
        /// </summary>
        private bool shallDispatch(GatewayResponseMessage message)
        {
            if (message is CMessageMessage)
            {
                // While connecting and before a session id exists, a CMessage error with code 709
                // is reported as an abnormal application state and is not routed.
                if (message.SessionId == NULL_SESSION_ID && State == LogicalSessionStates.Connecting)
                {
                    CMessageMessage cMessage = message as CMessageMessage;
                    if (cMessage.MessageData.Severity == MessageSeverity.Error && cMessage.MessageData.ErrorCode == 709)
                    {
                        String localizedMessage = String.Format(Resources.ResourceUtility.ResourceManager.GetString("Failover.SystemIsUnavailable.Error"), SystemNameResourceId, Brand.BrandInfo.PartnerPhone);
                        ExceptionProcessor.Instance.AbnormalApplicationStateOccured(localizedMessage, cMessage.MessageData.Body);
                        return false;
                    }
                }

                if ((message.SessionId != SessionId) && (message.SessionId != NULL_SESSION_ID))
                {
                    reportAboutIncorrectSessionId(SessionId, message.ToString());
                    return false;
                }

                return true;
            }

            // Until the session is initialized, only logon acks are used, through their callback,
            // and everything else is dropped.
            if (!GatewayLoginModule.IsSessionInitialized(SessionId))
            {
                if (message is LogonAckMessage)
                {
                    processLogonAckMessageCallback((LogonAckMessage)message);
                }
                else
                {
                    _logger.Error("GatewaySession: Session Id is not initialized yet. LogonAckMessage expected. Ignoring incoming " + message.GetType().Name);
                }

                return false;
            }

            if (message.SessionId != SessionId)
            {
                reportAboutIncorrectSessionId(SessionId, message.ToString());
                return false;
            }

            return true;
        }

        private void onOrderEventMessageReceived(Byte[] rawData)
        {
            if (OrderEventMessageReceived != null)
                OrderEventMessageReceived(rawData);
        }

        private void sendAndLogGatewayMessage(String xmlMessage, Boolean containsPassword)
        {
            // ASCII encoding turns characters outside ASCII into '?'. The counter and the log are
            // updated only when the channel accepts the bytes.
            if (!SendToChannel(PayloadDataType.Gateway, System.Text.Encoding.ASCII.GetBytes(xmlMessage)))
            {
                return;
            }

            _gwOutboundCounter.Increment();

            if (_logger.IsInfoEnabled)
            {
                String messageForLog = containsPassword ? _replacePasswordRegex.Replace(xmlMessage, _passwordPlaceholder) : xmlMessage;
                _logger.Info("Sending XML to Gateway: " + messageForLog);
            }
        }

        private void enqueueOutboundMessage(GatewayXmlRoot xmlMessage)
        {
            lock (_outboundMessagesQueue)
            {
                _outboundMessagesQueue.Enqueue(xmlMessage);

                // The timer is armed only when the queue goes from empty to one item. After that,
                // dequeueOutboundMessage re-arms it while items remain.
                if (_outboundMessagesQueue.Count == 1)
                    _outboundMessagesThrottlingTimer.Change(OUTBOUND_MESSAGES_THROTTLING_INTERVAL, Timeout.Infinite);

                // The warning fires exactly as the count reaches 1000. The queue has no cap and
                // keeps growing past that.
                if (_outboundMessagesQueue.Count == 1000)
                    _logger.Warn("Outgoing Gateway requests queue reach critical limit!");
            }
        }

        private void dequeueOutboundMessage(Object state)
        {
            GatewayXmlRoot xmlMessage;

            // Only one message is taken per tick. Sending happens outside the lock, so a slow send
            // does not block threads that are queueing.
            lock (_outboundMessagesQueue)
            {
                if (_outboundMessagesQueue.Count == 0)
                    return;

                xmlMessage = _outboundMessagesQueue.Dequeue();

                if (_outboundMessagesQueue.Count != 0)
                    _outboundMessagesThrottlingTimer.Change(OUTBOUND_MESSAGES_THROTTLING_INTERVAL, Timeout.Infinite);
            }

            // The logoff flag is checked when the message is sent, not when it was queued. A
            // dropped message is not put back.
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing command / query taken from queue " + ((GatewayClientToServer)xmlMessage.Item).Item.GetType().Name);

                return;
            }

            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(xmlMessage), false);
        }

        public event Action ReLoginStarted;

        internal void NotifyReLoginStarted()
        {
            // Clears commands and queries still waiting to be sent. A timer tick already pending
            // then finds the queue empty and returns.
            lock (_outboundMessagesQueue)
            {
                _outboundMessagesQueue.Clear();
            }

            Action action = ReLoginStarted;
            if (action != null)
                action();
        }

        public event Action<AccountData[]> AccountsReceived;

        internal void OnAccountsListReceived(AccountData[] accountsList)
        {
            Action<AccountData[]> action = AccountsReceived;
            if (action != null)
                action(accountsList);
        }

        /// <summary>
        /// Tells the login module whether account data loading succeeded so that logon can
        /// continue.
        /// </summary>
        public void NotifyAccountsDataIsReady(bool isSussessfull)
        {
            ((GatewayLoginModule)this.LoginModule).ProceedWithLogon(isSussessfull);
        }

        /// <summary>
        /// Asks the outbound channel to fail over when it needs reconfiguration.
        /// </summary>
        protected override void ProcessChannelRequiresReconfiguration()
        {
            ((IOutboundChannelInternal)Channel).ForceChannelFailover(false);
        }
    }
}
