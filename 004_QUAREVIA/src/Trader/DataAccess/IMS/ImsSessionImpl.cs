/*
 * Runs the client side of the instrument metadata session on top of BaseLogicalSession. Outgoing
 * requests are serialized with version 1 and sent as Dialogue payloads. Incoming payloads are
 * deserialized, matched by exact runtime type against a table of multicast handlers, and posted to
 * the synchronization context only while the framework lifecycle reports it is working. The
 * IConfigurableSession members let a session manager pass servers and a token and learn when the
 * channel needs rebalancing, through BalancingRequired.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;

namespace QUAREVIA.Trader.DataAccess.IMS
{
    /// <summary>
    /// The session with the instrument metadata server: sends serialized requests as dialogue
    /// payloads and hands each message it receives to the handlers registered for its type, on
    /// the synchronization context.
    /// </summary>
    internal sealed class ImsSessionImpl : BaseLogicalSession, IImsSession, IConfigurableSession
    {
        private const string SYSTEM_NAME_RESOURCE_ID = "LoginModule.InstrumentMetadataSystemName";
        private const byte SERIALIZATION_VERSION = 1;

        /// <summary>
        /// Keyed by the exact message type, each entry a multicast delegate. Every access takes a
        /// lock on the dictionary, because registration and message delivery can run on different
        /// threads.
        /// </summary>
        private readonly Dictionary<Type, Action<ISerializable>> _handlers = new Dictionary<Type, Action<ISerializable>>();
        private readonly ILogger _logger;
        private EventHandler<BalancingRequiredEventArgs> _balancingRequired;

        [Microsoft.Practices.Unity.InjectionConstructor]
        public ImsSessionImpl([Microsoft.Practices.Unity.Dependency("Logger")] ILogger logger)
            : base(SYSTEM_NAME_RESOURCE_ID)
        {
            _logger = logger;
            // Runs after _logger is assigned, so anything it triggers can already use the logger.
            SetPortFromConfig();
        }

        public event Action Relogon;

        public void RegisterImsMessageHandler(Type messageType, Action<ISerializable> handler)
        {
            lock (_handlers)
            {
                Action<ISerializable> existing;
                _handlers.TryGetValue(messageType, out existing);
                // Combining with a missing entry (null) just yields handler, so the first
                // registration creates the entry. Registering the same delegate twice makes it run
                // twice per message.
                _handlers[messageType] = existing + handler;
            }
        }

        public void UnregisterImsMessageHandler(Type messageType, Action<ISerializable> handler)
        {
            lock (_handlers)
            {
                Action<ISerializable> existing;
                if (!_handlers.TryGetValue(messageType, out existing))
                    return;
                // Removes the last matching occurrence only; after two registrations of the same
                // delegate, one unregister leaves one behind. When nothing remains the key is
                // dropped, so ProcessMessage logs "no handler" instead of invoking an empty entry.
                existing -= handler;
                if (existing == null)
                    _handlers.Remove(messageType);
                else
                    _handlers[messageType] = existing;
            }
        }

        public void SendRequest<TRequestData>(Request<TRequestData> request) where TRequestData : ISerializable
        {
            SendMessage(request);
        }

        internal void SendMessage(ISerializable message)
        {
            // Only the first BytesWritten bytes of the writer's buffer are copied and sent, so any
            // unused capacity of writer.Bytes never reaches the channel.
            IBitWriter writer = SerializationFactory.SerializeObject(SERIALIZATION_VERSION, SerializationFactory.NewSerializationObject(message));
            var bytes = new byte[writer.BytesWritten];
            Array.Copy(writer.Bytes, bytes, bytes.Length);
            SendToChannel(PayloadDataType.Dialogue, bytes);
        }

        internal void NotifyRelogon()
        {
            // The event is copied to a local first, so an unsubscribe between the null check and
            // the call can't cause a null invocation.
            var handler = Relogon;
            if (handler != null)
                handler();
        }

        #region IConfigurableSession

        void IConfigurableSession.Configure(ICollection<string> servers, SecurityToken securityToken)
        {
            ConfigureChannel(servers, securityToken);
        }

        ServiceTypes IConfigurableSession.ServiceType
        {
            get { return ServiceTypes.MetadataServer; }
        }

        event EventHandler<BalancingRequiredEventArgs> IConfigurableSession.BalancingRequired
        {
            add { _balancingRequired += value; }
            remove { _balancingRequired -= value; }
        }

        protected override void ProcessChannelRequiresReconfiguration()
        {
            // Raised with MetadataServer and ChangeLocation so the subscriber knows which service
            // must be moved to another server.
            var handler = _balancingRequired;
            if (handler != null)
                handler(this, new BalancingRequiredEventArgs(ServiceTypes.MetadataServer, ChangeLocation));
        }

        #endregion

        #region BaseLogicalSession overrides

        protected override UnicasterChannels ChannelName
        {
            get { return UnicasterChannels.InstrumentMetadataServer; }
        }

        protected override PayloadDataType[] PayloadTypes
        {
            // A new array on each read, so a caller changing it can't affect later reads.
            get { return new[] { PayloadDataType.Dialogue, PayloadDataType.Monologue }; }
        }

        protected override int Subsystem
        {
            get { return (int)Subsystems.InstrumentMetadataServer; }
        }

        internal override BaseLoginModule CreateLoginModule()
        {
            return new ImsLoginModule(this);
        }

        protected override void ProcessMessage(PayloadBase payload)
        {
            ISerializable message;
            try
            {
                // Only InvalidOperationException is reported and the payload dropped; any other
                // exception from deserialization propagates to the caller.
                message = SerializationFactory.DeserializeObject(new BitReader(payload.Data)).SerializationData;
            }
            catch (InvalidOperationException ex)
            {
                ReportProcessingError(ex);
                return;
            }

            Action<ISerializable> handler;
            lock (_handlers)
            {
                // Lookup uses the exact runtime type, so a handler registered for a base type or
                // interface never receives derived messages.
                _handlers.TryGetValue(message.GetType(), out handler);
            }

            // A message type with no handlers is dropped, and only logged when debug logging is
            // enabled.
            if (handler == null)
            {
                if (_logger.IsDebugEnabled)
                    _logger.Debug("IMS session: no handler for " + message.GetType().Name);
                return;
            }

            // Messages arriving while the lifecycle is not working are silently dropped. The
            // handler snapshot taken under the lock is what runs later, so a handler unregistered
            // after lookup still gets this message.
            if (ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                Synchronizer.Context.Post(state => handler(message), null);
        }

        #endregion
    }
}
