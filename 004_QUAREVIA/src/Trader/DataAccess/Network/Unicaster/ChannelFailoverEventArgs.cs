/*
 * An immutable pair of an outbound channel and a connection status, both set only by the
 * constructor. A default instance holds a null channel and the status's default value.
 */
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    public struct ChannelFailoverEventArgs
    {
        private readonly IOutboundChannel _channel;
        private readonly ConnectionStatus _connectionStatus;

        public ChannelFailoverEventArgs(IOutboundChannel channel, ConnectionStatus state)
        {
            _channel = channel;
            _connectionStatus = state;
        }

        public IOutboundChannel Channel
        {
            get { return _channel; }
        }

        public ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
        }
    }
}
