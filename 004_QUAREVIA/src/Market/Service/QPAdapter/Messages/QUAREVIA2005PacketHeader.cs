/*
 * Decodes a binary packet. The reader walks a byte buffer using a byte offset and a bit offset,
 * and reads big-endian bit fields plus big- or little-endian byte fields. The header holds line
 * color, line type, sequence number and a time of day, and turns the time of day into a UTC
 * timestamp. The header takes its date from the last value passed to AddSecondsToQPTime, so that
 * call must come before GenerateUtcRTTimestamp; otherwise the date is the line date at the moment
 * the header was constructed. DomMessage is a plain record of type, subtype, length, id and
 * continuation fields, and ClearData resets it.
 */
namespace QUAREVIA.Market.Service.QPAdapter.Messages
{
    using System;

    using QUAREVIA.Market.Service.QPAdapterContract.Messages;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Framework.Core.Utility;

    internal class QUAREVIA2005PacketHeader : IPacketHeader
    {       
        private LineColor _lineColor = LineColor.None;
        private LineType _lineType;
        /// <summary>
        /// These are the values before any parsing: the sequence number is -1, LineColor is None
        /// and the timestamp is EARLIEST_TIME.
        /// </summary>
        private int _sequenceNumber = -1;
        private int _secondsSinceMidnight;
        private int _milliseconds;
        private DateTime _timestamp = QUAREVIAEpoch.EARLIEST_TIME;        

        public readonly static DateTime QPBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
        /// <summary>
        /// Supplies the date for GenerateUtcRTTimestamp. Until AddSecondsToQPTime runs, it holds
        /// the line-time conversion of the UTC clock taken when the header was created.
        /// </summary>
        private DateTime _qpTime = TimeConverter.ConvertUtcToLineTime(DateTime.UtcNow);

        public DateTime Timestamp
        {
            get { return _timestamp; }
            internal set { _timestamp = value; }
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(QUAREVIA2005PacketHeader))
                .Append("LineColor", _lineColor)
                .Append("LineType", _lineType)
                .Append("SequenceNumber", _sequenceNumber)
                .Append("Timestamp", _timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .ToString();
        }

        /// <summary>
        /// Builds the packet's UTC time. SecondsSinceMidnight is scaled by 1000 and Milliseconds by
        /// 1000/256, so 3600 and 128 give 3,600,000 + 500 = 3,600,500. That sum is multiplied by
        /// TICKS_PER_TIMEATOM, added to the date of _qpTime, and converted from line time back to
        /// UTC. The inner sum uses integer arithmetic, so fractions are dropped before the double
        /// multiply.
        /// </summary>
        internal DateTime GenerateUtcRTTimestamp()
        {
            //Ticks for the seconds
            double ticksLineTime = (SecondsSinceMidnight * 1000 + Milliseconds*1000/256) * QUAREVIAEpoch.TICKS_PER_TIMEATOM;

            // Keeps only the calendar date of _qpTime, marked Unspecified, as the base that the
            // time of day is added to.
            DateTime lineBase = DateTime.SpecifyKind(_qpTime.Date, DateTimeKind.Unspecified);
            DateTime lineTimeTime = lineBase.AddTicks((long)ticksLineTime);
            return TimeConverter.ConvertLineTimeToUtc(lineTimeTime);
        }
        
        /// <summary>
        /// Replaces _qpTime with QPBaseTime plus the given seconds. Each call overwrites the
        /// previous value rather than adding to it, so 86400 always gives QPBaseTime plus one day.
        /// </summary>
        internal void AddSecondsToQPTime(uint seconds)
        {
            _qpTime = QPBaseTime.AddSeconds(seconds);
            Log.Verbose("QPAdapter: Received Time Message {0}", _qpTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }        

        internal LineColor LineColor
        {
            get { return _lineColor; }
            set { _lineColor = value; }
        }
        internal LineType LineType
        {
            get { return _lineType; }
            set { _lineType = value; }
        }
        internal int SecondsSinceMidnight
        {
            get { return _secondsSinceMidnight; }
            set { _secondsSinceMidnight = value; }
        }
        internal int SequenceNumber
        {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }
        internal int Milliseconds
        {
            get { return _milliseconds; }
            set { _milliseconds = value; }
        }
    }

    /// <summary>
    /// _byteOffset indexes the current byte, and _bitOffset (0-7) counts the bits already consumed
    /// in that byte from the most significant end. The bit-field reads honor _bitOffset, while the
    /// byte readers ignore it and read from _byteOffset.
    /// </summary>
    internal class QUAREVIA2005MessageReader : IMessageReader
    {
        // Reads an integer bit field into an int.  The field can contain up to 32 bits.
        private const int BITS_PER_BYTE = 8;
        private const int NUM_INT_BITS = 32;
        private const int NUM_LONG_BITS = 64;

        private byte[] _message;
        private int _byteOffset;
        private int _bitOffset;

        /// <summary>
        /// Starts reading a new buffer at its first byte and first bit.
        /// </summary>
        internal void SetMessage(byte[] bytes)
        {
            _message = bytes;
            _byteOffset = 0;
            _bitOffset = 0;
        }

        /// <summary>
        /// Jumps to a byte position and drops any partial-bit position.
        /// </summary>
        internal void SetMessageOffset(int offset)
        {
            _byteOffset = offset;
            _bitOffset = 0;
        }

        /// <summary>
        /// Reads numBits most significant first, in up to three steps: the rest of the current
        /// partial byte, then whole bytes via ReadBytes, then the leading bits of the next byte.
        /// For example, from bit 0, reading 12 bits over 0xAB 0xCD gives 0xAB, then 0xC, for a
        /// result of 0xABC, and leaves _bitOffset at 4 on the second byte.
        /// </summary>
        public int ReadBitField(int numBits) 
        {
            int val = 0;

            if (_bitOffset != 0) 
            { 
                // First, read any partial bits in the current byte
                int bitsRemaining = BITS_PER_BYTE - _bitOffset;

                // Handles a field that ends inside this byte: shift out the consumed bits, mask
                // the top numBits, and shift them down. From offset 3, reading 2 bits returns bits
                // 3-4 counted from the top and leaves the offset at 5. A field that ends exactly
                // on the byte boundary falls through to the next step instead, which advances the
                // byte.
                if (bitsRemaining > numBits) 
                {
                    val = _message[_byteOffset] << _bitOffset;
                    val &= ((1 << numBits) - 1) << (BITS_PER_BYTE - numBits);
                    val >>= BITS_PER_BYTE - numBits;
                    _bitOffset += numBits;
                    return val;
                }

                // The low bitsRemaining bits are the unread ones; take them and move to the next
                // byte.
                val = _message[_byteOffset++] & ((1 << bitsRemaining) - 1);
                numBits -= bitsRemaining;

                _bitOffset = 0;
            }

            if (numBits >= BITS_PER_BYTE)
            {
                // Read all full bytes in the bit field
                int numBytes = numBits / BITS_PER_BYTE;

                // Shifts the bits already read up to make room for the whole bytes.
                val <<= numBytes * BITS_PER_BYTE;
                val |= this.ReadBytes(numBytes);

                numBits %= BITS_PER_BYTE;
            }

            // Leftover bits come from the top of the next byte without advancing _byteOffset, so
            // the next read resumes mid-byte.
            if (numBits != 0) 
            {
                // Read any partial bits in the last byte
                byte mask = (byte)(((1 << numBits) - 1) << (BITS_PER_BYTE - numBits));
                val <<= numBits;
                val |= (_message[_byteOffset] & mask) >> (BITS_PER_BYTE - numBits);

                _bitOffset += numBits;
            }

            return val;
        }

        /// <summary>
        /// Extends ReadBitField past 32 bits by reading the first 32 bits as the high part and the
        /// remainder as the low part. A 40-bit field is the first 32 bits shifted left by 8, joined
        /// with the last 8 bits. The cast through uint stops a set top bit from sign-extending.
        /// </summary>
        public ulong ReadULongBitField(int numBits) 
        {
            if (numBits <= NUM_INT_BITS)
            {
                return (uint)this.ReadBitField(numBits);
            }
            ulong uHigh = (ulong)(uint)this.ReadBitField(NUM_INT_BITS) << (numBits - NUM_INT_BITS);
            ulong uLow = (uint)this.ReadBitField(numBits - NUM_INT_BITS);
            return uHigh | uLow;
        }

        /// <summary>
        /// Reads bytes little-endian: the bytes 0x12 0x34 give 0x3412, whereas ReadBytes gives
        /// 0x1234.
        /// </summary>
        public int ReadReverseBytes(int nBytes) 
        {
            int val = 0;
            for (int i = 0; i < nBytes; i++) 
            {
                val |= _message[_byteOffset] << (i * BITS_PER_BYTE);
                _byteOffset++;
            }
            return val;
        }

        /// <summary>
        /// Reads bytes big-endian: the first byte lands in the highest position.
        /// </summary>
        public int ReadBytes(int nBytes) 
        {
            int val = 0;
            for (int i = 1; i <= nBytes; i++) 
            {
                val |= _message[_byteOffset] << (nBytes - i) * BITS_PER_BYTE;
                _byteOffset++;
            }
            return val;
        }

        /// <summary>
        /// Reads a one-byte length prefix (0-255) followed by that many bytes. A zero length still
        /// consumes the prefix but returns null, not an empty array.
        /// </summary>
        public byte[] ReadByteArray()
        {
            byte[] bytes = null;
            int length = _message[_byteOffset++];
            if (length > 0)
            {
                bytes = new byte[length];

                System.Array.Copy(_message, _byteOffset, bytes, 0, length);
                _byteOffset += length;
            }
            return bytes;
        }

        public int ReadByteField() 
        {
            return _message[_byteOffset++];
        }

        /// <summary>
        /// C# evaluates operands left to right, so the first byte read is the low byte: 0x34 0x12
        /// gives 0x1234. The three- and four-byte readers below follow the same order.
        /// </summary>
        public int ReadWordField() 
        {
            return _message[_byteOffset++] | _message[_byteOffset++] << 8;
        }

        public int ReadTripField() 
        {
            return _message[_byteOffset++] 
                | _message[_byteOffset++] << 8 
                | _message[_byteOffset++] << 16;
        }

        /// <summary>
        /// Reads four bytes little-endian. The UInt32 casts keep the arithmetic unsigned, so a high
        /// top byte yields a large positive value.
        /// </summary>
        public uint ReadDWordField() 
        {
            return _message[_byteOffset++] 
                | (UInt32)_message[_byteOffset++] << 8 
                | (UInt32)_message[_byteOffset++] << 16 
                | (UInt32)_message[_byteOffset++] << 24;
        }

        /// <summary>
        /// Advances both offsets and carries any overflow of the bit offset into the byte offset:
        /// from bit 6, skipping 5 bits ends at bit 3 of the next byte.
        /// </summary>
        public void SkipBits(int numBits)
        {
            _byteOffset += (numBits / BITS_PER_BYTE);
            _bitOffset += (numBits % BITS_PER_BYTE);
            if (_bitOffset >= BITS_PER_BYTE)
            {
                _bitOffset -= BITS_PER_BYTE;
                _byteOffset++;
            }
        }

        /// <summary>
        /// Moves by whole bytes only, and keeps any partial-bit position.
        /// </summary>
        public void SkipBytes(int nBytes)
        {
            _byteOffset += nBytes;
        }

        public byte[] InitialPacket
        {
            get { return _message; }
        }

        /// <summary>
        /// Returns the current byte position, which moves with every read; it is not where reading
        /// began.
        /// </summary>
        public int InitialPacketOffset
        {
            get { return _byteOffset; }
        }
    }
    
    /// <summary>
    /// The constructor calls ClearData, so a new instance holds the same values as a cleared one.
    /// </summary>
    internal sealed class DomMessage
    {
        // Message Types
        internal enum DomMessageTypes
        {
            DOM_MSG_TYPE = 0x60,
            DOM_IMPLIED_MSG_TYPE = 0x62,
        }

        internal enum DomMessageSubTypes
        {
            CLEAR = 0,
            BITMAP,
            VARIABLE,
            SINGLE,
            DOUBLE,
        }

        public DomMessageTypes Type;
        public DomMessageSubTypes SubType;

        public int Length;
        public int InvariantId;

        public bool Continuation;
        public bool FullReplacement;

        public int CurrentIndex;
        public int TotalMessages;

        public DomMessage()
        {
            ClearData();
        }

        /// <summary>
        /// Returns the smallest byte count, from 1 to 4, that holds val as an unsigned value: 200
        /// needs 1, 300 needs 2 and 70000 needs 3. Any negative value has its top bits set, so it
        /// needs 4.
        /// </summary>
        public static int NumBytesNeeded(int val)
        {
            if (val == (val & 0x000000ff))
            {
                return 1;
            }
            else if (val == (val & 0x0000ffff))
            {
                return 2;
            }
            else if (val == (val & 0x00ffffff))
            {
                return 3;
            }
            else
            {
                return 4;
            }
        }

        public void ClearData()
        {
            this.Type = DomMessageTypes.DOM_MSG_TYPE;
            this.Length = 0;
            this.InvariantId = 0;

            this.Continuation = false;
            this.FullReplacement = false;

            this.SubType = DomMessageSubTypes.CLEAR;

            // The index and the total both start at 1, not 0.
            this.CurrentIndex = 1;
            this.TotalMessages = 1;
        }
    }
}
