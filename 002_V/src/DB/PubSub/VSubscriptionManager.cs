/*
 * ReceiveAsync first stores path announcements, which map a path id to its parts. For any other
 * message it looks up the subscription by id, then either completes the snapshot or the
 * unsubscribe, or passes data on, with a delete treated as data with a null payload. Handler
 * failures are logged instead of thrown, and the payload is killed once handling ends.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using V.DB.Logging;
using V.DB.Messages;
using V.DB.Payload;

namespace V.DB.PubSub
{
    /// <summary>
    /// Keeps the client's subscriptions by the ids the hub gave them and hands each message to its
    /// subscription.
    /// </summary>
    public class VSubscriptionManager : IVSubscriptionManager, IDisposable
    {
        /// <summary>
        /// Paths announced by the hub, keyed by path id. Data messages that omit their parts are
        /// resolved through this map.
        /// </summary>
        readonly ConcurrentDictionary<int, string[]> _paths = new ConcurrentDictionary<int, string[]>();

        public VSubscriptionManager(IVSubscriber subscriber, IVLogger logger)
        {
            Subscriber = subscriber;
            Logger = logger;
        }

        public IVSubscriber Subscriber { get; }
        IVLogger Logger { get; }

        /// <summary>
        /// Routes by the subscription id the hub assigned. An entry is added when the hub
        /// acknowledges a subscription and removed when an unsubscribe is confirmed.
        /// </summary>
        public ConcurrentDictionary<int, ISubscriptionRoute> Subscriptions { get; } = new ConcurrentDictionary<int, ISubscriptionRoute>();

        public async Task<IVSubscription<T>> ToAsyncValue<T>(VTypes type, Func<Token<T>, Task> handler, params string[] path)
        {
            var subscription = new VSubscription<T>(this, type, path, handler);
            // The callback receives the hub's id, and only then does the subscription become
            // reachable, so messages arriving before that are dropped.
            await Subscriber.Subscribe(type, path, id =>
            {
                subscription.Id = id;
                Subscriptions[id] = subscription;
            });
            return subscription;
        }

        internal void Remove(int id) => Subscriptions.TryRemove(id, out _);

        /// <summary>
        /// Handles one message read from the WebSocket; its payload buffer is released after.
        /// </summary>
        public async Task ReceiveAsync(IPayloadMessage message)
        {
            try
            {
                var type = message.GetMessageType();
                if (type == MessageTypes.Path)
                {
                    // A path announcement belongs to no subscription, so it returns before the
                    // subscription lookup.
                    GetStoredPath(new VPath(message.PathId, message.Payload.ToObject<string[]>()));
                    return;
                }
                if (!Subscriptions.TryGetValue(message.SubscriptionId, out var route))
                {
                    return;
                }
                switch (type)
                {
                    case MessageTypes.SnapshotComplete:
                        route.Subscription.SnapshotCompleted();
                        break;
                    case MessageTypes.UnsubscribeComplete:
                        route.Subscription.UnsubscribeCompleted();
                        break;
                    case MessageTypes.Delete:
                        await OnDelete(message.SubscriptionId, message.PathId, message.PathParts);
                        break;
                    default:
                        await OnData(message.SubscriptionId, message.PathId, message.PathParts, message.Payload);
                        break;
                }
            }
            finally
            {
                // Kill runs for every message once handling has finished, including path
                // announcements and messages for unknown subscriptions.
                message.Payload.Kill();
            }
        }

        void GetStoredPath(VPath path) => _paths[path.Id] = path.Parts;

        /// <summary>
        /// The path is given, or looked up by the id the hub announced it under.
        /// </summary>
        public async Task OnData(int subscriptionId, int pathId, string[] path, IFlexObject payload)
        {
            if (!Subscriptions.TryGetValue(subscriptionId, out var route))
            {
                return;
            }
            if (path == null)
            {
                // If the id was never announced, path stays null and the handler receives a token
                // with a null path.
                _paths.TryGetValue(pathId, out path);
            }
            try
            {
                await route.Subscription.OnData(path, payload);
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so one failing handler does not stop later
                // messages from being delivered.
                Logger.Log(nameof(VSubscriptionManager), "Error", $"Handler of {string.Join("/", route.Subscription.Path)} failed", ex);
            }
        }

        /// <summary>
        /// Deletes reuse the data route with a null payload.
        /// </summary>
        public Task OnDelete(int subscriptionId, int pathId, string[] path) => OnData(subscriptionId, pathId, path, null);

        public void Dispose()
        {
            // Clears routing only; no subscription is told that it has ended.
            Subscriptions.Clear();
            _paths.Clear();
        }
    }
}
