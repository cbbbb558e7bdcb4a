/*
 * Builds ReloginFailoverStrategy instances, forwarding the address count, channel name and
 * callback together with the reconfiguration flag held by the base class.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    public sealed class ReloginFailoverStrategyFactory : BaseFailoverStrategyFactory
    {
        // Methods
        public ReloginFailoverStrategyFactory() : this(false)
        {
        }

        public ReloginFailoverStrategyFactory(
            bool requiresReconfiguration) 
            : base(requiresReconfiguration)
        {
        }

        public override IFailoverStrategy CreateFailoverStrategy(
            int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
        {
            return new ReloginFailoverStrategy(addressListCount, channelName, RequiresReconfiguration, callback);
        }
    }
}
