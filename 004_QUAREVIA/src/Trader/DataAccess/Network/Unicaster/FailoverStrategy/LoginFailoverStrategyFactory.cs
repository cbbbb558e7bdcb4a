using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    /// <summary>Creates the strategy of a first logon: each address is tried once, in list order.</summary>
    public sealed class LoginFailoverStrategyFactory : IFailoverStrategyFactory
    {
        public IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
        {
            return new LoginFailoverStrategy(addressListCount, channelName, callback);
        }
    }
}
