/*
 * Subscription objects that the manager routes hub messages to. Two one-shot completion sources
 * record the subscription's life: the snapshot being done and the unsubscribe being confirmed,
 * each completing with the time elapsed since construction. The generic subclass wraps each
 * delivery in a Token, passes it to the user's handler, and unwraps the token afterwards even if
 * the handler throws.
 */
using System;
using System.Threading.Tasks;
using V.DB.Payload;

namespace V.DB.PubSub
{
    /// <summary>
    /// One subscription as the manager routes to it.
    /// </summary>
    public abstract class VSubscription : IVSubscription, ISubscriptionRoute
    {
        /// <summary>
        /// Each source completes only once, because TrySetResult ignores repeats. Continuations run
        /// asynchronously, so awaiters do not resume inside the message dispatch.
        /// </summary>
        readonly TaskCompletionSource<TimeSpan> _snapshot = new TaskCompletionSource<TimeSpan>(TaskCreationOptions.RunContinuationsAsynchronously);
        readonly TaskCompletionSource<TimeSpan> _unsubscribe = new TaskCompletionSource<TimeSpan>(TaskCreationOptions.RunContinuationsAsynchronously);

        protected VSubscription(VSubscriptionManager manager, VTypes type, string[] path)
        {
            Manager = manager;
            Type = type;
            Path = path;
        }

        protected VSubscriptionManager Manager { get; }
        /// <summary>
        /// Set by the manager when the hub returns the id; until then it stays 0.
        /// </summary>
        public int Id { get; internal set; }
        public VTypes Type { get; }
        public string[] Path { get; }
        public DateTime CtorTime { get; } = DateTime.Now;
        public bool IsSnapshotComplete => _snapshot.Task.IsCompleted;
        /// <summary>
        /// A subscription stays active until the unsubscribe is confirmed, not merely until
        /// Unsubscribe is called.
        /// </summary>
        public bool IsActive => !_unsubscribe.Task.IsCompleted;
        public ISubscriptionRoute Route => this;
        VSubscription ISubscriptionRoute.Subscription => this;

        public Task<TimeSpan> SnapshotComplete() => _snapshot.Task;
        public Task<TimeSpan> UnsubscribeComplete() => _unsubscribe.Task;

        /// <summary>
        /// Completes with DateTime.Now minus CtorTime, so a snapshot that finishes 2 s after
        /// construction completes with 00:00:02.
        /// </summary>
        public void SnapshotCompleted() => _snapshot.TrySetResult(DateTime.Now - CtorTime);

        public void UnsubscribeCompleted()
        {
            // The subscription is removed from the manager's routing before completion, so no
            // further message is routed here once awaiters resume.
            Manager.Remove(Id);
            _unsubscribe.TrySetResult(DateTime.Now - CtorTime);
        }

        /// <summary>
        /// Asks the hub to end the subscription and waits until the hub confirms it, after which
        /// nothing more is delivered.
        /// </summary>
        public async Task Unsubscribe()
        {
            await Manager.Subscriber.Unsubscribe(Type, Id, Path);
            await UnsubscribeComplete();
        }

        internal abstract Task OnData(string[] path, IFlexObject payload);
    }

    public class VSubscription<T> : VSubscription, IVSubscription<T>
    {
        readonly Func<Token<T>, Task> _handler;

        public VSubscription(VSubscriptionManager manager, VTypes type, string[] path, Func<Token<T>, Task> handler) : base(manager, type, path)
        {
            _handler = handler;
        }

        /// <summary>
        /// A delete arrives with no payload, so its token holds default(T).
        /// </summary>
        internal override async Task OnData(string[] path, IFlexObject payload)
        {
            var token = new Token<T>(path, payload);
            try
            {
                await _handler(token);
            }
            finally
            {
                token.Unwrap();
            }
        }
    }
}
