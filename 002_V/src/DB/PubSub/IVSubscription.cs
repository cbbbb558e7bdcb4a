using System;
using System.Threading.Tasks;

namespace V.DB.PubSub
{
    public interface IVSubscription
    {
        VTypes Type { get; }
        string[] Path { get; }
        bool IsSnapshotComplete { get; }
        /// <summary>True until Unsubscribe has finished.</summary>
        bool IsActive { get; }
        ISubscriptionRoute Route { get; }

        /// <summary>Ends when the hub has sent every value the path held when subscribing.</summary>
        Task<TimeSpan> SnapshotComplete();
        Task Unsubscribe();
        Task<TimeSpan> UnsubscribeComplete();
    }

    public interface IVSubscription<T> : IVSubscription
    {
    }

    /// <summary>
    /// Where the hub's traffic for one subscription id goes.
    /// </summary>
    public interface ISubscriptionRoute
    {
        int Id { get; }
        VSubscription Subscription { get; }
    }

    /// <summary>
    /// The calls to the hub that set up and end subscriptions; next receives the id the hub gave.
    /// </summary>
    public interface IVSubscriber
    {
        string HubName { get; }
        Task Subscribe(VTypes type, string[] path, Action<int> next);
        Task<System.Collections.Generic.IDictionary<int, string[]>> Unsubscribe(VTypes type, int id, string[] path);
    }

    public class SubscriptionOptions
    {
        public VTypes Type { get; set; }
        public string[] Path { get; set; }
    }

    public interface IVSubscriptionManager
    {
        /// <summary>
        /// Subscribes to the path (segments may be "*") and hands each value to the handler as a
        /// token of T. Returns once the hub has taken the subscription.
        /// </summary>
        Task<IVSubscription<T>> ToAsyncValue<T>(VTypes type, Func<Token<T>, Task> handler, params string[] path);
    }
}
