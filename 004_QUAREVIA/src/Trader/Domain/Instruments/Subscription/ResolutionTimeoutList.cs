/*
 * Keeps a set of message ids behind a lock and supplies the delay before an instrument is
 * re-resolved. TryInsert and TryRemove report whether the set actually changed, so callers can
 * tell a first registration or a still-pending id apart from a duplicate or stale one. GetTimeout
 * returns one minute until the symbol enablement data is complete, and after that a random span of
 * ten to thirty minutes.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Thread safe collection of unique message ids.
    /// Re-resolving timeout generator - Random number.
    /// </summary>
    internal sealed class ResolutionTimeoutList
    {
        private const int MIN_RERESOLVING_TIMEOUT = 600; // 10 mins
        private const int MAX_RERESOLVING_TIMEOUT = 1800; // 30 mins
        /// <summary>
        /// This one Random is shared by all instances, both for timeouts and as the lock object.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// A plain list searched on every call; duplicates never enter because TryInsert checks for
        /// the id first.
        /// </summary>
        private readonly IList<uint> _storage = new List<uint>();
        
        #region Methods

        public bool TryInsert(uint messageId)
        {
            // Locking on the static Random means all instances serialise on the same lock, not one
            // lock each.
            lock (_random)
            {
                if (!_storage.Contains(messageId))
                {
                    _storage.Add(messageId);
                    return true;
                }

                return false;
            }
        }

        public bool TryRemove(uint messageId)
        {
            lock (_random)
            {
                if (_storage.Contains(messageId))
                {
                    _storage.Remove(messageId);
                    return true;
                }

                return false;
            }
        }

        public void Clear()
        {
            lock (_random)
            {
                _storage.Clear();
            }
        }
        #endregion

        public static TimeSpan GetTimeout()
        {
            if (!ComponentHome<ISymbolEnablementProvider>.GetComponent().DataComplete)
            {
                // While enablement data is incomplete, re-resolution is retried after a short
                // fixed minute.
                return TimeSpan.FromMinutes(1);
            }

            // Random.Next excludes the upper bound, so the result is 600 to 1799 seconds: from 10
            // minutes up to just under 30.
            int timeout = _random.Next(MIN_RERESOLVING_TIMEOUT, MAX_RERESOLVING_TIMEOUT);
            return TimeSpan.FromSeconds(timeout);
        }
    }
}
