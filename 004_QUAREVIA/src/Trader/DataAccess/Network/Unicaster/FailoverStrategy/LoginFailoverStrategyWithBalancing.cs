/*
 * Supplies a failover strategy that rotates through a list of server addresses in a circle. It
 * allows reconnection only until three addresses have been handed out. The factory passes the list
 * size, channel name and callback straight through to the strategy. The strategy itself keeps only
 * an attempt counter and the current index.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    public sealed class LoginFailoverStrategyWithBalancingFactory : IFailoverStrategyFactory
    {
        public IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
        {
            return new LoginFailoverStrategyWithBalancing(addressListCount, channelName, callback);
        }
    }

    sealed class LoginFailoverStrategyWithBalancing : BaseFailoverStrategy
    {
        /// <summary>
        /// Reconnection is allowed while fewer than this many addresses have been handed out.
        /// </summary>
        private const int NUMBER_OF_ATTEMPTS = 3;

        private int _currentAttempt = 0;
        private int _currentAddressIndex = 0;

        public LoginFailoverStrategyWithBalancing(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
            : base(addressListCount, channelName, true, callback)
        { }

        /// <summary>
        /// Advances before returning, so the first call skips index 0: with 3 addresses the calls
        /// return 1, 2, 0. After the third call the attempt count is 3 and GetAllowReconnection
        /// returns false.
        /// </summary>
        protected override int GetNextAddressIndex()
        {
            _currentAttempt++;
            int nextAddress = _currentAddressIndex + 1;
            // Wraps to 0 at the end of the list; with a one-address list the result is always 0.
            _currentAddressIndex = (nextAddress < AddressListCount) ? nextAddress : 0;

            return _currentAddressIndex;
        }

        protected override bool GetAllowReconnection()
        {
            return _currentAttempt < NUMBER_OF_ATTEMPTS;
        }
    }
}
