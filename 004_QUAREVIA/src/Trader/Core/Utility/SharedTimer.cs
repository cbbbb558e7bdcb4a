/*
 * Keeps keyed one-shot callbacks with their due times in a dictionary and drives them all from a
 * single System.Threading.Timer, which is rescheduled one shot at a time for the earliest due
 * entry. Each timer tick removes every elapsed entry and posts its callback to the given
 * SynchronizationContext. All dictionary access and rescheduling happen under a lock on the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// SharedTimer implements one timer which is shared by multiple callbacks identified by keys.
    /// Each callback is posted to the synchronization context once its timeout has elapsed.
	/// </summary>
    public sealed class SharedTimer<TKey> : ISharedTimer<TKey>
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// Floor for any timer period in milliseconds, so overdue or near entries wait at least 100
        /// ms.
        /// </summary>
        private const int MIN_TIMER_THRESHOLD = 100;

        private readonly SynchronizationContext _synchronizationContext;
        private readonly Timer _timer;
        private readonly IDictionary<TKey, CallbackInfo> _timeouts = new Dictionary<TKey, CallbackInfo>();

        #region Constructor

        public SharedTimer(SynchronizationContext synchronizationContext)
        {
            _synchronizationContext = synchronizationContext;
            // Created without a due time; it first fires only after restartTimer schedules it.
            _timer = new Timer(processTimerCallback);
        }
        
        #endregion Constructor

        public void AddCallback(TKey callbackId, SendOrPostCallback callback, object callbackState, TimeSpan timeout)
        {
            var now = DateTime.UtcNow;
            var eventTime = now.Add(timeout);
            lock (_timeouts)
            {
                // Dictionary.Add throws ArgumentException if the key is already pending.
                _timeouts.Add(callbackId, new CallbackInfo(callback, callbackState, eventTime));
                restartTimer();
            }
        }

        public void Remove(TKey callbackId)
        {
            lock (_timeouts)
            {
                _timeouts.Remove(callbackId);
            }
        }

        public void Clear()
        {
            lock (_timeouts)
            {
                _timeouts.Clear();
            }
        }
        
        private void processTimerCallback(object state)
        {
            lock (_timeouts)
            {
                // Elapsed entries are copied into a list first because removing from the
                // dictionary while enumerating it would throw.
                var result = _timeouts.Where(pair => pair.Value.IsElapsed()).ToList();
                foreach (var pair in result)
                {
                    _timeouts.Remove(pair.Key);
                    pair.Value.PostCallback(_synchronizationContext);
                }

                restartTimer();
            }
        }

        private void restartTimer()
        {
            // With no entries the timer keeps its last schedule.
            if (_timeouts.Count == 0)
            {
                return;
            }
            // Overdue entries give a negative delay; e.g. entries due in 30 ms and 500 ms give 30,
            // so the timer fires in 100 ms and the 500 ms entry waits for a later tick.
            var minDelay = _timeouts.Min(pair => pair.Value.EventDelay());
            _timer.Change(Math.Max(MIN_TIMER_THRESHOLD, minDelay), Timeout.Infinite);
        }
        
        private sealed class CallbackInfo
        {
            private readonly SendOrPostCallback _callback;
            private readonly object _callbackState;
            private readonly DateTime _eventTime;

            public CallbackInfo(SendOrPostCallback callback, object callbackState, DateTime eventTime)
            {
                _callback = callback;
                _callbackState = callbackState;
                _eventTime = eventTime;
            }

            public bool IsElapsed()
            {
                return _eventTime < DateTime.UtcNow;
            }


            public int EventDelay()
            {
                var eventTime = _eventTime;
                return (int)eventTime.Subtract(DateTime.UtcNow).TotalMilliseconds;
            }

            public void PostCallback(SynchronizationContext synchronizationContext)
            {
                synchronizationContext.Post(_callback, _callbackState);
            }
        }
    }
}
