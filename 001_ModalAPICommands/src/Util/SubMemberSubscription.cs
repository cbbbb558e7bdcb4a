/*
 * Merges many member-level state subscriptions into one model object per key and exposes them as a
 * single IVSubscription. A subclass registers members in ConfigureSupport through AddSupport.
 * AddSupport compiles a setter for the member and stores a subscription factory keyed by the
 * member's type. Setup must run once after construction. It opens subscriptions for the requested
 * types that were registered, and it completes the snapshot when every inner snapshot has
 * completed. Each incoming token is matched to the model for its key, written into its member, and
 * the whole model is then passed to DataHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using V.DB;
using V.DB.PubSub;

namespace Modal.API.Commands.Util
{
    public abstract class SubMemberSubscription<TKey, TValue> : IVSubscription
    {
        protected abstract void ConfigureSupport();
        protected abstract string[] GetPath(string propName, params string[] keys);
        protected abstract TKey GetKey(string[] path);
        protected abstract TValue GetNew(TKey key);

        protected void AddSupport<TProp>(System.Linq.Expressions.Expression<Func<TValue, Token<TProp>>> selector)
        {
            // The selector body must be a plain member access such as t => t.Ask; any other shape
            // fails this cast with InvalidCastException.
            string propertyName = ((System.Linq.Expressions.MemberExpression)selector.Body).Member.Name;
            var prop = ((System.Linq.Expressions.MemberExpression)selector.Body).Type;
            var argument = System.Linq.Expressions.Expression.Parameter(typeof(TValue));
            var right = System.Linq.Expressions.Expression.Parameter(prop, propertyName);
            // Compiles (model, token) => model.Member = token once, and reuses it for every
            // update. The member must be a writable property.
            var setter = System.Linq.Expressions.Expression.Lambda<Action<TValue, Token<TProp>>>(
                System.Linq.Expressions.Expression.Assign(System.Linq.Expressions.Expression.Property(argument, propertyName), right),
                argument, right).Compile();

            // The factory is stored and not called here; Setup calls it later. A second
            // registration with the same TProp replaces the first.
            SupportedTypes[typeof(TProp)] =
                () => BaseClient.Subscribe.ToAsyncValue<TProp>(VTypes.State,
                token =>
                {
                    var key = GetKey(token.Path);
                    TValue model;
                    // The lookup and add under one lock stop two first updates for one key from
                    // creating separate models.
                    lock (CurrentState)
                    {
                        if (!CurrentState.TryGetValue(key, out model))
                        {
                            CurrentState.Add(key, model = GetNew(key));
                        }
                    }
                    // One model is shared by all members of a key, so the handler sees every
                    // member value received so far, not only the one that changed.
                    setter(model, token);
                    return DataHandler(token.Path, model);
                }, GetPath(propertyName, Channel, KeyToSubscribe))
                .ContinueWith<IVSubscription>(x => x.Result);
        }

        /// <summary>
        /// Model per key. ClearCurrentState swaps in an empty dictionary, so updates after that
        /// start new models.
        /// </summary>
        private Dictionary<TKey, TValue> CurrentState { get; set; } = new Dictionary<TKey, TValue>();
        public bool TryGetCurrentState(TKey key, out TValue value)
        {
            lock (CurrentState)
            {
                return CurrentState.TryGetValue(key, out value);
            }
        }

        public void ClearCurrentState()
        {
            lock (CurrentState)
            {
                CurrentState = new Dictionary<TKey, TValue>();
            }
        }

        protected SubMemberSubscription(IVClient baseClient, Func<string[], TValue, Task> dataHandler, Type[] types, string channel, TKey key)
        {
            BaseClient = baseClient;
            DataHandler = dataHandler;
            Types = types;
            // A null or empty channel or key becomes "*", so the subscription matches everything
            // at that level.
            Channel = channel.ToKey();
            KeyToSubscribe = key.ToKey();
        }

        public async Task Setup()
        {            
            ConfigureSupport();
            // A requested type that was never registered is skipped without error. Factories are
            // awaited one after another in the order of Types.
            foreach (Type type in Types)
            {
                if (SupportedTypes.TryGetValue(type, out var sub))
                {
                    InnerSubs[type] = await sub();
                }
            }

            // With no inner subscriptions, WhenAll completes at once and the snapshot completes
            // right away. A failed snapshot is stored in SnapshotTask and not thrown from Setup,
            // so callers see it through SnapshotComplete.
            await Task.WhenAll(InnerSubs.Values.Select(x => x.SnapshotComplete())).ContinueWith(x =>
             {
                 if (x.IsFaulted)
                 {
                     SnapshotTask.SetException(x.Exception);
                 }
                 else
                 {
                     // The result is the time elapsed since construction, measured in local time.
                     SnapshotTask.SetResult(DateTime.Now.Subtract(CtorTime));
                 }
             });
        }


        public VTypes Type => VTypes.State;
        public string[] Path { get; set; }
        public bool IsSnapshotComplete { get => SnapshotTask.Task.IsCompleted; }
        /// <summary>
        /// True until Unsubscribe either completes or fails.
        /// </summary>
        public bool IsActive { get => !UnsubTask.Task.IsCompleted; }
        public DateTime CtorTime { get; } = DateTime.Now;


        private Dictionary<Type, Func<Task<IVSubscription>>> SupportedTypes { get; } = new Dictionary<Type, Func<Task<IVSubscription>>>();
        private Dictionary<Type, IVSubscription> InnerSubs { get; } = new Dictionary<Type, IVSubscription>();
        private TaskCompletionSource<TimeSpan> SnapshotTask { get; } = new TaskCompletionSource<TimeSpan>();

        public ISubscriptionRoute Route { get; }
        private IVClient BaseClient { get; }
        private Func<string[], TValue, Task> DataHandler { get; }
        private Type[] Types { get; }
        private string Channel { get; }
        private string KeyToSubscribe { get; }
        private TaskCompletionSource<TimeSpan> UnsubTask { get; } = new TaskCompletionSource<TimeSpan>();

        public Task<TimeSpan> SnapshotComplete()
        {
            return SnapshotTask.Task;
        }

        public async Task Unsubscribe()
        {
            try
            {
                // Unsubscribes all inner subscriptions at once. A failure is recorded in UnsubTask
                // and not rethrown, so callers see it through UnsubscribeComplete.
                await Task.WhenAll(InnerSubs.Values.Select(x => x.Unsubscribe()));
                UnsubTask.SetResult(DateTime.Now.Subtract(CtorTime));
            }
            catch (Exception ex)
            {
                UnsubTask.SetException(ex);
            }
        }

        public Task<TimeSpan> UnsubscribeComplete()
        {
            return UnsubTask.Task;
        }
    }
}
