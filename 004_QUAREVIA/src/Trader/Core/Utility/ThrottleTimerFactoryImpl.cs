using System;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Implementation of IThrottleTimerFactory interface.
    /// </summary>
    internal sealed class ThrottleTimerFactoryImpl : IThrottleTimerFactory
    {
        /// <summary>
        /// Returns instance of IThrottleTimer.
        /// </summary>
        /// <param name="action">Action for throttle timer</param>
        /// <returns>Instance of IThrottleTimer</returns>
        public IThrottleTimer GetThrottleTimer(Action action)
        {
            // Uses the default 100 ms maximum interval and the 10 ms minimum.
            return new ThrottleTimer(action);
        }

        /// <summary>
        /// Returns instance of IThrottleTimer.
        /// </summary>
        /// <param name="action">Action for throttle timer</param>
        /// <param name="timerMaxInterval">Interval for throttle timer</param>
        /// <returns>Instance of IThrottleTimer</returns>
        public IThrottleTimer GetThrottleTimer(Action action, int timerMaxInterval)
        {
            // The minimum interval stays at its default of 10 ms.
            return new ThrottleTimer(action, timerMaxInterval);
        }
    }
}
