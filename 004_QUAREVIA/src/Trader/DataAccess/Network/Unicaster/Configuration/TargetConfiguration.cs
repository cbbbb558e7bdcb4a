/*
 * Holds one server target with values fixed at construction. It derives two things from them: the
 * NETS session properties from its two flags, and the host:port text from its address.
 */
using QUAREVIA.DotNets;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    /// <summary>A server a channel connects to: its address, subsystem and session properties.</summary>
    public sealed class TargetConfiguration
    {
        /// <summary>
        /// Stores the values as given without checks, so an empty host or a zero port passes
        /// through unchanged.
        /// </summary>
        public TargetConfiguration(string hostName, int port, int subsystem, bool compressed, bool secure)
        {
            HostName = hostName;
            Port = port;
            Subsystem = subsystem;
            Compressed = compressed;
            Secure = secure;
        }

        public string HostName { get; private set; }

        public int Port { get; private set; }

        public int Subsystem { get; private set; }

        public bool Compressed { get; private set; }

        public bool Secure { get; private set; }

        /// <summary>The properties of the NETS session opened to this target.</summary>
        public NetsSessionProperties Properties
        {
            // Combines the flags bitwise: compressed and secure gives Compressed | Secure, and
            // neither gives None.
            get { return (Compressed ? NetsSessionProperties.Compressed : NetsSessionProperties.None) | (Secure ? NetsSessionProperties.Secure : NetsSessionProperties.None); }
        }

        public override string ToString()
        {
            return HostName + ":" + Port;
        }
    }
}
