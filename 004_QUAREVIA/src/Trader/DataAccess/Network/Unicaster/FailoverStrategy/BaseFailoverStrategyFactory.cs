/*
 * Abstract base for failover strategy factories. It stores one reconfiguration flag at
 * construction, and subclasses pass that flag into every strategy they create.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    public abstract class BaseFailoverStrategyFactory : IFailoverStrategyFactory
    {
        protected readonly bool RequiresReconfiguration;

        // Methods
        public abstract IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback);

        // Constructors
        public BaseFailoverStrategyFactory(bool requiresReconfiguration)
        {
            RequiresReconfiguration = requiresReconfiguration;
        }
    }
}
