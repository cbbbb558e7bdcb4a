/*
 * Parses a session-accepted message's data once, at construction, into a native NETS_ConnectedData
 * structure and exposes its fields as properties.
 */
using QUAREVIA.DotNets;
using System;
using System.Net;

namespace QUAREVIA.DotNets.Payload
{
    public class SessionAcceptedMessagePayload
    {
        private QUAREVIA.DotNets.Native.NETS_ConnectedData _nativeData;

        public SessionAcceptedMessagePayload(NetsMessage msg)
        {
            _nativeData = QUAREVIA.DotNets.Native.NETS_ConnectedData.FromBytes(msg.Data);
        }

        public static bool IsValidMessage(NetsMessage msg)
        {
            // The constructor parses msg.Data without checking the type, so this is the only type
            // test here.
            return msg.MsgType == Native.UnsafeNativeMethods.NETS_MSG_SESSION_ACCEPTED;
        }

        public Boolean IsIPC { get { return _nativeData.bIsIPC != 0; } }
        public int RemoteSubsystemID { get { return _nativeData.nSubsID; } }
        public uint RemoteSecurityID { get { return _nativeData.securityID; } }
        public uint Cookie { get { return _nativeData.dwExtra; } }
        public uint SessionID { get { return _nativeData.sessionID; } }
        /// <summary>
        /// The 32-bit value is passed to IPAddress(Int64), which takes the address in network byte
        /// order.
        /// </summary>
        public IPAddress PeerExternalIP { get { return new IPAddress(_nativeData.dwPeerExternalIP);} }
        public IPAddress PeerInternalIP { get { return new IPAddress(_nativeData.dwPeerInternalIP);} }
        public uint PeerPort { get { return _nativeData.nPeerPortNumber; } }
    }
}
