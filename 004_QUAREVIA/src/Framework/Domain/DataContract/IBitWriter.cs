/*
 * Writes values into a byte buffer bit by bit, and exposes the bytes, the count written and
 * whether anything was written.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using System;

    public interface IBitWriter
    {
        void Align();
        int BytesWritten { get; }
        byte[] Bytes { get; }
        bool IsEmpty { get; }
        void SkipBits(int numberOfBits);
        void Reset();
        void WriteBinaryDouble(double val);
        void WriteBool(bool val);
        void WriteByte(byte val);
        void WriteByteArray(byte[] sourceByteArray, int sourceByteOffset, int bytesToCopy);
        void WriteByteArray(byte[] byteArray);
        void WriteByteArrayCompressed(byte[] byteArray);
        void WriteCountedByteArray(byte[] byteArray);
        void WriteQUAREVIADate(DateTime date);
        void WriteQUAREVIADateTime(DateTime dateTime);
        void WriteDouble(double val);
        void WriteString(string s);
        /// <summary>
        /// bitsToWrite sets the field width: WriteUInt(5, 3) stores 5 as binary 101 in three bits.
        /// A value of 8 needs at least four bits, and the reader must use the same width.
        /// </summary>
        void WriteUInt(uint val, int bitsToWrite);
        void WriteULong(ulong val, int bitsToWrite);
        void WriteVarByteULong(ulong val);
        void WriteVarByteLong(long val);
        byte[] WorkingArray { get; }
    }
}
