using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
    /// <summary>
    /// Reads the fields of a data line message in wire order (QUAREVIA2005MessageReader).
    /// </summary>
    public interface IMessageReader
    {
        int ReadBitField(int numBits);
        ulong ReadULongBitField(int numBits);
        int ReadReverseBytes(int nBytes);
        int ReadBytes(int nBytes);
        byte[] ReadByteArray();
        int ReadByteField();
        int ReadWordField();
        int ReadTripField();
        int ReadQuadField();
        uint ReadDWordField();
        int? ReadMtField(MtFieldType type, bool canBeNegative);
        int ReadVariableLengthField(bool signed);
        void SkipBits(int numBits);
        void SkipBytes(int nBytes);
        bool CanReadField(int fieldSize);
        byte[] InitialPacket { get; }
        int InitialPacketOffset { get; }
    }

    /// <summary>The header of the packet a message came in.</summary>
    public interface IPacketHeader
    {
        DateTime Timestamp { get; }
    }

    /// <summary>Colour of the data line a packet came from; None is the last member.</summary>
    public enum LineColor
    {
        Blue,
        Red,
        Green,
        Yellow,
        Purple,
        None
    }

    /// <summary>Kind of the data line a packet came from.</summary>
    public enum LineType
    {
        Buffalo,
        QUAREVIA2005,
        PacketServer = 14,
        SBInjected = 15
    }

    /// <summary>Type code of a field of a master table (MT) message; fields come in ascending code order.</summary>
    public enum MtFieldType : byte
    {
    }
}
