/*
 * Schedules reconnection retries for one channel with a one-shot timer, and uses the callback to
 * tell the owner when to move to another address. StartChannelTracking, or setting
 * NetworkAvailable to false, counts an attempt and arms the timer with a random delay. Each tick
 * either counts another attempt and rearms, or hands the subclass's next address index and
 * reconnection flag to the callback once the count exceeds the configured per-channel limit.
 * StopChannelTracking resets the count and disarms the timer. _failoverAttempt and the due time
 * are changed under _syncRoot, because ticks arrive on thread-pool threads.
 */
using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    /// <summary>
    /// Analyzes info about network, to determine next point of failover, and ready for reporting failover events.
    /// </summary>
    internal abstract class BaseFailoverStrategy : IFailoverStrategy, IDisposable
    {
        private readonly TimerWithPause _scheduler;
        private readonly int _addressListCount;
        private readonly int _attemptsToOneChannel;
        private readonly Action<NextAddressEventArgs> _callback;
        private readonly Random _random = new Random();
        private readonly String _channelName;

        private Int32 _failoverAttempt;
        private volatile Boolean _disposed;
        private readonly Boolean _requiresReconfiguration; 

        private readonly object _syncRoot = new object();

        protected abstract int GetNextAddressIndex();

        protected abstract bool GetAllowReconnection();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseFailoverStrategy"/> class.
        /// </summary>
        protected BaseFailoverStrategy(Int32 addressListCount, String channelName, Boolean requiresReconfiguration, Action<NextAddressEventArgs> callback)
        {
            _scheduler = new TimerWithPause(timerCallback);
            _addressListCount = addressListCount;
            // The configured limit is copied once into a readonly field, so this instance keeps
            // the value read at construction.
            _attemptsToOneChannel = QUAREVIA.Trader.Core.Config.Configuration.FailoverToCurrentChannelAttempts;
            _callback = callback;
            _channelName = channelName;
            _requiresReconfiguration = requiresReconfiguration;
        }

        /// <summary>
        /// Gets the count of address list.
        /// </summary>
        /// <value>The count of address list.</value>
        protected int AddressListCount
        {
            get { return _addressListCount; }
        }

        private void timerCallback(object state)
        {
            if(_disposed) return;

            reportFailoverEvent("timerCallback");

            lock (_syncRoot)
            {
                // With a limit of 3, the first three ticks raise the count from 1 to 4 and rearm
                // each time. The fourth tick sees 4, fires the callback and returns without
                // rearming, so the timer then stays idle until tracking is started again.
                if (_failoverAttempt > _attemptsToOneChannel)
                {
                    _callback(new NextAddressEventArgs(GetNextAddressIndex(),GetAllowReconnection()));
                    return;
                }
            }
            // This is called outside the lock, because prolongChannelTracking takes the lock
            // itself.
            prolongChannelTracking();
        }

        private void prolongChannelTracking()
        {
            // While paused the count is not raised, so a paused channel does not advance toward
            // switching address.
            if(_disposed || _scheduler.Paused) return;

            reportFailoverEvent("prolongChannelTracking");

            lock (_syncRoot)
            {
                ++_failoverAttempt;
                // Under a pause, Change only records the due time; the timer is armed with that
                // time when Paused is cleared.
                _scheduler.Change(getTimeoutValue());
            }
        }

        private void reportFailoverEvent(string eventName)
        {
            // The message is formatted only when debug logging is enabled.
            if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug(
                    String.Format("Channels [{0}].{1} () called. Failover attempt = {2}", _channelName, eventName,
                                  _failoverAttempt));
            }
        }

        private Int32 getTimeoutValue()
        {
            // Delays widen with the count. With a limit of 3, attempts 1 to 3 wait 1 to 20000 ms,
            // attempts 4 to 6 wait 20001 to 60000 ms, and later attempts wait 60001 to 120000 ms.
            if (_failoverAttempt <= _attemptsToOneChannel)
            {
                return 1 + _random.Next(20000);
            }
            if (_failoverAttempt <= _attemptsToOneChannel*2)
            {
                return 20001 + _random.Next(40000);
            }
            return 60001 + _random.Next(60000);
        }

        #region IFailoverStrategy implementation

        int IFailoverStrategy.GetNextAddressIndex()
        {
            checkDisposed();
            return GetNextAddressIndex();
        }

        bool IFailoverStrategy.AllowReconnection
        {
            get { return GetAllowReconnection(); }
        }

        /// <summary>
        /// Gets or sets falover availability.
        /// </summary>
        /// <value><c>true</c> if network is available; otherwise, <c>false</c>.</value>
        bool IFailoverStrategy.NetworkAvailable
        {
            get { return !_scheduler.Paused; }
            set
            {
                checkDisposed();
                lock (_syncRoot)
                {
                    // Going unavailable first counts an attempt and records a due time, then
                    // pauses. That recorded delay is the one applied when the network is reported
                    // available again.
                    if (!value)
                    {
                        prolongChannelTracking();
                    }
                    _scheduler.Paused = !value;
                }
                reportFailoverEvent(_scheduler.State);
            }
        }

        void IFailoverStrategy.StartChannelTracking()
        {
            checkDisposed();
            prolongChannelTracking(); // wakes timer up
        }

        void IFailoverStrategy.StopChannelTracking()
        {
            checkDisposed();
            lock (_syncRoot)
            {
                _failoverAttempt = 0;
                // -1 disarms the timer and also becomes the stored due time, so un-pausing
                // afterwards does not restart it.
                _scheduler.Change(-1); 
            }
            reportFailoverEvent("StopChannelTracking");
        }

        void IFailoverStrategy.ReportFailoverEvent(String eventName)
        {
            checkDisposed();
            reportFailoverEvent(eventName);
        }

        bool IFailoverStrategy.RequiresConfiguration
        {
            get { return _requiresReconfiguration; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose the object instance.
        /// </summary>
        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        private void checkDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        private void dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before the timer is disposed, so timer callbacks that start
            // afterwards return at their _disposed checks.
            _disposed = true;

            if (disposing)
            {
                _scheduler.Dispose();
            }
        }

        private sealed class TimerWithPause : IDisposable
        {
            private readonly Timer _timer;
            private Int32 _lastDueTime;
            private Boolean _paused;

            public TimerWithPause(TimerCallback callback)
            {
                // The timer is created disarmed; nothing fires until Change supplies a due time.
                _timer = new Timer(callback, this, -1, -1);
            }

            public Boolean Paused
            {
                get { return _paused; }
                set
                {
                    _paused = value;
                    // Un-pausing restarts the full last requested delay, not the time that was
                    // left when the pause began.
                    _timer.Change(_paused ? -1 : _lastDueTime, -1);
                }
            }

            public String State
            {
                get { return _paused ? "timer paused" : "timer launched"; }
            }

            public void Dispose()
            {
                _timer.Dispose();
            }

            public void Change(int dueTime)
            {
                _lastDueTime = dueTime;
                if (!_paused)
                {
                    _timer.Change(_lastDueTime, -1);
                }
            }
        }

        #endregion
    }
}
