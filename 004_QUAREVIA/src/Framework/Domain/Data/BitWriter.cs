using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Core.Utility.DotZLib;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>Represents data compression routines of <see cref="DomainObject"/>'s properties
    /// into a byte stream without loss of precision.</summary>
    [Serializable]
    public class BitWriter : IBitWriter
    {
        /// <summary>Number of bits used to write the scale of a decimal value.</summary>
        public const int DECIMAL_SCALE_BITS = 5;

        /// <summary>Number of bits used to write the size of compressed data.</summary>
        public const int COMPRESSED_SIZE_BITS = 32;

        #region Construction and destruction
        /// <summary>
        /// Creates instance of <see cref="BitWriter"/> with the
        /// <param name="initialAllocation"/> to define the initial size of
        /// underlying byte array.</summary>
        public BitWriter(int initialAllocation)
        {
            // A zero allocation is allowed; ensureAdditionalBits bumps a zero-length buffer to one
            // byte before doubling.
            if (initialAllocation < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "initialAllocation", 
                    initialAllocation, 
                    "Argument cannot be negative");
            }

            _dataBytes = new Byte[initialAllocation];
        }

        /// <summary>Creates instance of <see cref="BitWriter"/>.</summary>
        public BitWriter()
            : this(8)
        {
        }
        #endregion

        #region IBitWriter methods implementation

        /// <summary>
        /// Resets the <see cref="BitWriter"/> to default state.
        /// </summary>
        void IBitWriter.Reset()
        {
            // Only the write position is rewound; old bytes stay in the buffer and are masked or
            // overwritten by later writes, so WorkingArray may still show stale data past
            // BytesWritten.
            _bitOffset = 0;
            _dataBytesOffset = 0;
        }

        /// <summary>Gets the equality in bytes of written bits</summary>
        int IBitWriter.BytesWritten
        {
            get { return BytesWritten; }
        }

        /// <summary>Gets the direct access to working byte array</summary>
        Byte[] IBitWriter.WorkingArray
        {
            get { return _dataBytes; }
        }

        /// <summary>Gets the wrapped bytes array</summary>
        byte[] IBitWriter.Bytes
        {
            get
            {
                // A partly filled last byte counts as a whole byte, so the copy includes it with
                // its unused high bits.
                int bytesWritten = BytesWritten;
                byte[] result = new byte[bytesWritten];
                Buffer.BlockCopy(_dataBytes, 0, result, 0, bytesWritten);
                return result;
            }
        }

        /// <summary>Shows if any data were written to stream</summary>
        bool IBitWriter.IsEmpty
        {
            get { return 0 == BytesWritten; }
        }

        /// <summary>Align the written byte by 8 bit length sequence</summary>
        void IBitWriter.Align()
        {
            align();
        }

        /// <summary>
        /// Adjust the bit offset for the specified value.
        /// </summary>
        /// <remarks>Actually expanding of <see cref="BitWriter"/>'s data array is made here.</remarks>
        void IBitWriter.SkipBits(int numberOfBits)
        {
            skipBits(numberOfBits);
        }

        /// <summary>
        /// Writes single bit boolean value.
        /// </summary>
        void IBitWriter.WriteBool(bool val)
        {
            writeBool(val);
        }

        /// <summary>
        /// Writes single byte value.
        /// </summary>
        void IBitWriter.WriteByte(byte val)
        {
            writeByte(val);
        }

        /// <summary>
        /// Writes <see cref="UInt32"/> value.
        /// </summary>
        void IBitWriter.WriteUInt(uint val, int bitsToWrite)
        {
            // A width of 32 skips the range check, because shifting a uint by 32 in C# shifts by 0
            // and would reject every non-zero value.
            if (bitsToWrite != COMPRESSED_SIZE_BITS && 0 != val >> bitsToWrite)
            {
                throw new ArgumentOutOfRangeException("val", val, "too large to fit in " + bitsToWrite + " bits.");
            }

            // Growth happens here, since writeUInt itself never resizes the buffer.
            ensureAdditionalBits(bitsToWrite);
            writeUInt(val, bitsToWrite);
        }

        /// <summary>Writes <see cref="UInt64"/> value.</summary>
        void IBitWriter.WriteULong(ulong val, int bitsToWrite)
        {
            writeULong(val, bitsToWrite);
        }

        /// <summary>Writes unsigned integer with 7-bits length + 1-bit per byte to identify system of bytes.</summary>
        void IBitWriter.WriteVarByteULong(ulong val)
        {
            writeVarByteULong(val);
        }


        /// <summary>Writes signed integer as a sign bit followed by its absolute value with 7-bits length + 1-bit per byte.</summary>
        void IBitWriter.WriteVarByteLong(long val)
        {
            // Sign and magnitude are written, not two's complement. For long.MinValue, -val
            // overflows back to itself, and the cast to ulong gives 2^63, which is the right
            // magnitude.
            bool isNegative = val < 0;
            writeBool(isNegative);
            if (isNegative) { val = -val; }
            writeVarByteULong((ulong)val);
        }

        /// <summary>
        /// Writes the array of bytes.
        /// </summary>
        void IBitWriter.WriteByteArray(byte[] sourceByteArray, int sourceByteOffset, int bytesToCopy)
        {
            writeByteArray(sourceByteArray, sourceByteOffset, bytesToCopy);
        }

        /// <summary>
        /// Writes the array of bytes.
        /// </summary>
        void IBitWriter.WriteByteArray(byte[] byteArray)
        {
            writeByteArray(byteArray);
        }

        /// <summary>
        /// Writes the array of bytes.
        /// </summary>
        void IBitWriter.WriteByteArrayCompressed(byte[] byteArray)
        {
            WriteByteArrayCompressed(byteArray, CompressLevel.Default);
        }

        /// <summary>
        /// Writes the array of bytes.
        /// </summary>
        void IBitWriter.WriteCountedByteArray(byte[] byteArray)
        {
            // The length is aligned to a byte boundary, so a reader must align before reading it
            // too.
            align();
            writeVarByteULong((ulong)byteArray.Length);
            (this as IBitWriter).WriteByteArray(byteArray);
        }

        /// <summary>Writes UTF8 string</summary>
        void IBitWriter.WriteString(string s)
        {
            align();

            // The prefix is the UTF-8 byte count, not the character count; "é" writes length 2. A
            // null string throws from GetBytes before anything is written.
            var value = Encoding.UTF8.GetBytes(s);

            writeVarByteULong((ulong)value.Length);
            writeByteArray(value);
        }

        /// <summary>Writes value of <see cref="double"/> type.</summary>
        void IBitWriter.WriteBinaryDouble(double val)
        {
            int double_byte_count = 8;
            Byte[] byteArray = new Byte[double_byte_count];
            // The bytes come out in machine byte order, so the layout depends on the endianness of
            // the writing host.
            Buffer.BlockCopy(new double[] { val }, 0, byteArray, 0, double_byte_count);
            writeByteArray(byteArray);
        }

        /// <summary>Writes <see cref="double"/> value with decciamal presentation compression.</summary>
        void IBitWriter.WriteDouble(double val)
        {
            // The cast throws OverflowException for NaN, infinities and magnitudes beyond decimal
            // range, and it rounds to about 15 significant digits.
            writeDecimal((decimal)val);
        }

        /// <summary>Writes <see cref="DateTime"/> value with the reduced precision on day arrived.</summary>
        void IBitWriter.WriteQUAREVIADate(DateTime date)
        {
            // Any time-of-day part is rejected instead of being dropped silently.
            if (date != date.Date)
            {
                throw new ArgumentException("Date Serialization Error.  The time portion of the supplied date will be truncated.  Date: " + date);
            }
            if (date == QUAREVIAEpoch.INVALID_TIME)
            {
                // Zero is reserved for the invalid date, so ToDays must never yield 0 for a real
                // date or the two cannot be told apart.
                writeVarByteULong(0);
            }
            else
            {
                writeVarByteULong((ulong)TimeUtilities.ToDays(date));
            }
        }

        /// <summary>Writes <see cref="DateTime"/> value.</summary>
        void IBitWriter.WriteQUAREVIADateTime(DateTime dateTime)
        {
            // Assuming that given DateTime represents the same timezone,
            // which has no daylight-saving offset (like GMT or UTC)
            if (dateTime == QUAREVIAEpoch.INVALID_TIME)
            {
                // The three sentinels are all ones, zero, and the top bit alone. Real timestamps
                // must stay below the top bit so they never collide with them.
                writeULong((1UL << QUAREVIAEpoch.QUAREVIA_DATETIME_BITS) - 1, QUAREVIAEpoch.QUAREVIA_DATETIME_BITS);
            }
            else if (dateTime == QUAREVIAEpoch.EARLIEST_TIME)
            {
                writeULong(0, QUAREVIAEpoch.QUAREVIA_DATETIME_BITS);
            }
            else if (dateTime == QUAREVIAEpoch.LATEST_TIME)
            {
                writeULong((1UL << (QUAREVIAEpoch.QUAREVIA_DATETIME_BITS - 1)), QUAREVIAEpoch.QUAREVIA_DATETIME_BITS);
            }
            else
            {
                writeULong((ulong)TimeUtilities.ToQUAREVIATimeAtoms(dateTime), QUAREVIAEpoch.QUAREVIA_DATETIME_BITS);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Writes the array of bytes with specified zlib compression level.
        /// </summary>
        public void WriteByteArrayCompressed(byte[] byteArray, CompressLevel compressionLevel)
        {
            if (byteArray == null)
            {
                throw new ArgumentNullException("byteArray", "Supplied byte array cannot be null.");
            }
            // This reserves room for the uncompressed size; compressed output that comes out
            // larger still grows the buffer through writeByteArray.
            ensureAdditionalBits(byteArray.Length * sizeof(byte) * 8);
            // Layout: the original length, then, if non-zero, an aligned 32-bit compressed size,
            // then the compressed bytes. An empty array writes only the length.
            writeVarByteULong((ulong)byteArray.Length);
            if (byteArray.Length == 0)
            {
                return;
            }
            align();
            // Space for the compressed size is reserved here and filled in afterwards, because
            // that size is only known once zlib has finished.
            skipBits(COMPRESSED_SIZE_BITS);

            uint bytesWritten = 0u;
            using (ZLibCompressor compressor = new ZLibCompressor(compressionLevel))
            {
                compressor.InitProcess(byteArray, 0, byteArray.Length);
                do
                {
                    uint dataSize = compressor.Process();
                    if (0 < dataSize)
                    {
                        writeByteArray(compressor.Data, 0, (int)dataSize);
                        bytesWritten += dataSize;
                    }
                }
                while (false == compressor.Finished);
            }
            // Seek back to the reserved slot, write the size, then jump forward past the data
            // again. With 10 bytes of output that is a move back of 10*8+32 = 112 bits.
            skipBits(-(int)bytesWritten * 8 - COMPRESSED_SIZE_BITS);
            writeUInt(bytesWritten, COMPRESSED_SIZE_BITS);
            skipBits((int)bytesWritten * 8);
        }

        /// <summary>Calculates length of internal presentation of <see cref="UInt64"/> value in bytes.</summary>
        public static int VarByteULongLength(ulong val)
        {
            // http://code.google.com/p/protobuf/source/browse/trunk/csharp/src/ProtocolBuffersLite/ProtocolBuffers/CodedOutputStream.cs
            if (0 == val) { return 1; }
            int length = 0;
            while (0 != val)
            {
                val >>= 7; length += 1;
            }
            return length;
        }
        #endregion

        #region Implementation

        /// <summary>Calculates length of given string value</summary>
        public static int StringLength(string s)
        {
            // The result is the byte-aligned size of what WriteString emits, not counting the
            // padding align() may add.
            int length = Encoding.UTF8.GetByteCount(s);
            return VarByteULongLength((ulong)length) + length;
        }

        /// <summary>
        /// Writes <see cref="Decimal"/> value.
        /// </summary>
        /// <param name="val">The decimal presentation of value.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void writeDecimal(decimal val)
        {
            bool isNegative = true;
            int scale = 0;
            int high = 0;
            int mid = 0;
            int low = 0;
            bool isBig = false;

            // decimal.MinValue-like boundary -1e28 and zero both skip extraction. -1e28 is then
            // written as negative with a zero mantissa, so a reader must treat that pattern as a
            // special value.
            if (0.0m == val) { isNegative = false; }
            else if (-10000000000000000000000000000m != val)
            {
                // Extract decimal presentation
                ExposedDecimal exposed = new ExposedDecimal(val);
                isNegative = exposed.sign;
                scale = exposed.scale;
                high = exposed.high;
                mid = exposed.mid;
                low = exposed.low;
                isBig = 0 != high;
            }

            // Reserves room for the sign, the 5-bit scale and the big flag; the varints grow the
            // buffer through writeByte.
            ensureAdditionalBits(7);

            writeBool(isNegative);

            // Decimal scale ranges from 0 to 28, which fits in 5 bits.
            writeUInt((uint)scale, DECIMAL_SCALE_BITS);

            writeBool(isBig);
            // The low and mid 32-bit words form one 64-bit varint; high is written separately only
            // when it is non-zero.
            writeVarByteULong((uint)low | ((ulong)mid << COMPRESSED_SIZE_BITS));

            if (isBig)
            {
                writeVarByteULong((ulong)high);
            }
        }

        /// <summary>
        /// Writes <see cref="UInt32"/> value.
        /// </summary>
        private void writeUInt(uint val, int bitsToWrite)
        {
            int currentByteRemainingBits = 8 - _bitOffset;
            byte mask;

            // The strict > leaves this path when the value exactly fills the byte, so the offset
            // never reaches 8.
            if (currentByteRemainingBits > bitsToWrite)
            {
                //-------------------------------------------------------------
                // Able to write everything within the current byte
                //
                mask = (byte)((1 << bitsToWrite) - 1);
                mask <<= (byte)_bitOffset;

                // The target bits are cleared before OR-ing, since the buffer may hold stale data
                // after a Reset or a backward skip.
                _dataBytes[_dataBytesOffset] &= (byte)~mask;
                _dataBytes[_dataBytesOffset] |= (byte)(val << _bitOffset);

                _bitOffset += bitsToWrite;

                return;
            }

            // Using bit-fitting
            if (_bitOffset != 0)
            {
                // The bits already written below _bitOffset are kept, and the low bits of val fill
                // the rest of the byte.
                mask = (byte)((1 << _bitOffset) - 1);
                _dataBytes[_dataBytesOffset] &= mask;
                _dataBytes[_dataBytesOffset] |= (byte)(val << _bitOffset);

                ++_dataBytesOffset;
                _bitOffset = 0;

                bitsToWrite -= currentByteRemainingBits;
                val >>= currentByteRemainingBits;
            }

            int numOfBytes = bitsToWrite / 8;
            // Using code from bit fitting in-line here
            while (numOfBytes-- > 0)
            {
                _dataBytes[_dataBytesOffset++] = (byte)val;

                val >>= 8;
            }
            bitsToWrite = bitsToWrite % 8;
            if (0 != bitsToWrite)
            {
                // Only the low bitsToWrite bits are replaced; the higher bits of the final byte
                // are kept.
                mask = (byte)(0xFF << bitsToWrite);
                _dataBytes[_dataBytesOffset] &= mask;
                _dataBytes[_dataBytesOffset] |= (byte)val;

                _bitOffset = bitsToWrite;
            }
        }

        /// <summary>
        /// Ensures that byte array is big enough to fit additional number of bits.
        /// </summary>
        private void ensureAdditionalBits(int numberOfBits)
        {
            // Bits are rounded up to whole bytes from the current offset. With offset 3 bytes plus
            // 5 bits and 12 new bits, (12+5+7)/8 = 3 extra bytes, so 6 bytes are needed.
            int length = _dataBytesOffset + (numberOfBits + _bitOffset + 7) / 8;

            if (length <= _dataBytes.Length)
            {
                return;
            }

            int newSize = _dataBytes.Length;
            if (0 == newSize) { ++newSize; }

            // Using >= always leaves at least one spare byte, which writeByteImpl relies on when
            // it touches _dataBytesOffset + 1.
            while (length >= newSize)
            {
                newSize *= 2;
            }

            byte[] newData = new Byte[newSize];
            Buffer.BlockCopy(_dataBytes, 0, newData, 0, _dataBytes.Length);
            _dataBytes = newData;
        }

        /// <summary>Gets the length in bytes of written data</summary>
        private int BytesWritten
        {
            get
            {
                // NOTE: More readable than bit-fit expression
                int bytesWritten = _dataBytesOffset;
                if (_bitOffset != 0) { ++bytesWritten; }
                return bytesWritten;
            }
        }

        /// <summary>
        /// Adjust the bit offset for the specified value.
        /// </summary>
        private void skipBits(int numberOfBits)
        {
            int bitPositionLinear = _dataBytesOffset * 8 + _bitOffset;
            int targetPosition = bitPositionLinear + numberOfBits;
            // Backward moves are allowed down to bit 0 and are used to patch earlier fields.
            if (targetPosition < 0)
            {
                string message = string.Format("minimum: {0}", -bitPositionLinear);
                throw new ArgumentOutOfRangeException("numberOfBits", numberOfBits, message);
            }

            // NOTE: Backup the current bit offset state for serialization nestness
            int currentDataBytesOffset = _dataBytesOffset;
            int currentBitOffset = _bitOffset;
            try
            {
                // ensuring the target bit position in serialization array
                ensureAdditionalBits(numberOfBits);
                _dataBytesOffset = targetPosition / 8;
                _bitOffset = targetPosition % 8;
            }
            catch (Exception)
            {
                // NOTE: Restore the bit offset state for rethrow
                _dataBytesOffset = currentDataBytesOffset;
                _bitOffset = currentBitOffset;
                throw;
            }
        }

        /// <summary>
        /// Writes single byte value.
        /// </summary>
        private void writeByte(byte val)
        {
            ensureAdditionalBits(8);
            writeByteImpl(val);
        }

        /// <summary>
        /// Writes single byte value directly.
        /// </summary>
        private void writeByteImpl(byte val)
        {
            if (_bitOffset == 0)
            {
                _dataBytes[_dataBytesOffset++] = val;
                return;
            }

            // An unaligned byte is split across two bytes: the low 8-_bitOffset bits go into the
            // current byte and the rest into the next one. The bit offset does not change.
            byte mask = (byte)(0xFF << _bitOffset);
            _dataBytes[_dataBytesOffset] &= (byte)~mask;
            _dataBytes[_dataBytesOffset] |= (byte)(val << _bitOffset);

            _dataBytes[_dataBytesOffset + 1] &= mask;
            _dataBytes[_dataBytesOffset + 1] |= (byte)(val >> (8 - _bitOffset));

            ++_dataBytesOffset;
        }

        /// <summary>
        /// Writes the array of bytes.
        /// </summary>
        private void writeByteArray(byte[] sourceByteArray, int sourceByteOffset, int bytesToCopy)
        {
            // After align() the offset is always 0, so the loop below does not run from this path.
            align();
            //
            // Ensure that bitOffset is 0 for easy array dispatch
            //
            if (sourceByteArray == null)
            {
                throw new ArgumentNullException("sourceByteArray", "Argument cannot be null.");
            }

            ensureAdditionalBits(bytesToCopy * 8);
            if (_bitOffset == 0)
            {
                Buffer.BlockCopy(
                    sourceByteArray,
                    sourceByteOffset,
                    _dataBytes,
                    _dataBytesOffset,
                    bytesToCopy);
                _dataBytesOffset += bytesToCopy;
                return;
            }

            for (int i = 0; i < bytesToCopy; ++i)
            {
                writeByte(sourceByteArray[i + sourceByteOffset]);
            }
        }

        /// <summary>
        /// Writes the array of bytes.
        /// </summary>
        private void writeByteArray(byte[] byteArray)
        {
            align();
            writeByteArray(byteArray, 0, byteArray.Length);
        }

        /// <summary>
        /// Write single bit boolean value.
        /// </summary>
        private void writeBool(bool val)
        {
            // Growth is only needed when a new byte is started; in the middle of a byte, that byte
            // was already reserved.
            if (_bitOffset == 0)
            {
                ensureAdditionalBits(8);
            }

            byte flag = (byte)(1 << _bitOffset);

            if (val)
            {
                _dataBytes[_dataBytesOffset] |= flag;
            }
            else
            {
                _dataBytes[_dataBytesOffset] &= (byte)~flag;
            }

            if (++_bitOffset == 8)
            {
                _bitOffset = 0;
                ++_dataBytesOffset;
            }
        }

        /// <summary>Writes unsigned integer with 7-bits length + 1-bit per byte to identify system of bytes.</summary>
        private void writeVarByteULong(ulong val)
        {
            if (_bitOffset != 0)
            {
                // When unaligned, the first group fills only the rest of the current byte:
                // 7-_bitOffset value bits plus a continuation bit. With _bitOffset 3, that gives 4
                // value bits and 1 flag bit.
                int bitsToCalcAndWriteSignificantByte = 7 - _bitOffset;
                byte leftShifter = (byte)(1 << bitsToCalcAndWriteSignificantByte);
                // Calc significant byte
                // and skip its hi-bit
                byte significantByte = (byte)(val % leftShifter);
                // The continuation bit is set when val has bits above this group, which is what
                // val > significantByte tests.
                if (val > significantByte) { significantByte |= leftShifter; }

                val >>= bitsToCalcAndWriteSignificantByte;

                // Wirte and shift
                writeUInt(significantByte, bitsToCalcAndWriteSignificantByte + 1);
            }
            else if (0 == val) { writeByte(0); }

            while (0 != val)
            {
                byte currentByte = (byte)(val % 128);
                val >>= 7;
                // Little-endian base-128: the lowest 7 bits come first, and the high bit marks
                // that more bytes follow. 300 encodes as 0xAC 0x02.
                if (0 < val) { currentByte |= 0x80; }
                writeByte(currentByte);
            }
        }

        /// <summary>Align the written byte by 8 bit length sequence</summary>
        private void align()
        {
            if (_bitOffset > 0)
            {
                skipBits(8 - _bitOffset);
            }
        }

        /// <summary>
        /// Writes <see cref="UInt64"/> value.
        /// </summary>
        private void writeULong(ulong val, int bitsToWrite)
        {
            // A 64-bit width skips the check, because shifting by 64 would act as shifting by 0.
            if (bitsToWrite != sizeof(ulong) * 8 && 0 != val >> bitsToWrite)
            {
                throw new ArgumentOutOfRangeException("val", val, "too large to fit in " + bitsToWrite + " bits.");
            }

            ensureAdditionalBits(bitsToWrite);

            if (bitsToWrite > BitWriter.COMPRESSED_SIZE_BITS)
            {
                // The value is split into the low 32 bits first and then the high part, following
                // the low-bit-first order of writeUInt.
                writeUInt((uint)val, COMPRESSED_SIZE_BITS);
                writeUInt((uint)(val >> COMPRESSED_SIZE_BITS), bitsToWrite - COMPRESSED_SIZE_BITS);
            }
            else
            {
                writeUInt((uint)val, bitsToWrite);
            }
        }
        #endregion

        #region Fields
        private byte[] _dataBytes;
        private int _dataBytesOffset;
        /// <summary>
        /// The range is 0 to 7; a value of 0 means the next write starts on a byte boundary.
        /// </summary>
        private int _bitOffset;
        #endregion
    }
}
