/*
 * Runs queued callbacks on background threads that share one queue, and the queue object also
 * serves as the lock and the Monitor signal. QueueWorkItem enqueues, then pulses one waiting
 * thread. It starts a new thread only when none is idle and the maximum has not been reached. Each
 * thread's loop dequeues under the lock and runs the callback outside it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility.ThreadPool
{
    /// <summary>
    /// A named pool of background threads: it starts threads as work arrives, up to the maximum,
    /// and lets a thread above the minimum end after it has been idle for the timeout.
    /// </summary>
    public sealed class SmartThreadPool : IDisposable
    {
        private readonly string _name;
        private readonly int _idleTimeout;
        private readonly int _maxThreads;
        private readonly int _minThreads;
        private readonly Queue<KeyValuePair<WorkItemCallback, object>> _queue = new Queue<KeyValuePair<WorkItemCallback, object>>();
        private readonly List<Thread> _threads = new List<Thread>();
        /// <summary>
        /// Counts threads currently inside Monitor.Wait; it only changes under the queue lock.
        /// </summary>
        private int _idleThreads;
        private bool _shutdown;

        public SmartThreadPool(string name, int idleTimeout, int maxThreads, int minThreads)
        {
            _name = name;
            _idleTimeout = idleTimeout;
            _maxThreads = maxThreads;
            _minThreads = minThreads;
        }

        /// <summary>
        /// Work items queued and not yet started.
        /// </summary>
        public int WaitingCallbacks
        {
            get { lock (_queue) { return _queue.Count; } }
        }

        public void QueueWorkItem(WorkItemCallback callback, object state)
        {
            lock (_queue)
            {
                if (_shutdown)
                {
                    throw new InvalidOperationException("The pool " + _name + " is shut down.");
                }
                _queue.Enqueue(new KeyValuePair<WorkItemCallback, object>(callback, state));
                // While the idle count is above zero, no thread is started, even if several items
                // arrive before the idle thread wakes. Those items wait until a running thread
                // loops back to the queue.
                if (_idleThreads == 0 && _threads.Count < _maxThreads)
                {
                    var thread = new Thread(run) { IsBackground = true, Name = _name };
                    _threads.Add(thread);
                    thread.Start();
                }
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// Stops taking work and waits up to the timeout for the threads to finish the queue;
        /// with forceAbort, threads still running then are aborted.
        /// </summary>
        public void Shutdown(bool forceAbort, TimeSpan timeout)
        {
            Thread[] threads;
            lock (_queue)
            {
                _shutdown = true;
                Monitor.PulseAll(_queue);
                threads = _threads.ToArray();
            }
            // One deadline covers all joins. With a 10-second timeout and 4 seconds spent on the
            // first thread, the rest share the remaining 6 seconds. Once that time is gone, each
            // join only checks whether the thread has already ended.
            DateTime deadline = DateTime.UtcNow + timeout;
            foreach (Thread thread in threads)
            {
                TimeSpan left = deadline - DateTime.UtcNow;
                if (!thread.Join(left > TimeSpan.Zero ? left : TimeSpan.Zero) && forceAbort)
                {
                    thread.Abort();
                }
            }
        }

        public void Dispose()
        {
            lock (_queue)
            {
                // Dispose only signals and does not wait. Threads still drain whatever is queued
                // before they leave, because they exit only when the queue is empty.
                _shutdown = true;
                Monitor.PulseAll(_queue);
            }
        }

        private void run()
        {
            while (true)
            {
                KeyValuePair<WorkItemCallback, object> item;
                lock (_queue)
                {
                    while (_queue.Count == 0)
                    {
                        if (_shutdown)
                        {
                            _threads.Remove(Thread.CurrentThread);
                            return;
                        }
                        _idleThreads++;
                        // Wait returns false when the idle timeout passed without a pulse.
                        bool signalled = Monitor.Wait(_queue, _idleTimeout);
                        _idleThreads--;
                        // A thread leaves only if it timed out, the queue is still empty and more
                        // threads than the minimum exist. Idle timeouts therefore never shrink the
                        // pool below the minimum once that many have started.
                        if (!signalled && _queue.Count == 0 && _threads.Count > _minThreads)
                        {
                            _threads.Remove(Thread.CurrentThread);
                            return;
                        }
                    }
                    item = _queue.Dequeue();
                }
                // The callback runs outside the lock, so other threads can enqueue and dequeue
                // meanwhile.
                item.Key(item.Value);
            }
        }
    }
}
