/*
 * Pairs the local source settings with the ordered list of remote targets a channel may connect
 * to. The constructor stores the given list itself, so later changes to that list show through
 * Targets; OutboundChannelImpl picks a target by index into it.
 */
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents configuration data for outbound channel.
    /// </summary>
    public struct ChannelConfiguration
    {
        private readonly SourceConfiguration _source;
        private readonly IList<TargetConfiguration> _targets;

        public ChannelConfiguration(SourceConfiguration sourceInfo, IList<TargetConfiguration> targetInfos)
        {
            _source = sourceInfo;
            _targets = targetInfos;
        }

        public SourceConfiguration Source
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _source;
            }
        }

        public IList<TargetConfiguration> Targets
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _targets;
            }
        }
    }
}
