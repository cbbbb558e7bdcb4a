/*
 * Wraps a PerformanceCounter that may be null, so callers can update counters without checking
 * whether counters are enabled. With a null counter, the setter and IncrementBy do nothing and
 * Increment returns 0.
 */
using System.Diagnostics;

namespace QUAREVIA.Trader.Core.Performance
{
    public sealed class CounterWrapper
    {
        readonly PerformanceCounter _innerCounter;

        internal CounterWrapper(PerformanceCounter counter)
        {
            _innerCounter = counter;
        }

        public long RawValue
        {
            set
            {
                if (_innerCounter != null)
                {
                    _innerCounter.RawValue = value;
                }
            }
        }

        public long Increment()
        {
            if (_innerCounter == null)
            {
                return 0;
            }
            return _innerCounter.Increment();
        }

        public void IncrementBy(int value)
        {
            if (_innerCounter != null)
            {
                _innerCounter.IncrementBy(value);
            }
        }

        /// <summary>
        /// Returns false for the shared wrapper that Counters hands out when performance counters
        /// are disabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _innerCounter != null;
            }
        }
    }
}
