/*
 * Decodes binary real-time market update messages into domain objects. Start registers private
 * handlers with the QPAdapter for each message type and subtype, and the adapter later calls them
 * with a message reader, a packet header and an output list. Every handler first reads a 3-byte
 * instrument number and resolves it through the instrument parser contract; if nothing resolves,
 * the message produces no output. The resolved instrument parser is stored on a shared price
 * converter, so setPrice can choose signed or unsigned 24-bit decoding and scaling. Handlers then
 * read fields strictly in wire order, skip unneeded blocks by fixed byte counts, and append
 * SessionMTData, ContractMTData, ClearData, BestBidAsk or IndicativeOpen objects to
 * ParsedObjectList.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Domain.QPAdapter.Data;
using QUAREVIA.Market.Service.QPAdapterContract;
using QUAREVIA.Market.Service.QPAdapterContract.InstrumentConfiguration;

namespace QUAREVIA.Market.Service.QPAdapter.Parsers
{
	public class QUAREVIA2005MTUpdateParser : IRunnableComponent
	{
		#region Constants
		#region Composite Session number
		/// <summary>
		/// Bit 7 of the session byte; session and settlement handlers drop any message without it.
		/// The day is read from the low bits through MASK_DAYOFFSET_SESSION_UPDATE, so 0x80 means
		/// today and 0x81 means yesterday.
		/// </summary>
		private const byte MASK_COMPOSITE_SESSION_UPDATE = 0x80;

		/// <summary>
		/// Values of the masked session bits (session byte &amp; 0x07) that getDayOffset maps to
		/// Today and Yesterday; any other value, such as 0x82 &amp; 0x07 = 2, gives Unknown.
		/// </summary>
		private const int TODAY_SESSION_UPDATE = 0;
		private const int YESTERDAY_SESSION_UPDATE = 1;

		#region DayOffset flags
		// 0x07 - mask for conversion to DayOffset enum
		private const int MASK_DAYOFFSET_SESSION_UPDATE = 0x07;

		#endregion

		#endregion

		#region Composite Session CLR
			/// <summary>
			/// In a clear contract message the day sits in the low two bits instead
			/// (MASK_CLEAR_DAYOFFSET): 1 is today and 2 is yesterday, so 0 and 3 give Unknown and
			/// the message is dropped.
			/// </summary>
			private const int CLEAR_YESTERDAY_COMPOSITE_SESSION = 0x02;
			private const int CLEAR_TODAY_COMPOSITE_SESSION = 0x01;
			private const int MASK_CLEAR_DAYOFFSET = 0x03;

			/// <summary>
			/// Top two bits of a clear byte: in parseClearField 0x80 clears the best bid and 0x40
			/// the best ask. The same 0x40 bit is MASK_CLEAR_DATA in parseMTClrMsg2005, where
			/// MASK_CLEAR_DATA_PRICES widens it to 0x47 before the flags go to ClearData.
			/// </summary>
			private const int MASK_CLEAR_BESTBIDASK = 0xC0;
			private const int MASK_CLEAR_BESTASK = 0x40;
			private const int MASK_CLEAR_BESTBID = 0x80;
			private const int MASK_CLEAR_DATA = 0x40;
			private const int MASK_CLEAR_DATA_VIO = 0xC0;
			private const int MASK_CLEAR_DATA_PRICES = 0x47;
			/// <summary>
			/// Keeps only bits 6 and 7 of the last price indicator byte; the result is cast
			/// straight to Bate, so only those two bits can reach LastPriceIndicator.
			/// </summary>
			private const int MASK_BATE_SETTLEMENT_TRADE = 0xC0;

		#endregion

		#region MTFieldUpdate

		/// <summary>
		/// The low nibble of the type byte selects one of the UPDATE_TYPE codes in a field update;
		/// the pair update keeps only the low two bits, so its type is always 0..3.
		/// </summary>
		private const int MASK_UPDATETYPE_MTFIELDUPDATE = 0x0F;
		private const int MASK_UPDATETYPE_MTFIELDPAIRUPDATE = 0x03;

		/// <summary>
		/// The clear field byte keeps bits 3..7; bits 0..2 are discarded before any test.
		/// </summary>
		private const byte MASK_CLEAR_FIELD = 0xF8;

		#region Single
		/// <summary>
		/// Codes 0..7 are session fields and go into SessionMTData; 8..10 and 12 are contract
		/// fields; 11 is volume, whose target depends on the instrument.
		/// </summary>
		private const int UPDATE_TYPE_OPEN_RANGE_HIGH = 0;
		private const int UPDATE_TYPE_OPEN_RANGE_LOW = 1;
		private const int UPDATE_TYPE_CLOSE_RANGE_HIGH = 2;
		private const int UPDATE_TYPE_CLOSE_RANGE_LOW = 3;
		private const int UPDATE_TYPE_HIGH = 4;
		private const int UPDATE_TYPE_LOW = 5;
		private const int UPDATE_TYPE_OPEN = 6;
		private const int UPDATE_TYPE_CLOSE = 7;
		private const int UPDATE_TYPE_LAST_TRADE = 8;
		private const int UPDATE_TYPE_LAST_BID = 9;
		private const int UPDATE_TYPE_LAST_ASK = 10;
		private const int UPDATE_TYPE_VOLUME = 11;
		private const int UPDATE_TYPE_OI = 12;
		#endregion

		#region Pair
		private const int PAIR_TYPE_OPEN_RANGE = 0;
		private const int PAIR_TYPE_CLOSE_RANGE = 1;
		private const int PAIR_TYPE_LOW_HIGH = 2;
		private const int PAIR_TYPE_VOLUME_OI = 3;
		#endregion

		#endregion

		#region sizeof's
		/// <summary>
		/// Minimum MessageLength values that unlock each optional trailing block of a session
		/// update, checked in increasing order. A message shorter than
		/// SIZEOF_MTUPDATESESSION_WITH_VOLUME carries only the four prices and the trading date.
		/// </summary>
		private const int SIZEOF_MTUPDATESESSION_WITH_VOLUME = 22;
		private const int SIZEOF_MTUPDATESESSION_WITH_RANGE = 34;
		private const int SIZEOF_MTUPDATESESSION_WITH_VOLUMEMSB = 35;
		private const int SIZEOF_MTUPDATESESSION_WITH_TIME_HIGH_LOW = 39;
		private const int SIZEOF_MTUPDATESESSION_WITH_MARKER_PRICE = 42;
		private const int SIZEOF_CLEARSESSION_WITH_TRADINGDATE = 8;
		private const int SIZEOF_MTUPDATEOPTION_WITH_VOLUME = 33;
		private const int SIZEOF_CMDTY = 2;
		private const int SIZEOF_SYMBOLSUFFIX = 4;
		private const int SIZEOF_EXPIRATIONDATE = 2;
		private const int SIZEOF_NEXTCONTRACT = 3;
		private const int SIZEOF_LDOPTINDX = 2;
		private const int SIZEOF_STRIKE = 2;
		private const int SIZEOF_BATTIME = 3;
		private const int SIZEOF_TICKS = 2;
		private const int SIZEOF_COUPON = 4;
		private const int SIZEOF_MATURITY = 2;
		private const int SIZEOF_NEXTCPN = 2;
		private const int SIZEOF_CALLDATE = 2;
		private const int SIZEOF_SESSIONNUMBER = 1;
		private const int SIZEOF_UE_CTRLFLAG = 1;
		#endregion


		#region SKIPBYTES

		/// <summary>
		/// Bytes skipped after the instrument number, per contract type: 12 for futures (six 2-byte
		/// dates), 10 for cash, equities and study (four dates plus ticks), 16 for bonds (six dates
		/// plus a 4-byte coupon). Options skip 5 before and 5 after the price block.
		/// </summary>
		private const int SKIPBYTES_FUTURE = 6 * SIZEOF_EXPIRATIONDATE;
		private const int SKIPBYTES_CASH_EQUITIES_STUDY = 4 * SIZEOF_EXPIRATIONDATE + SIZEOF_TICKS;
		private const int SKIPBYTES_OPTION1 = 5;
		private const int SKIPBYTES_OPTION2 = 5;
		private const int SKIPBYTES_BOND = 6 * SIZEOF_EXPIRATIONDATE + SIZEOF_COUPON;
		private const int SKIPBYTES_CLEARCONTRACT = SIZEOF_SESSIONNUMBER;

		#endregion

		#region PriceConversion
		/// <summary>
		/// Raw prices are 24-bit. For instruments whose price can be negative, bit 23 is the sign
		/// and the exact value 0x800000 means no price; for the others a raw 0 means no price.
		/// PRICE_INVERT_VALUE is ORed in to sign-extend a negative value to a full long.
		/// </summary>
		private const int SIGNED_ZERO = 0x00800000;
		private const int UNSIGNED_ZERO = 0x00000000;
		private const int PRICE_INVERT_VALUE = unchecked((int)0xFF000000);

		#endregion

		#endregion

		#region fields
		/// <summary>
		/// Day zero for the 2-byte trading date fields; the word read from the message is added to
		/// it as a day count.
		/// </summary>
		private DateTime _baseTradingDT = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// Shared by all handlers. Its InstrumentParser is replaced at the start of each message
		/// and must be set before setPrice, setVolume or swapSessionHighAndLow run, because each of
		/// them reads it.
		/// </summary>
		private readonly InstrumentPriceConverter _priceConverter;
		private readonly IInstrumentParserContract _instrumentParserContract;
		private readonly IQPAdapter _QPAdapter;
		/// <summary>
		/// The message being parsed. Every handler assigns it on entry, and the private helpers
		/// read from its reader at the current position.
		/// </summary>
		private IParseMessageArgs _parseMessageData;
		/// <summary>
		/// Bit 0 of the indicative open control byte; the quote counts as active only when this bit
		/// is clear.
		/// </summary>
		private const int INDICATIVE_OPEN_NOT_ACTIVE_MASK = 0x01;
		#endregion

		/// <summary>
		/// Keeps the resolver and the adapter for later use; no handler is registered until Start
		/// is called.
		/// </summary>
		public QUAREVIA2005MTUpdateParser(IInstrumentParserContract instrumentParserContract, IQPAdapter QPAdapter)
		{
			_instrumentParserContract = instrumentParserContract;
			_QPAdapter = QPAdapter;
			_priceConverter = new InstrumentPriceConverter();
		}
		#region IRunnableComponent Members

		/// <summary>
		/// Binds handlers by message type and, for MTRealTimeData, also by subtype. Several
		/// subtypes share one handler: all composite subtypes go to parseMTUpdateSession, cash
		/// stock, equities and IOPV share the cash equities layout, and all six settlement subtypes
		/// go to parseMTUpdateSettlement.
		/// </summary>
		public void Start()
		{
			// Both field update message types share one parser, so their payloads are decoded the
			// same way.
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldUpdate, parseMTFieldUpdate);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldUpdate2, parseMTFieldUpdate);

			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTClearField, parseClearField);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldPairUpdate2, parseMTFieldPairUpdate);

			// Session updates packet
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateCompositeFutures, parseMTUpdateSession);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateCompositeNearby, parseMTUpdateSession);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateCompositeContinuousDay, parseMTUpdateSession);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateCompositeEquities, parseMTUpdateSession);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateCompositeCashStock, parseMTUpdateSession);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateCompositeStudy, parseMTUpdateSession);

			// Contract Updates UpdateFuture packet
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateFuture, parseMTUpdateFuture);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateCashStock, parseMTUpdateCashEquities);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateEquities, parseMTUpdateCashEquities);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateIOPV, parseMTUpdateCashEquities);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateStudy, parseMTUpdateStudy);

			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateOption, parseMTUpdateOption);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.UpdateBond, parseMTUpdateBond);

			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.ClearContract, parseMTClrMsg2005);

			// Settlements (Settle, SettleRef, IndexSettle, SynthSettle)
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.Settle, parseMTUpdateSettlement);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.SettleRef, parseMTUpdateSettlement);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.IndexSettle, parseMTUpdateSettlement);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.SynthSettle, parseMTUpdateSettlement);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.IndexSynthSettle, parseMTUpdateSettlement);
			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.SynthIndexSettle, parseMTUpdateSettlement);


			_QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTRealTimeData, QUAREVIA2005MsgSubType.IndicativeOpen, parseMTIndicativeOpen);
		}

		public void Stop()
		{
			// Passes this instance to the adapter's unregister call, the counterpart of the
			// registrations made in Start.
			_QPAdapter.UnregisterParseMessage(this);
		}

		#endregion

		/// <summary>
		/// Parses the session updates packet
		/// </summary>
		/// <remarks>
		///	SessionNumber can be (See bit mask MASK_DAYOFFSET_SESSION_UPDATE):
		///		0	- today session update
		///		1	- yesterday session update 
		///		0x80 - composite session update flag
		/// </remarks>
		/// <param name="parseMessageArgs">Session args</param>
		private void parseMTUpdateSession(IParseMessageArgs parseMessageArgs)
		{
			// Must come first, because swapSessionHighAndLow and the reads below go through
			// _parseMessageData.
			_parseMessageData = parseMessageArgs;
			// 3 - byte - cmdtyInstrNum
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(_parseMessageData.MessageReader.ReadTripField());
			if (_priceConverter.InstrumentParser != null)
			{
				// 1 - byte - Session
				int sessionNumber = _parseMessageData.MessageReader.ReadByteField();

				// Only composite updates are decoded. For example, a session byte of 0x01 lacks
				// bit 7, so the message is logged and dropped after only 4 bytes have been read.
				if ((sessionNumber & MASK_COMPOSITE_SESSION_UPDATE) == MASK_COMPOSITE_SESSION_UPDATE)
				{
					// A byte of 0x80 gives Today and 0x81 gives Yesterday; any other value in the
					// low three bits ends in the Unknown branch.
					DayOffsetType dayOffset = getDayOffset(sessionNumber, MASK_DAYOFFSET_SESSION_UPDATE, TODAY_SESSION_UPDATE, YESTERDAY_SESSION_UPDATE);
					if (dayOffset != DayOffsetType.Unknown)
					{
						SessionMTData sessionData = new SessionMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
						sessionData.DayOffset = dayOffset;
						// 3 - byte - SessionHigh
						sessionData.High = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// 3 - byte - SessionLow
						sessionData.Low = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// Runs before Open and Close are read, and swaps High and Low only when
						// both are set and arrive inverted.
						swapSessionHighAndLow(sessionData);
						// 3 - byte - SessionOpen
						sessionData.Open = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// 3 - byte - SessionClose
						sessionData.Close = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// 2 - byte - TradingDate
						sessionData.TradingDate = _baseTradingDT.AddDays(_parseMessageData.MessageReader.ReadWordField());
						// Each optional block below is read only when MessageLength reaches its
						// size constant. A length of 34 yields daily volume and the four range
						// prices, but leaves the volume MSB, the times of high and low and the
						// marker price unset.
						if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_VOLUME)
						{
							//  3 - byte - DailyVolume
							sessionData.DailyVolume = (ulong)_parseMessageData.MessageReader.ReadTripField();
							if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_RANGE)
							{
								// 3 - byte - OpenRangeLow
								sessionData.OpenRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
								// 3 - byte - OpenRangeHigh
								sessionData.OpenRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
								// 3 - byte - CloseRangeLow
								sessionData.CloseRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
								// 3 - byte - CloseRangeHigh
								sessionData.CloseRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
								if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_VOLUMEMSB)
								{
									// 1 - byte - IsNewsBit / DailyVolume MSB
									ulong VolumeHighByteIsNewsBitMsb = (ulong)_parseMessageData.MessageReader.ReadByteField();
									// The extra byte becomes bits 24..31 of the volume: a 3-byte
									// volume of 0x000010 with a high byte of 0x02 gives
									// 0x02000010, which is 33554448.
									sessionData.DailyVolume |= (VolumeHighByteIsNewsBitMsb << 24);
									if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_TIME_HIGH_LOW)
									{
										// Times of high and low are stored as the raw 2-byte
										// words, with no conversion.
										sessionData.TimeOfHigh = (uint)_parseMessageData.MessageReader.ReadWordField();
										sessionData.TimeOfLow = (uint)_parseMessageData.MessageReader.ReadWordField();
										if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_MARKER_PRICE)
										{
											sessionData.MarkerPrice = setPrice(_parseMessageData.MessageReader.ReadTripField());
										}
									}
								}
							}
						}
						// Reached only for resolved, composite messages with a known day; every
						// other path leaves the output list untouched.
						_parseMessageData.ParsedObjectList.Add(sessionData);
					}
					else
					{
						Log.Debug("QPAdapter: Undefined day offset , ignoring message ");
					}
				}
				else
				{
					Log.Debug("QPAdapter: Received message is a not composite session update, ignoring message ");
				}
			}
		}

		/// <summary>
		/// Future layout after the instrument number: 12 skipped bytes, the indicator with a trade
		/// or settlement price, then bid, ask, up and down ticks, and finally a 3-byte yesterday
		/// open interest.
		/// </summary>
		private void parseMTUpdateFuture(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			// Returns null and nothing is added when the instrument number does not resolve; the 3
			// bytes are consumed either way.
			ContractMTData contractMTData = getContractMTData();
			if (contractMTData != null)
			{
				// 12 - byte - skip expiration dates
				_parseMessageData.MessageReader.SkipBytes(SKIPBYTES_FUTURE);
				fillBATPrices_Ticks(contractMTData);
				// 3 - byte - YesterdayOI
				contractMTData.YesterdayOpenInterest = (ulong)_parseMessageData.MessageReader.ReadTripField();
				// fill message
				_parseMessageData.ParsedObjectList.Add(contractMTData);
			}
		}

		/// <summary>
		/// Shared by the cash stock, equities and IOPV subtypes: 10 skipped bytes, then the price
		/// block and ticks, with no open interest.
		/// </summary>
		private void parseMTUpdateCashEquities(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			ContractMTData contractMTData = getContractMTData();
			if (contractMTData != null)
			{
				// 10 - byte - skip next contract and expiration dates
				_parseMessageData.MessageReader.SkipBytes(SKIPBYTES_CASH_EQUITIES_STUDY);
				fillBATPrices_Ticks(contractMTData);
				// fill message
				_parseMessageData.ParsedObjectList.Add(contractMTData);
			}
		}

		/// <summary>
		/// Study updates carry a single last trade after the 10 skipped bytes. The indicator is not
		/// read from the message but derived from whether that price is set.
		/// </summary>
		private void parseMTUpdateStudy(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			ContractMTData contractMTData = getContractMTData();
			if (contractMTData != null)
			{
				// 10 - byte - skip expiration dates
				_parseMessageData.MessageReader.SkipBytes(SKIPBYTES_CASH_EQUITIES_STUDY);
				// 3 - byte - LastTrade
				contractMTData.LastTrade = setPrice(_parseMessageData.MessageReader.ReadTripField());
				// Indicator byte
				verifyLastPriceIndicator(contractMTData, Bate.Trade, contractMTData.LastTrade);
				// fill message
				_parseMessageData.ParsedObjectList.Add(contractMTData);
			}
		}

		/// <summary>
		/// Option layout: 5 skipped bytes, the price block without ticks, 5 more skipped bytes,
		/// yesterday open interest and yesterday volume, then today's volume only in messages of at
		/// least 33 bytes.
		/// </summary>
		private void parseMTUpdateOption(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			ContractMTData contractMTData = getContractMTData();
			if (contractMTData != null)
			{
				// 5 - byte - skip expiration date, ldoptindx, strike
				_parseMessageData.MessageReader.SkipBytes(SKIPBYTES_OPTION1);
				fillBATPrices(contractMTData);
				// 5 - byte - skip option expiration date and ticks
				_parseMessageData.MessageReader.SkipBytes(SKIPBYTES_OPTION2);
				// 6 - byte - YesterdayOI and YesterdayVolume
				contractMTData.YesterdayOpenInterest = (ulong)_parseMessageData.MessageReader.ReadTripField();
				contractMTData.YesterdayDailyVolume = (ulong)_parseMessageData.MessageReader.ReadTripField();
				// 3 - byte - DailyVolume
				if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATEOPTION_WITH_VOLUME)
				{
					contractMTData.DailyVolume = (ulong)_parseMessageData.MessageReader.ReadTripField();
				}
				// fill message
				_parseMessageData.ParsedObjectList.Add(contractMTData);
			}
		}

		/// <summary>
		/// Bond layout: 16 skipped bytes for dates and coupon, then the price block with up and
		/// down ticks.
		/// </summary>
		private void parseMTUpdateBond(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			ContractMTData contractMTData = getContractMTData();
			if (contractMTData != null)
			{
				// 16 - byte - skip expiration dates and coupon info
				_parseMessageData.MessageReader.SkipBytes(SKIPBYTES_BOND);
				fillBATPrices_Ticks(contractMTData);
				// fill message
				_parseMessageData.ParsedObjectList.Add(contractMTData);
			}
		}

		/// <summary>
		/// Parses the clear contract packet
		/// </summary>
		/// <remarks>
		///	SessionNumber can be:
		///		1	- today session update
		///		2	- yesterday session update 
		/// </remarks>
		/// <param name="parseMessageArgs">Session args</param>
		private void parseMTClrMsg2005(IParseMessageArgs parseMessageArgs)
		{
			// The session byte here does double duty: its low two bits give the day and its top
			// two bits give the clear request.
			_parseMessageData = parseMessageArgs;
			// 3 - byte - cmdtyInstrNum (InstrumId)
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(_parseMessageData.MessageReader.ReadTripField());
			if (_priceConverter.InstrumentParser != null)
			{
				// 1 - byte - Session number and ClearField
				int sessionNumber = _parseMessageData.MessageReader.ReadByteField();
				// convert to day offset
				DayOffsetType dayOffset = getDayOffset(sessionNumber, MASK_CLEAR_DAYOFFSET, CLEAR_TODAY_COMPOSITE_SESSION, CLEAR_YESTERDAY_COMPOSITE_SESSION);
				if (dayOffset == DayOffsetType.Unknown)
				{
					Log.Debug("QPAdapter: Received clear contract message is not composite session message, ignoring message ");
					return;
				}
				ClearData clearData = new ClearData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
				clearData.DayOffset = dayOffset;
				// Keeps bits 6 and 7. When bit 6 is set it is widened with MASK_CLEAR_DATA_PRICES,
				// so 0x40 becomes 0x47 and 0xC0 becomes 0xC7, while 0x80 alone passes unchanged.
				byte clearField = (byte)(sessionNumber & MASK_CLEAR_BESTBIDASK);
				if ((clearField & MASK_CLEAR_DATA) == MASK_CLEAR_DATA)
				{
					clearField |= MASK_CLEAR_DATA_PRICES;
				}
				clearData.SetClearFlags(clearField);
				// 1 - byte - Skip mktId
				_parseMessageData.MessageReader.SkipBytes(SIZEOF_SESSIONNUMBER);
				// The trading date is read only when the message is exactly 8 bytes long; any
				// other length leaves it unset.
				if (_parseMessageData.MessageLength == SIZEOF_CLEARSESSION_WITH_TRADINGDATE)
				{
					clearData.TradingDate = _baseTradingDT.AddDays(_parseMessageData.MessageReader.ReadWordField());
				}
				_parseMessageData.ParsedObjectList.Add(clearData);
			}
		}

		/// <summary>
		/// Emits a SessionMTData that carries only the day and the settlement price, for every
		/// settlement subtype.
		/// </summary>
		private void parseMTUpdateSettlement(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			// 3 - byte - cmdtyInstrNum
			var cNum = _parseMessageData.MessageReader.ReadTripField();
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cNum);
			if (_priceConverter.InstrumentParser == null)
			{
				return;
			}

			// 1 - byte - Session
			int sessionNumber = _parseMessageData.MessageReader.ReadByteField();

			// Same composite-bit gate as in session updates: a byte of 0x81 passes as Yesterday,
			// while 0x01 is dropped.
			if ((sessionNumber & MASK_COMPOSITE_SESSION_UPDATE) != MASK_COMPOSITE_SESSION_UPDATE)
			{
				Log.Debug("QPAdapter: Received message is a not composite session update, ignoring message.");
				return;
			}

			DayOffsetType dayOffset = getDayOffset(sessionNumber, MASK_DAYOFFSET_SESSION_UPDATE, TODAY_SESSION_UPDATE, YESTERDAY_SESSION_UPDATE);
			// getDayOffset returns only Today, Yesterday or Unknown, so this test drops exactly
			// the Unknown case.
			if ((dayOffset != DayOffsetType.Today) && (dayOffset != DayOffsetType.Yesterday))
			{
				Log.Debug("QPAdapter: Undefined or wrong day offset, only Today and Yesterday are valid. Ignoring message.");
				return;
			}

			// The settlement goes through setPrice, so a raw 0, or 0x800000 for signed
			// instruments, becomes PriceNotSet instead of a scaled value.
			SessionMTData sessionData = new SessionMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
			// save the Day Offset to place data to proper cash
			sessionData.DayOffset = dayOffset;
			// Get Settlement price
			sessionData.Settlement = setPrice(_parseMessageData.MessageReader.ReadTripField());

			_parseMessageData.ParsedObjectList.Add(sessionData);
		}

		/// <summary>
		/// Reads a fixed body after the instrument number: a control byte, a 4-byte price and a
		/// 4-byte order size. All three are read whatever the active bit says.
		/// </summary>
		private void parseMTIndicativeOpen(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			// 3 - byte - contract identifier
			var cNum = _parseMessageData.MessageReader.ReadTripField();
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cNum);
			if (_priceConverter.InstrumentParser == null)
			{
				return;
			}
			// 1 - byte - UpdateControl (control flags for following fields )
			var sessionNumber = _parseMessageData.MessageReader.ReadByteField();
			//1 - if current message contain price
			bool active = (sessionNumber & INDICATIVE_OPEN_NOT_ACTIVE_MASK) == 0;
			// 4 bytes - price
			var price = _parseMessageData.MessageReader.ReadDWordField();
			// 4 bytes - order size
			var orderSize = _parseMessageData.MessageReader.ReadDWordField();

			// The 4-byte price is decoded by setPrice like the 3-byte ones, while the order size
			// is passed on raw.
			IndicativeOpen indicativeOpen = new IndicativeOpen(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp, setPrice(price), orderSize, active);
			_parseMessageData.ParsedObjectList.Add(indicativeOpen);
		}

		/// <summary>
		/// Decodes one field chosen by the low nibble of the type byte and emits a single object
		/// holding only that field; the upper nibble is ignored.
		/// </summary>
		private void parseMTFieldUpdate(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			// 3 - byte - cmdtyInstrNum
			var cNum = _parseMessageData.MessageReader.ReadTripField();
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cNum);
			if (_priceConverter.InstrumentParser == null)
			{
				return;
			}

			// 1 - type and value
			int updateType = _parseMessageData.MessageReader.ReadByteField() & MASK_UPDATETYPE_MTFIELDUPDATE;

			// Codes 0..7 share one SessionMTData path with an inner switch that fills only the
			// named field from a single 3-byte price.
			switch (updateType)
			{
				case UPDATE_TYPE_OPEN_RANGE_HIGH:
				case UPDATE_TYPE_OPEN_RANGE_LOW:
				case UPDATE_TYPE_CLOSE_RANGE_HIGH:
				case UPDATE_TYPE_CLOSE_RANGE_LOW:
				case UPDATE_TYPE_HIGH:
				case UPDATE_TYPE_LOW:
				case UPDATE_TYPE_OPEN:
				case UPDATE_TYPE_CLOSE:
					var sessionUpdate = new SessionMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
					// 3 - byte - value
					double value = setPrice(_parseMessageData.MessageReader.ReadTripField());
					switch (updateType)
					{
						case UPDATE_TYPE_OPEN_RANGE_HIGH:
							sessionUpdate.OpenRangeHigh = value;
							break;
						case UPDATE_TYPE_OPEN_RANGE_LOW:
							sessionUpdate.OpenRangeLow = value;
							break;
						case UPDATE_TYPE_CLOSE_RANGE_HIGH:
							sessionUpdate.CloseRangeHigh = value;
							break;
						case UPDATE_TYPE_CLOSE_RANGE_LOW:
							sessionUpdate.CloseRangeLow = value;
							break;
						case UPDATE_TYPE_HIGH:
							sessionUpdate.High = value;
							break;
						case UPDATE_TYPE_LOW:
							sessionUpdate.Low = value;
							break;
						case UPDATE_TYPE_OPEN:
							sessionUpdate.Open = value;
							break;
						case UPDATE_TYPE_CLOSE:
							sessionUpdate.Close = value;
							break;
					}
					_parseMessageData.ParsedObjectList.Add(sessionUpdate);
					break;
				// Volume goes to the session's DailyVolume or to the contract's
				// YesterdayDailyVolume, depending on the instrument's ContractVolumeForToday flag;
				// setVolume applies the same rule.
				case UPDATE_TYPE_VOLUME:
					if (_priceConverter.InstrumentParser.ContractVolumeForToday)
					{
						// ReSharper disable once PossibleNullReferenceException
						var sessionData = new SessionMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
						sessionData.DailyVolume = (ulong)_parseMessageData.MessageReader.ReadTripField();
						_parseMessageData.ParsedObjectList.Add(sessionData);
					}
					else
					{
						// ReSharper disable once PossibleNullReferenceException
						var contractMTData = new ContractMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
						contractMTData.YesterdayDailyVolume = (ulong)_parseMessageData.MessageReader.ReadTripField();
						// fill message
						_parseMessageData.ParsedObjectList.Add(contractMTData);
					}
					break;
				// Contract fields: last trade, bid and ask also set LastPriceIndicator to that
				// side, or to Undefined when the price is unset; OI is stored without price
				// conversion.
				default:
					var contractData = new ContractMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
					switch (updateType)
					{
						case UPDATE_TYPE_LAST_TRADE:
							contractData.LastTrade = setPrice(_parseMessageData.MessageReader.ReadTripField());
							verifyLastPriceIndicator(contractData, Bate.Trade, contractData.LastTrade);
							break;
						case UPDATE_TYPE_LAST_BID:
							contractData.LastBid = setPrice(_parseMessageData.MessageReader.ReadTripField());
							verifyLastPriceIndicator(contractData, Bate.Bid, contractData.LastBid);
							break;
						case UPDATE_TYPE_LAST_ASK:
							contractData.LastAsk = setPrice(_parseMessageData.MessageReader.ReadTripField());
							verifyLastPriceIndicator(contractData, Bate.Ask, contractData.LastAsk);
							break;
						case UPDATE_TYPE_OI:
							contractData.YesterdayOpenInterest = (ulong)_parseMessageData.MessageReader.ReadTripField();
							break;
						default:
							// Codes 13..15 are logged, and the method returns before anything is
							// added and before the 3-byte value is read.
							Log.Warn("QPAdapter: Unsupported field updateType {0}", updateType);
							return;
					}
					_parseMessageData.ParsedObjectList.Add(contractData);
					break;
			}
		}

		/// <summary>
		/// Reads two 3-byte values whose meaning is chosen by the low two bits of the type byte.
		/// </summary>
		private void parseMTFieldPairUpdate(IParseMessageArgs parseMessageArgs)
		{
			_parseMessageData = parseMessageArgs;
			// 3 - byte - cmdtyInstrNum
			var cNum = _parseMessageData.MessageReader.ReadTripField();
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cNum);
			if (_priceConverter.InstrumentParser == null)
			{
				return;
			}

			// 1 - byte - type and value
			int pairType = _parseMessageData.MessageReader.ReadByteField() & MASK_UPDATETYPE_MTFIELDPAIRUPDATE;

			// Types 0..2 fill session pairs. Their wire orders differ: the range pairs arrive high
			// then low, while the low/high pair arrives low then high.
			if (pairType <= PAIR_TYPE_LOW_HIGH)
			{
				var sessionData = new SessionMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
				switch (pairType)
				{
					case PAIR_TYPE_OPEN_RANGE:
						// 3 - byte - first value
						sessionData.OpenRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// 3 - byte - second value
						sessionData.OpenRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
						break;
					case PAIR_TYPE_CLOSE_RANGE:
						// 3 - byte - first value
						sessionData.CloseRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// 3 - byte - second value
						sessionData.CloseRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
						break;
					case PAIR_TYPE_LOW_HIGH:
						// 3 - byte - first value
						sessionData.Low = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// 3 - byte - second value
						sessionData.High = setPrice(_parseMessageData.MessageReader.ReadTripField());
						// Only the low/high pair is checked for inversion, because it is the only
						// pair that sets High and Low.
						swapSessionHighAndLow(sessionData);
						break;
				}
				_parseMessageData.ParsedObjectList.Add(sessionData);
			}
			else if (pairType == PAIR_TYPE_VOLUME_OI)
			{
				// Volume/OI pair: the first value goes to today's or yesterday's volume through
				// setVolume, and the second is yesterday's open interest.
				var contractMTData = new ContractMTData(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
				// 3 - byte - Get Volume. Could be either yesterday or today. true - today volume, false - Yesterday Volume
				setVolume(contractMTData, (ulong)_parseMessageData.MessageReader.ReadTripField());
				// 3 - byte - Yesterday Open Interest
				contractMTData.YesterdayOpenInterest = (ulong)_parseMessageData.MessageReader.ReadTripField();
				// fill message
				_parseMessageData.ParsedObjectList.Add(contractMTData);
			}
			else
			{
				Log.Warn("QPAdapter: Message CustMTFieldPair2005 with unsupported PAIR_TYPE {0}", pairType);
			}
		}

		/// <summary>
		/// Parses the clear field packet
		/// </summary>
		/// <param name="parseMessageArgs">ClearField args</param>
		private void parseClearField(IParseMessageArgs parseMessageArgs)
		{
			// Maps one clear byte either to a best bid/ask reset or to ClearData flags, never to
			// both.
			_parseMessageData = parseMessageArgs;

			// 3 - byte - cmdtyInstrNum
			var cNum = _parseMessageData.MessageReader.ReadTripField();
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cNum);
			if (_priceConverter.InstrumentParser == null)
			{
				return;
			}

			// 1 - byte - ClearFlags
			// The byte contains a BitField with the following bits that indicate fields that should be cleared. 0 = VIO;
			// 1 = Open range; 2 = IndexedRange; 3 = Close range; 4 = open price; 5 = close price; 6 BidAskData; 7 - PositionData.
			int clearField = _parseMessageData.MessageReader.ReadByteField() & MASK_CLEAR_FIELD;

			// Either bid/ask bit takes this branch and emits only a BestBidAsk, so any other clear
			// bits in the same byte are not passed on; for example 0xC8 clears bid and ask, and
			// bit 3 is not forwarded.
			if ((clearField & MASK_CLEAR_BESTBIDASK) != 0)
			{
				// Starts with both sides null and SalesProperty Combined; only a side whose bit is
				// set gets a pair flagged true with PriceNotSet and VolumeNotSet.
				var bestBidAsk = new BestBidAsk(
					_parseMessageData.PacketHeader.Timestamp,
					_priceConverter.InstrumentParser.InstrumentId,
					null,
					null)
				{
					SalesProperty = SalesProperty.Combined
				};

				if ((clearField & MASK_CLEAR_BESTBID) == MASK_CLEAR_BESTBID)
				{
					bestBidAsk.BestBid = new Domain.Data.Basic.PriceVolumePair(true, QuoteBase.PriceNotSet, QuoteBase.VolumeNotSet);
				}
				if ((clearField & MASK_CLEAR_BESTASK) == MASK_CLEAR_BESTASK)
				{
					bestBidAsk.BestAsk = new Domain.Data.Basic.PriceVolumePair(true, QuoteBase.PriceNotSet, QuoteBase.VolumeNotSet);
				}
				_parseMessageData.ParsedObjectList.Add(bestBidAsk);
			}
			else
			{
				ClearData clearData = new ClearData(_priceConverter.InstrumentParser.InstrumentId,
													_parseMessageData.PacketHeader.Timestamp);
				// Without the bid/ask bits, only bits 3..5 can remain, and they are shifted down
				// for ClearData: 0x18 becomes 0x03.
				clearData.SetClearFlags((byte)(clearField >> 3));
				_parseMessageData.ParsedObjectList.Add(clearData);
			}
		}

		/// <summary>
		/// Resets the indicator to Undefined when the price it names (trade, settlement, bid or
		/// ask) is PriceNotSet; any other indicator value is left as it is.
		/// </summary>
		private static void verifyLastPriceIndicator(ContractMTData data)
		{
			if (data.LastTrade == MTUpdateBase.PriceNotSet && data.LastPriceIndicator == Bate.Trade ||
				data.LastSettlement == MTUpdateBase.PriceNotSet && data.LastPriceIndicator == Bate.Settlement ||
				data.LastBid == MTUpdateBase.PriceNotSet && data.LastPriceIndicator == Bate.Bid ||
				data.LastAsk == MTUpdateBase.PriceNotSet && data.LastPriceIndicator == Bate.Ask)
			{
				data.LastPriceIndicator = Bate.Undefined;
			}
		}

		/// <summary>
		/// Used where a single price was read on its own: the indicator becomes the given side if
		/// that price is set, otherwise Undefined.
		/// </summary>
		private static void verifyLastPriceIndicator(ContractMTData data, Bate bate, double price)
		{
			if (price == MTUpdateBase.PriceNotSet)
			{
				data.LastPriceIndicator = Bate.Undefined;
			}
			else
			{
				data.LastPriceIndicator = bate;
			}
		}

		/// <summary>
		/// Decodes a raw price for the current instrument. Signed example: 0xFFFFFF has bit 23 set,
		/// and ORing in 0xFF000000 sign-extended to a long gives -1 before scaling, while 0x000005
		/// stays 5. The exact value 0x800000 returns PriceNotSet and is never scaled; for unsigned
		/// instruments only 0 is treated that way.
		/// </summary>
		private double setPrice(long price)
		{
			if (_priceConverter.InstrumentParser.PriceCanBeNegative)
			{
				if (price == SIGNED_ZERO)
				{
					return MTUpdateBase.PriceNotSet;
				}
				if ((price & SIGNED_ZERO) == SIGNED_ZERO)
				{
					price |= PRICE_INVERT_VALUE;
				}
			}
			else
			{
				if (price == UNSIGNED_ZERO)
				{
					return MTUpdateBase.PriceNotSet;
				}
			}
			return _priceConverter.ScalePrice(price);
		}

		/// <summary>
		/// Places a volume by the instrument's ContractVolumeForToday flag: today's DailyVolume
		/// when it is set, YesterdayDailyVolume otherwise.
		/// </summary>
		private void setVolume(ContractMTData contractMTData, ulong volume)
		{
			if (_priceConverter.InstrumentParser.ContractVolumeForToday)
			{
				contractMTData.DailyVolume = volume;
			}
			else
			{
				contractMTData.YesterdayDailyVolume = volume;
			}
		}

		/// <summary>
		/// Reads the 3-byte instrument number from the current message and also sets the
		/// converter's InstrumentParser, so a caller can use setPrice right after a non-null
		/// return.
		/// </summary>
		private ContractMTData getContractMTData()
		{
			ContractMTData contractMTData = null;
			// 3 - byte - cmdtyInstrNum
			_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(_parseMessageData.MessageReader.ReadTripField());
			if (_priceConverter.InstrumentParser != null)
			{
				contractMTData = new ContractMTData(_priceConverter.InstrumentParser.InstrumentId,
													_parseMessageData.PacketHeader.Timestamp);
			}
			return contractMTData;
		}

		/// <summary>
		/// Masks first, then compares. With mask 0x03, today 1 and yesterday 2, a byte of 0xC2
		/// masks to 2 and so gives Yesterday.
		/// </summary>
		private static DayOffsetType getDayOffset(int sessionNumber, int maskDayOffset, int todaySession, int yesterdaySession)
		{
			int dayOffsetFlag = sessionNumber & maskDayOffset;
			// convert to day offset
			if (dayOffsetFlag == todaySession)
			{
				return DayOffsetType.Today;
			}
			if (dayOffsetFlag == yesterdaySession)
			{
				return DayOffsetType.Yesterday;
			}
			return DayOffsetType.Unknown;
		}

		/// <summary>
		/// The order matters: on the wire the price block comes before the up and down ticks.
		/// </summary>
		private void fillBATPrices_Ticks(ContractMTData contractMTData)
		{
			fillBATPrices(contractMTData);
			fillUpDownTicks(contractMTData);
		}

		/// <summary>
		/// Reads 10 bytes: the indicator, one 3-byte price stored as the settlement when the
		/// indicator is Settlement and as the last trade otherwise, then bid and ask.
		/// </summary>
		private void fillBATPrices(ContractMTData contractMTData)
		{
			// 1 - byte - read indicator
			contractMTData.LastPriceIndicator = (Bate)(_parseMessageData.MessageReader.ReadByteField() & MASK_BATE_SETTLEMENT_TRADE);
			if (contractMTData.LastPriceIndicator == Bate.Settlement)
			{
				// 3 - byte - last settlement
				contractMTData.LastSettlement = setPrice(_parseMessageData.MessageReader.ReadTripField());
			}
			else
			{
				// 3 - byte - last trade
				contractMTData.LastTrade = setPrice(_parseMessageData.MessageReader.ReadTripField());
			}
			// 6 - byte - last bid and last ask
			contractMTData.LastBid = setPrice(_parseMessageData.MessageReader.ReadTripField());
			contractMTData.LastAsk = setPrice(_parseMessageData.MessageReader.ReadTripField());

			// Runs after all four prices, so the indicator is reset if the price it points at
			// arrived unset.
			verifyLastPriceIndicator(contractMTData);
		}

		/// <summary>
		/// Two 2-byte words: up ticks first, then down ticks.
		/// </summary>
		private void fillUpDownTicks(ContractMTData contractMTData)
		{
			// 4 - byte - up and down ticks
			contractMTData.UpTicks = (uint)_parseMessageData.MessageReader.ReadWordField();
			contractMTData.DownTicks = (uint)_parseMessageData.MessageReader.ReadWordField();
		}

		/// <summary>
		/// Swaps with a warning only when both prices are set and inverted: High 10.5 with Low 11
		/// becomes High 11 with Low 10.5, and if either is PriceNotSet nothing changes. The log
		/// reads the shared converter and the current message, so the method belongs inside a
		/// handler call.
		/// </summary>
		private void swapSessionHighAndLow(SessionMTData session)
		{
			if (session.High != MTUpdateBase.PriceNotSet && session.Low != MTUpdateBase.PriceNotSet &&
				session.High < session.Low)
			{
				Log.Warn(
					"QPAdapter: High is less than Low in session update, swapping. HIGH/LOW {0} / {1}; InstrumentId = {2}; PacketHeader={3}; DayOffset={4}; ",
					session.High,
					session.Low,
					_priceConverter.InstrumentParser.InstrumentId,
					_parseMessageData.PacketHeader,
					session.DayOffset);
				double swap = session.High;
				session.High = session.Low;
				session.Low = swap;
			}
		}
	}
}
