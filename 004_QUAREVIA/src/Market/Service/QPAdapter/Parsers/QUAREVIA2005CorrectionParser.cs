/*
 * Decodes four kinds of bit-packed quote-correction messages into QPCorrection objects and appends
 * them to the parsed-object list of the message being parsed. Start registers one handler per
 * message type with the adapter, and Stop unregisters them. Each handler first stores its args in
 * _parseMessageData. It then calls a header helper that resolves the instrument, puts it on the
 * shared price converter and reads the correction type. Next it reads the remaining fields in
 * strict bit order and hands them to createCorrectionQuoteByBate, which builds the Trade or
 * BestBidAsk payload. If the instrument can't be resolved, the rest of the message is left unread
 * and nothing is added.
 */
namespace QUAREVIA.Market.Service.QPAdapter.Parsers
{
    using System;
    using QUAREVIA.Framework.Core.ComponentsContract;
    using Framework.Core.Utility;
    using Framework.Domain.Data;
    using Market.Domain.Data.Basic;
    using Market.Domain.Data.Quote;
    using Market.Service.QPAdapter.Helpers;
    using Market.Service.QPAdapterContract;
    using Market.Service.QPAdapterContract.InstrumentConfiguration;

    public class QUAREVIA2005CorrectionParser : IRunnableComponent
    {
        /// <summary>
        /// Field widths in bits, consumed in the exact order each handler reads them; changing one
        /// shifts every field that follows.
        /// </summary>
        const int IS_FAST = 1;
        const int CID = 8;
        const int DAY_OFFSET = 3;
        const int SESNUM_AND_COMPSESNUM_FIELDS_LEN = 5;
        const int BAT = 2;
        const int SALES_COND = 6;
        const int FIXED_PRICE_DELTA_10 = 10;
        const int FIXED_PRICE_18 = 18;
        /// <summary>
        /// Each variable-length price or volume is preceded by its own 5-bit length, so a value can
        /// be 0 to 31 bits wide.
        /// </summary>
        const int VARIABLE_PV_FIELD_SIZE = 5;
        /// <summary>
        /// 17 bits hold up to 131071, enough for the 86400 seconds of a day.
        /// </summary>
        const int SECONDS_FIELD_LEN = 17;
        /// <summary>
        /// Day count from _baseDate; 16 bits allow up to 65535 days.
        /// </summary>
        const int DATE_FIELD_LEN = 16;
        const int CORRECT_TYPE_FIELD_LEN = 3;

        private readonly DateTime _baseDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Holds the instrument resolved by the latest header read; SignInstrumentPrice, ScalePrice
        /// and the payload's InstrumentId all depend on it, so the header must be read before any
        /// price.
        /// </summary>
        private InstrumentPriceConverter _priceConverter;
        private IInstrumentParserContract _instrumentParserContract;
        private IQPAdapter _QPAdapter;
        /// <summary>
        /// Assigned at the start of every handler and read by the helpers and builders, which take
        /// no args parameter; a handler must set it before calling them.
        /// </summary>
        private IParseMessageArgs _parseMessageData;

        public QUAREVIA2005CorrectionParser(IInstrumentParserContract instrumentParserContract,
                                       IQPAdapter QPAdapter)
        {
            _instrumentParserContract = instrumentParserContract;
            _QPAdapter = QPAdapter;

            _priceConverter = new InstrumentPriceConverter();
        }

        public void Start()
        {
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.QUAREVIA_2005_GV_FULL_CORRECTION, parseFullCorrection);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.QUAREVIA_2005_GV_FULL_BIDASK_CORRECTION, parseFullBidAskCorrection);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.QUAREVIA_2005_V_SINGLE_PRICE_CORRECTION, parseSinglePriceCorrection);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.QUAREVIA_2005_V_BIDASK_CUSTOMIZED_CORRECTION, parseBidAskCustomizedCorrection);
        }

        public void Stop()
        {
            _QPAdapter.UnregisterParseMessage(this);
        }

        private void parseFullCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var correction = getFullCorrection();
            if (correction != null)
            {
                // After the full header the body runs: fast flag (1 bit), contributor (8), sales
                // condition (6), three lengths, then the three values.
                var isFast = _parseMessageData.MessageReader.ReadBitField(IS_FAST) == 1;
                var cid = _parseMessageData.MessageReader.ReadBitField(CID);

                Bate bate;
                var rawBate = _parseMessageData.MessageReader.ReadBitField(SALES_COND);
                // Codes above Settlement (3) fall back to 0, which is Trade, so 4 (BidAsk) or any
                // larger 6-bit code up to 63 yields a trade correction.
                if (rawBate <= (int)Bate.Settlement)
                    bate = (Bate)rawBate;
                else
                    bate = 0;

                var priceFieldLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var volumeFieldLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var cumulativeVolumeFieldLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);

                // The field width is passed along with the raw bits so the converter can interpret
                // a value of that width.
                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(priceFieldLen),
                                                                priceFieldLen);
                var volume = _parseMessageData.MessageReader.ReadULongBitField(volumeFieldLen);
                var cumulativeVolume = _parseMessageData.MessageReader.ReadULongBitField(cumulativeVolumeFieldLen);

                // Seven arguments select the single-price overload, which sets the ask delta to 0
                // and leaves the ask volume unset.
                createCorrectionQuoteByBate(correction, bate, price, volume, cumulativeVolume, isFast, cid);
            }
        }

        private void parseFullBidAskCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var correction = getFullCorrection();
            if (correction != null)
            {
                var isFast = _parseMessageData.MessageReader.ReadBitField(IS_FAST) == 1;
                var cid = _parseMessageData.MessageReader.ReadBitField(CID);
                // Read and discarded only to move past its bits; this message always yields a
                // BidAsk quote.
                _parseMessageData.MessageReader.ReadBitField(SALES_COND);

                var bidPriceFieldLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var askPriceFieldLen = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                // One length serves both the bid and the ask volume.
                var volumeFieldSize = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);

                var bidPrice = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(bidPriceFieldLen), bidPriceFieldLen);
                var askPrice = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(askPriceFieldLen), askPriceFieldLen);
                var bidVolume = _parseMessageData.MessageReader.ReadULongBitField(volumeFieldSize);
                var askVolume = _parseMessageData.MessageReader.ReadULongBitField(volumeFieldSize);

                // The ask goes in as a difference from the bid and is added back before scaling,
                // e.g. bid 1000 and ask 1005 give delta 5, then ScalePrice(1005); cumulative
                // volume stays unset.
                createCorrectionQuoteByBate(correction, Bate.BidAsk, bidPrice, bidVolume, askPrice - bidPrice, askVolume, isFast, cid);
            }
        }

        private void parseSinglePriceCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var correction = getCustomizedCorrection();
            if (correction != null)
            {
                // A 2-bit code is 0 to 3 (Trade, Bid, Ask, Settlement), so BidAsk never comes from
                // this message.
                var bate = (Bate)_parseMessageData.MessageReader.ReadBitField(BAT);
                var seconds = _parseMessageData.MessageReader.ReadBitField(SECONDS_FIELD_LEN);

                // Only seconds within the day are sent. The day is taken from the packet timestamp
                // converted to line time, the seconds are added to that day's midnight, and the
                // result is converted back to UTC. For example, 3600 gives 01:00 line time on the
                // packet's line date.
                var lineTime = TimeConverter.ConvertUtcToLineTime(_parseMessageData.PacketHeader.Timestamp);
                correction.CorrectedQuoteTime =
                    TimeConverter.ConvertLineTimeToUtc(lineTime.Date.AddSeconds(seconds));

                // Here the price has a fixed 18-bit width instead of a length prefix.
                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_18),
                                                                FIXED_PRICE_18);
                // This message carries no volumes, fast flag or contributor, so these go in as
                // unset, false and 0.
                createCorrectionQuoteByBate(correction, bate, price, QuoteBase.VolumeNotSet, QuoteBase.VolumeNotSet, false, 0);
            }
        }


        private void parseBidAskCustomizedCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var correction = getCustomizedCorrection();
            if (correction != null)
            {
                var seconds = _parseMessageData.MessageReader.ReadBitField(SECONDS_FIELD_LEN);

                var lineTime = TimeConverter.ConvertUtcToLineTime(_parseMessageData.PacketHeader.Timestamp);
                correction.CorrectedQuoteTime =
                    TimeConverter.ConvertLineTimeToUtc(lineTime.Date.AddSeconds(seconds));

                var bidPrice = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_18),
                                                                   FIXED_PRICE_18);

                // The delta is taken as a raw 10-bit value, not passed through
                // SignInstrumentPrice, and is later added to the raw bid before scaling.
                var askPriceDelta = _parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_DELTA_10);

                // Here the contributor follows the prices, while full messages put it before them.
                var cid = _parseMessageData.MessageReader.ReadBitField(CID);
                createCorrectionQuoteByBate(correction, Bate.BidAsk,
                    bidPrice,
                    QuoteBase.VolumeNotSet, askPriceDelta,
                    QuoteBase.VolumeNotSet, false, cid);
            }

        }

        /// <summary>
        /// Reads the header shared by both full messages and returns null when the instrument isn't
        /// known.
        /// </summary>
        private QPCorrection getFullCorrection()
        {
            QPCorrection correction = null;
            var cNum = _parseMessageData.MessageReader.ReadTripField();
            // The assignment stores the lookup result on the converter even when it is null; a
            // null result means no further bits are read.
            if ((_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(cNum)) != null)
            {
                // The correction is stamped with the packet time; the corrected quote time is set
                // separately below.
                correction = new QPCorrection(_parseMessageData.PacketHeader.Timestamp);

                correction.CorrectionOperationType = (CorrectionOperationType)_parseMessageData.MessageReader.ReadBitField(CORRECT_TYPE_FIELD_LEN);
                _parseMessageData.MessageReader.SkipBits(SESNUM_AND_COMPSESNUM_FIELDS_LEN);

                var seconds = _parseMessageData.MessageReader.ReadBitField(SECONDS_FIELD_LEN);
                // The Utc kind from _baseDate is cleared so the sum reaches ConvertLineTimeToUtc
                // as a plain line-time value; a day count of 2 with 90 seconds gives two days
                // after the base at 00:01:30.
                var date = DateTime.SpecifyKind(_baseDate.AddDays(_parseMessageData.MessageReader.ReadBitField(DATE_FIELD_LEN)), DateTimeKind.Unspecified);
                correction.CorrectedQuoteTime = TimeConverter.ConvertLineTimeToUtc(date.AddSeconds(seconds));
            }

            return correction;
        }

        /// <summary>
        /// Header for the customized messages: the instrument key is a word field and no time is
        /// read here, so each caller sets CorrectedQuoteTime itself.
        /// </summary>
        private QPCorrection getCustomizedCorrection()
        {
            QPCorrection correction = null;
            if ((_priceConverter.InstrumentParser = _instrumentParserContract.ResolveInstrumentByCNum(_parseMessageData.MessageReader.ReadWordField())) != null)
            {
                correction = new QPCorrection(_parseMessageData.PacketHeader.Timestamp);

                correction.CorrectionOperationType = (CorrectionOperationType)_parseMessageData.MessageReader.ReadBitField(CORRECT_TYPE_FIELD_LEN);
                _parseMessageData.MessageReader.SkipBits(8);
            }

            return correction;
        }


        /// <summary>
        /// Forwards to the full builder with ask delta 0 and ask volume unset, passing cumulative
        /// volume through.
        /// </summary>
        void createCorrectionQuoteByBate(QPCorrection correction, Bate bate, long price, ulong volume, ulong cumulativeVolume, bool isFast, int cid)
        {
            createCorrectionQuoteByBate(correction, bate, price, 0, volume, QuoteBase.VolumeNotSet, cumulativeVolume, isFast, cid);
        }

        /// <summary>
        /// Forwards to the full builder with cumulative volume unset; note that the bid volume and
        /// ask delta swap positions in the nine-argument parameter list.
        /// </summary>
        void createCorrectionQuoteByBate(QPCorrection correction, Bate bate, long bidPrice, ulong bidVolume, long askPriceDelta, ulong askVolume, bool isFast, int cid)
        {
            createCorrectionQuoteByBate(correction, bate, bidPrice, askPriceDelta, bidVolume, askVolume, QuoteBase.VolumeNotSet, isFast, cid);
        }

        /// <summary>
        /// The main price is scaled once up front; for BidAsk the ask is scaled separately from
        /// price plus delta.
        /// </summary>
        void createCorrectionQuoteByBate(QPCorrection correction, Bate bate, long price, long askPriceDelta, ulong volume, ulong askVolume, ulong cumulativeVolume, bool isFast, int cid)
        {
            var scaledPrice = _priceConverter.ScalePrice(price);
            switch (bate)
            {
                case Bate.Trade:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Trade;

                    // The payload carries the packet timestamp, while the corrected time lives on
                    // the correction itself.
                    correction.CorrectionData = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParser.InstrumentId, scaledPrice, volume)
                                                    {
                                                        CumulativeVolumeOfDay = cumulativeVolume
                                                    };
                    break;
                case Bate.Bid:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Bba;

                    // Only the bid side is filled; the ask pair is null.
                    correction.CorrectionData = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp,
                                                       _priceConverter.InstrumentParser.InstrumentId,
                                                       new PriceVolumePair(scaledPrice, volume),
                                                       null)
                                                {
                                                    SalesProperty = SalesProperty.Combined
                                                };
                    break;
                case Bate.Ask:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Bba;

                    correction.CorrectionData = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp,
                                                       _priceConverter.InstrumentParser.InstrumentId,
                                                       null,
                                                       new PriceVolumePair(scaledPrice, volume))
                                                {
                                                    SalesProperty = SalesProperty.Combined
                                                };
                    break;
                case Bate.BidAsk:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Bba;

                    correction.CorrectionData = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp,
                                                       _priceConverter.InstrumentParser.InstrumentId,
                                                       new PriceVolumePair(scaledPrice, volume),
                                                       new PriceVolumePair(_priceConverter.ScalePrice(price + askPriceDelta), askVolume))
                                                {
                                                    SalesProperty = SalesProperty.Combined
                                                };
                    break;
                case Bate.Settlement:
                    // We believe QP does not send correction for Special.
                    Log.Warn("We believe QP does not send correction for Special.");
                    // Returning here means no correction is emitted for this message.
                    return;
                default:
                    // Any other value ends parsing of this message with an exception.
                    throw new ArgumentException(string.Format("Unknown bate: {0}", bate));
            }

            // Set after the switch so every payload kind gets the same contributor and fast flag.
            correction.CorrectionData.ContributorId = cid;
            correction.CorrectionData.IsFast = isFast;

            // The sequence number is generated only once the payload is complete, and the
            // correction is added last.
            correction.ExchangeSequenceNumber = SequenceNumberGenerator.Generate(correction);
            _parseMessageData.ParsedObjectList.Add(correction);
        }

        /// <summary>
        /// The numeric order matters: Settlement (3) is both the fallback limit in
        /// parseFullCorrection and the largest 2-bit code, and BidAsk (4) is assigned only by code.
        /// </summary>
        enum Bate : byte
        {
            Trade,
            Bid,
            Ask,
            Settlement,
            BidAsk
        }
    }
}
