/*
 * Decodes a connection-information message by reading fixed byte offsets, with the integers in
 * BitConverter's machine byte order.
 */
using System;
using System.Net;
using System.Text;

namespace QUAREVIA.DotNets.Payload
{
    /// <summary>The library's information about a session's connection.</summary>
    public class ConnInfoMessagePayload
    {
        private readonly bool _isConnected;
        private readonly int _rtTimeMsec;
        private readonly IPAddress _remoteIP;
        private readonly string _remoteHost;

        public ConnInfoMessagePayload(NetsMessage msg)
        {
            // Byte 0 is the connected flag, bytes 1 to 4 the round-trip time, and bytes 5 to 8 the
            // IPv4 address in order. Bytes 9 to 12 give the host name's length, and that many
            // UTF-8 bytes follow from byte 13. A 4-byte host name therefore needs a message of at
            // least 17 bytes.
            byte[] data = msg.Data;
            _isConnected = data[0] != 0;
            _rtTimeMsec = BitConverter.ToInt32(data, 1);
            _remoteIP = new IPAddress(new[] { data[5], data[6], data[7], data[8] });
            _remoteHost = Encoding.UTF8.GetString(data, 13, BitConverter.ToInt32(data, 9));
        }

        public static bool IsValidMessage(NetsMessage msg)
        {
            return msg.MsgType == Native.UnsafeNativeMethods.NETS_MSG_CONN_INFO;
        }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        /// <summary>Round trip time in milliseconds.</summary>
        public int RTTimeMsec
        {
            get { return _rtTimeMsec; }
        }

        public IPAddress RemoteIP
        {
            get { return _remoteIP; }
        }

        public string RemoteHost
        {
            get { return _remoteHost; }
        }
    }
}
