/*
 * Reads fields out of a byte buffer that holds one or more messages, keeping a byte cursor and a
 * bit cursor that every read advances. SetMessage binds the buffer and rewinds both cursors, and
 * SetMessageOffset jumps to a byte boundary. AssignEndOfCurrentMessageOffset fixes the limit that
 * ReadMtField and CanReadField check. Bit fields are taken most significant bit first, ReadBytes
 * is big-endian, and ReadReverseBytes and the WORD, TRIP, QUAD and DWORD readers are
 * little-endian. MT fields are variable-length groups of seven bits, lowest group first.
 */
using System;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages {
	/// <summary>
	/// Provides reading primitive data types from the specified message and moving position.
	/// </summary>
    internal class QUAREVIA2005MessageReader : IMessageReader {
        private const int BITS_PER_BYTE = 8;
        private const int NUM_INT_BITS = 32;
        private const int NUM_LONG_BITS = 64;
        /// <summary>
        /// In an MT field value each byte carries seven value bits, picked out by VALUE_BITS_MASK.
        /// Only the final byte of the value has this top bit set.
        /// </summary>
        private const int MT_FIELD_END_MASK = 0x80;
        private const int VALUE_BITS_MASK = 0x7F;
		// mask for shifting MT field value
        private const int VALUE_BITS_SHIFT_MASK = 0x07;
		// mask for negative price sign
		private const int NEGATIVE_PRICE_MASK = 0x40;

		// source message on which this reader operates
        private byte[] _message;
		// offset to the current reading position
        private int _byteOffset;
		// bit offset for bit fields reading
        private int _bitOffset;

		// max value of byte offset for the current message (used only for MT Fields reading)
		private int _endOfCurrentMessageOffset;

		// general purpose functions

		/// <summary>
		/// Initializes the message for reading.
		/// </summary>
		/// <param name="bytes">Buffer, which contains a message to read.</param>
        internal void SetMessage(byte[] bytes) {
            // The end offset is not reset here. It keeps the value from the previous message until
            // AssignEndOfCurrentMessageOffset is called.
            _message = bytes;
            _byteOffset = 0;
            _bitOffset = 0;
        }

		/// <summary>
		/// Sets the message offset to read.
		/// </summary>
		/// <param name="offset">New offset inside message buffer.</param>
		/// <remarks>
		/// The method assumes that newly-set offset is the offset to the border of the bite, i.e. 
		/// there's no bit offset remaining for the new value.
		/// </remarks>
        internal void SetMessageOffset(int offset) {
            _byteOffset = offset;
            _bitOffset = 0;
        }

		/// <summary>
		/// After header analysis, reader can assign the end of current message offset that will be used
		/// in variable-length fields reading 
		/// </summary>
		/// <param name="messageLength">Length of current message, zero if message length is undefined.</param>
		internal void AssignEndOfCurrentMessageOffset(int messageLength) {
			// The limit is counted from the current cursor, so this must be called right after the
			// header is consumed. For example, at offset 6 with length 20 the limit becomes 26. A
			// length of zero makes the limit equal the cursor, so ReadMtField then finds nothing.
			_endOfCurrentMessageOffset = _byteOffset + messageLength;
		}

		// Bit and bytes fields reading

		/// <summary>
		/// Reads one bit field from a message, based on a numBits value.
		/// </summary>
		/// <param name="numBits">Number of bits in the bit field.</param>
		/// <returns>Bit field value.</returns>
		public int ReadBitField(int numBits) {
			// resulting value
			int value = 0;    
			
            // _bitOffset == 0 means that offset in the next byte is aligned with full bits of a byte
			// in other words _bitOffset > 0 means that some bits remained unread and have to be included
			// in the return value  
			if (_bitOffset != 0) {
				// the number of bits remained unread in a current byte
				int remainingBytes = BITS_PER_BYTE - _bitOffset;
                // whole field can be read from the current byte
				if (remainingBytes > numBits) {
					// number of bits left is big enough and we can read whole field from a single byte
					value = _message[_byteOffset] << _bitOffset;
                    // clean leftmost bits
                    value &= ( ( (1 << numBits) - 1) << (BITS_PER_BYTE - numBits) );
                    // shift to the rightmost position according to number of bits
                    value >>= ( BITS_PER_BYTE - numBits );
                    // set new offset within current byte
					_bitOffset += numBits;
					// Example with _bitOffset 3 and numBits 3 on byte 10110110: shifting left by 3
					// drops the consumed bits, the mask 11100000 keeps the next three, and
					// shifting right by 5 yields 101, that is 5. Afterwards _bitOffset is 6 and
					// the byte cursor has not moved.
					return value;
				}

				// read remaining bits for unaligned bit field
                value = _message[ _byteOffset++ ] & ( (1 << remainingBytes) - 1 );
                
				// Reached when the field ends exactly at the byte end or crosses it: the low
				// remainingBytes bits of the current byte are taken, and the cursor moves to the
				// next byte. For example, _bitOffset 5 with numBits 6 takes 3 bits here and leaves
				// 3 for the next byte. If the field ended exactly at the byte end, numBits drops
				// to zero and the value is returned as it is.
				numBits -= remainingBytes;
				_bitOffset = 0;
			}

			// we need to shift value that are already read to make a room for additional bytes
			// if _bitOffset != 0 than this shift will reduce number of bits for the first read.
			if (numBits >= BITS_PER_BYTE) {
				// number of bytes to be read
				int numBytes = numBits / BITS_PER_BYTE;
				// Whole bytes are appended below the bits already gathered. ReadBytes is
				// big-endian, so the first byte lands highest, which keeps the
				// most-significant-first order of the bit stream.
				value <<= numBytes * BITS_PER_BYTE;
                value |= ReadBytes( numBytes );
				numBits %= BITS_PER_BYTE;
			}

			// The rest of the field comes from the top numBits bits of the next byte, and
			// _bitOffset then points past them. Continuing the 5-and-6 example: value holds 3
			// bits, is shifted left by 3, and the top 3 bits of the next byte fill the gap,
			// leaving _bitOffset at 3.
			if (numBits != 0) {
				 // only number of numBits should left on the rightmost place, rest of the bits should be shifted
                // out from the sub-byte left bits of the bit field	
				byte mask = (byte)( ( (1 << numBits) - 1) << (BITS_PER_BYTE - numBits) );
				value <<= numBits;
				// Calculation of the value:
				// 1. Clean all bits to the right of the bit field to read. 
				// For example mask = 11111000
				// 2. Shift offset to remove all unnecessary bits to the right (here we assign clean value).
				// For example message[_byteOffset] = 10101111 
				// message[_byteOffset] & mask = 10101000
				// 3. Shift count within one byte, and do not clean leftmost bits, particular sample shifted at 0 bits:
				// (10101000 & 11111000) >> 3 = 00010101
				// 10101 is a required bit field value 
				value |= (_message[_byteOffset] & mask) >> (BITS_PER_BYTE - numBits);
				_bitOffset += numBits;
			}
			return value;
		}

		/// <summary>
		/// Reads the bit field of unsigned type from the offset point.
		/// </summary>
		/// <param name="numBits">Number of bits in the bit field.</param>
		/// <returns>Value of bit field</returns>
		public ulong ReadULongBitField(int numBits) {
			// A field of up to 32 bits fits in one ReadBitField call.
			if (numBits <= NUM_INT_BITS) { return (ulong) ReadBitField(numBits); }

            // Longer fields are read as the leading 32 bits and then the rest, and the cast
            // through uint keeps a set top bit from spreading. For numBits 40, the first 32 bits
            // are shifted left by 8 and the next 8 bits fill the low byte.
            ulong firstPart = (ulong) (uint) ReadBitField(NUM_INT_BITS) << (numBits - NUM_INT_BITS);
            ulong secondPart = (ulong) (uint) ReadBitField(numBits - NUM_INT_BITS);
			
			return firstPart | secondPart;
		}

		/// <summary>
		/// Reads <paramref name="nBytes"/> bytes to create an integer value, starting from the last byte.
		/// </summary>
		/// <param name="nBytes">Number of bytes to read.</param>
		/// <returns>Integer value read.</returns>
		public int ReadReverseBytes(int nBytes) {
			// The first byte is the least significant, so bytes 0x34 0x12 with nBytes 2 give
			// 0x1234. The cursor is advanced before the value is built, but the fixed pointer
			// still addresses the original position.
			ensureBytesAvailable(nBytes);
			unsafe {
				// this allows to save byte offset at "fixed" byte pointer until the function ends
				fixed (byte* pSource = &_message[_byteOffset]) {
					_byteOffset += nBytes;
					// An nBytes of 0 or 1 returns the single byte at the cursor, and with 0 the
					// cursor does not move. Counts above 4 take the default branch: only the first
					// four bytes are combined, while the cursor still moves by nBytes.
					if (nBytes <= 1) { return *pSource; }
					switch (nBytes) {
						case 2: return *pSource | (*(pSource + 1) << BITS_PER_BYTE);
						case 3: return *pSource | (*(pSource + 1) << BITS_PER_BYTE) | (*(pSource + 2) << 2 * BITS_PER_BYTE);
						default: return *pSource | (*(pSource + 1) << BITS_PER_BYTE) | (*(pSource + 2) << 2 * BITS_PER_BYTE)
							| (*(pSource + 3) << 3 * BITS_PER_BYTE);
					}
				}
			}
		}
		
		/// <summary>
		/// Reads <paramref name="nBytes"/> bytes to create an integer value.
		/// </summary>
		/// <param name="nBytes">Number of bytes to read.</param>
		/// <returns>Integer value read.</returns>
        public int ReadBytes(int nBytes) {
            // Big-endian counterpart of ReadReverseBytes: bytes 0x12 0x34 with nBytes 2 give
            // 0x1234. With four bytes, a first byte of 0x80 or more yields a negative int.
            ensureBytesAvailable(nBytes);
            unsafe {
                // this allows to save byte offset at "fixed" byte pointer until the function ends
                fixed (byte* pSource = &_message[_byteOffset]) {
                    _byteOffset += nBytes;
                    if (nBytes <= 1) { return *pSource; }
                    switch (nBytes) {
                        case 2: return (*pSource << BITS_PER_BYTE) | *(pSource + 1);
                        case 3: return (*pSource << 2 * BITS_PER_BYTE) | (*(pSource + 1) << BITS_PER_BYTE) | *(pSource + 2);
                        default: return (*pSource << 3 * BITS_PER_BYTE) | (*(pSource + 1) << 2 * BITS_PER_BYTE)
                            | (*(pSource + 2) << BITS_PER_BYTE) | *(pSource + 3);
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that the bytes accessed by reading <paramref name="nBytes"/> bytes lie inside the message.
        /// </summary>
        /// <param name="nBytes">Number of bytes to read.</param>
        private void ensureBytesAvailable(int nBytes) {
            // Checks only the bytes that are actually read: one for nBytes 0 or 1, and at most
            // four otherwise. Example: a 10-byte message at offset 8 allows nBytes 2 but throws
            // IndexOutOfRangeException for 3.
            int count = nBytes <= 1 ? 1 : Math.Min(nBytes, 4);
            if (_byteOffset < 0 || count > _message.Length - _byteOffset) {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Reads byte array.
        /// </summary>
        /// <returns>Byte Array</returns>
        public byte[] ReadByteArray() {
            // The first byte is a length prefix, so an array holds at most 255 bytes. A zero
            // length returns null rather than an empty array, and moves the cursor past the prefix
            // only. A length that runs past the buffer makes Array.Copy throw.
            byte[] bytearray = null;

			// reading size
            int byteCount = _message[_byteOffset++];
            if (byteCount > 0) {
                bytearray = new byte[byteCount];
                System.Array.Copy(_message, _byteOffset, bytearray, 0, byteCount);
                _byteOffset += byteCount;                
            }

            return bytearray;
        }

        /// <summary>
        /// Reads the byte field.
        /// </summary>
        /// <returns>Value of byte field</returns>
        public int ReadByteField() {
            // This reader and the WORD, TRIP, QUAD and DWORD readers use only the byte cursor and
            // leave _bitOffset as it is. They rely on the array bounds check rather than on
            // ensureBytesAvailable.
            return _message[_byteOffset++];
        }

        /// <summary>
        /// Reads the WORD value - 2-byte unsigned short int.
        /// </summary>
        /// <returns>the WORD value read</returns>
        public int ReadWordField() {
            // C# evaluates operands left to right, so the first increment reads the low byte: 0x34
            // then 0x12 gives 0x1234.
            return _message[_byteOffset++] | (_message[_byteOffset++] << BITS_PER_BYTE);
        }

        /// <summary>
        /// Reads the TRIP value - three byte field.
        /// </summary>
        /// <returns>Value of trip field</returns>
        public int ReadTripField() {
			// Three little-endian bytes with no sign extension, so the result always lies between
			// 0 and 0xFFFFFF.
			return _message[_byteOffset++] | (_message[_byteOffset++] << 8) | (_message[_byteOffset++] << 16);
        }

        /// <summary>
        /// Reads the QUAD value - four byte signed int.
        /// </summary>
        /// <returns>Signed value of quad field</returns>
        public int ReadQuadField() {
			// The fourth byte, shifted by 24, lands in the sign bit, so four bytes of 0xFF read as
			// -1.
			return _message[_byteOffset++] | (_message[_byteOffset++] << 8) | (_message[_byteOffset++] << 16) | (_message[_byteOffset++] << 24);
        }

        /// <summary>
        /// Reads the double word from the messageBytes starting from the position of the offset.
        /// </summary>
        /// <returns>unsigned integer</returns>
        public uint ReadDWordField() {
			// Same byte order as ReadQuadField, but the cast makes the bit pattern unsigned, so
			// four bytes of 0xFF give 4294967295.
			return (uint)(_message[_byteOffset++] | (_message[_byteOffset++] << 8) | (_message[_byteOffset++] << 16) | (_message[_byteOffset++] << 24));
		}
		/// <summary>
		/// Reads the MT Field from current message, but only if the field has the expected type from the beginning.
		/// </summary>
		/// <param name="type">Type of field to search from the current message beginning.</param>
		/// <param name="canBeNegative">Specifies whether or not the field of interest can be negative. As far as
		/// all MT Fields are stored using 7-bit integers, istead of canonical 8-bit integers, there's a problem with
		/// interpretation of byte 0xC0 (1100 0000b). It can be treated both as "-0" and "7-f0", so the flag from the
		/// outside is required. </param>
		/// <returns>Value of requested field if field can be found, null otherwise.</returns>
		public int? ReadMtField(MtFieldType type, bool canBeNegative) {
			// store current position to be sure that we do not read messages that goes after message end
			var currentPosition = _byteOffset;
			// Fields are laid out in ascending type order, so the scan stops on an exact match or
			// on the first larger type. It also stops at the limit set by
			// AssignEndOfCurrentMessageOffset.
			while (_byteOffset < _endOfCurrentMessageOffset) {
				int curType = ReadByteField();
				// we've found requested field
				if (curType == (byte)type) {
					// The cursor ends just past the value that was read.
					return readMtFieldValue(canBeNegative);
				}
				// going beyond a Message Type can be interpreted as absence of a field
				if (curType > (byte) type) {
					//get back
					_byteOffset = currentPosition;
                    // Rewinding to just before the larger type byte lets a later call for that
                    // type find it. Fields skipped on the way stay consumed, so asking afterwards
                    // for a smaller type returns null.
                    return null;
				}

				// skip value of unneeded new field
				skipMtFieldValue();
				//store position, because we do not really need the value of the field and we can skip it entirely
				currentPosition = _byteOffset;
			}
            // Reached when the limit is hit without a match. Here the cursor is not rewound; it
            // stays where the scan stopped.
            return null;
		}

		/// <summary>
		/// Skips the MT Field value.
		/// </summary>
		private void skipMtFieldValue() {
			// Consumes bytes up to and including the first one whose top bit is set.
			int value;
			do {
				value = ReadByteField();
			} while ((value & MT_FIELD_END_MASK) != MT_FIELD_END_MASK);
		}

		/// <summary>
		/// Reads the MT field value from the current message offset.
		/// </summary>
		/// <param name="canBeNegative">Indicates whether or not the field value is signed. In this case get sign from the first value bit.</param>
		/// <returns>Parsed MT field value</returns>
		private int readMtFieldValue(bool canBeNegative) {
			// Groups add up lowest first: bytes 0x05 then 0x81 give 5 + (1 << 7) = 133. shiftBit
			// ends at seven times the byte count and marks where sign extension starts.
			long value = 0;
			int shiftBit = 0;
			int lastByte;
			int lastBits;
			do {
				lastByte = ReadByteField();
				lastBits = lastByte & MT_FIELD_END_MASK;
				value += (lastByte & VALUE_BITS_MASK) << shiftBit;
				shiftBit += VALUE_BITS_SHIFT_MASK;
			} while (lastBits != MT_FIELD_END_MASK);
			// Bit 0x40 is the highest value bit of the last group. The single byte 0xC5 gives 0x45
			// = 69, and OR-ing in -1 << 7 turns that into -59. With canBeNegative false the same
			// byte stays 69.
			if (canBeNegative && (lastByte & NEGATIVE_PRICE_MASK) != 0) {
				value |= -1 << shiftBit;
			}
			return (int)value;
		}

		/// <summary>
		/// Reads the variable length field value packed with MT fields algorithm.
		/// </summary>
		/// <param name="signed">if true a field is signed, false otherwise.</param>
		/// <returns>Value of current field.</returns>
		public int ReadVariableLengthField(bool signed) {
			// Same decoding that ReadMtField applies after a match, but with no type byte and no
			// end-of-message check.
			return readMtFieldValue(signed);
		}

		/// <summary>
        /// This method is used for skipping <paramref name="numBits"/> bits starting from the offset 
        /// and setting the new position according to the given <paramref name="numBits"/>.
		/// </summary>
		/// <param name="numBits">Amount of bits to skip</param>
		public void SkipBits(int numBits) {
			// Example: with _bitOffset 6 and numBits 5, no whole byte is added and _bitOffset
			// becomes 11. The carry below then turns that into one more byte with _bitOffset 3.
			_byteOffset += numBits / BITS_PER_BYTE;
			_bitOffset += numBits % BITS_PER_BYTE;
			if (_bitOffset >= BITS_PER_BYTE) {
				_bitOffset -= BITS_PER_BYTE;
				++_byteOffset;
			}
		}

		/// <summary>
        /// This method is used for skipping <paramref name="nBytes"/> bytes starting from the offset 
        /// and setting the new position according to the given <paramref name="nBytes"/>.
		/// </summary>
		/// <param name="nBytes">Amount of bytes to skip</param>
		public void SkipBytes(int nBytes) {
			// Moves only the byte cursor and leaves _bitOffset unchanged.
			_byteOffset += nBytes;
		}

		// reader properties

        /// <summary>
        /// Returns initial packet with read message (can be a part of packet).
		/// Reader can move this offset, so messages parses will return the index 
		/// relatively to this property.
        /// </summary>
		public byte[] InitialPacket {
            // Returns the buffer itself, so changes made through it are seen by the reader.
            get { return _message; }
        }
        
        /// <summary>
		/// Returns initial packet offset.
		/// Reader can move this offset, so messages parses will return the index 
		/// relatively to <see cref="InitialPacket"/> property.
        /// </summary>
        public int InitialPacketOffset {
			// This is the live byte cursor, so its value changes after every read.
			get { return _byteOffset; }
        }

		/// <summary>
		/// True when fieldSize more bytes fit before the limit. With the limit at 20 and the cursor
		/// at 16, a size of 4 passes and a size of 5 fails. The bit cursor is not considered.
		/// </summary>
		public bool CanReadField(int fieldSize){
            return _byteOffset + fieldSize <= _endOfCurrentMessageOffset;
        }
    }
}
