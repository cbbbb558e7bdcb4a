using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Timer is used to execute specified action once, no more frequently than the specified throttle timer interval...
    /// </summary>
    public sealed class ThrottleTimer : IThrottleTimer
    {
        /// <summary>
        /// Minimal timer threshold: we don't support immediate timer which often makes about 50 ms delay
        /// </summary>
        private const int TimerStartThreshold = 1;

        /// <summary>
        /// Default minimal timer interval.
        /// </summary>
        private const int DefaultTimerMinInterval = 10;

        /// <summary>
        /// Default maximal timer interval.
        /// </summary>
        private const int DefaultTimerMaxInterval = 100;

        private readonly SendOrPostCallback _callCallbackSafe;
        private readonly Action _callback;
        private readonly Timer _timer;
        private readonly int _timerMaxInterval;
        private readonly int _timerMinInterval;
        private readonly TimeCounter _counter;
        private ThreadSafeBoolean _closed;
        private ThreadSafeBoolean _started;

        /// <summary>
        /// Constructor initialize new instance of ThrottleTimer class.
        /// </summary>
        /// <param name="callback">Callback of the throttle timer.</param>
        public ThrottleTimer(Action callback)
            : this(callback, DefaultTimerMaxInterval, DefaultTimerMinInterval)
        {
        }

        /// <summary>
        /// Constructor initialize new instance of ThrottleTimer class.
        /// </summary>
        /// <param name="callback">Callback of the throttle timer.</param>
        /// <param name="timerMaxInterval">Maximum interval in milliseconds value.</param>
        public ThrottleTimer(Action callback, int timerMaxInterval)
            : this(callback, timerMaxInterval, DefaultTimerMinInterval)
        {
        }

        /// <summary>
        /// Constructor initialize new instance of ThrottleTimer class.
        /// </summary>
        /// <param name="callback">Callback of the throttle timer.</param>
        /// <param name="timerMaxInterval">Maximum interval in milliseconds value.</param>
        /// <param name="timerMinInterval">Minimum interval in milliseconds value.</param>
        private ThrottleTimer(Action callback, int timerMaxInterval, int timerMinInterval)
        {
            if (callback == null) { throw new ArgumentNullException("callback"); }
            _callback = callback;
            _timerMinInterval = timerMinInterval;
            _timerMaxInterval = timerMaxInterval;
            _counter = new TimeCounter();
            _timer = new Timer(processTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            _callCallbackSafe = callCallbackSafe;
        }

        /// <summary>
        ///  Starts throttle timer. Callback will execute once after specified interval.
        /// </summary>
        public void TryStart()
        {
            if (_closed.GetValue() || _started.GetValue())
            {
                return;
            }

            // The time since the last callback run decides how much of the maximum interval is
            // still left to wait.
            TimeSpan durationFromLastExecute = _counter.Interval;
            double durationInMilliseconds = durationFromLastExecute.TotalMilliseconds;
            // A negative or over-long gap is clamped, so the countdown becomes zero and the
            // callback runs at once.
            if (durationInMilliseconds < 0 || durationInMilliseconds > _timerMaxInterval)
            {
                durationInMilliseconds = _timerMaxInterval;
            }

            // Example: with maximum 100 ms and 30 ms since the last run, the timer waits 70 ms.
            double timerCountdown = _timerMaxInterval - durationInMilliseconds;
            if (timerCountdown < TimerStartThreshold)
            {
                // This runs the callback synchronously on the calling thread, not through the
                // synchronization context.
                callCallbackSafe(null);
                return;
            }

            // Marked started before arming, so further TryStart calls are ignored until the timer
            // fires.
            _started.SetValue(true);
            // Short countdowns are raised to the minimum interval, so the delay is at least 10 ms
            // by default.
            _timer.Change((int)Math.Max(timerCountdown, _timerMinInterval), Timeout.Infinite);
        }

        /// <summary>
        /// Disposes throttle timer and closes it
        /// </summary>
        public void Dispose()
        {
            // Only the first Dispose disposes the timer.
            if (_closed.SetValue(true))
            {
                _timer.Dispose();
            }
        }

        private void processTimerCallback(object sender)
        {
            if (_closed.GetValue())
            {
                return;
            }

            // The started flag is cleared before posting, so a TryStart made while the callback is
            // queued can arm the timer again.
            if (_started.SetValue(false))
            {
                Synchronizer.Context.Post(_callCallbackSafe, null);
            }
        }

        private void callCallbackSafe(object state)
        {
            if (_closed.GetValue())
            {
                return;
            }

            // The counter is restarted before the callback, so the next throttle interval is
            // measured from the start of this run.
            _counter.Start();
            _callback();
        }
    }
}
