using System.Collections.Generic;
using System.Threading;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Holds the synchronization context that component callbacks and events are posted to.
    /// Unless a host sets its own (a UI context, for example), callbacks run one after another
    /// on a single background thread, in the order they were posted.
    /// </summary>
    public static class Synchronizer
    {
        private static SynchronizationContext _context;
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Gets or sets the context callbacks are posted to.
        /// </summary>
        public static SynchronizationContext Context
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_context == null)
                    {
                        _context = new QueueSynchronizationContext();
                    }
                    return _context;
                }
            }
            set
            {
                lock (_syncRoot)
                {
                    _context = value;
                }
            }
        }

        /// <summary>
        /// Returns true when the calling thread does not run under <see cref="Context"/>, so a
        /// callback must be posted rather than called.
        /// </summary>
        public static bool InvokeRequired()
        {
            return SynchronizationContext.Current != Context;
        }

        /// <summary>
        /// Runs posted callbacks in order on its own background thread.
        /// </summary>
        private sealed class QueueSynchronizationContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> _queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public QueueSynchronizationContext()
            {
                var thread = new Thread(run) { IsBackground = true, Name = "Synchronizer" };
                thread.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                {
                    _queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                    Monitor.Pulse(_queue);
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEvent(false))
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.WaitOne();
                }
            }

            private void run()
            {
                SetSynchronizationContext(this);
                while (true)
                {
                    KeyValuePair<SendOrPostCallback, object> item;
                    lock (_queue)
                    {
                        while (_queue.Count == 0)
                        {
                            Monitor.Wait(_queue);
                        }
                        item = _queue.Dequeue();
                    }
                    item.Key(item.Value);
                }
            }
        }
    }
}
