/*
 * Decodes one option contract record from a master-table byte stream and exposes its last trade,
 * bid, ask and their times. A CompressionFlags value, read before the record, gives each price,
 * volume and day-before-yesterday field a two-bit mode: absent, one byte, two bytes or four bytes.
 * The reading constructor consumes fields in a fixed order. The first present value in a group is
 * read in full and becomes a base, and later short values in that group are signed deltas from it.
 * A final variable-width block packs up to three extra times, either as absolute values or as
 * offsets from the trade or early bid/ask time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	#region Domain Object

	internal sealed class OptionContractInfo2005 : IConcreteContractInfo, IOptionContractInfo, IEquatable<OptionContractInfo2005>
	{
		/// <summary>
		/// BATYPE_BOTH is both bid/ask type bits of _flags, and the TIME_ constants are the values
		/// of bits 2-3 of the first time-block byte.
		/// </summary>
		private const byte BATYPE_BOTH = 3;
		private const byte TIME_COMPRESSION_MASK = 12;
		private const byte TIME_COMPRESSION_2_BITS = 0;
		private const byte TIME_COMPRESSION_4_BITS = 4;
		private const byte TIME_COMPRESSION_6_BITS = 8;
		private const byte TIME_NO_COMPRESSION = 12;

		/// <summary>
		/// DBY_ constants are values of the two-bit close/date and settlement modes held in
		/// CompressionFlags.
		/// </summary>
		private const byte DBY_NO_DATA = 0;
		private const byte DBY_SHORT_DATE = 1;
		private const byte DBY_SHORT_PRICE_AND_DATE = 2;
		private const byte DBY_SETTLE_NO_DATA = 0;
		private const byte DBY_SETTLE_SHORT = 2;

		private ushort _ldOptionIndex;
		private ushort _strike;
		private byte _ueCtrctFlags;
		private BATE _bate;
		private readonly uint _lastTrade;
		private readonly uint _lastBid;
		private readonly uint _lastAsk;
		private BatTime _batTime;
		private readonly ushort _ticks;
		private readonly uint _yoInt;
		private readonly uint _yDayVol;

		private readonly uint _dayVol;
		private uint _dayBeforeYestClose;
		private ushort _dayBeforeYestTradeDate;
		private readonly int _tradeCohUp;
		private readonly int _mostRecentBACohUP;
		private readonly int _earlyBACohUp;
		private ushort _earlyBATime;
		private ushort _recentBACUPTime;
		private ushort _earlyBACUPTime;
		private ushort _tradeCUPTime;
		private byte _flags;
		private uint _dayBeforeYestSettlement;

		/// <summary>
		/// Kept from the compression flags so ApplySessionTradeDateRaw can tell whether the stored
		/// date was a one-byte offset.
		/// </summary>
		private readonly byte _dbyFlags;

		/// <summary>
		/// Builds a record from already-decoded values; _dbyFlags stays 0 here, and the early
		/// bid/ask time, the early COH value and the three packed times keep their default of 0.
		/// </summary>
		internal OptionContractInfo2005(ushort ldOptionIndex, ushort strike, byte ueCtrctFlags, byte bate, uint lastTrade, uint lastBid, uint lastAsk,
										byte batTime0, byte batTime1, byte batTime2, 
										ushort ticks,
										uint yoInt, uint yDayVol, uint dayVol, uint dayBeforeYestClose, ushort dayBeforeYestTradeDate, int tradeCohUP, int mostRecentBACohUP,
										byte flags, uint dayBeforeYestSettlement)
		{
			_ldOptionIndex = ldOptionIndex;
			_strike = strike;
			_ueCtrctFlags = ueCtrctFlags;
			_bate = new BATE(bate);
			_lastTrade = lastTrade;
			_lastBid = lastBid;
			_lastAsk = lastAsk;
			_batTime.Part0 = batTime0;
			_batTime.Part1 = batTime1;
			_batTime.Part2 = batTime2;
			_ticks = ticks;
			_yoInt = yoInt;
			_yDayVol = yDayVol;
			_dayVol = dayVol;
			_dayBeforeYestClose = dayBeforeYestClose;
			_dayBeforeYestTradeDate = dayBeforeYestTradeDate;
			_tradeCohUp = tradeCohUP;
			_mostRecentBACohUP = mostRecentBACohUP;
			_flags = flags;
			_dayBeforeYestSettlement = dayBeforeYestSettlement;
		}

		/// <summary>
		/// Compares field by field; _earlyBACohUp, _earlyBATime, the three packed times and
		/// _dbyFlags are not part of the comparison.
		/// </summary>
		public bool Equals(OptionContractInfo2005 other)
		{
			return other != null &&
					_ldOptionIndex == other._ldOptionIndex && _strike == other._strike && _ueCtrctFlags == other._ueCtrctFlags && _bate.RawBate == other._bate.RawBate && _lastTrade == other._lastTrade &&
					_lastBid == other._lastBid && _lastAsk == other._lastAsk && _batTime.Part0 == other._batTime.Part0 && _batTime.Part1 == other._batTime.Part1 && _batTime.Part2 == other._batTime.Part2 &&
					_ticks == other._ticks && _yoInt == other._yoInt && _yDayVol == other._yDayVol && _dayVol == other._dayVol && _dayBeforeYestClose == other._dayBeforeYestClose &&
					_dayBeforeYestTradeDate == other._dayBeforeYestTradeDate && _tradeCohUp == other._tradeCohUp && _mostRecentBACohUP == other._mostRecentBACohUP && _flags == other._flags &&
					_dayBeforeYestSettlement == other._dayBeforeYestSettlement;
		}


		#region IOptionContractInfo Members

		public int LastBid
		{
			get { return (int)_lastBid; }
		}

		public int LastAsk
		{
			get { return (int)_lastAsk; }
		}

		public int LastTrade
		{
			get { return (int)_lastTrade; }
		}

		public BATE Bate
		{
			get { return _bate; }
		}

		public int MaxSessions
		{
			get { return 0; }
		}

		/// <summary>
		/// A new OptionBatTime is built on each read from the current _batTime, _flags and
		/// _earlyBATime.
		/// </summary>
		public OptionBatTime OptionBatTime
		{
			get { return new OptionBatTime(_batTime, _flags, _earlyBATime); }
		}

		#endregion

		/// <summary>
		/// Reads must follow the stream order exactly, because each later field depends on flags or
		/// bases set by earlier ones; the reader must be positioned at the start of the record.
		/// </summary>
		public OptionContractInfo2005(BinaryReader reader, CompressionFlags compressionFlags)
		{
			readCommonInfoFields(reader);

			bool hasBATime = true;
			bool isTicksCompressed = false;

			// Bit 0x80 marks the extended form: bits 0-1 pick the yesterday-volume mode, 0x04 says
			// a time block follows, 0x08 says ticks take one byte, bits 4-5 become the bid/ask
			// type in _flags, and afterwards only bit 0x40 is kept.
			if ((_ueCtrctFlags & 0x80) == 0x80)
			{
				// compressionFlags is a struct passed by value, so this override changes only the
				// copy used for this record.
				compressionFlags.ApplyAdditionalCompression(_ueCtrctFlags);
				isTicksCompressed = (_ueCtrctFlags & 0x08) != 0;
				hasBATime = (_ueCtrctFlags & 0x04) != 0;
				setBidAskFlag((byte)((_ueCtrctFlags & 0x30) >> 4));
				_ueCtrctFlags &= 0x40;
			}
			_dbyFlags = compressionFlags.DbyFlags;

			// Trade, bid and ask share one base: the first of them with data is read in full and
			// becomes the base, and the others are read relative to it; a field with no data
			// returns 0 and leaves the base untouched.
			uint? basePrice = null;
			_lastTrade = compressionFlags.TradePrice.ReadData(reader, ref basePrice);
			_lastBid = compressionFlags.BidPrice.ReadData(reader, ref basePrice);
			_lastAsk = compressionFlags.AskPrice.ReadData(reader, ref basePrice);

			readBidAskTime(reader);

			_ticks = isTicksCompressed ? reader.ReadByte() : reader.ReadUInt16();

			uint? baseOiVol = null;
			_yoInt = compressionFlags.YoiFlags.ReadData(reader, ref baseOiVol);
			// Open interest uses its own base; yesterday's and today's volume then share a fresh
			// one.
			baseOiVol = null;
			_yDayVol = compressionFlags.YvolFlags.ReadData(reader, ref baseOiVol);
			_dayVol = compressionFlags.TvolFlags.ReadData(reader, ref baseOiVol);

			// basePrice is passed by value, so the close and settlement deltas are relative to the
			// price base and do not change it.
			readDayBeforeYesterdayCloseAndTradeDate(reader, compressionFlags, basePrice);

			// COH values share one base, and each is read only when both the price and the volume
			// of its side have data. With only ask data, the bid read yields 0 and the ask lands
			// in _mostRecentBACohUP. Otherwise ask goes to _earlyBACohUp and bid to
			// _mostRecentBACohUP, so a lone side always ends up in the most-recent field.
			uint? baseCohUP = null;
			_tradeCohUp = readCOHPRValue(reader, compressionFlags.TradePrice, compressionFlags.TradeVolume, ref baseCohUP);
			if (compressionFlags.AskPrice.HasData && !compressionFlags.BidPrice.HasData)
			{
				_earlyBACohUp = readCOHPRValue(reader, compressionFlags.BidPrice, compressionFlags.BidVolume, ref baseCohUP);
				_mostRecentBACohUP = readCOHPRValue(reader, compressionFlags.AskPrice, compressionFlags.AskVolume, ref baseCohUP);
			} else
			{
				_earlyBACohUp = readCOHPRValue(reader, compressionFlags.AskPrice, compressionFlags.AskVolume, ref baseCohUP);
				_mostRecentBACohUP = readCOHPRValue(reader, compressionFlags.BidPrice, compressionFlags.BidVolume, ref baseCohUP);
			}
			// The time block is read after the COH values because readBAU uses them to decide
			// which times are present.
			if (hasBATime)
			{
				readBAU(reader);
			}

			readDayBeforeYesterdaySettlement(reader, compressionFlags, basePrice);
		}

		/// <summary>
		/// A one-byte date is an offset back from the session date and is replaced here by the
		/// absolute value; for example, session 5000 with stored 3 gives 4997. Other encodings, and
		/// objects built by the value constructor, are left unchanged.
		/// </summary>
		public void ApplySessionTradeDateRaw(ushort tradeDateRaw)
		{
			if (!(_dbyFlags == DBY_SHORT_PRICE_AND_DATE) && !(_dbyFlags == DBY_SHORT_DATE))
			{
				return;
			}
			_dayBeforeYestTradeDate = (ushort) (tradeDateRaw - _dayBeforeYestTradeDate);
		}

		/// <summary>
		/// Mode 2 reads a signed byte delta from the price base, or an unsigned byte when no price
		/// was present. Any other non-zero mode reads three bytes, low 16 bits first, so 0x1234
		/// followed by 0x05 gives 0x051234.
		/// </summary>
		private void readDayBeforeYesterdaySettlement(BinaryReader reader, CompressionFlags compressionFlags, uint? basePrice)
		{
			if (compressionFlags.DbySettleFlags == DBY_SETTLE_SHORT)
			{
				if (basePrice != null)
				{
					_dayBeforeYestSettlement = basePrice.Value + (uint) reader.ReadSByte();
				} else
				{
					_dayBeforeYestSettlement = reader.ReadByte();
				}
			} else if (compressionFlags.DbySettleFlags != DBY_SETTLE_NO_DATA)
			{
				_dayBeforeYestSettlement = reader.ReadUInt16() | (uint) reader.ReadByte() << 16;
			}
		}

		/// <summary>
		/// True only when both bid/ask type bits are set and both prices are non-zero; it gates the
		/// early time, its delta and the skipped byte.
		/// </summary>
		private bool hasEarlyBaTime()
		{
			return (_flags & BATYPE_BOTH) == BATYPE_BOTH && LastBid != 0 && LastAsk != 0;
		}

		/// <summary>
		/// Bit 0x04 of _flags records whether the early quote was the ask.
		/// </summary>
		private void setEarlyAskFlag(bool isAsk)
		{
			if (isAsk)
			{
				_flags |= 0x04;
			} else
			{
				_flags &= 0xfb;
			}
		}

		/// <summary>
		/// Replaces bits 0-1 of _flags with the low two bits of type.
		/// </summary>
		private void setBidAskFlag(byte type)
		{
			_flags &= 0xfc;
			_flags |= (byte) (type & 0x03);
		}

		/// <summary>
		/// First byte: bits 0-1 are the bid/ask type, 2-3 the time compression, bit 4 the early
		/// side, and bits 5-7 the top three bits of the 11-bit early time. Without an early time,
		/// bits 4-7 instead hold the first four bits of the packed deltas.
		/// </summary>
		private void readBAU(BinaryReader reader)
		{
			byte bauB = reader.ReadByte();
			setBidAskFlag((byte) (bauB & 0x03));
			if (hasEarlyBaTime())
			{
				setEarlyAskFlag((bauB & 0x10) != 0);
				// Save the high level bits here in a 16 bit value. They'll be ORed with the low 8 bits as those are read.
				_earlyBATime = (ushort) ((bauB & 0xe0) << 3);
				_earlyBATime |= reader.ReadByte();
				// The low byte is only peeked at. The one-byte skip below consumes it, so the
				// stream must be seekable.
				reader.BaseStream.Position -= 1;
			}

			int epochHighBitLength = 0;
			int deltaBitMask = 0;
			int deltaOffset = 1;

			// Each mode gives a per-time width and offset: 2 bits with offset 2, 4 with 8, 6 with
			// 32, or 11 bits holding absolute values. For example, a 4-bit field of 3 means 3 - 8
			// = -5 from its reference time. Every two-bit value matches one case.
			int perValue2BitBuckets = (bauB & TIME_COMPRESSION_MASK);
			switch (perValue2BitBuckets)
			{
				case TIME_NO_COMPRESSION:
				{
					epochHighBitLength = 11;
					break;
				}
				case TIME_COMPRESSION_6_BITS:
				{
					epochHighBitLength = 6;
					deltaBitMask = 63;
					deltaOffset = 32;
					break;
				}
				case TIME_COMPRESSION_4_BITS:
				{
					epochHighBitLength = 4;
					deltaBitMask = 15;
					deltaOffset = 8;
					break;
				}
				case TIME_COMPRESSION_2_BITS:
				{
					epochHighBitLength = 2;
					deltaBitMask = 3;
					deltaOffset = 2;
					break;
				}
			}

			// A time takes bits only when its price and its COH value are non-zero.
			int recentBAToCUPBits = 0;
			int earlyBAToCUPBits = 0;
			int tradeCUPBits = 0;

			int totalDeltaBitLength = 0;

			if ((LastTrade != 0) && (_tradeCohUp != 0))
			{
				tradeCUPBits = epochHighBitLength;
				totalDeltaBitLength += tradeCUPBits;
			}

			if (LastBid != 0 || LastAsk != 0)
			{
				if (_mostRecentBACohUP != 0)
				{
					recentBAToCUPBits = epochHighBitLength;
					totalDeltaBitLength += recentBAToCUPBits;
				}
			}

			if (hasEarlyBaTime() && _earlyBACohUp != 0)
			{
				earlyBAToCUPBits = epochHighBitLength;
				totalDeltaBitLength += earlyBAToCUPBits;
			}

			// Three 11-bit times (33 bits) only occur with an early time, where no bits come from
			// the first byte; cutting the count to 32 limits the read to four bytes, the
			// accumulator's width.
			if (totalDeltaBitLength == 33)
			{
				--totalDeltaBitLength;
			}

			uint accumulatedDeltas = 0;
			int shiftSizeBits = 0;
			// Without an early time, the first byte's upper nibble supplies the low four delta
			// bits; with one, the early time's low byte peeked above is skipped here.
			if (!hasEarlyBaTime())
			{
				accumulatedDeltas = (uint)(bauB & 0xf0) >> 4;
				shiftSizeBits += 4;
				totalDeltaBitLength -= 4;
			} else
			{
				reader.ReadByte();
			}
			// Bytes are placed above the bits already held until the width is covered. For
			// example, 4-bit mode with trade and recent times needs 8 bits: four come from the
			// first byte, and one more byte is shifted left by 4.
			while (totalDeltaBitLength > 0)
			{
				accumulatedDeltas |= (uint) reader.ReadByte() << shiftSizeBits;
				shiftSizeBits += 8;
				totalDeltaBitLength -= 8;
			}

			// Fields come off the low end in a fixed order: recent bid/ask, then early, then
			// trade, which takes whatever remains without masking.
			if (recentBAToCUPBits != 0)
			{
				// In the 11-bit form, values are digits in base 1440; accumulated 3000 with recent
				// and trade present gives recent 120 and trade 2.
				if (epochHighBitLength == 11)
				{
					_recentBACUPTime = (ushort) (accumulatedDeltas % 1440);
					accumulatedDeltas /= 1440;
				} else
				{
					// Recent and trade offsets are relative to the trade time from _batTime, and
					// the early offset to _earlyBATime; the unchecked casts let negative results
					// wrap into the ushort.
					int timeDifference = unchecked((int)(accumulatedDeltas & deltaBitMask) - deltaOffset);
					accumulatedDeltas >>= epochHighBitLength;
					_recentBACUPTime = unchecked((ushort)(replyTradeTime() + timeDifference));
				}
			} // recentBAToCUPBits

			if (earlyBAToCUPBits != 0)
			{
				if (epochHighBitLength == 11)
				{
					_earlyBACUPTime = (ushort) (accumulatedDeltas % 1440);
					accumulatedDeltas /= 1440;
				} else
				{
					int timeDifference = unchecked((int)(accumulatedDeltas & deltaBitMask) - deltaOffset);
					accumulatedDeltas >>= epochHighBitLength;
					_earlyBACUPTime = unchecked((ushort)(_earlyBATime + timeDifference));
				}
			}

			if (tradeCUPBits != 0)
			{
				if (epochHighBitLength == 11)
				{
					_tradeCUPTime = (ushort) accumulatedDeltas;
				} else
				{
					int timeDifference = unchecked((int)accumulatedDeltas - deltaOffset);
					_tradeCUPTime = unchecked((ushort)(replyTradeTime() + timeDifference));
				}
			}
		}


		/// <summary>
		/// Close mode 2 reads a signed delta from the price base, or an unsigned byte with no base,
		/// and modes 1 and 3 read two bytes. The date is one byte for modes 1 and 2, two bytes for
		/// mode 3, and absent for mode 0.
		/// </summary>
		private void readDayBeforeYesterdayCloseAndTradeDate(BinaryReader reader, CompressionFlags compressionFlags, uint? basePrice)
		{
			if (compressionFlags.DbyFlags == DBY_SHORT_PRICE_AND_DATE)
			{
				if (basePrice != null)
				{
					_dayBeforeYestClose = basePrice.Value + (uint) reader.ReadSByte();
				} else
				{
					_dayBeforeYestClose = reader.ReadByte();
				}
			} else if (compressionFlags.DbyFlags != DBY_NO_DATA)
			{
				_dayBeforeYestClose = reader.ReadUInt16();
			}

			if (compressionFlags.DbyFlags != DBY_NO_DATA)
			{
				if (compressionFlags.DbyFlags == DBY_SHORT_PRICE_AND_DATE ||
					compressionFlags.DbyFlags == DBY_SHORT_DATE)
				{
					_dayBeforeYestTradeDate = reader.ReadByte();
				} else
				{
					_dayBeforeYestTradeDate = reader.ReadUInt16();
				}
			}
		}

		/// <summary>
		/// Which time bytes are present depends on which prices are non-zero: all three with a
		/// trade and a quote, Part0 and Part1 with a trade only, Part1 and Part2 with a quote only.
		/// </summary>
		private void readBidAskTime(BinaryReader reader)
		{
			if (LastTrade != 0)
			{
				if (LastBid != 0 || LastAsk != 0)
				{
					_batTime.Part0 = reader.ReadByte();
					_batTime.Part1 = reader.ReadByte();
					_batTime.Part2 = reader.ReadByte();
				} else
				{
					_batTime.Part0 = reader.ReadByte();
					_batTime.Part1 = reader.ReadByte();
				}
			} else if (LastBid != 0 || LastAsk != 0)
			{
				_batTime.Part1 = reader.ReadByte();
				_batTime.Part2 = reader.ReadByte();
			}
		}

		private void readCommonInfoFields(BinaryReader reader)
		{
			_ldOptionIndex = reader.ReadUInt16();
			_strike = reader.ReadUInt16();
			_ueCtrctFlags = reader.ReadByte();
			_bate = new BATE(reader.ReadByte());
		}

		/// <summary>
		/// The trade time is 11 bits: Part0 is the low byte and Part1's low three bits sit above
		/// it, so 0x2C and 0x05 give 0x52C, which is 1324.
		/// </summary>
		private ushort replyTradeTime()
		{
			return (ushort) (_batTime.Part0 | ((_batTime.Part1 & 0x007) << 8));
		}

		/// <summary>
		/// Returns 0 without reading when either the price mode or the volume mode has no data.
		/// </summary>
		private int readCOHPRValue(BinaryReader reader, CompresssionMode priceFlags, CompresssionMode valueFlags, ref uint? baseValue)
		{
			if (!priceFlags.HasData || !valueFlags.HasData)
			{
				return 0;
			}

			return (int)valueFlags.ReadData(reader, ref baseValue);
		}

		/// <summary>
		/// Wraps one two-bit mode: 0 none, 1 one byte, 3 two bytes, and 2 four bytes through the
		/// default case.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)] internal struct CompresssionMode
		{
			private const byte BITS_MASK = 0x0003;
			private const byte NO_DATA = 0;
			private const byte BYTE_COMPRESSION = 1;
			private const byte INT16_COMPRESSION = 3;

			private readonly byte _bitFlags;

			public CompresssionMode(int bitFlags)
			{
				_bitFlags = (byte) (bitFlags & BITS_MASK);
			}

			public bool HasData
			{
				get { return _bitFlags != NO_DATA; }
			}


			public uint ReadData(BinaryReader reader)
			{
				uint? baseValue = null;
				return ReadData(reader, ref baseValue);
			}

			/// <summary>
			/// The first value read becomes baseValue, and later one- and two-byte values are
			/// signed deltas added to it; for example, base 200 and a byte of -5 give 195.
			/// Four-byte values are returned as read.
			/// </summary>
			public uint ReadData(BinaryReader reader, ref uint? baseValue)
			{
				switch (_bitFlags)
				{
					case NO_DATA:
						{
							return 0;
						}
					case BYTE_COMPRESSION:
						{
							if (baseValue == null)
							{
								baseValue = reader.ReadByte();
								return baseValue.Value;
							} else
							{
								return unchecked((uint)(reader.ReadSByte() + baseValue.Value));
							}
						}
					case INT16_COMPRESSION:
						{
							if (baseValue == null)
							{
								baseValue = reader.ReadUInt16();
								return baseValue.Value;
							} else
							{
								return unchecked((uint)(reader.ReadInt16() + baseValue.Value));
							}
						}
					default:
						{
							if (baseValue == null)
							{
								baseValue = reader.ReadUInt32();
								return baseValue.Value;
							} else
							{
								return reader.ReadUInt32();
							}
						}
				}
			}
		}

		/// <summary>
		/// Three header bytes, each split into two-bit fields from the low end: trade volume, trade
		/// price, bid volume and bid price; then ask volume, ask price, close/date mode and
		/// open-interest mode; then today's volume and settlement mode.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)] internal struct CompressionFlags
		{
			private const byte BITS_MASK_2 = 0x0003;
			private const int BITS_SHIFT_2 = 2;

			public readonly CompresssionMode TradePrice;
			public readonly CompresssionMode TradeVolume;
			public readonly CompresssionMode BidPrice;
			public readonly CompresssionMode BidVolume;
			public readonly CompresssionMode AskPrice;
			public readonly CompresssionMode AskVolume;
			public readonly byte DbyFlags;
			public readonly byte DbySettleFlags;
			public readonly CompresssionMode YoiFlags;
			public readonly CompresssionMode TvolFlags;
			private CompresssionMode _yvolFlags;

			public CompresssionMode YvolFlags
			{
				get { return _yvolFlags; }
			}

			public CompressionFlags(BinaryReader reader)
			{
				byte buffer = reader.ReadByte();
				TradeVolume = new CompresssionMode(buffer);
				buffer >>= BITS_SHIFT_2;
				TradePrice = new CompresssionMode(buffer);
				buffer >>= BITS_SHIFT_2;
				BidVolume = new CompresssionMode(buffer);
				buffer >>= BITS_SHIFT_2;
				BidPrice = new CompresssionMode(buffer);
				buffer = reader.ReadByte();
				AskVolume = new CompresssionMode(buffer);
				buffer >>= BITS_SHIFT_2;
				AskPrice = new CompresssionMode(buffer);

				buffer >>= BITS_SHIFT_2;
				DbyFlags = (byte) (buffer & BITS_MASK_2);
				buffer >>= BITS_SHIFT_2;
				YoiFlags = new CompresssionMode(buffer);
				// Yesterday's volume uses the open-interest mode unless ApplyAdditionalCompression
				// overrides it.
				_yvolFlags = YoiFlags;

				buffer = reader.ReadByte();
				TvolFlags = new CompresssionMode(buffer);
				buffer >>= BITS_SHIFT_2;
				DbySettleFlags = (byte) (buffer & BITS_MASK_2);
			}

			public void ApplyAdditionalCompression(byte clientSideFlags)
			{
				_yvolFlags = new CompresssionMode(clientSideFlags);
			}
		}
	}
	#endregion
}
