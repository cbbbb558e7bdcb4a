/*
 * Immutable settings for a listening server channel: the source configuration used to obtain a
 * NETS subsystem, the address and port to listen on, and the compression and security flags that
 * Properties folds into session properties.
 */
using System.Net;
using QUAREVIA.DotNets;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>Where a server channel listens and with which session properties.</summary>
    public sealed class ServerChannelConfiguration
    {
        public ServerChannelConfiguration(SourceConfiguration source, IPAddress address, int port, bool compressed, bool secure)
        {
            Source = source;
            Address = address;
            Port = port;
            Compressed = compressed;
            Secure = secure;
        }

        public SourceConfiguration Source { get; private set; }

        /// <summary>The IPv4 interface to listen on; null for all of them.</summary>
        public IPAddress Address { get; private set; }

        public int Port { get; private set; }

        public bool Compressed { get; private set; }

        public bool Secure { get; private set; }

        public NetsSessionProperties Properties
        {
            // Each flag adds its member: compressed but not secure gives Compressed | None, both
            // give Compressed | Secure, neither gives None | None.
            get { return (Compressed ? NetsSessionProperties.Compressed : NetsSessionProperties.None) | (Secure ? NetsSessionProperties.Secure : NetsSessionProperties.None); }
        }
    }
}
