/*
 * Matches queued requests to the result pulses and the state writes they cause. Each call queues a
 * Pending record under its request path and then sends. The next pulse on that path takes the
 * oldest record, and a successful result that names a state path parks the record under that path
 * until the state arrives. Setup must run before any request, because it alone makes the
 * subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using V.DB.PubSub;

namespace V.DB.Execution
{
    public interface IStateExecutionMonitor<TRequest> : IDisposable
    {
        void Create(TRequest request, int timeout, string[] path);
        Task<RequestResult> CreateAsync(TRequest request, int timeout, string[] path);
        void Update(TRequest request, int timeout, string[] path);
        Task<RequestResult> UpdateAsync(TRequest request, int timeout, string[] path);
        void Delete(TRequest request, int timeout, string[] path);
        Task<RequestResult> DeleteAsync(TRequest request, int timeout, string[] path);
        void Clear();
    }

    /// <summary>
    /// Sends requests to an executor through the request queue and follows what they lead to. The
    /// executor takes each request in queue order (a delete is a null request), pulses a
    /// RequestResult on the request's path and then writes the state the result names. A request
    /// ends when that state arrives, with a failed result, or at its timeout; the void forms
    /// return at once and leave the outcome to the handlers.
    /// </summary>
    public class StateExecutionMonitor<TRequest, TState> : IStateExecutionMonitor<TRequest>
    {
        /// <summary>
        /// Done is completed by OnResult or OnState, and TrySetResult makes any later completion
        /// harmless. Asynchronous continuations keep the awaiting caller from running inside the
        /// subscription handler.
        /// </summary>
        class Pending
        {
            public TRequest Request;
            public RequestResult Result;
            public readonly TaskCompletionSource<RequestResult> Done = new TaskCompletionSource<RequestResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// Pending records per request path, in send order. Results are matched to requests purely
        /// by this order, so each pulse on a path answers the oldest unanswered request there.
        /// </summary>
        readonly ConcurrentDictionary<string, ConcurrentQueue<Pending>> _queued = new ConcurrentDictionary<string, ConcurrentQueue<Pending>>();
        /// <summary>
        /// Requests whose result named a state path, keyed by that path. A later request for the
        /// same state overwrites an entry, and entries are removed only by Clear.
        /// </summary>
        readonly ConcurrentDictionary<string, Pending> _byState = new ConcurrentDictionary<string, Pending>();
        readonly List<IVSubscription> _subscriptions = new List<IVSubscription>();
        Func<TRequest, Token<RequestResult>, Task> _pipeHandler;
        Func<TRequest, Token<TState>, Task> _stateHandler;

        public StateExecutionMonitor(IVClient client, StateMonitorOptions options)
        {
            Client = client;
            Options = options;
        }

        public IVClient Client { get; }
        public StateMonitorOptions Options { get; }

        /// <summary>
        /// Joins path parts with '/', so ["orders","7"] becomes "orders/7". This key indexes both
        /// maps and matches the paths of incoming tokens.
        /// </summary>
        static string Key(string[] path) => string.Join("/", path);

        public async Task Setup(Func<TRequest, Token<RequestResult>, Task> pipeHandler, Func<TRequest, Token<TState>, Task> stateHandler)
        {
            _pipeHandler = pipeHandler;
            _stateHandler = stateHandler;
            // GetPath and SetPath may be the same path. Grouping by key subscribes each distinct
            // path once, so a single pulse is never handled twice.
            foreach (var path in new[] { Options.GetPath, Options.SetPath }.GroupBy(Key).Select(x => x.First()))
            {
                _subscriptions.Add(await Client.Subscribe.ToAsyncValue<RequestResult>(VTypes.Pulse, OnResult, path));
            }
            _subscriptions.Add(await Client.Subscribe.ToAsyncValue<TState>(VTypes.State, OnState, Options.StatePath));
        }

        async Task OnResult(Token<RequestResult> token)
        {
            // A pulse that finds no queued request on its path is dropped, for example after Clear
            // has emptied the queues.
            if (!_queued.TryGetValue(Key(token.Path), out var queue) || !queue.TryDequeue(out var pending))
            {
                return;
            }
            var result = pending.Result = token.Value;
            if (_pipeHandler != null)
            {
                await _pipeHandler(pending.Request, token);
            }
            // Success with a state path defers completion until that state arrives. A failure, or
            // a success without a path, ends the request now with this result.
            if (result.Success && result.Path != null)
            {
                _byState[Key(result.Path)] = pending;
            }
            else
            {
                pending.Done.TrySetResult(result);
            }
        }

        async Task OnState(Token<TState> token)
        {
            if (!_byState.TryGetValue(Key(token.Path), out var pending))
            {
                return;
            }
            if (_stateHandler != null)
            {
                await _stateHandler(pending.Request, token);
            }
            // Completes with the stored result, not the state, so the caller receives the
            // executor's RequestResult on either route.
            pending.Done.TrySetResult(pending.Result);
        }

        async Task<RequestResult> Execute(TRequest request, object data, int timeout, string[] path)
        {
            var pending = new Pending { Request = request };
            // The record is enqueued before sending, so a fast result cannot arrive before its
            // pending record exists.
            _queued.GetOrAdd(Key(path), _ => new ConcurrentQueue<Pending>()).Enqueue(pending);
            Client.Request(data, path);
            if (await Task.WhenAny(pending.Done.Task, Task.Delay(timeout)) == pending.Done.Task)
            {
                return pending.Done.Task.Result;
            }
            // On timeout, Path holds the state path if a result already named one and null
            // otherwise, which shows how far the request got.
            return new RequestResult { Success = false, Message = "Timeout", Path = pending.Result?.Path };
        }

        public Task<RequestResult> CreateAsync(TRequest request, int timeout, string[] path) => Execute(request, request, timeout, path);
        public Task<RequestResult> UpdateAsync(TRequest request, int timeout, string[] path) => Execute(request, request, timeout, path);
        /// <summary>
        /// The request is still stored in the pending record, so the handlers get it back even
        /// though null is sent.
        /// </summary>
        public Task<RequestResult> DeleteAsync(TRequest request, int timeout, string[] path) => Execute(request, null, timeout, path);

        public void Create(TRequest request, int timeout, string[] path) => _ = CreateAsync(request, timeout, path);
        public void Update(TRequest request, int timeout, string[] path) => _ = UpdateAsync(request, timeout, path);
        public void Delete(TRequest request, int timeout, string[] path) => _ = DeleteAsync(request, timeout, path);

        /// <summary>
        /// Forgets all pending work without completing it, so async callers that are still waiting
        /// end only at their timeout.
        /// </summary>
        public void Clear()
        {
            _queued.Clear();
            _byState.Clear();
        }

        public void Dispose()
        {
            // Waits up to five seconds for every unsubscribe to be confirmed, then drops the list
            // either way.
            Task.WhenAll(_subscriptions.Select(x => x.Unsubscribe())).Wait(5000);
            _subscriptions.Clear();
        }
    }
}
