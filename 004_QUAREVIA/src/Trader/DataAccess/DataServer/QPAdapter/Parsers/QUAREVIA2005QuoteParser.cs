using System;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Market.Service.QPAdapterContract;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
  /// <summary>
  /// This class implements the method <see cref="Start"/> to register all QUAREVIA 2005 message for parsing.
  /// The method <see cref="Start"/> must be called before any messages will be parsed.
  /// </summary>
  public class QUAREVIA2005QuoteParser : QUAREVIA.Trader.Core.ComponentFramework.IRunnableComponent
  {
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

    private const int VARIABLE_PV_FIELD_SIZE = 5;

    private const int WORKUP_STATE_ORDERED = 16;
    private const int WORKUP_STATE = 7;
    private const int WORKUP_STATE_DIRECTION = 8;
    private const int WORKUP_MSG_MIN_LENGTH = 7;

    private const int TRIP_FIELD_LENGTH = 24;

    private readonly InstrumentPriceConverter _priceConverter;

    private static readonly SalesCondition[] SALES_CONDITION_TABLE;

    private IParseMessageArgs _parseMessageData;

    private readonly IInstrumentParser _instrumentParser;

    private readonly IQPAdapter _adapter;
    private readonly ILogger _logger;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="instrumentParser">The instance of instrumentParser.</param>
    /// <param name="adapter">The instance of adapter.</param>
    /// <param name="logger">The instance of the logger.</param>
    public QUAREVIA2005QuoteParser(IInstrumentParser instrumentParser, IQPAdapter adapter, ILogger logger)
    {
      _instrumentParser = instrumentParser;
      _adapter = adapter;
      _logger = logger;
      _priceConverter = new InstrumentPriceConverter();
    }

    /// <summary>
    /// This method registers all QUAREVIA 2005 message for parsing.
    /// The method <see cref="Start"/> must be called before any messages will be parsed.
    /// </summary>
    public void Start()
    {
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustTrade, parseCustomTrade);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustTradeVol, parseCustomTrade);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBA, parseCustomBidAsk);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBAVol, parseCustomBidAsk);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBACID, parseCustomBidAsk);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuote, parseCustomQuote);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuoteCID, parseCustomQuote);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuoteTVol, parseCustomQuoteTVol);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.IndicativeOpen, parseIndicativeOpen);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.FullQuote2005, parseFullQuote);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.FullBA2005, parseFullQuote);
      _adapter.RegisterParseMessage(QUAREVIA2005MsgType.Workup, parseWorkup);
    }

    /// <summary>
    /// This method unregisters all QUAREVIA 2005 messages.
    /// </summary>
    public void Stop()
    {
      // One call removes every handler registered by Start for this instance.
      _adapter.UnregisterParseMessage(this);
    }

    /// <summary>
    /// The table maps raw wire codes to sales conditions. Unlisted codes from 0 to 63 stay at the
    /// default, which is Trade.
    /// </summary>
    static QUAREVIA2005QuoteParser()
    {
      SALES_CONDITION_TABLE = new SalesCondition[64];
      SALES_CONDITION_TABLE[1] = SalesCondition.Bid;
      SALES_CONDITION_TABLE[2] = SalesCondition.Ask;
      SALES_CONDITION_TABLE[3] = SalesCondition.Settlement;
      SALES_CONDITION_TABLE[4] = SalesCondition.Settlement;
      SALES_CONDITION_TABLE[5] = SalesCondition.BidAsk;
      SALES_CONDITION_TABLE[14] = SalesCondition.Bid;
      SALES_CONDITION_TABLE[15] = SalesCondition.Ask;
      SALES_CONDITION_TABLE[60] = SalesCondition.Settlement;
      SALES_CONDITION_TABLE[61] = SalesCondition.BidAsk;
      SALES_CONDITION_TABLE[62] = SalesCondition.Bid;
      SALES_CONDITION_TABLE[63] = SalesCondition.Ask;
    }

    private static void setTradeBaseFields(QuoteBase quote, bool isFast, int cid)
    {
      TradeBase tradeBase = quote as TradeBase;
      if (tradeBase != null)
      {
        tradeBase.ContributorId = cid;
        tradeBase.IsFast = isFast;
      }
    }

    /// <summary>
    /// parses QUAREVIA 2005 Trade messages.
    /// </summary>
    /// <param name="parseMessageArgs">Contains a message to parse.</param>
    private void parseCustomTrade(IParseMessageArgs parseMessageArgs)
    {
      // Parse state is kept in fields shared by all handlers, so calls must not overlap on one
      // instance.
      _parseMessageData = parseMessageArgs;
      // The contract number is read before anything else, so when no instrument is found the rest
      // of the message is never read.
      _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote((uint) _parseMessageData.MessageReader.ReadBitField(CNUM_SMALL));
      if (_priceConverter.InstrumentParseData == null)
        return;

      ulong volume = QuoteBase.VolumeNotSet;
      double sp;

      // FIXED_VOLUME or TVLM
      if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustTrade)
      {
        // Four bits are skipped ahead of the 14-bit price in the plain trade layout.
        _parseMessageData.MessageReader.SkipBits(4);
        sp = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_14), FIXED_PRICE_14));
      }
      else
      {
        // One bit is skipped (10 minus 9) so the 16-bit price and 9-bit volume line up in the
        // volume layout.
        _parseMessageData.MessageReader.SkipBits(FIXED_VOLUME_10 - FIXED_VOLUME_9);
        sp = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_16), FIXED_PRICE_16));
        volume = (ulong) _parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_9);
      }

      Trade trade = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, sp, volume);
      _parseMessageData.ParsedObjectList.Add(trade);
    }

    /// <summary>
    /// parses QUAREVIA 2005 Custom BA, Custom BA VOL and Custom BA CID messages.
    /// </summary>
    /// <param name="parseMessageArgs">Contains a message to parse.</param>
    private void parseCustomBidAsk(IParseMessageArgs parseMessageArgs)
    {
      _parseMessageData = parseMessageArgs;
      uint contractNum;
      // FIXED_VOLUME or TVLM
      if (_parseMessageData.MessageType != QUAREVIA2005MsgType.CustBAVol)
      {
        contractNum = (uint) _parseMessageData.MessageReader.ReadWordField();
        _parseMessageData.MessageReader.SkipBits(4);
      }
      else
      {
        contractNum = (uint) _parseMessageData.MessageReader.ReadBitField(CNUM_SMALL);
        _parseMessageData.MessageReader.SkipBits(2);
      }

      _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNum);
      if (_priceConverter.InstrumentParseData == null)
        return;

      long bidPrice = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_18), FIXED_PRICE_18);
      // The ask is sent as an unsigned 10-bit offset from the signed bid, so the ask is never
      // below the bid. For example, a bid of 1000 with a delta of 3 gives an ask of 1003 before
      // scaling.
      int askPriceDelta = _parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_DELTA_10);

      ulong volume = QuoteBase.VolumeNotSet;
      ulong askVolume = QuoteBase.VolumeNotSet;
      // FIXED_Q3_Q3 or TVLM_Q1_Q1
      if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustBAVol)
      {
        volume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_10);
        askVolume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_10);
      }

      PriceVolumePair bid = new PriceVolumePair(_priceConverter.ScalePrice(bidPrice), volume);
      PriceVolumePair ask = new PriceVolumePair(_priceConverter.ScalePrice(bidPrice + askPriceDelta), askVolume);

      BestBidAsk bestBidAsk = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, bid, ask);
      bestBidAsk.SalesProperty = SalesProperty.Combined;

      // CID
      if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustBACID)
      {
        bestBidAsk.ContributorId = _parseMessageData.MessageReader.ReadByteField();
      }
      _parseMessageData.ParsedObjectList.Add(bestBidAsk);
    }

    /// <summary>
    /// parses QUAREVIA 2005 Custom quote messages.
    /// </summary>
    /// <param name="parseMessageArgs">Contains a message to parse.</param>
    private void parseCustomQuote(IParseMessageArgs parseMessageArgs)
    {
      _parseMessageData = parseMessageArgs;
      _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote((uint)_parseMessageData.MessageReader.ReadWordField());
      if (_priceConverter.InstrumentParseData == null)
        return;

      _parseMessageData.MessageReader.SkipBits(4); //reserved

      // BAT is 2, so only table entries 0 to 3 can be reached here.
      SalesCondition salesCondition = readSalesCondition(BAT);

      bool isFast = _parseMessageData.MessageReader.ReadBitField(FLAT_FILTER) == IS_FAST;

      long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_17), FIXED_PRICE_17);
      int cid = 0;
      // CID
      if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustQuoteCID)
      {
        cid = _parseMessageData.MessageReader.ReadBitField(CID);
      }
      // These layouts carry no volume, so both volumes go in as not set, which also means no
      // daily-volume Special is emitted.
      createQuoteBySalesCondition(salesCondition, price, QuoteBase.VolumeNotSet, QuoteBase.VolumeNotSet, isFast, cid);
    }

    /// <summary>
    /// Parses QUAREVIA 2005 Custome Quote TVOL  message.
    /// </summary>
    /// <param name="parseMessageArgs">Contains a message to parse.</param>
    private void parseCustomQuoteTVol(IParseMessageArgs parseMessageArgs)
    {
      _parseMessageData = parseMessageArgs;
      uint contractNum = (uint) _parseMessageData.MessageReader.ReadBitField(CNUM_SMALL);
      _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNum);
      if (_priceConverter.InstrumentParseData == null)
        return;

      _parseMessageData.MessageReader.SkipBits(1);  //reserved
      SalesCondition salesCondition = readSalesCondition(2);

      long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_17), FIXED_PRICE_17);
      ulong volume = (ulong) _parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_11);
      ulong cumulativeVolOfDay = (ulong) _parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_19);
      createQuoteBySalesCondition(salesCondition, price, volume, cumulativeVolOfDay, false, 0);
    }

    /// <summary>
    /// Parses QUAREVIA 2005 Indicative Open message.
    /// </summary>
    /// <param name="parseMessageArgs">Contains a message to parse.</param>
    private void parseIndicativeOpen(IParseMessageArgs parseMessageArgs)
    {
      _parseMessageData = parseMessageArgs;
      uint contractNum = (uint) _parseMessageData.MessageReader.ReadTripField();
      _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNum);
      if (_priceConverter.InstrumentParseData == null)
        return;

      // Both width fields are read before either value, because the price and volume follow back
      // to back with the widths given here.
      int priceFieldLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
      int volumeFieldLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);

      long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(priceFieldLength), priceFieldLength);
      ulong volume = _parseMessageData.MessageReader.ReadULongBitField(volumeFieldLength);

      IndicativeOpen indicativeOpen = new IndicativeOpen(_priceConverter.InstrumentParseData.InstrumentId, _parseMessageData.PacketHeader.Timestamp, _priceConverter.ScalePrice(price), volume, true);
      _parseMessageData.ParsedObjectList.Add(indicativeOpen);
    }

    /// <summary>
    /// parses QUAREVIA 2005 Full Quote and Full BA messages.
    /// </summary>
    /// <param name="parseMessageArgs">Contains a message to parse.</param>
    private void parseFullQuote(IParseMessageArgs parseMessageArgs)
    {
      _parseMessageData = parseMessageArgs;
      uint contractNum = (uint) _parseMessageData.MessageReader.ReadTripField();
      _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNum);
      if (_priceConverter.InstrumentParseData == null)
        return;

      // FullBA has one more flag bit than FullQuote, so the six reserved bits start one bit later
      // in it.
      _parseMessageData.MessageReader.SkipBits(1);  //relative
      if (_parseMessageData.MessageType == QUAREVIA2005MsgType.FullBA2005)
      {
        _parseMessageData.MessageReader.SkipBits(1);  //include volume changes
      }
      _parseMessageData.MessageReader.SkipBits(6);  //reserved

      bool isFast = _parseMessageData.MessageReader.ReadBitField(FLAT_FILTER) == IS_FAST;

      int cid = _parseMessageData.MessageReader.ReadBitField(CID);

      // Six bits allow values 0 to 63, which matches the table size of 64.
      SalesCondition salesCondition = readSalesCondition(SALES_COND);

      int priceFieldLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
      int volumeFieldLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
      int cumulativeVolumeFieldLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);

      long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(priceFieldLength), priceFieldLength);

      if (_parseMessageData.MessageType == QUAREVIA2005MsgType.FullQuote2005)
      {
        ulong volume = _parseMessageData.MessageReader.ReadULongBitField(volumeFieldLength);
        ulong cumulativeVolumeOfDay = _parseMessageData.MessageReader.ReadULongBitField(cumulativeVolumeFieldLength);
        createQuoteBySalesCondition(salesCondition, price, volume, cumulativeVolumeOfDay, isFast, cid);
      }
      else
      {
        // The delta is signed with the static SignPrice rather than the instrument-aware
        // SignInstrumentPrice used for the bid.
        long askPrice = InstrumentPriceConverter.SignPrice(_parseMessageData.MessageReader.ReadBitField(volumeFieldLength), volumeFieldLength);
        ulong volume = _parseMessageData.MessageReader.ReadULongBitField(cumulativeVolumeFieldLength);
        ulong askVolume = _parseMessageData.MessageReader.ReadULongBitField(cumulativeVolumeFieldLength);
        // The sales condition read from the message is ignored, and a BidAsk quote is always
        // built.
        createQuoteBySalesCondition(SalesCondition.BidAsk, price, volume, askPrice, askVolume, isFast, cid);
      }
    }

    private enum SalesCondition : byte
    {
      Trade = 0,
      Bid = 1,
      Ask = 2,
      Settlement = 3,
      BidAsk = 4
    }

    /// <summary>
    /// Creates a quote.
    /// </summary>
    /// <param name="salesCondition">Determines the quote type.</param>
    /// <param name="price">The Trade price, the Settlement price or the bid price in the Bid/Ask message.</param>
    /// <param name="volume">The number of contracts exchanged at the price.</param>
    /// <param name="cumulativeVolume">The number of contracts exchanged at the day.</param>
    /// <param name="isFast">Determines whether the optional "fast feed" message has been set.</param>
    /// <param name="cid">Legacy Custom_Quote does not have this bit in the message.</param>
    private void createQuoteBySalesCondition(SalesCondition salesCondition, long price, ulong volume, ulong cumulativeVolume, bool isFast, int cid)
    {
      // The ask delta is passed as 0 here, and it only matters for BidAsk.
      createQuoteBySalesCondition(salesCondition, price, 0, volume, QuoteBase.VolumeNotSet, cumulativeVolume, isFast, cid);
    }

    /// <summary>
    /// Creates a quote.
    /// </summary>
    /// <param name="salesCondition">Determines the quote type.</param>
    /// <param name="bidPrice">The bid price in the Bid/Ask or Bid/Ask with Volume messages.</param>
    /// <param name="bidVolume">The number of contracts exchanged at the bid price.</param>
    /// <param name="askPriceDelta">The difference between the Ask price and the Bid price in the Bid/Ask and Bid/Ask with Volume messages.</param>
    /// <param name="askVolume">The number of contracts exchanged at the ask price.</param>
    /// <param name="isFast">Determines whether the optional "fast feed" message has been set.</param>
    /// <param name="cid">The optional Contributor Id.</param>
    private void createQuoteBySalesCondition(SalesCondition salesCondition, long bidPrice, ulong bidVolume, long askPriceDelta, ulong askVolume, bool isFast, int cid)
    {
      // Cumulative volume is not set on this path, so no daily-volume Special follows a bid/ask
      // quote.
      createQuoteBySalesCondition(salesCondition, bidPrice, askPriceDelta, bidVolume, askVolume, QuoteBase.VolumeNotSet, isFast, cid);
    }

    /// <summary>
    /// Creates a quote.
    /// </summary>
    /// <param name="salesCondition">Determines the quote type.</param>
    /// <param name="price">The Trade price, the Settlement price or the bid price in the Bid/Ask message.</param>
    /// <param name="volume">The number of contracts exchanged at the price.</param>
    /// <param name="askPriceDelta">The difference between the Ask price and the Bid price in the Bid/Ask and Bid/Ask with Volume messages.</param>
    /// <param name="askVolume">The number of contracts exchanged at the ask price.</param>
    /// <param name="cumulativeVolume">The number of contracts exchanged at the day.</param>
    /// <param name="isFast">Determines whether the optional "fast feed" message has been set.</param>
    /// <param name="cid">The optional Contributor Id.</param>
    private void createQuoteBySalesCondition(SalesCondition salesCondition, long price, long askPriceDelta, ulong volume, ulong askVolume, ulong cumulativeVolume, bool isFast, int cid)
    {
      // The price is scaled once and reused for every quote kind. Only the BidAsk case scales the
      // ask separately, as price plus delta.
      double sp = _priceConverter.ScalePrice(price);

      QuoteBase quote;
      switch (salesCondition)
      {
        case SalesCondition.Trade:
          quote = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, sp, volume);
          ((Trade)quote).CumulativeVolumeOfDay = cumulativeVolume;
          break;
        case SalesCondition.Bid:
          quote = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, new PriceVolumePair(sp, volume), null);
          quote.SalesProperty = SalesProperty.Combined;
          break;
        case SalesCondition.Ask:
          quote = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, null, new PriceVolumePair(sp, volume));
          quote.SalesProperty = SalesProperty.Combined;
          break;
        case SalesCondition.BidAsk:
          quote = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, new PriceVolumePair(sp, volume), new PriceVolumePair(_priceConverter.ScalePrice(price + askPriceDelta), askVolume));
          quote.SalesProperty = SalesProperty.Combined;
          break;
        case SalesCondition.Settlement:
          quote = new Special(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId);
          ((Special)quote).Settlement = sp;
          break;
        default:
          throw new ArgumentException(string.Format("Unknown salesCondition: {0}", salesCondition));
      }
      // This only affects Trade-derived quotes. Other quote kinds keep no fast flag or contributor
      // id.
      setTradeBaseFields(quote, isFast, cid);
      _parseMessageData.ParsedObjectList.Add(quote);

      // Trades store the cumulative volume themselves, while every other kind gets a separate
      // Special with the daily volume.
      if (cumulativeVolume != QuoteBase.VolumeNotSet && salesCondition != SalesCondition.Trade)
      {
        Special specialVolume = new Special(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId);
        specialVolume.DailyVolume = cumulativeVolume;
        _parseMessageData.ParsedObjectList.Add(specialVolume);
      }
    }

    /// <summary>
    /// The value read is used directly as a table index, so len must stay at 6 bits or less to stay
    /// within the 64 entries.
    /// </summary>
    private SalesCondition readSalesCondition(int len)
    {
      // Entries not filled in the static table default to 0, which maps to Trade.
      int salesConditionFromFile = _parseMessageData.MessageReader.ReadBitField(len);
      if (salesConditionFromFile > (int) SalesCondition.Settlement)
      {
        if (_logger.IsVerboseEnabled)
        {
          _logger.Verbose(string.Format("A sales condition was from file {0}", salesConditionFromFile));
        }
      }
      // Codes above 3 are logged only, and they are still mapped through the table.
      return SALES_CONDITION_TABLE[salesConditionFromFile];
    }

    private void parseWorkup(IParseMessageArgs parseMessageArgs)
    {
      _parseMessageData = parseMessageArgs;
      uint contractNumber = (uint) _parseMessageData.MessageReader.ReadTripField();
      _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
      if (_priceConverter.InstrumentParseData == null)
        return;

      WorkUp workup = new WorkUp(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId);
      workup.WorkupPrice = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadTripField(), TRIP_FIELD_LENGTH));

      int binariInfo = _parseMessageData.MessageReader.ReadByteField();
      // The low three bits hold the state, and one is added so a raw 0 maps to enum value 1.
      workup.WorkupState = (WorkupState) (byte) ((binariInfo & WORKUP_STATE) + 1);
      workup.IsOrdered = (binariInfo & WORKUP_STATE_ORDERED) != 0;
      workup.WorkupDirection = ((binariInfo & WORKUP_STATE_DIRECTION) == 0) ? WorkupDirection.Hit : WorkupDirection.Take;

      // This count follows how many bytes have been used so it can tell whether the optional
      // trailing ids are present. It starts at the fixed 7-byte header, which is a 3-byte
      // contract, a 3-byte price and 1 info byte.
      int restLength = WORKUP_MSG_MIN_LENGTH;
      if (restLength < _parseMessageData.MessageLength)
      {
        workup.WorkupId = _parseMessageData.MessageReader.ReadByteArray();
        // The two added here are taken as the length prefix of the id array.
        restLength += 2;
        if (workup.WorkupId != null)
        {
          restLength += workup.WorkupId.Length;
        }
      }

      if (restLength < _parseMessageData.MessageLength)
      {
        workup.AggressiveId = _parseMessageData.MessageReader.ReadByteArray();
        // A single byte is added for this array's prefix, unlike the two added for WorkupId.
        restLength++;
        if (workup.AggressiveId != null)
        {
          restLength += workup.AggressiveId.Length;
        }
      }

      // PassiveId is the last optional field, so the count is not advanced after it.
      if (restLength < _parseMessageData.MessageLength)
      {
        workup.PassiveId = _parseMessageData.MessageReader.ReadByteArray();
      }

      _parseMessageData.ParsedObjectList.Add(workup);
    }
  }
}
