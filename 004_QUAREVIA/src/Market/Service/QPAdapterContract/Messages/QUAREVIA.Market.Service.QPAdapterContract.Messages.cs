/*
 * Reading side of message parsing: IMessageReader pulls sized fields, byte runs and bit fields
 * from a packet and exposes the packet buffer and its start offset. IPacketHeader gives a
 * timestamp.
 */
namespace QUAREVIA.Market.Service.QPAdapterContract.Messages
{
    using System;

    public interface IMessageReader
    {
        int ReadByteField();
        int ReadWordField();
        int ReadTripField();
        uint ReadDWordField();
        byte[] ReadByteArray();
        int ReadBytes(int nBytes);
        int ReadReverseBytes(int nBytes);
        /// <summary>
        /// This returns an int, which holds at most 32 bits; ReadULongBitField returns a ulong that
        /// holds up to 64.
        /// </summary>
        int ReadBitField(int numBits);
        ulong ReadULongBitField(int numBits);
        void SkipBits(int numBits);
        void SkipBytes(int nBytes);

        byte[] InitialPacket { get; }
        int InitialPacketOffset { get; }
    }

    public interface IPacketHeader
    {
        DateTime Timestamp { get; }
    }

    public enum LineColor
    {
        Blue,
        Red,
        Green,
        Yellow,
        Purple,
        /// <summary>
        /// None is last (5), so a default LineColor is Blue.
        /// </summary>
        None
    }

    public enum LineType
    {
        Buffalo,
        QUAREVIA2005,
        PacketServer = 14,
        SBInjected = 15
    }
}
