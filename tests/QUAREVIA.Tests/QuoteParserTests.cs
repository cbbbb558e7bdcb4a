/*
 * Feeds hand-built binary messages to the quote, correction and book parsers and checks the
 * objects they produce. CapturingAdapter keeps each by-type parser that a parser's Start
 * registers, and the parse helper calls the stored parser with ParseMessageArgs whose ArrayList
 * collects the results. OneInstrument resolves only contract number 1234 and invariant id 5, with
 * prices in hundredths. pack lays values out most significant bit first in the given widths. The
 * 2013 book parser uses the data server's own types instead, with DomLine serving at once as
 * adapter, instrument lookup, instrument data and packet header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Service.QPAdapter;
using QUAREVIA.Market.Service.QPAdapter.Messages;
using QUAREVIA.Market.Service.QPAdapter.Parsers;
using QUAREVIA.Market.Service.QPAdapterContract;
using QUAREVIA.Market.Service.QPAdapterContract.InstrumentConfiguration;
using Xunit;
using TraderDataServer = QUAREVIA.Trader.DataAccess.DataServer;

namespace QUAREVIA.Tests
{
    public class QuoteParserTests
    {
        [Fact]
        public void BidAskWithVolumesIsParsedAndScaled()
        {
            var adapter = new CapturingAdapter();
            var parser = new QUAREVIA2005QuoteParser(new OneInstrument(), adapter);
            // Start is what registers the parser with the adapter; without it, the dictionary
            // lookup below finds no entry for CustBAVol and throws KeyNotFoundException.
            parser.Start();
            // cnum 1234 (14 bits), 2 skipped bits, bid 10050 (18 bits), ask delta 25 (10 bits),
            // bid volume 7 (10 bits), ask volume 12 (10 bits), most significant bit first.
            byte[] message = pack(new[] { 1234L, 0, 10050, 25, 7, 12 }, new[] { 14, 2, 18, 10, 10, 10 });
            var reader = new QUAREVIA2005MessageReader();
            reader.SetMessage(message);
            var time = new DateTime(2024, 3, 15, 14, 30, 5, DateTimeKind.Utc);
            // The header's timestamp is what the quote reports as its UtcDateTime, and the
            // ArrayList receives every parsed object.
            var args = new ParseMessageArgs(new QUAREVIA2005PacketHeader { Timestamp = time }, reader, new ArrayList())
            {
                MessageType = QUAREVIA2005MsgType.CustBAVol,
                MessageLength = message.Length
            };

            adapter.Parsers[QUAREVIA2005MsgType.CustBAVol](args);

            var quote = Assert.IsType<BestBidAsk>(Assert.Single(args.ParsedObjectList));
            // The 77 comes from OneInstrument: contract number 1234 in the message resolves to it
            // through ResolveInstrumentByCNum.
            Assert.Equal(77, quote.InstrumentId);
            Assert.Equal(time, quote.UtcDateTime);
            Assert.Equal(100.50, quote.BestBid.Price, 10);
            Assert.Equal(7UL, quote.BestBid.Volume);
            // The ask arrives as a delta, so 10050 + 25 = 10075, and at the TenMinusTwo scale that
            // reads 100.75.
            Assert.Equal(100.75, quote.BestAsk.Price, 10);
            Assert.Equal(12UL, quote.BestAsk.Volume);
        }

        [Fact]
        public void AFullBidAskCorrectionKeepsItsAskPrice()
        {
            var adapter = new CapturingAdapter();
            // Each value is written in its own width, so 0xD2, 0x04 and 0 in three 8-bit fields
            // are the bytes of 1234 (0x04D2), low byte first.
            new QUAREVIA2005CorrectionParser(new OneInstrument(), adapter).Start();
            // cnum 1234 (3 bytes, low first), correction type, session bits, seconds, days since 1900,
            // fast flag, cid, sales condition, price/price/volume lengths 16/16/8, bid 10050,
            // ask 10075, bid volume 7, ask volume 12.
            byte[] message = pack(new[] { 0xD2L, 0x04, 0, 0, 0, 3600, 45000, 0, 0, 0, 16, 16, 8, 10050, 10075, 7, 12 },
                new[] { 8, 8, 8, 3, 5, 17, 16, 1, 8, 6, 5, 5, 5, 16, 16, 8, 8 });
            var args = parse(adapter, QUAREVIA2005MsgType.QUAREVIA_2005_GV_FULL_BIDASK_CORRECTION, message);

            var correction = Assert.IsType<QPCorrection>(Assert.Single(args.ParsedObjectList));
            // Here the ask field is a full price of 10075 rather than a delta, so the correction's
            // ask must read 100.75 and not the bid plus 10075.
            var quote = Assert.IsType<BestBidAsk>(correction.CorrectionData);
            Assert.Equal(100.50, quote.BestBid.Price, 10);
            Assert.Equal(100.75, quote.BestAsk.Price, 10);
        }

        [Fact]
        public void ABitmapBookOfFortyLevelsPlacesEachVolumeAtItsLevel()
        {
            var adapter = new CapturingAdapter();
            new QUAREVIA2005QuoteParser(new OneInstrument(), adapter).Start();
            // invariant id 5 (4 bytes, low first), flags, subtype BITMAP, size and volume multipliers,
            // price 10000 (3 bytes), bitmap size 7 (40 levels a side), bid level 1 and ask level 1
            // set, volume length 8, bid volume 7, ask volume 12.
            byte[] message = pack(new[] { 5L, 0, 0, 0, 0, 1, 0, 0, 10000, 7, 1L << 39, 1L << 39, 5, 7, 12 },
                new[] { 8, 8, 8, 8, 3, 5, 8, 8, 24, 3, 40, 40, 5, 8, 8 });
            // The bitmap book travels under the DomTrade message type, which the parser registers
            // at Start.
            var args = parse(adapter, QUAREVIA2005MsgType.DomTrade, message);

            var book = Assert.IsType<DoM>(Assert.Single(args.ParsedObjectList));
            // Only set bitmap bits produce levels; each 40-bit side has only its top bit (1L <<
            // 39) set, so each side holds a single level.
            var bid = Assert.Single(book.Bids.List);
            Assert.Equal(100.00, bid.Price, 10);
            Assert.Equal(7UL, bid.Volume);
            var ask = Assert.Single(book.Asks.List);
            // The asserted prices put the bid at the base of 10000 (100.00) and the first ask
            // level 40 hundredths above it.
            Assert.Equal(100.40, ask.Price, 10);
            Assert.Equal(12UL, ask.Volume);
        }

        [Fact]
        public void ADomBookAddsEachLaterPriceAsASignedStep()
        {
            // length 14, invariant id 5 (4 bytes, low first), sequence 1, no header flags; an ask at
            // 10025 with volume 12, then a bid 25 below it with volume 7 (7-bit groups, low first,
            // 0x80 marks the last, whose 0x40 is the sign).
            var book = parseDom(14, 5, 0, 0, 0, 1, 0, 0x03, 0x29, 0x4E, 0x80, 0x8C, 0x02, 0xE7, 0x87);

            var ask = Assert.Single(book.Asks.List);
            Assert.Equal(100.25, ask.Price, 10);
            Assert.Equal(12UL, ask.Volume);
            var bid = Assert.Single(book.Bids.List);
            Assert.Equal(100.00, bid.Price, 10);
            Assert.Equal(7UL, bid.Volume);
        }

        [Fact]
        public void ADomEntryWithItsEntryCountLeavesTheNextEntryAligned()
        {
            // As above, the ask also carrying its number of entries (flag 0x08, value 1).
            var book = parseDom(15, 5, 0, 0, 0, 1, 0, 0x0B, 0x29, 0x4E, 0x80, 0x8C, 0x81, 0x02, 0xE7, 0x87);

            // The price and size of the ask are the same as in the test above; what matters is
            // that the bid after it still parses to 100.00 with volume 7, so the extra entry-count
            // byte was consumed.
            Assert.Equal(100.25, Assert.Single(book.Asks.List).Price, 10);
            var bid = Assert.Single(book.Bids.List);
            Assert.Equal(100.00, bid.Price, 10);
            Assert.Equal(7UL, bid.Volume);
        }

        /// <summary>
        /// Start stores the 2013 parser in line.Parser. The reader wraps the raw bytes, and line is
        /// passed as the packet header, so its fixed Timestamp applies.
        /// </summary>
        private static TraderDataServer.QPAdapter.Data.DomQuote parseDom(params byte[] message)
        {
            var line = new DomLine();
            new TraderDataServer.QPAdapter.Parsers.QUAREVIA2013DomQuoteParser(line, line).Start();
            var reader = new TraderDataServer.QPAdapter.Messages.QUAREVIA2005MessageReader();
            reader.SetMessage(message);
            var args = new TraderDataServer.QPAdapter.ParseMessageArgs(line, reader, new ArrayList());
            line.Parser(args);
            return Assert.IsType<TraderDataServer.QPAdapter.Data.DomQuote>(Assert.Single(args.ParsedObjectList));
        }

        private static ParseMessageArgs parse(CapturingAdapter adapter, QUAREVIA2005MsgType type, byte[] message)
        {
            var reader = new QUAREVIA2005MessageReader();
            reader.SetMessage(message);
            var args = new ParseMessageArgs(new QUAREVIA2005PacketHeader { Timestamp = new DateTime(2024, 3, 15, 14, 30, 5, DateTimeKind.Utc) }, reader, new ArrayList())
            {
                MessageType = type,
                MessageLength = message.Length
            };
            adapter.Parsers[type](args);
            return args;
        }

        /// <summary>
        /// Each value's low widths[i] bits are appended, most significant first, and any higher
        /// bits are dropped. The first test's widths sum to 64 bits, giving (64 + 7) / 8 = 8 bytes.
        /// A value of 5 in a width of 3 gives bits 1, 0, 1 and the byte 0xA0.
        /// </summary>
        private static byte[] pack(long[] values, int[] widths)
        {
            var bits = new List<bool>();
            for (int i = 0; i < values.Length; i++)
            {
                for (int bit = widths[i] - 1; bit >= 0; bit--)
                {
                    bits.Add(((values[i] >> bit) & 1) != 0);
                }
            }
            // Rounding up to whole bytes leaves any trailing bits of the last byte as zero.
            var result = new byte[(bits.Count + 7) / 8];
            for (int i = 0; i < bits.Count; i++)
            {
                if (bits[i])
                {
                    // Bit i lands in byte i / 8, counted from that byte's top bit, so bit 9 sets
                    // 0x40 in byte 1.
                    result[i / 8] |= (byte)(0x80 >> (i % 8));
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps only by-type registrations, keyed by message type, with a later registration for
        /// the same type replacing the earlier one. Sub-type and injected-packet registrations are
        /// dropped, so only by-type parsers can be driven from a test.
        /// </summary>
        private sealed class CapturingAdapter : IQPAdapter
        {
            public readonly Dictionary<QUAREVIA2005MsgType, ParseMessageByType> Parsers = new Dictionary<QUAREVIA2005MsgType, ParseMessageByType>();

            public void RegisterParseMessage(QUAREVIA2005MsgType messageType, ParseMessageByType messageParser)
            {
                Parsers[messageType] = messageParser;
            }

            public void RegisterParseMessage(QUAREVIA2005MsgType messageType, QUAREVIA2005MsgSubType messageSubType, ParseMessageBySubType messageParser)
            {
            }

            public void UnregisterParseMessage(object owner)
            {
            }

            public void RegisterParseInjectedPacket(ParseMessageByType messageParser)
            {
            }

            public void UnregisterParseInjectedPacket()
            {
            }
        }

        /// <summary>
        /// Lookups by contract number or invariant id return this instance only for 1234 or 5, and
        /// null for anything else.
        /// </summary>
        private sealed class OneInstrument : IInstrumentParserContract, IInstrumentParser
        {
            public int InstrumentId { get { return 77; } }
            public int ContractNumber { get { return 1234; } }
            public int InvariantId { get { return 5; } }
            public DisplayScale DisplayScale { get { return DisplayScale.TenMinusTwo; } }
            public bool PriceCanBeNegative { get { return false; } }
            public bool ContractVolumeForToday { get { return false; } }

            public IInstrumentParser ResolveInstrumentByCNum(int contractNumber)
            {
                return contractNumber == ContractNumber ? this : null;
            }

            public IInstrumentParser ResolveInstrumentByInvariantId(int invariantId)
            {
                return invariantId == InvariantId ? this : null;
            }

            public void DeleteInstrument(int contractNumber)
            {
            }

            /// <summary>
            /// Nothing in this class raises the event.
            /// </summary>
            public event EventHandler<ParserInstrumentChangedEventArgs> ParserInstrumentChanged;
        }

        /// <summary>The data line of the 2013 book parser, with one instrument: invariant id 5, prices in hundredths.</summary>
        private sealed class DomLine : TraderDataServer.QPAdapter.IQPAdapter, TraderDataServer.IInstrumentParser,
            TraderDataServer.IInstrumentParseData, TraderDataServer.QPAdapter.Messages.IPacketHeader
        {
            /// <summary>
            /// Holds the last parser registered; RegisterParseMessage ignores the message type.
            /// </summary>
            public TraderDataServer.QPAdapter.ParseMessageByType Parser;

            public void RegisterParseMessage(QUAREVIA2005MsgType messageType, TraderDataServer.QPAdapter.ParseMessageByType messageParser) { Parser = messageParser; }
            public void UnregisterParseMessage(object owner) { }
            public void AddInstrumentData(TraderDataServer.IInstrumentParseData instrumentData) { }
            public TraderDataServer.IInstrumentParseData GetInstrumentByContractNumber(uint contractNumber) { return null; }
            /// <summary>
            /// Both contract-number lookups return null, so the 2013 parser can find the instrument
            /// only by invariant id.
            /// </summary>
            public TraderDataServer.IInstrumentParseData GetInstrumentByContractNumberWithProcessingUnexpectedQuote(uint contractNumber) { return null; }
            /// <summary>
            /// Only invariant id 5 resolves, whatever the settable InvariantId property holds.
            /// </summary>
            public TraderDataServer.IInstrumentParseData GetInstrumentByInvariantId(int invariantId) { return invariantId == 5 ? this : null; }
            public void ProcessInvariantIdUpdate(TraderDataServer.QPAdapter.Data.InvariantIdUpdateData updateData) { }
            public void ProcessContractNumberMove(TraderDataServer.QPAdapter.Data.NWayMoveData data) { }
            public int InstrumentId { get { return 77; } }
            public uint ContractNumber { get; set; }
            public int InvariantId { get; set; }
            public DisplayScale DisplayScale { get { return DisplayScale.TenMinusTwo; } }
            public bool PriceCanBeNegative { get { return false; } }
            public bool ContractVolumeForToday { get { return false; } }
            public string FullName { get { return "EP"; } }
            public bool AreQuotesExpected { get { return true; } }
            /// <summary>
            /// The fixed timestamp is what the parser reads from this header.
            /// </summary>
            public DateTime Timestamp { get { return new DateTime(2024, 3, 15, 14, 30, 5, DateTimeKind.Utc); } }
        }
    }
}
