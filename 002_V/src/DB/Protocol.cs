using System;
using System.Buffers.Binary;

namespace V.DB
{
    /// <summary>
    /// Binary frame headers of the hub's WebSocket. Server header: message type (1 byte), path id,
    /// subscription id, payload length (little-endian int each). Client header: message type,
    /// payload length. The payload follows the header.
    /// </summary>
    public static class Protocol
    {
        public const int ServerHeaderSize = 13;
        public const int ClientHeaderSize = 5;

        public static class ServerFields
        {
            public const int MessageType = 0;
            public const int PathId = 1;
            public const int SubscriptionId = 5;
            public const int PayloadLength = 9;
        }

        public static class ClientFields
        {
            public const int MessageType = 0;
            public const int PayloadLength = 1;
        }

        public static byte ReadByte(byte[] buffer, int offset) => buffer[offset];

        public static int ReadInt(byte[] buffer, int offset) => BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(offset));

        public static void WriteByte(byte[] buffer, int offset, byte value) => buffer[offset] = value;

        public static void WriteInt(byte[] buffer, int offset, int value) => BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(offset), value);
    }
}
