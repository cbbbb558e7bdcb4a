using System.Threading;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// A boolean flag that threads read and change atomically; the default value is false.
    /// </summary>
    public struct ThreadSafeBoolean
    {
        private int _value;

        /// <summary>
        /// Gets the current value.
        /// </summary>
        public bool GetValue()
        {
            return Thread.VolatileRead(ref _value) != 0;
        }

        /// <summary>
        /// Sets the value; returns true only for the caller that changed it.
        /// </summary>
        public bool SetValue(bool value)
        {
            int newValue = value ? 1 : 0;
            return Interlocked.Exchange(ref _value, newValue) != newValue;
        }
    }
}
