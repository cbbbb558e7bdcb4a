using System;

using QUAREVIA.DotNets.Payload;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// Channel connection quality estimated event args.
    /// </summary>
    public sealed class ConnectionQualityEstimatedEventArgs
    {
        private readonly string _remoteHostName;
        private readonly bool _connected;
        private readonly TimeSpan _roundtrip;
        private readonly UnicasterChannels _channelName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionQualityEstimatedEventArgs"/> class.
        /// </summary>
        /// <param name="channelName">Name of the origin channel</param>
        /// <param name="connected">Channel state</param>
        /// <param name="remoteHostName">DNS name of remote host</param>
        /// <param name="roundtrip">Connection roundtrip time</param>
        public ConnectionQualityEstimatedEventArgs(UnicasterChannels channelName, bool connected, string remoteHostName, TimeSpan roundtrip)
        {
            _connected = connected;
            _channelName = channelName;
            _remoteHostName = remoteHostName;

            // A disconnected channel reports the largest possible round-trip, so it ranks below
            // every connected channel.
            _roundtrip = connected ? roundtrip : TimeSpan.MaxValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionQualityEstimatedEventArgs"/> class.
        /// </summary>
        /// <param name="message">Connection info message</param>
        internal ConnectionQualityEstimatedEventArgs(UnicasterChannels channelName, ConnInfoMessagePayload message)
        {
            _channelName = channelName;
            _connected = message.IsConnected;
            // The round-trip is taken only when connected. Otherwise it is TimeSpan.MaxValue, as
            // in the public constructor.
            _roundtrip = _connected ? TimeSpan.FromMilliseconds(message.RTTimeMsec) : TimeSpan.MaxValue;

            _remoteHostName = message.RemoteHost;

            // The IP address stands in for the host name when the name is null or empty.
            if (!string.IsNullOrEmpty(_remoteHostName)) return;

            _remoteHostName = message.RemoteIP.ToString();
        }

        /// <summary>
        /// Returns actual connection status
        /// </summary>
        public bool Connected
        {
            get { return _connected; }
        }

        /// <summary>
        /// Returns actual connection roundtrip duration
        /// </summary>
        public TimeSpan Roundtrip
        {
            get { return _roundtrip; }
        }

        /// <summary>
        /// Name of the origin channel
        /// </summary>
        public UnicasterChannels ChannelName
        {
            get { return _channelName; }
        }

        /// <summary>
        /// Resolved DNS name.
        /// </summary>
        public string RemoteHostName
        {
            get { return _remoteHostName; }
        }
    }
}
