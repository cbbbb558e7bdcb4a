/*
 * Copies the library's connection-accepted record out of a byte array into eight four-byte fields
 * laid out in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace QUAREVIA.DotNets.Native
{
    /// <summary>
    /// What the library tells about a connection a listening session accepted.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NETS_ConnectedData
    {
        public uint sessionID;
        public int nSubsID;
        public uint securityID;
        public uint dwExtra;
        public int bIsIPC;
        public uint dwPeerExternalIP;
        public uint dwPeerInternalIP;
        public uint nPeerPortNumber;

        internal static NETS_ConnectedData FromBytes(byte[] data)
        {
            // Pinning keeps the array from moving while PtrToStructure copies from its address.
            // The array must hold at least the 32 bytes the eight fields take. The handle is freed
            // even if the copy throws.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (NETS_ConnectedData)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(NETS_ConnectedData));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
