/*
 * Reads from a bit stream: fixed-width integers, bools, bytes, byte arrays, strings, doubles,
 * dates and variable-byte numbers, with Peek forms next to the Read ones.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using System;

    /// <summary>
    /// Each Read has a twin Write on IBitWriter, such as ReadVarByteULong and WriteVarByteULong.
    /// Data must be read in the order and widths it was written: ReadUInt(3) reads back
    /// WriteUInt(5, 3).
    /// </summary>
    public interface IBitReader
    {
        void Align();
        int AvailableBits { get; }
        byte[] Bytes { get; }
        IBitReader GetCountedReader();
        void MoveReader(int numberOfBits);
        bool PeekBool();
        byte PeekByte();
        bool ReadBool();
        double ReadBinaryDouble();
        byte ReadByte();
        byte[] ReadByteArray(int numberOfBytes);
        byte[] ReadByteArrayToEnd();
        byte[] ReadCountedByteArray();
        byte[] ReadCompressedByteArray();
        DateTime ReadQUAREVIADate();
        DateTime ReadQUAREVIADateTime();
        double ReadDouble();
        string ReadString();
        string ReadStringFromBytes(int numberOfBytes);
        string ReadVariableLengthStringFromBytes(int maxNumberOfBytes);
        uint ReadUInt(int numberOfBits);
        ulong ReadULong(int numberOfBits);
        ulong ReadVarByteULong();
        long ReadVarByteLong();
        void Reset();
    }
}
