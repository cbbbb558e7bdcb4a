/*
 * Reads values back from a byte window bit by bit, in the order and layout the matching writer
 * produced. The position is a byte index into the shared array plus a bit offset of 0–7 within
 * that byte. Every read goes through ReadUInt or ReadByteArray, which check the remaining bits
 * first and then advance. Arrays, strings and counts call Align first, while flags and numbers may
 * start mid-byte. Peek methods read and then step back, and Reset returns to the window start.
 */
using System;
using System.IO;
using System.Text;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Core.Utility.DotZLib;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Reads what <see cref="BitWriter"/> writes: values are packed low bit first, bytes split
    /// across byte boundaries when unaligned, and arrays, strings and counts start on a byte
    /// boundary. Reading past the end throws ArgumentOutOfRangeException.
    /// </summary>
    [Serializable]
    public class BitReader : IBitReader
    {
        /// <summary>
        /// The caller's array is kept, not copied, so later changes to it are seen by reads; only
        /// the window from _startOffset up to _endOffset is ever read.
        /// </summary>
        private readonly byte[] _dataBytes;
        private readonly int _startOffset;
        private readonly int _endOffset;
        /// <summary>
        /// Absolute index into _dataBytes of the byte being read; it equals _endOffset once
        /// everything is consumed, and then _bitOffset is 0.
        /// </summary>
        private int _dataBytesOffset;
        /// <summary>
        /// Bits of the current byte already consumed, always 0–7; ReadUInt rolls it over to the
        /// next byte on reaching 8.
        /// </summary>
        private int _bitOffset;

        /// <summary>
        /// A null array is passed on with length 0 so that the other constructor's null check
        /// throws ArgumentNullException.
        /// </summary>
        public BitReader(byte[] dataBytes)
            : this(dataBytes, 0, dataBytes == null ? 0 : dataBytes.Length)
        {
        }

        public BitReader(byte[] dataBytes, int offset, int length)
        {
            if (dataBytes == null)
            {
                throw new ArgumentNullException("dataBytes");
            }
            // Example: a 10-byte array accepts offset 4 with length 6 but rejects length 7.
            if (offset < 0 || length < 0 || offset + length > dataBytes.Length)
            {
                throw new ArgumentOutOfRangeException("length", length, "Range is outside of the array.");
            }
            _dataBytes = dataBytes;
            _startOffset = offset;
            _endOffset = offset + length;
            _dataBytesOffset = offset;
        }

        #region IBitReader

        public int AvailableBits
        {
            // Example: a 10-byte window read up to byte 3, bit 2 still has 7 * 8 - 2 = 54 bits.
            get { return (_endOffset - _dataBytesOffset) * 8 - _bitOffset; }
        }

        public byte[] Bytes
        {
            get
            {
                // Always the whole window, whatever the current position.
                byte[] result = new byte[_endOffset - _startOffset];
                Buffer.BlockCopy(_dataBytes, _startOffset, result, 0, result.Length);
                return result;
            }
        }

        public void Align()
        {
            if (_bitOffset != 0)
            {
                // Example: at bit 3 it skips the 5 bits left in the byte.
                MoveReader(8 - _bitOffset);
            }
        }

        public void Reset()
        {
            _dataBytesOffset = _startOffset;
            _bitOffset = 0;
        }

        public void MoveReader(int numberOfBits)
        {
            // The target is counted in bits from the window start; a target equal to the window's
            // full size is allowed and means the end.
            int target = (_dataBytesOffset - _startOffset) * 8 + _bitOffset + numberOfBits;
            if (target < 0 || target > (_endOffset - _startOffset) * 8)
            {
                throw new ArgumentOutOfRangeException("numberOfBits", numberOfBits, "Position is outside of the data.");
            }
            // Example: target 19 gives byte 2 of the window, bit 3.
            _dataBytesOffset = _startOffset + target / 8;
            _bitOffset = target % 8;
        }

        public IBitReader GetCountedReader()
        {
            // The new reader covers only the copied bytes of the counted array, so its positions
            // start at zero and its Reset goes back to that copy's start.
            return new BitReader(ReadCountedByteArray());
        }

        public bool PeekBool()
        {
            bool result = ReadBool();
            // Steps back only after a successful read; when too few bits are left, the read throws
            // and the position is unchanged.
            MoveReader(-1);
            return result;
        }

        public byte PeekByte()
        {
            byte result = ReadByte();
            MoveReader(-8);
            return result;
        }

        public bool ReadBool()
        {
            return ReadUInt(1) != 0;
        }

        public byte ReadByte()
        {
            return (byte)ReadUInt(8);
        }

        public uint ReadUInt(int numberOfBits)
        {
            // Checked up front so a failed read never leaves the reader half advanced.
            ensureAvailable(numberOfBits);
            uint result = 0;
            int resultBits = 0;
            while (resultBits < numberOfBits)
            {
                // Takes as many bits as the current byte still has, up to what is still needed;
                // the low bits of the value come from the earliest bits in the stream.
                int bitsFromByte = Math.Min(8 - _bitOffset, numberOfBits - resultBits);
                uint part = (uint)(_dataBytes[_dataBytesOffset] >> _bitOffset) & (uint)((1 << bitsFromByte) - 1);
                // Example: at bit 5 of bytes 0xE0, 0x05, reading 6 bits takes 7 from the top three
                // bits of the first byte and 5 from the low three bits of the next, giving 7 | 5
                // << 3 = 47.
                result |= part << resultBits;
                resultBits += bitsFromByte;
                _bitOffset += bitsFromByte;
                if (_bitOffset == 8)
                {
                    _bitOffset = 0;
                    ++_dataBytesOffset;
                }
            }
            return result;
        }

        public ulong ReadULong(int numberOfBits)
        {
            if (numberOfBits > BitWriter.COMPRESSED_SIZE_BITS)
            {
                // The low part comes first in the stream and the rest follows, shifted above it.
                ulong low = ReadUInt(BitWriter.COMPRESSED_SIZE_BITS);
                ulong high = ReadUInt(numberOfBits - BitWriter.COMPRESSED_SIZE_BITS);
                return low | (high << BitWriter.COMPRESSED_SIZE_BITS);
            }
            return ReadUInt(numberOfBits);
        }

        public ulong ReadVarByteULong()
        {
            ulong result = 0;
            int shift = 0;
            bool more = true;
            // When unaligned, the first group is narrower so that every later group is a whole
            // byte.
            if (_bitOffset != 0)
            {
                // The first group fills the rest of the current byte: 7-_bitOffset value bits
                // and the continuation bit above them.
                int valueBits = 7 - _bitOffset;
                uint first = ReadUInt(valueBits + 1);
                // Example: after a single sign bit _bitOffset is 1, so 7 bits are read: 6 value
                // bits and the continuation bit; the group 0101010 gives 42 and stops.
                result = first & (uint)((1 << valueBits) - 1);
                more = (first >> valueBits) != 0;
                // At _bitOffset 7, valueBits is 0 and only the continuation bit is read.
                shift = valueBits;
            }
            while (more)
            {
                byte current = ReadByte();
                // Each following byte adds 7 value bits above those already read; its top bit says
                // whether another byte follows.
                result |= (ulong)(current & 0x7F) << shift;
                shift += 7;
                more = (current & 0x80) != 0;
            }
            return result;
        }

        public long ReadVarByteLong()
        {
            // The sign is one bit before the magnitude, so the magnitude starts unaligned and its
            // first group is the shorter one read by ReadVarByteULong.
            bool isNegative = ReadBool();
            ulong magnitude = ReadVarByteULong();
            return isNegative ? -(long)magnitude : (long)magnitude;
        }

        public double ReadDouble()
        {
            bool isNegative = ReadBool();
            // Fields come in this order: sign bit, decimal scale, a flag for whether the high part
            // is present, the low and middle parts as one var-byte number, then the high part when
            // flagged.
            int scale = (int)ReadUInt(BitWriter.DECIMAL_SCALE_BITS);
            bool isBig = ReadBool();
            ulong lowMid = ReadVarByteULong();
            int high = isBig ? (int)ReadVarByteULong() : 0;
            if (isNegative && lowMid == 0 && high == 0)
            {
                // The writer emits this pattern for -1e28 only.
                return (double)-10000000000000000000000000000m;
            }
            // The decimal is built from its integer parts, sign and scale, then converted to
            // double; System.Decimal rejects a scale above 28 with ArgumentOutOfRangeException.
            return (double)new decimal((int)(uint)lowMid, (int)(uint)(lowMid >> BitWriter.COMPRESSED_SIZE_BITS), high, isNegative, (byte)scale);
        }

        public double ReadBinaryDouble()
        {
            // Eight aligned bytes are read in the running machine's byte order, as BitConverter
            // uses.
            return BitConverter.ToDouble(ReadByteArray(sizeof(double)), 0);
        }

        public byte[] ReadByteArray(int numberOfBytes)
        {
            // Aligning first skips any unread bits of a partly read byte.
            Align();
            ensureAvailable(numberOfBytes * 8);
            byte[] result = new byte[numberOfBytes];
            Buffer.BlockCopy(_dataBytes, _dataBytesOffset, result, 0, numberOfBytes);
            // _bitOffset is already 0 after Align, so only the byte index moves.
            _dataBytesOffset += numberOfBytes;
            return result;
        }

        public byte[] ReadByteArrayToEnd()
        {
            Align();
            // Reads every remaining byte and leaves the reader at the end; on an exhausted reader
            // the result is an empty array.
            return ReadByteArray(_endOffset - _dataBytesOffset);
        }

        public byte[] ReadCountedByteArray()
        {
            // Aligned before the count, so the count itself is read byte by byte and the array
            // follows right after it.
            Align();
            return ReadByteArray((int)ReadVarByteULong());
        }

        public byte[] ReadCompressedByteArray()
        {
            // The uncompressed length is read at the current bit position, before any alignment; 0
            // means nothing else follows.
            int length = (int)ReadVarByteULong();
            byte[] result = new byte[length];
            if (length == 0)
            {
                return result;
            }
            // The compressed size follows on a byte boundary in COMPRESSED_SIZE_BITS bits, then
            // the compressed bytes themselves.
            Align();
            byte[] compressed = ReadByteArray((int)ReadUInt(BitWriter.COMPRESSED_SIZE_BITS));
            using (var output = new MemoryStream(length))
            using (var decompressor = new ZLibDecompressor())
            {
                decompressor.InitProcess(compressed, 0, compressed.Length);
                uint size;
                // Process is called until it yields no more bytes; each call's output is in
                // decompressor.Data.
                while ((size = decompressor.Process()) > 0)
                {
                    output.Write(decompressor.Data, 0, (int)size);
                }
                // The stream was presized to the announced length, and the array returned holds
                // whatever the decompressor produced.
                return output.ToArray();
            }
        }

        public DateTime ReadQUAREVIADate()
        {
            ulong days = ReadVarByteULong();
            // A stored 0 stands for an invalid date; other values are day counts converted by
            // TimeUtilities.FromDays.
            return days == 0 ? QUAREVIAEpoch.INVALID_TIME : TimeUtilities.FromDays((long)days);
        }

        public DateTime ReadQUAREVIADateTime()
        {
            ulong value = ReadULong(QUAREVIAEpoch.QUAREVIA_DATETIME_BITS);
            // Three reserved values are checked before the normal conversion: all bits set means
            // invalid, zero means earliest, and only the top bit set means latest.
            if (value == (1UL << QUAREVIAEpoch.QUAREVIA_DATETIME_BITS) - 1)
            {
                return QUAREVIAEpoch.INVALID_TIME;
            }
            if (value == 0)
            {
                return QUAREVIAEpoch.EARLIEST_TIME;
            }
            if (value == 1UL << (QUAREVIAEpoch.QUAREVIA_DATETIME_BITS - 1))
            {
                return QUAREVIAEpoch.LATEST_TIME;
            }
            return TimeUtilities.FromQUAREVIATimeAtoms((long)value);
        }

        public string ReadString()
        {
            // A counted array decoded as UTF-8; a count of 0 yields an empty string.
            return Encoding.UTF8.GetString(ReadCountedByteArray());
        }

        /// <summary>
        /// A fixed-size text field; the text ends at the first zero byte.
        /// </summary>
        public string ReadStringFromBytes(int numberOfBytes)
        {
            byte[] bytes = ReadByteArray(numberOfBytes);
            // All numberOfBytes bytes are consumed even when the zero comes early; without a zero
            // the whole field is text.
            int length = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }

        /// <summary>
        /// A zero-terminated text of at most <paramref name="maxNumberOfBytes"/> bytes; the
        /// terminator, when present, is consumed.
        /// </summary>
        public string ReadVariableLengthStringFromBytes(int maxNumberOfBytes)
        {
            Align();
            var builder = new StringBuilder();
            for (int i = 0; i < maxNumberOfBytes; i++)
            {
                byte current = ReadByte();
                if (current == 0)
                {
                    break;
                }
                // Each byte becomes the char with the same code, 0 to 255. Example: with a maximum
                // of 4 and bytes 'A', 'B', 0, 'C', the result is "AB" and three bytes are
                // consumed.
                builder.Append((char)current);
            }
            return builder.ToString();
        }

        #endregion

        private void ensureAvailable(int numberOfBits)
        {
            if (numberOfBits > AvailableBits)
            {
                // The message reports how many bits are left in the window.
                throw new ArgumentOutOfRangeException("numberOfBits", numberOfBits, "Only " + AvailableBits + " bits are left.");
            }
        }
    }
}
