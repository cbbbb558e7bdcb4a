using System;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    /// <summary>
    /// The local end of a channel: the NETS subsystem it registers and the security group the
    /// subsystem belongs to.
    /// </summary>
    public sealed class SourceConfiguration
    {
        private const string GROUP_NAME = "Unicaster";

        public SourceConfiguration(int subsystemId, uint securityId, byte[] securityToken)
        {
            SubsystemId = subsystemId;
            SecurityId = securityId;
            SecurityToken = securityToken ?? new byte[0];
            UniqueSubsystemId = Guid.NewGuid();
        }

        public int SubsystemId { get; private set; }

        public string SubsystemName
        {
            get { return "Subsystem" + SubsystemId.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>Identifies this configuration among those that share one subsystem.</summary>
        public Guid UniqueSubsystemId { get; private set; }

        public string GroupName
        {
            get { return GROUP_NAME; }
        }

        public uint SecurityId { get; private set; }

        public byte[] SecurityToken { get; private set; }

        /// <summary>Options of the NETS group; none are set.</summary>
        public QUAREVIA.DotNets.NetsGroupOptions GroupOptions
        {
            get { return QUAREVIA.DotNets.NetsGroupOptions.None; }
        }
    }
}
