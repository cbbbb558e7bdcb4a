/*
 * Decodes bit-packed QUAREVIA2005 messages into trade, bid/ask, settlement, indicative-open,
 * work-up and DoM objects, and appends each result to the message's ParsedObjectList. Start
 * registers one handler per message type with the IQPAdapter. Each handler first stores the
 * message args in _parseMessageData and points the shared _priceConverter at the instrument
 * resolved from the message, and every helper relies on both being set. Fields are read strictly
 * in wire order from MessageReader, so skipped or unused fields must still be consumed to keep
 * later fields aligned. DoM messages can arrive in several parts, and _domMessage and _domBook
 * carry state between calls until the last part completes the book.
 */
using System;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Service.QPAdapter.Messages;
using QUAREVIA.Market.Service.QPAdapterContract;
using QUAREVIA.Market.Service.QPAdapterContract.InstrumentConfiguration;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Market.Domain.QPAdapter.Data;
using QUAREVIA.Market.Service.QPAdapter.Helpers;

namespace QUAREVIA.Market.Service.QPAdapter.Parsers
{
    /// <summary>
    ///     Class for parsing the quote update message, and post the corresponding data to the receiver interface
    /// </summary>
    public class QUAREVIA2005QuoteParser : IRunnableComponent
    {
        /// <summary>
        /// Unless a name ends in BYTE or BYTES, these constants are bit widths passed to
        /// ReadBitField/SkipBits, or bit masks; changing one shifts every field read after it.
        /// </summary>
        private const int BAT = 2;
        private const int SALES_COND = 6;
        private const int CUR_SES_NUM = 3;
        private const int DAY_OFFSET = 3;
        private const int DAY_OFFSET_SMALL = 1;
        private const int CNUM_SMALL = 14;
        private const int FLAT_FILTER = 1;
        private const int FLAT_FILTER_DOUBLE = 2;
        private const int IS_FAST = 1;
        private const int CID = 8;
        private const int FIXED_PRICE_18 = 18;
        private const int FIXED_PRICE_17 = 17;
        private const int FIXED_PRICE_16 = 16;
        private const int FIXED_PRICE_14 = 14;
        private const int FIXED_PRICE_DELTA_10 = 10;
        private const int FIXED_VOLUME_11 = 11;
        private const int FIXED_VOLUME_19 = 19;
        private const int FIXED_VOLUME_10 = 10;
        private const int FIXED_VOLUME_9 = 9;
        /// <summary>
        /// Each width field is 5 bits, so a variable-width price or volume that follows it can be 0
        /// to 31 bits long.
        /// </summary>
        private const int VARIABLE_PV_FIELD_SIZE = 5;
        /// <summary>
        /// Masks applied to the work-up state byte: 7 keeps the low three bits as the state, 8
        /// selects the direction bit and 16 the ordered bit.
        /// </summary>
        private const int WORKUP_STATE_ORDERED = 16;
        private const int WORKUP_STATE = 7;
        private const int WORKUP_STATE_DIRECTION = 8;
        private const int WORKUP_MSG_MIN_LENGTH = 7;
        /// <summary>
        /// Minimums added to the variable and bitmap DoM width fields, so a 5-bit field value of 0
        /// still means a 2-bit price delta or a 3-bit volume.
        /// </summary>
        private const int DM_MIN_PRICE_BITS = 2;
        private const int DM_MIN_SIZE_BITS = 3;
        private const int DM_INC_BITMAP = 10;
        /// <summary>
        /// Five header bytes are the 4-byte invariant id plus one byte of flag and subtype bits (1
        /// continuation + 1 full replacement + 1 unused + 5 subtype = 8 bits).
        /// </summary>
        private const int HEADER_LENGTH_BYTES = 5;
        private const int DOMHEADER_INVARIANTID_LEN_BYTE = 4;
        private const int DOMHEADER_CONTINUATION_LEN_BIT = 1;
        private const int DOMHEADER_FULLREPLACEMENT_LEN_BIT = 1;
        private const int DOMHEADER_SUBTYPE_LEN_BIT = 5;
        private const int DOMHEADER_UNUSED_LEN_BIT = 1;
        /// <summary>
        /// Current index and total message count take 4 bits each, which together fill the extra
        /// header byte that only continuation messages carry.
        /// </summary>
        private const int DOMHEADER_CURRENTINDEX_LEN_BIT = 4;
        private const int DOMHEADER_TOTALMESSAGE_LEN_BIT = 4;
        private const int SINGLE_NOTUSED_BITS = 3;
        private const int SINGLE_BATE_BIT = 1;
        private const int SINGLE_PRICE_LEN_BIT = 2;
        private const int SINGLE_VOLUME_LEN_BIT = 2;
        private const int DOUBLE_BATE_BIT = 2;
        private const int DOUBLE_PRICE_LEN_BIT = 2;
        private const int DOUBLE_PRICEDELTA_LEN_BIT = 2;
        private const int DOUBLE_VOLUME_LEN_BIT = 2;
        private const int VARIABLE_PRICEDELTA_LEN_BIT = 5;
        private const int VARIABLE_VOLUME_LEN_BIT = 5;
        /// <summary>
        /// The 3-bit bitmap size field gives (value + 1) * DM_INC_BITMAP / 2 bits per side, so each
        /// bitmap is 5 to 40 bits wide.
        /// </summary>
        private const int BITMAP_BITMAPSIZE_LEN_BIT = 3;
        private const int BITMAP_VOLUME_LEN_BIT = 5;
        /// <summary>
        /// Base prices in DoM messages are 3 bytes, which is the 24 bits given to
        /// SignInstrumentPrice through TRIP_FIELD_LENGTH.
        /// </summary>
        private const int DOM_TRIP_BYTE = 3;
        private const int TRIP_FIELD_LENGTH = 24;

        #region Sales condition

        /// <summary>
        /// Coarse category that decides which object createQuoteBySalesCondition builds; every
        /// entry of SALES_CONDITION_TABLE is one of these five values.
        /// </summary>
        private enum SalesCondition : byte
        {
            Trade = 0,
            Bid = 1,
            Ask = 2,
            Settlement = 3,
            BidAsk = 4,
        }

        /// <summary>
        ///     QUAREVIA2005 - Summary and Series Book Trade message.
        ///     The SalesCondition field value provides additional information about a trade.
        ///     Below given the SALES_CONDITION_TABLE is a mapping from QUAREVIA2005's 64 values to the 5 values of
        ///     the SalesCondition enum
        /// </summary>
        private static readonly SalesCondition[] SALES_CONDITION_TABLE = new SalesCondition[64]
            {
                SalesCondition.Trade,       // no flags [0]

                SalesCondition.Bid,         // delayed_best_bid
                SalesCondition.Ask,         // delayed_best_ask
                SalesCondition.Settlement,  // delayed_settlement
                SalesCondition.Settlement,  // delayed_settlement

                SalesCondition.BidAsk,      // delayed_bid_width

                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None

                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None

                SalesCondition.Bid,         // best_bid
                SalesCondition.Ask,         // best_ask

                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None

                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None

                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None

                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None

                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None
                SalesCondition.Trade,       // None

                SalesCondition.Trade,         // None
                SalesCondition.Trade,         // None
                SalesCondition.Trade,         // None
                SalesCondition.Trade,         // None
                SalesCondition.Settlement,    // settlement
                SalesCondition.BidAsk,        // bid_width
                SalesCondition.Bid,           // implied_bid
                SalesCondition.Ask,           // implied_ask

            };

        /// <summary>
        /// Only quotes that are a TradeBase receive the contributor id and fast flag; for any other
        /// quote type the method returns without changing anything.
        /// </summary>
        private static void setTradeBaseFields( QuoteBase quote, bool isFast, int cid)
        {
            var tradeBase = quote as TradeBase;
            if (tradeBase == null)
                return;
            tradeBase.ContributorId = cid;
            tradeBase.IsFast = isFast;
        }

        #endregion Sales condition

        /// <summary>
        /// The book being filled by a multi-part DoM message; it is created on part 1 and reused by
        /// later parts until parse reports completion.
        /// </summary>
        private DoM _domBook;
        /// <summary>
        /// One converter is shared by all handlers, and each handler reassigns its InstrumentParser
        /// before any price is signed or scaled, so a handler must never scale before resolving its
        /// instrument.
        /// </summary>
        private InstrumentPriceConverter _priceConverter;
        /// <summary>
        /// Holds DoM header state across calls (invariant id, continuation, index, total, remaining
        /// length), so continuation parts are checked against the part before them.
        /// </summary>
        private DomMessage _domMessage = new DomMessage();

        private IInstrumentParserContract _instrumentParserContract;
        private IQPAdapter _QPAdapter;
        /// <summary>
        /// Set at the top of every handler and read by the helper methods, which have no parameter
        /// for the message.
        /// </summary>
        private IParseMessageArgs _parseMessageData;

        /// <summary>
        /// Each parser instance owns its own InstrumentPriceConverter, so instruments resolved here
        /// do not affect other parser instances.
        /// </summary>
        public QUAREVIA2005QuoteParser(IInstrumentParserContract instrumentParserContract, IQPAdapter QPAdapter)
        {
            _instrumentParserContract = instrumentParserContract;
            _QPAdapter = QPAdapter;
            _priceConverter = new InstrumentPriceConverter();
        }

        /// <summary>
        /// Several message types share one handler, and that handler branches on MessageType to
        /// choose field widths; a new type added here must also be handled in those branches.
        /// </summary>
        public void Start()
        {
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustTrade, parseCustomTrade);                   // 20 
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustTrade2, parseCustomTrade);                 // 27

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBAVol, parseCustomBidAsk);                  // 22
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBAVol2, parseCustomBidAsk);                 // 24
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBACID, parseCustomBidAsk);                  // 29

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuoteCID, parseCustomQuote);                // 36
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuote, parseCustomQuote);                   // 26
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuoteTvol, parseCustomQuoteTVol);           // 31

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.IndicativeOpen, parseIndicativeOpen);           // 214

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.FullBA2005, parseFullQuote);                    // 113
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.FullQuote2005, parseFullQuote);                 // 114

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.SpecialTradeWorkup, parseWorkup);               // 97

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.DomTrade, parseDoM);                            // 96
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.DomQuote, parseDoM);                            // 98
        }

        /// <summary>
        /// Unregisters by passing this instance rather than each message type registered in Start.
        /// </summary>
        public void Stop()
        {
            _QPAdapter.UnregisterParseMessage(this);
        }

        #region Parse methods

        /// <summary>
        ///     Reads custom trade data from the message bitreader.
        /// </summary>
        /// 
        private void parseCustomTrade(IParseMessageArgs parseMessageArgs)
        {
            // Layout for CustTrade is 14-bit CNum, 4 skipped bits and a 14-bit signed price, 32
            // bits in all. CustTrade2 has a 14-bit CNum, 1 skipped bit, a 16-bit price and a 9-bit
            // volume, 40 bits in all.
            _parseMessageData = parseMessageArgs;
            _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(_parseMessageData.MessageReader.ReadBitField(CNUM_SMALL));
            // An unknown CNum yields no output; the remaining bits are left unread because nothing
            // else is decoded from this message.
            if (_priceConverter.InstrumentParser != null)
            {
                // Only CustTrade2 carries a volume, so a CustTrade trade keeps VolumeNotSet.
                ulong volume = QuoteBase.VolumeNotSet;
                double price;
                if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustTrade)
                {
                    _parseMessageData.MessageReader.SkipBits(4);
                    price = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_14), FIXED_PRICE_14));
                }
                else
                {
                    _parseMessageData.MessageReader.SkipBits(1); //CurSesNum
                    price = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_16), FIXED_PRICE_16));
                    volume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_9);
                }

                var trade = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId, price, volume);
                trade.ExchangeSequenceNumber = SequenceNumberGenerator.Generate(trade);
                _parseMessageData.ParsedObjectList.Add(trade);
            }
        }

        /// <summary>
        ///     Reads custom bid/ask data from the message bitreader.
        /// </summary>
        /// 
        private void parseCustomBidAsk(IParseMessageArgs parseMessageArgs)
        {
            // CustBAVol puts a 14-bit CNum and 2 skipped bits in its first 16 bits; the other
            // types read the CNum with ReadWordField and then skip 4 bits.
            _parseMessageData = parseMessageArgs;
            int cnum;
            if (_parseMessageData.MessageType != QUAREVIA2005MsgType.CustBAVol)
            {
                cnum = _parseMessageData.MessageReader.ReadWordField();
                _parseMessageData.MessageReader.SkipBits(4);
            }
            else
            {
                cnum = _parseMessageData.MessageReader.ReadBitField(CNUM_SMALL);
                _parseMessageData.MessageReader.SkipBits(2);
            }
            _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cnum);
            if (_priceConverter.InstrumentParser != null)
            {
                // Only the bid price is signed; the 10-bit ask delta is unsigned and is added to
                // the raw bid before scaling, so the ask is never below the bid. For example, a
                // raw bid of 1000 and a delta of 5 give a raw ask of 1005.
                var bestBid = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_18), FIXED_PRICE_18);
                var askDelta = _parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_DELTA_10);

                ulong bidVolume = QuoteBase.VolumeNotSet;
                ulong askVolume = QuoteBase.VolumeNotSet;

                // Only CustBAVol carries volumes (10 bits each); the other types leave both sides
                // at VolumeNotSet.
                if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustBAVol)
                {
                    bidVolume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_10);
                    askVolume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_10);
                }

                var bid = new PriceVolumePair(_priceConverter.ScalePrice(bestBid), bidVolume);
                var ask = new PriceVolumePair(_priceConverter.ScalePrice(bestBid + askDelta), askVolume);

                var bestBidAsk = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId, bid, ask);
                bestBidAsk.SalesProperty = SalesProperty.Combined;

                // The contributor id byte comes after the price fields, so it can only be read
                // once they have been consumed.
                if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustBACID)
                    bestBidAsk.ContributorId = _parseMessageData.MessageReader.ReadByteField();
                bestBidAsk.ExchangeSequenceNumber = SequenceNumberGenerator.Generate(bestBidAsk);
                _parseMessageData.ParsedObjectList.Add(bestBidAsk);
            }
        }

        /// <summary>
        ///     Reads custom quote data from the message bitreader.
        /// </summary>
        /// 
        private void parseCustomQuote(IParseMessageArgs parseMessageArgs)
        {
            // Layout: CNum from ReadWordField, 4 skipped bits, 2-bit sales condition index (0 to
            // 3), 1 fast bit, 17-bit signed price, then an 8-bit contributor id for CustQuoteCID
            // only.
            _parseMessageData = parseMessageArgs;
            _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(_parseMessageData.MessageReader.ReadWordField());
            if (_priceConverter.InstrumentParser != null)
            {
                _parseMessageData.MessageReader.SkipBits(4);   //Date offset
                var salesCondition = readSalesCondition(BAT);

                // The single bit is compared with IS_FAST, so 1 marks the quote as fast and 0 as
                // not fast.
                var flatFilter = _parseMessageData.MessageReader.ReadBitField(FLAT_FILTER) == IS_FAST;
                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_17), FIXED_PRICE_17);

                var cid = 0;
                if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustQuoteCID)
                    //Contributor ID
                    cid = _parseMessageData.MessageReader.ReadBitField(CID);

                // Neither volume is sent in this message, so the quote carries VolumeNotSet and no
                // extra daily-volume Special is produced.
                createQuoteBySalesCondition(salesCondition, price, QuoteBase.VolumeNotSet, QuoteBase.VolumeNotSet, flatFilter, cid);
            }
        }

        /// <summary>
        ///     Reads Custom quote TVol data from the message bitreader.
        /// </summary>
        /// 
        private void parseCustomQuoteTVol(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            // Layout: 14-bit CNum, 1 skipped bit, 2-bit sales condition, 17-bit signed price,
            // 11-bit volume and a 19-bit value.
            var cnum = _parseMessageData.MessageReader.ReadBitField(CNUM_SMALL);
            _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cnum);

            if (_priceConverter.InstrumentParser != null)
            {
                _parseMessageData.MessageReader.SkipBits(1);//Date offset
                var salesCondition = readSalesCondition(BAT);

                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_17), FIXED_PRICE_17);

                var volume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_11);

                // Despite the local name, this 19-bit value is passed as the cumulative volume: a
                // Trade stores it as CumulativeVolumeOfDay, and any other condition gets an extra
                // Special carrying it as DailyVolume.
                var bidVolume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_19);

                createQuoteBySalesCondition(salesCondition, price, volume, bidVolume, false, 0);
            }
        }

        /// <summary>
        ///     Reads indicative opening list data from the message bitreader.
        /// </summary>
        /// 
        private void parseIndicativeOpen(IParseMessageArgs parseMessageArgs)
        {
            // The CNum comes from ReadTripField, and the price and volume widths are sent in the
            // message ahead of the values they describe.
            _parseMessageData = parseMessageArgs;

            var cnum = _parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cnum);

            if (_priceConverter.InstrumentParser != null)
            {
                // Both width fields must be read before either value, because price and volume
                // follow them back to back.
                var bits = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var volumeBits = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(bits), bits);
                var volume = _parseMessageData.MessageReader.ReadULongBitField(volumeBits);
                var indicativeOpen = new IndicativeOpen(_priceConverter.InstrumentParser.InstrumentId,
                    _parseMessageData.PacketHeader.Timestamp,
                    _priceConverter.ScalePrice(price),
                    volume,
                    true
                    );

                _parseMessageData.ParsedObjectList.Add(indicativeOpen);
            }
        }

        /// <summary>
        ///     Reads full bid/ask or full quote data from the message bitreader.
        /// </summary>
        /// 
        private void parseFullQuote(IParseMessageArgs parseMessageArgs)
        {
            // Layout after the CNum: 1 date-offset bit, 1 extra bit for FullBA2005 only, 6 skipped
            // bits, 1 fast bit, 8-bit contributor id, 6-bit sales condition and three 5-bit width
            // fields, followed by the values they size.
            _parseMessageData = parseMessageArgs;

            var cnum = _parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cnum);

            if (_priceConverter.InstrumentParser != null)
            {
                _parseMessageData.MessageReader.SkipBits(1); //Date offset
                if (_parseMessageData.MessageType == QUAREVIA2005MsgType.FullBA2005)
                {
                    _parseMessageData.MessageReader.SkipBits(1); //CurSesNum
                }
                _parseMessageData.MessageReader.SkipBits(6); //InstrumentSpecial, UpDown and SecuritySubType

                var flatFilter = _parseMessageData.MessageReader.ReadBitField(FLAT_FILTER) == IS_FAST;
                var cid = _parseMessageData.MessageReader.ReadBitField(CID);

                // With 6 bits the index covers 0 to 63, the full size of SALES_CONDITION_TABLE;
                // the field is read for both message types even though FullBA2005 ignores the
                // result, because later fields start after it.
                var salesCondition = readSalesCondition(SALES_COND);

                var price16BitLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var pv16BitLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var pv32BitLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);

                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(price16BitLen), price16BitLen);
                ulong volume, cumulativeVolume;
                // FullQuote2005 reuses the second width for the volume and the third for the
                // cumulative volume, and it keeps the sales condition read from the message.
                if (_parseMessageData.MessageType == QUAREVIA2005MsgType.FullQuote2005)
                {
                    volume = _parseMessageData.MessageReader.ReadULongBitField(pv16BitLen);
                    cumulativeVolume = _parseMessageData.MessageReader.ReadULongBitField(pv32BitLen);
                    createQuoteBySalesCondition(salesCondition, price, volume, cumulativeVolume, flatFilter, cid);
                }
                else //FULLBA2005
                {
                    // FullBA2005 uses the second width for a signed ask price delta, so unlike
                    // CustBAVol the ask may be below the bid. Both side volumes use the third
                    // width.
                    var priceDelta = InstrumentPriceConverter.SignPrice(_parseMessageData.MessageReader.ReadBitField(pv16BitLen), pv16BitLen);
                    var bidVolume = _parseMessageData.MessageReader.ReadULongBitField(pv32BitLen);
                    var askVolume = _parseMessageData.MessageReader.ReadULongBitField(pv32BitLen);

                    // The condition is forced to BidAsk whatever the table gave, and the
                    // 7-argument overload leaves the cumulative volume unset, so no daily-volume
                    // Special follows.
                    createQuoteBySalesCondition(
                                                SalesCondition.BidAsk,
                                                price,
                                                bidVolume,
                                                priceDelta,
                                                askVolume,
                                                flatFilter,
                                                cid
                                                );
                }
            }
        }

        /// <summary>
        /// Single-price form: no ask delta (0) and no ask volume, so a BidAsk condition reaching
        /// this overload builds an ask equal to the bid.
        /// </summary>
        private void createQuoteBySalesCondition(SalesCondition salesCondition, long price, ulong volume, ulong cumulativeVolume, bool isFast, int cid)
        {
            createQuoteBySalesCondition(salesCondition, price, 0, volume, QuoteBase.VolumeNotSet, cumulativeVolume, isFast, cid);
        }

        /// <summary>
        /// Bid/ask form: carries the ask delta and ask volume but no cumulative volume.
        /// </summary>
        private void createQuoteBySalesCondition(SalesCondition salesCondition, long bidPrice, ulong bidVolume, long askPriceDelta, ulong askVolume, bool isFast, int cid)
        {
            createQuoteBySalesCondition(salesCondition, bidPrice, askPriceDelta, bidVolume, askVolume, QuoteBase.VolumeNotSet, isFast, cid);
        }
        
        /// <summary>
        /// Builds one quote object from the sales condition, using the instrument set on
        /// _priceConverter and the timestamp in _parseMessageData, then stamps a sequence number
        /// and appends it to ParsedObjectList.
        /// </summary>
        private void createQuoteBySalesCondition(SalesCondition salesCondition, long price, long askPriceDelta, ulong volume, ulong askVolume, ulong cumulativeVolume, bool isFast, int cid)
        {
            // The price is scaled once here for the bid, trade or settlement value; the BidAsk ask
            // side is scaled separately from the raw price plus delta.
            var priceScaled = _priceConverter.ScalePrice(price);

            QuoteBase quote;
            switch (salesCondition)
            {
                case SalesCondition.Trade:
                    {
                        var trade = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId, priceScaled, volume);
                        // For a trade the cumulative volume is stored on the trade itself, which
                        // is why the extra Special below skips the Trade condition.
                        trade.CumulativeVolumeOfDay = cumulativeVolume;
                        quote = trade;
                        break;
                    }
                case SalesCondition.Bid:
                    {
                        // A single-sided update passes null for the missing side rather than a
                        // pair with unset values.
                        quote = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId, new PriceVolumePair(priceScaled, volume), null);
                        quote.SalesProperty = SalesProperty.Combined;
                        break;
                    }
                case SalesCondition.Ask:
                    {
                        quote = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId, null, new PriceVolumePair(priceScaled, volume));
                        quote.SalesProperty = SalesProperty.Combined;
                        break;
                    }
                case SalesCondition.BidAsk:
                    {
                        // The delta is added to the unscaled price and then scaled: raw price 200
                        // with delta -3 scales raw 197 for the ask.
                        quote = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId,
                            new PriceVolumePair(priceScaled, volume),
                            new PriceVolumePair(_priceConverter.ScalePrice(price + askPriceDelta), askVolume)
                            );
                        quote.SalesProperty = SalesProperty.Combined;
                        break;
                    }
                case SalesCondition.Settlement:
                    {
                        // A settlement carries no volume; only the scaled price is stored, as
                        // Settlement on a Special.
                        var special = new Special(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId);
                        special.Settlement = priceScaled;
                        quote = special;
                        break;
                    }
                // SALES_CONDITION_TABLE and parseFullQuote only yield the five handled values, so
                // this branch is reached only by a value outside them.
                default:
                    throw new ArgumentException($"Unknown salesCondition: {salesCondition}");
            }

            // The sequence number is generated after construction so it covers the fully built
            // quote, but before the fast flag and contributor id are set.
            quote.ExchangeSequenceNumber = SequenceNumberGenerator.Generate(quote);
            setTradeBaseFields(quote, isFast, cid);
            _parseMessageData.ParsedObjectList.Add(quote);

            // Example: a CustQuoteTVol with condition Bid and a 19-bit value of 5000 emits a
            // BestBidAsk and then a Special with DailyVolume 5000, in that order.
            if (cumulativeVolume != QuoteBase.VolumeNotSet && salesCondition != SalesCondition.Trade)
            {
                // Some exchanges (like ICE) report trades as a custom quote with the name from
                // above list making the trade meta latching on client side.
                // One way to differentiate if those trades are real trades or actually
                // a special trade updates is to check for cumulative volume.
                // If a normal exchange just report the daily volume for a trade
                // then we report it outselves. 
                var sp = new Special(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId);
                sp.DailyVolume = cumulativeVolume;
                sp.ExchangeSequenceNumber = SequenceNumberGenerator.Generate(sp);
                _parseMessageData.ParsedObjectList.Add(sp);
            }
        }

        /// <summary>
        /// The index is at most 2^len - 1, that is 3 for the 2-bit fields and 63 for the 6-bit
        /// field, so it always falls inside the 64-entry table.
        /// </summary>
        private SalesCondition readSalesCondition(int len)
        {
            var tableValueIndex = _parseMessageData.MessageReader.ReadBitField(len);
            if (tableValueIndex > 3
                && Log.IsVerboseEnabled)
                Log.Verbose( "A sales condition was from file {0}", new object[] { tableValueIndex } );
            return SALES_CONDITION_TABLE[tableValueIndex];
        }

        /// <summary>
        ///     Reads workup data from the message bitreader.
        /// </summary>
        /// 
        private void parseWorkup(IParseMessageArgs parseMessageArgs)
        {
            // Layout: CNum and a 24-bit signed price (both read with ReadTripField), one state
            // byte, then up to three optional byte arrays present only when MessageLength exceeds
            // the bytes counted so far.
            _parseMessageData = parseMessageArgs;

            var cnum = _parseMessageData.MessageReader.ReadTripField();

            _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cnum);
            if (_priceConverter.InstrumentParser != null)
            {
                var workUp = new WorkUp(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId);

                workUp.WorkupPrice = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadTripField(), TRIP_FIELD_LENGTH));
                var stateFlags = _parseMessageData.MessageReader.ReadByteField();
                // The low three bits plus one give the WorkupState value, so 0 to 7 on the wire
                // become 1 to 8. For example, flags 26 give state 3, set the ordered bit (16) and
                // set the direction bit (8), which means Take.
                workUp.WorkupState = (WorkupState)((stateFlags & WORKUP_STATE) + 1);
                workUp.IsOrdered = (stateFlags & WORKUP_STATE_ORDERED) == 0 ? false : true;
                workUp.WorkupDirection = (stateFlags & WORKUP_STATE_DIRECTION) == 0 ? WorkupDirection.Hit : WorkupDirection.Take;

                // leftBytes counts bytes consumed so far, starting from the fixed 7-byte part. For
                // a 12-byte message with a 3-byte WorkupId the count becomes 7 + 2 + 3 = 12, which
                // is not below 12, so AggressiveId and PassiveId are not read.
                int leftBytes = WORKUP_MSG_MIN_LENGTH;
                if (leftBytes < _parseMessageData.MessageLength)
                {
                    workUp.WorkupId = _parseMessageData.MessageReader.ReadByteArray();
                    leftBytes += 2; // 1 byte for length field + 1 for not set value
                    // A null array adds only the counted length bytes, so the next optional field
                    // is still checked against the length.
                    if (workUp.WorkupId != null)
                        leftBytes += workUp.WorkupId.Length;
                }
                if (leftBytes < _parseMessageData.MessageLength)
                {
                    workUp.AggressiveId = _parseMessageData.MessageReader.ReadByteArray();
                    leftBytes += 1; // 1 byte for length field
                    if (workUp.AggressiveId != null)
                        leftBytes += workUp.AggressiveId.Length;
                }
                if (leftBytes < _parseMessageData.MessageLength)
                {
                    workUp.PassiveId = _parseMessageData.MessageReader.ReadByteArray();
                }

                workUp.ExchangeSequenceNumber = SequenceNumberGenerator.Generate(workUp);
                _parseMessageData.ParsedObjectList.Add(workUp);
            }
        }
        #endregion

        #region DOM Methods

        /// <summary>
        ///     Reads dom data from a message bitreader 
        /// </summary>
        /// 
        private void parseDoM(IParseMessageArgs parseMessageArgs)
        {
            // Each part resolves its instrument by invariant id instead of CNum, because the DoM
            // header carries no CNum.
            _parseMessageData = parseMessageArgs;
            if (parseDoMHeader() == true)
            {
                _priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByInvariantId(_domMessage.InvariantId);
                if (_priceConverter.InstrumentParser != null)
                {
                    // Returns null while parts are still missing, so only the last part of a
                    // multi-part message adds a book to the output.
                    var doMBook = parseDoMMessage(_priceConverter.InstrumentParser.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
                    if (doMBook != null)
                    {
                        doMBook.ExchangeSequenceNumber = SequenceNumberGenerator.Generate(doMBook);
                        _parseMessageData.ParsedObjectList.Add(doMBook);
                    }

                    // This return skips ClearData so that the continuation state survives until
                    // the next part; every failure path falls through and resets it.
                    return;
                }
            }

            _domMessage.ClearData();
        }

        private DoM parseDoMMessage(int instrumentId, DateTime utcDateTime)
        {
            // Only the first part creates a fresh book; later parts add levels to the _domBook
            // left by the previous call.
            if (_domMessage.CurrentIndex == 1)
            {
                switch (_domMessage.SubType)
                {
                    case DomMessage.DomMessageSubTypes.SINGLE:
                        _domBook = new DoM(utcDateTime, instrumentId, 1, 1);
                        break;
                    case DomMessage.DomMessageSubTypes.DOUBLE:
                        _domBook = new DoM(utcDateTime, instrumentId, 2, 2);
                        break;
                    case DomMessage.DomMessageSubTypes.CLEAR:
                        _domBook = new DoM(utcDateTime, instrumentId, 0, 0);
                        break;
                    default:
                        _domBook = new DoM(utcDateTime, instrumentId);
                        break;
                }
                // Type is set from MessageType, so the DOM_MSG_TYPE message type gives combined
                // books and the other registered DoM type gives implied books.
                _domBook.SalesProperty = _domMessage.Type == DomMessage.DomMessageTypes.DOM_MSG_TYPE ? SalesProperty.Combined : SalesProperty.Implied;
            }

            return parse(_domBook) ? _domBook : null;
        }

        private bool parseDoMHeader()
        {
            // The header is 4 bytes of invariant id, then one byte of bits: continuation, full
            // replacement, 1 unused bit and a 5-bit subtype; continuation parts add a byte holding
            // a 4-bit index and a 4-bit total.
            _domMessage.Type = (DomMessage.DomMessageTypes)_parseMessageData.MessageType;
            _domMessage.Length = _parseMessageData.MessageLength;

            var temp = _parseMessageData.MessageReader.ReadReverseBytes(DOMHEADER_INVARIANTID_LEN_BYTE);
            // At this point Continuation still holds the value from the previous part, so a part
            // that follows one marked as continuing must carry the same invariant id; the first
            // part stores its own.
            if (_domMessage.Continuation)
            {
                // verify invariantid is right
                if (_domMessage.InvariantId != temp)
                {
                    Log.Error("QPAdapter: DomParser.header INVARIANT_MISMATCH old={0}, new={1}", _domMessage.InvariantId, temp);
                    _domMessage.ClearData();
                    return false;
                }
            }
            else
            {
                _domMessage.InvariantId = temp;
            }

            // The header only ever sets these flags to true; they are reset only when _domMessage
            // is cleared.
            if (_parseMessageData.MessageReader.ReadBitField(DOMHEADER_CONTINUATION_LEN_BIT) == 1)
            {
                _domMessage.Continuation = true;
            }

            if (_parseMessageData.MessageReader.ReadBitField(DOMHEADER_FULLREPLACEMENT_LEN_BIT) == 1)
            {
                _domMessage.FullReplacement = true;
            }

            _parseMessageData.MessageReader.SkipBits(DOMHEADER_UNUSED_LEN_BIT);
            _domMessage.SubType = (DomMessage.DomMessageSubTypes)_parseMessageData.MessageReader.ReadBitField(DOMHEADER_SUBTYPE_LEN_BIT);
            // Length becomes the payload size after the fixed header; parseVariablePrice uses it
            // to work out how many price/volume pairs follow.
            _domMessage.Length -= HEADER_LENGTH_BYTES;

            if (_domMessage.Continuation)
            {
                // only need to check current index if already found a continuation flag
                temp = _parseMessageData.MessageReader.ReadBitField(DOMHEADER_CURRENTINDEX_LEN_BIT);
                // The wire index counts from zero while CurrentIndex counts from one: the first
                // part carries 0 against CurrentIndex 1, and the second carries 1 after parse has
                // raised CurrentIndex to 2.
                if (temp + 1 != _domMessage.CurrentIndex)
                {
                    Log.Error("QPAdapter: DomParser.header index OUT_OF_SEQUENCE temp={0} index={1}", temp, _domMessage.CurrentIndex);
                    _domMessage.ClearData();
                    return false;
                }

                // The 4-bit total plus one allows 1 to 16 parts; a total below the current index
                // is rejected.
                _domMessage.TotalMessages = _parseMessageData.MessageReader.ReadBitField(DOMHEADER_TOTALMESSAGE_LEN_BIT) + 1;
                if (_domMessage.TotalMessages < _domMessage.CurrentIndex)
                {
                    Log.Error("QPAdapter: DomParser.header OUT_OF_SEQUENCE currentIndex_ > totalMessages_");
                    _domMessage.ClearData();
                    return false;
                }

                // subtract byte used by totalMessages_ & currentIndex
                _domMessage.Length--;
            }

            return true;
        }

        /// <summary>
        /// Decodes the payload by subtype into domBook and reports true only when the whole message
        /// is complete, so intermediate parts return false even when they decoded correctly.
        /// </summary>
        private bool parse(DoM domBook)
        {
            bool processed = false;
            switch (_domMessage.SubType)
            {
                case DomMessage.DomMessageSubTypes.SINGLE:
                    processed = parseSinglePrice(domBook);
                    break;
                case DomMessage.DomMessageSubTypes.DOUBLE:
                    processed = parseDoublePrice(domBook);
                    break;
                case DomMessage.DomMessageSubTypes.BITMAP:
                    processed = parseBitmapPrice(domBook);
                    break;
                case DomMessage.DomMessageSubTypes.VARIABLE:
                    processed = parseVariablePrice(domBook);
                    break;
                // A CLEAR message has no payload; the book created for it is empty.
                case DomMessage.DomMessageSubTypes.CLEAR:
                    processed = true;
                    break;
                default:
                    Log.Error("QPAdapter: DomParser.parse subtype {0} is invalid", _domMessage.SubType);
                    _domMessage.ClearData();
                    break;
            }

            if (processed)
            {
                // Example: with TotalMessages 3, parts 1 and 2 raise CurrentIndex and return
                // false, and part 3 sets IsSnapshot from the full-replacement flag, clears the
                // state and returns true with all three parts' levels in the book.
                if (_domMessage.CurrentIndex == _domMessage.TotalMessages)
                {
                    domBook.IsSnapshot = _domMessage.FullReplacement;
                    _domMessage.ClearData();
                }
                else
                {
                    _domMessage.CurrentIndex++;
                    processed = false; // don' forget to restore false to indicate we are not finish processing
                }
            }

            return processed;
        }

        /// <summary>
        /// Layout: 3 unused bits, 1 side bit (0 = bid), and two 2-bit byte counts (1 to 4 bytes)
        /// for the price and the volume that follow.
        /// </summary>
        private bool parseSinglePrice(DoM domBook)
        {
            _parseMessageData.MessageReader.SkipBits(SINGLE_NOTUSED_BITS);
            bool isBid = _parseMessageData.MessageReader.ReadBitField(SINGLE_BATE_BIT) == 0 ? true : false;
            int bits = _parseMessageData.MessageReader.ReadBitField(SINGLE_PRICE_LEN_BIT) + 1;
            int pv32Len = _parseMessageData.MessageReader.ReadBitField(SINGLE_VOLUME_LEN_BIT) + 1;

            // NOTE: Should not need to check for 0 price & volume, not sure why it is set like that
            long price = _parseMessageData.MessageReader.ReadReverseBytes(bits);
            var volume = (ulong)_parseMessageData.MessageReader.ReadReverseBytes(pv32Len);

            if (isBid)
            {
                // Price is used unsigned here, and the first PriceVolumePair argument is true
                // exactly when the volume is zero.
                domBook.Bids.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
            }
            else
            {
                domBook.Asks.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
            }
            return true;
        }

        private bool parseDoublePrice(DoM domBook)
        {
            // Two-bit side code: 0 = both levels are bids, 1 = first bid then ask, 2 = both asks;
            // 3 is rejected and the message state is cleared.
            var type = (byte)_parseMessageData.MessageReader.ReadBitField(DOUBLE_BATE_BIT);
            if (type == 3)
            {
                Log.Error("QPAdapter: DomParser.parseDoublePrice called with Ask/Bid bate");
                _domMessage.ClearData();
                return false;
            }

            var bits = _parseMessageData.MessageReader.ReadBitField(DOUBLE_PRICE_LEN_BIT) + 1;
            var bitsDelta = _parseMessageData.MessageReader.ReadBitField(DOUBLE_PRICEDELTA_LEN_BIT) + 1;
            var pv32Len = _parseMessageData.MessageReader.ReadBitField(DOUBLE_VOLUME_LEN_BIT) + 1;

            // NOTE: Should not need to check for 0 price & volume, not sure why it is set like that
            long price = _parseMessageData.MessageReader.ReadReverseBytes(bits);
            var volume = (ulong)_parseMessageData.MessageReader.ReadReverseBytes(pv32Len);
            if (type < 2)
                domBook.Bids.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
            else
                domBook.Asks.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));

            // The second price is the first plus an unsigned delta, and both volumes share one
            // byte count. For example, a price of 500 and a delta of 2 put the second level at
            // 502.
            price += _parseMessageData.MessageReader.ReadReverseBytes(bitsDelta);
            volume = (ulong)_parseMessageData.MessageReader.ReadReverseBytes(pv32Len);
            if (type == 0)
                domBook.Bids.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
            else
                domBook.Asks.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));

            return true;
        }

        private bool parseVariablePrice(DoM domBook)
        {
            // Starts from the payload length left after the header bytes, so the number of pairs
            // can be worked out before reading them.
            var dataLength = _domMessage.Length;

            // Both multipliers are a byte plus one (1 to 256); the base price and every price
            // delta are multiplied by the size multiplier, and every volume by the volume
            // multiplier.
            var sizeMultiplier = _parseMessageData.MessageReader.ReadByteField() + 1;
            var volumeMultiplier = (ulong)_parseMessageData.MessageReader.ReadByteField() + 1;
            long price = _priceConverter.SignInstrumentPrice((uint)_parseMessageData.MessageReader.ReadBytes(DOM_TRIP_BYTE), TRIP_FIELD_LENGTH);
            price *= sizeMultiplier;

            var priceBits = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PRICEDELTA_LEN_BIT) + DM_MIN_PRICE_BITS;
            var volumeBits = _parseMessageData.MessageReader.ReadBitField(VARIABLE_VOLUME_LEN_BIT) + DM_MIN_SIZE_BITS;

            // The 50 subtracted bits are the fixed fields just read: 8 + 8 multiplier bits, 24
            // price bits and two 5-bit widths. For example, 20 payload bytes give 160 - 50 = 110
            // bits, and with 4-bit deltas and 7-bit volumes that is 110 / 11 = 10 pairs.
            dataLength *= 8;
            dataLength -= 50;
            bool bid = true;
            var n = dataLength / (priceBits + volumeBits);
            for (int i = 0; i < n; i++)
            {
                // Deltas are read unsigned, so the running price only rises. Bids are added at the
                // front and asks at the end: base 100 with pairs (0,5), (1,3), (0,0), (2,4) gives
                // bids 101 then 100, and an ask at 103.
                long pvDeltaSigned = (long)_parseMessageData.MessageReader.ReadULongBitField(priceBits) * sizeMultiplier;
                var pvDeltaVolume = _parseMessageData.MessageReader.ReadULongBitField(volumeBits) * volumeMultiplier;

                // The first zero/zero pair ends the bids and switches to asks. A second one is
                // taken as padding when it is the last pair and ends the loop quietly; anywhere
                // else it is logged before the loop stops.
                if (pvDeltaVolume == 0 && pvDeltaSigned == 0)
                {
                    if (bid)
                    {
                        bid = false;
                        continue;
                    }
                    else
                    {
                        if (i == n - 1)
                            break;
                        Log.Error("QPAdapter received variable price DoM with double zero-zero price volume pair.");
                        break;
                    }
                }
                price += pvDeltaSigned;
                if (bid)
                {
                    domBook.Bids.AddFirst(new PriceVolumePair(pvDeltaVolume == 0, _priceConverter.ScalePrice(price), pvDeltaVolume));
                }
                else
                {
                    domBook.Asks.AddLast(new PriceVolumePair(pvDeltaVolume == 0, _priceConverter.ScalePrice(price), pvDeltaVolume));
                }
            }
            return true;
        }

        private bool parseBitmapPrice(DoM domBook)
        {
            // The multipliers and base price have the same layout as in parseVariablePrice; two
            // bitmaps then mark which price steps carry a volume, the bid bitmap first.
            int sizeMultiplier = _parseMessageData.MessageReader.ReadByteField() + 1;
            var volumeMultiplier = (ulong)_parseMessageData.MessageReader.ReadByteField() + 1;

            long price = _priceConverter.SignInstrumentPrice((uint)_parseMessageData.MessageReader.ReadBytes(DOM_TRIP_BYTE), TRIP_FIELD_LENGTH);
            price *= sizeMultiplier;

            // For example, a size field of 0 gives (0 + 1) * 10 / 2 = 5 bits per bitmap, and 7
            // gives 40, the largest width that still fits a ulong.
            var shiftAmount = (_parseMessageData.MessageReader.ReadBitField(BITMAP_BITMAPSIZE_LEN_BIT) + 1) * DM_INC_BITMAP / 2;
            var bidBitField = _parseMessageData.MessageReader.ReadULongBitField(shiftAmount);
            var askBitField = _parseMessageData.MessageReader.ReadULongBitField(shiftAmount);

            var bits = _parseMessageData.MessageReader.ReadBitField(BITMAP_VOLUME_LEN_BIT) + DM_MIN_SIZE_BITS;

            int i = 1;

            // Bits are tested from the most significant end: with width 5 and bid bitmap 10100,
            // steps 1 and 3 are set, giving prices base and base + 2 * sizeMultiplier.
            for (; i <= shiftAmount; i++)
            {
                ulong b = 1UL << shiftAmount - i;

                if ((bidBitField & b) == b)
                {
                    long workingPrice = price + (i - 1) * sizeMultiplier;
                    // The volume is read before the zero check, so a skipped level still consumes
                    // its field and the following volumes stay aligned.
                    ulong volume = _parseMessageData.MessageReader.ReadULongBitField(bits) * volumeMultiplier;
                    bool isZeroVolume = (volume == 0);
                    // In a full-replacement book a zero-volume level is logged and dropped;
                    // incremental books keep it with the zero flag set.
                    if (_domMessage.FullReplacement && isZeroVolume)
                    {
                        Log.Error("QPAdapter is skipping (invariantId={0}) DoM snapshot with zero volume in it.", _domMessage.InvariantId);
                        continue;
                    }
                    domBook.Bids.Add(new PriceVolumePair(isZeroVolume, _priceConverter.ScalePrice(workingPrice), volume));
                }
            }

            i = 0;
            for (; i <= shiftAmount; i++)
            {
                ulong b = 1UL << shiftAmount - i;
                if ((askBitField & b) == b)
                {
                    // Ask steps continue above the bid window: the ask at step i lies shiftAmount
                    // steps higher than a bid at the same step, so step 1 is base + shiftAmount *
                    // sizeMultiplier.
                    long workingPrice = price + (i - 1 + shiftAmount) * sizeMultiplier;
                    // Ask volumes are read after all bid volumes, in bitmap order, because that is
                    // the order they follow the width field in the message.
                    ulong volume = _parseMessageData.MessageReader.ReadULongBitField(bits) * volumeMultiplier;
                    bool isZeroVolume = (volume == 0);
                    if (_domMessage.FullReplacement && isZeroVolume)
                    {
                        Log.Error("QPAdapter is skipping (invariantId={0}) DoM snapshot with zero volume in it.", _domMessage.InvariantId);
                        continue;
                    }
                    domBook.Asks.Add(new PriceVolumePair(isZeroVolume, _priceConverter.ScalePrice(workingPrice), volume));
                }
            }

            return true;
        }
        #endregion // DOM parsing
    }
}
