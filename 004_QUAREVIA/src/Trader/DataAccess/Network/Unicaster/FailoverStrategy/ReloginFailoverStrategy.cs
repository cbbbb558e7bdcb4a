/*
 * Picks failover addresses in round-robin order: each call moves one index forward and wraps to 0
 * at AddressListCount, and reconnection is always allowed.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    internal sealed class ReloginFailoverStrategy : BaseFailoverStrategy
    {
        private int _currentAddressIndex;

        public ReloginFailoverStrategy(int addressListCount, string channelName, bool requiresReconfiguration, Action<NextAddressEventArgs> callback)
            : base(addressListCount, channelName, requiresReconfiguration, callback)
        {
            _currentAddressIndex = 0;
        }

        /// <summary>
        /// With a count of 3 and a start of 0, the calls return 1, 2, 0, 1, so the first result is
        /// 1, not 0. With a count of 1 or less, every call returns 0.
        /// </summary>
        protected override int GetNextAddressIndex()
        {
            var nextAddressIndex = _currentAddressIndex + 1;
            _currentAddressIndex = (nextAddressIndex < AddressListCount) ? nextAddressIndex : 0;
            return _currentAddressIndex;
        }

        protected override bool GetAllowReconnection()
        {
            return true;
        }
    }
}
