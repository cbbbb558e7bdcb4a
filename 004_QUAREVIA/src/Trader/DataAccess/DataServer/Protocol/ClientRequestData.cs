/*
 * A fixed-layout request header for the data server: a ClientRequestDataWithoutLength block
 * followed by a ushort Length, written to a stream by copying the struct's raw bytes.
 */
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ClientRequestData : IDataServerRequestData, IStructureSerializer
    {
        private ClientRequestDataWithoutLength _dataWithoutLength;
        /// <summary>
        /// Length sits after the inner block in memory, so it forms the last two bytes that
        /// Serialize writes.
        /// </summary>
        internal ushort Length;

        public ClientRequestData(uint serialNum, ClientDataRequestType requestType, byte subType, bool returnDirect, ushort length = 0)
            : this(new ClientRequestDataWithoutLength(serialNum, requestType, subType, returnDirect), length)
        {
        }

        internal ClientRequestData(ClientRequestDataWithoutLength dataWithoutLength, ushort length)
        {
            _dataWithoutLength = dataWithoutLength;
            Length = length;
        }

        /// <summary>
        /// Reads and writes go through the inner struct field, so the setter changes this
        /// instance's own copy of the token.
        /// </summary>
        public uint Token 
        { 
            get { return _dataWithoutLength.Token; } 
            set { _dataWithoutLength.Token = value; }
        }

        #region IStructureSerializer Members/s
        /// <summary>
        /// Because Pack = 1 leaves no gap, this sum equals the struct's full size, and Serialize
        /// copies exactly this many bytes.
        /// </summary>
        public unsafe int StructureSize
        {
            get { return sizeof (ClientRequestDataWithoutLength) + sizeof (ushort); }
        }
        #endregion

        public unsafe void Serialize(System.IO.MemoryStream destination)
        {
            // The fields are laid out sequentially without padding, so the bytes of the struct are
            // the wire header.
            var copy = this;
            MemoryBinaryWriter.MemoryCopy((byte*)&copy, destination, StructureSize);
        }
    }
}
