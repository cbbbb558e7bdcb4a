/*
 * Keeps the live market state of one instrument: best bid and ask, last trade, indicative open,
 * three daily bars (today, yesterday, the day before) and a depth-of-market book. The state is
 * seeded either empty from an id or from a contract snapshot, then changed by trades, best bid/ask
 * quotes, DOM quotes, specials, indicative opens and master table updates. Every incoming price is
 * first scaled by the instrument's tick size. Most updates end by recalculating CurrentPrice, and
 * the BATE value records which quote type (ask, bid, trade or settlement) arrived last, which
 * LastQuote and NetChange read.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Performance;
using static QUAREVIA.Trader.Core.Performance.Counters;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.Instruments.Utility;
using QUAREVIA.Market.Domain.Data;
using PriceVolumePair = QUAREVIA.Market.Domain.Data.Basic.PriceVolumePair;

namespace QUAREVIA.Trader.Domain.Instruments.Data {
    [DebuggerDisplay("{InstrumentId}")]
    public sealed class InstrumentState {
        /// <summary>
        /// Counters are static, so trade counts and delays from every instrument add into the same
        /// two counters.
        /// </summary>
        private static readonly CounterWrapper _performanceCounterTrades = ServerTimeDelayBase.Get();
        private static readonly CounterWrapper _performanceCounterTradeDelay = ServerTimeDelay.Get();

        /// <summary>
        /// Used to shift a line-time minute-of-day that lies later than the current line time back
        /// into the previous day.
        /// </summary>
        private const int MINUTES_IN_DAY = 24*60; // minutes in day
        /// <summary>
        /// Set once in the constructors and never zero, because a zero metadata tick size is
        /// replaced by 1; every price conversion in this class divides or rounds by it.
        /// </summary>
        private readonly decimal _tickSize;
        private InstrumentDayBar _todayBar;
        private InstrumentDayBar _yesterdayBar;
        private InstrumentDayBar _dayBeforeYesterdayBar;
        /// <summary>
        /// Tracks the last price type, tick direction and settlement flag; ApplyTrade,
        /// ApplyBestBidAsk and contract master table updates change it, and LastQuote, IsSettled
        /// and CurrentPrice read it.
        /// </summary>
        private BATE _bate;

        private ScaledPrice _indicativeOpenPrice;
        private int _indicativeOpenVolume;
        private bool _indicativeOpenIsValid;
            // We need this flag because MT update could contain Open Price and volume of (0,0) and also, (0,0) has valid status. But it isn't USA valid flag.

        private DomProcessor _domProcessor;
        /// <summary>
        /// Held while a master table update is dispatched and applied, so two such updates on the
        /// same instance do not interleave.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Empty state: prices unset with zero volume, no times, blank day bars and a tick size of
        /// 1.
        /// </summary>
        internal InstrumentState(int instrumentId) {
            Ask = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(null), 0);
            Bid = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(null), 0);
            BestAskTime = BestBidTime = LastTradeTime = null;
            LastTradeVolume = null;

            InstrumentId = instrumentId;
            _todayBar = new InstrumentDayBar();
            _yesterdayBar = new InstrumentDayBar();
            _dayBeforeYesterdayBar = new InstrumentDayBar();
            _domProcessor = new DomProcessor(instrumentId);
            _tickSize = 1;
        }

        /// <summary>
        /// Seeds the state from a contract snapshot, converting each raw price with the
        /// instrument's scale, sign rule, tick size and the snapshot's 32-bit price flag.
        /// </summary>
        internal InstrumentState(InstrumentMetadata metadata, IContractData contractData) {
            QUAREVIAUtils.VerifyArgumentNotNull(contractData, "contractData");

            LastTradeTime = null;
            LastTradeVolume = null;
            InstrumentId = metadata.InstrumentID;
            DisplayScale scale = metadata.PriceScaleInMetadataFormat;
            bool priceCanBeNegative = metadata.PriceCanBeNegative;
            _tickSize = metadata.MinTickSize.DecimalPrice;
            // A zero tick size falls back to 1, so later rounding by tick size always has a
            // non-zero divisor.
            _tickSize = (_tickSize == 0) ? 1 : _tickSize;

            ScaledPrice bid =
                DataServerPriceUtility.ConvertToScaledPrice(contractData.LastBid, priceCanBeNegative, scale, _tickSize, contractData.Is32BitPrices);

            ScaledPrice ask =
                DataServerPriceUtility.ConvertToScaledPrice(contractData.LastAsk, priceCanBeNegative, scale, _tickSize,
                                                            contractData.Is32BitPrices);
            Ask = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(ask), (ulong) contractData.LastAskVolume);
            Bid = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(bid), (ulong) contractData.LastBidVolume);

            // The snapshot gives no trade time, so LastTradeTime stays null here;
            // initializeBatTimeForOptions below may then set it from the option time block.
            updateLastTrade(DataServerPriceUtility.ConvertToScaledPrice(contractData.LastTrade, priceCanBeNegative,
                                                                        scale, _tickSize, contractData.Is32BitPrices),
                            contractData.LastTradeOrSettlementVolume, null);
            _bate = contractData.Bate;

            _todayBar = new InstrumentDayBar(contractData.TodaySession, priceCanBeNegative, scale, _tickSize, InstrumentId,
                                             contractData.Is32BitPrices);
            _yesterdayBar = new InstrumentDayBar(contractData.YesterdaySession, priceCanBeNegative, scale, _tickSize, InstrumentId, contractData.Is32BitPrices);
            _dayBeforeYesterdayBar = new InstrumentDayBar(contractData.DayBeforeYesterdaySession, priceCanBeNegative, scale, _tickSize, InstrumentId, contractData.Is32BitPrices);

            // Runs after the trade is stored because it may overwrite LastTradeTime, along with
            // BestAskTime and BestBidTime.
            initializeBatTimeForOptions(contractData.OptionBatTime);

            _domProcessor = new DomProcessor(metadata.InstrumentID);
            _indicativeOpenIsValid = contractData.IndicativeOpenIsValid;
            _indicativeOpenPrice =
                DataServerPriceUtility.ConvertToScaledPrice(contractData.IndicativeOpenPrice, priceCanBeNegative, scale,
                                                            _tickSize, contractData.Is32BitPrices);
            _indicativeOpenVolume = contractData.IndicativeOpenVolume;

            // Must run last, after the bars, trade and BATE are in place, since CurrentPrice is
            // derived from all of them.
            recalculateCurrentPrice();
        }

        /// <summary>
        /// Derives bid, ask and trade times from an option time block given in line-time minutes;
        /// with no block all three times keep their earlier values.
        /// </summary>
        private void initializeBatTimeForOptions(OptionBatTime optionBatTime) {
            if (optionBatTime == null) {
                return;
            }

            int replyBidAskTime = optionBatTime.ReplyBidAskTime();
            // A value of 0 or 0x7ff is not a usable time, so it becomes null and that side gets no
            // time.
            int? batAskTime = isValidMinutes(replyBidAskTime) ? replyBidAskTime : (int?)null;
            int replyEarlyBidAskTime = optionBatTime.ReplyEarlyBidAskTime();
            int? earlyBatTime = isValidMinutes(replyEarlyBidAskTime) ? replyEarlyBidAskTime : (int?)null;

            int? bidTime = null, askTime = null;
            OptionBatTime.BidAskType bidAskType = optionBatTime.ReplyBidAskFlag();
            // An enum value other than the three handled leaves both bid and ask times null.
            switch (bidAskType) {
                case OptionBatTime.BidAskType.Ask:
                    askTime = batAskTime;
                    break;

                case OptionBatTime.BidAskType.Bid:
                    bidTime = batAskTime;
                    break;

                // When both sides are quoted, the recent-ask flag decides which side gets the main
                // time and which the early time: true gives ask the main and bid the early time,
                // false swaps them.
                case OptionBatTime.BidAskType.Both:
                    bool recentAskFlag = optionBatTime.ReplyRecentAskFlag();
                    askTime = (recentAskFlag) ? batAskTime : earlyBatTime;
                    bidTime = (!recentAskFlag) ? batAskTime : earlyBatTime;
                    break;
            }

            BestAskTime = fromLineTimeMinutesToUtc(askTime);
            BestBidTime = fromLineTimeMinutesToUtc(bidTime);
            LastTradeTime = fromLineTimeMinutesToUtc(optionBatTime.ReplyTradeTime());
        }

        /// <summary>
        /// Rejects exactly two values, 0 and 0x7ff; any other int, including values of a day's
        /// length or more, is accepted.
        /// </summary>
        private bool isValidMinutes(int minutes) {
            return minutes != 0 && minutes != 0x7ff;
        }

        /// <summary>
        /// Turns a minute-of-day in line time into a UTC timestamp, assuming the time is not in the
        /// future: a minute later than the current line time belongs to the previous day.
        /// </summary>
        private DateTime? fromLineTimeMinutesToUtc(int? minutes) {
            if (!minutes.HasValue || !isValidMinutes(minutes.Value)) {
                return null;
            }

            DateTime lineCurrentTime =
                TimeUtility.GetLineTime(ComponentHome<ITimeManager>.GetComponent().GetUtcTime());

            double minutesFromMidnightLt = lineCurrentTime.TimeOfDay.TotalMinutes;
            // Example: current line time 10:00 is 600 minutes; minutes 540 stays 540 (today
            // 09:00), while minutes 1380 becomes 1380 - 1440 = -60, meaning 23:00 the day before.
            int minutesTotal = (minutes <= minutesFromMidnightLt) ? minutes.Value : minutes.Value - MINUTES_IN_DAY;

            return TimeUtility.MinutesFromMidnightLtToUtc(minutesTotal);
        }

        internal BATE Bate {
            get { return _bate; }
        }

        public ScaledPrice Open {
            get { return _todayBar.Open; }
        }

        public ScaledPrice High {
            get { return _todayBar.High; }
        }

        public ScaledPrice Low {
            get { return _todayBar.Low; }
        }

        public PriceDirection NetChangeDirection {
            get { return calculatePriceDirection(NetChange); }
        }

        public PriceDirection NetChangeTradeDirection {
            get { return calculatePriceDirection(NetChangeByTrade); }
        }

        internal Int32 InstrumentId { get; private set; }

        /// <summary>
        /// Bars are replaced wholesale by SetDayBars and ApplyNewState, so callers holding this
        /// reference may keep an older bar.
        /// </summary>
        public InstrumentDayBar TodayBar {
            [DebuggerStepThrough]
            get { return _todayBar; }
        }

        public InstrumentDayBar YesterdayBar {
            [DebuggerStepThrough]
            get { return _yesterdayBar; }
        }

        /// <summary>
        /// Leaves the day-before-yesterday bar untouched, so GetYesterdaySettlement may still fall
        /// back to it.
        /// </summary>
        internal void SetDayBars(InstrumentDayBar todayDayBarData, InstrumentDayBar yesterdayDayBar) {
            _todayBar = todayDayBarData;
            _yesterdayBar = yesterdayDayBar;
            recalculateCurrentPrice();
        }

        /// <summary>
        /// Reads the snapshot of whichever DomProcessor is current; ClearDomSnapshot replaces the
        /// processor, so an earlier snapshot is not the live book.
        /// </summary>
        public DoM DomSnapshot {
            get { return _domProcessor.Snapshot; }
        }

        public ScaledPrice LastTrade { get; private set; }

        internal PriceVolumePair Ask { get; private set; }

        internal PriceVolumePair Bid { get; private set; }

        /// <summary>
        /// Falls back to the previous settlement when there has been no trade, giving a price even
        /// before the first trade.
        /// </summary>
        internal ScaledPrice LastAvailableTrade {
            get {
                return (LastTrade != null)
                           ? LastTrade
                           : GetYesterdaySettlement();
            }
        }

        /// <summary>
        /// Tries yesterday's settlement or last first, then the day before yesterday only when the
        /// yesterday bar exists but has neither; a null yesterday bar gives null with no fallback.
        /// </summary>
        public ScaledPrice GetYesterdaySettlement() {
            ScaledPrice res = null;
            if (_yesterdayBar != null) {
                res = _yesterdayBar.GetSettlementOrLast();
                if (res == null && _dayBeforeYesterdayBar != null) {
                    return _dayBeforeYesterdayBar.GetSettlementOrLast();
                }
            }
            return res;
        }

        /// <summary>
        /// Picks the price matching the last quote type recorded in BATE; settlement maps to
        /// LastTrade as well, and an unknown type gives null.
        /// </summary>
        public ScaledPrice LastQuote {
            get {
                switch (_bate.LastPriceType) {
                    case LastPriceType.Ask:
                        return BestAsk;
                    case LastPriceType.Bid:
                        return BestBid;
                    case LastPriceType.Trade:
                    case LastPriceType.Settlement:
                        return LastTrade;
                    default:
                        return null;
                }
            }
        }

        internal ScaledPrice BestBid {
            // Rebuilds a ScaledPrice from the stored double on every read, using the instrument's
            // tick size.
            get { return (Bid == null) ? null : Bid.Price.ConvertToScaledPrice(_tickSize); }
        }

        internal int? BestBidVolume {
            get {
                // Volume is shown only when a bid price exists; the stored ulong volume is cast to
                // int.
                return (Bid != null && BestBid != null) ? (int) Bid.Volume : (int?) null;
            }
        }

        internal ScaledPrice BestAsk {
            get { return (Ask == null) ? null : Ask.Price.ConvertToScaledPrice(_tickSize); }
        }

        internal int? BestAskVolume {
            get {
                return (Ask != null && BestAsk != null) ? (int) Ask.Volume : (int?) null;
            }
        }

        internal PriceDirection LastTradePriceChangeDirection {
            get { return _bate.PriceDirection; }
        }

        internal bool IsSettled {
            get { return _bate.IsSettlement; }
        }

        /// <summary>
        /// Only recalculateCurrentPrice writes this; it is cached rather than computed on read.
        /// </summary>
        internal ScaledPrice CurrentPrice { get; private set; }

        /// <summary>
        /// Net change measured from the last trade only, whatever the last quote type was.
        /// </summary>
        internal ScaledPrice NetChangeByTrade {
            get { return calculateNetChange(LastTrade); }
        }

        /// <summary>
        /// Net change measured from whichever quote type BATE says came last.
        /// </summary>
        internal ScaledPrice NetChange {
            get { return calculateNetChange(LastQuote); }
        }

        public int? LastTradeVolume { get; private set; }

        internal DateTime? LastTradeTime { get; private set; }

        internal DateTime? BestBidTime { get; private set; }

        internal DateTime? BestAskTime { get; private set; }

        /// <summary>
        /// Null while the indicative open is marked invalid, since a (0, 0) price and volume pair
        /// can still arrive with a valid-looking status.
        /// </summary>
        public ScaledPrice IndicativeOpenPrice {
            get {
                return !_indicativeOpenIsValid ? null : _indicativeOpenPrice;
            }
        }

        /// <summary>
        /// Returns the stored indicative price even when it is marked invalid.
        /// </summary>
        public ScaledPrice IndicativeOpenPriceAsIs {
            get { return _indicativeOpenPrice; }
        }

        public int? IndicativeOpenVolume {
            get {
                return !_indicativeOpenIsValid ? (int?) null : _indicativeOpenVolume;
            }
        }

        /// <summary>
        /// Dispatches a master table update to the handler for its exact runtime type and returns
        /// the flags of what changed; a null update is logged and gives empty properties.
        /// </summary>
        internal InstrumentProperties ApplyMTUpdate(MTUpdateBase mtUpdate) {
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (mtUpdate == null) {
                logger.Warn("Master Table Update come. MTUpdate is null");
                return new InstrumentProperties();
            }
            if (logger.IsQuotesLoggingEnabled) {
                logger.Debug("Master Table Update come. MTUpdate: " + mtUpdate.ToString());
            }

            lock (_syncRoot) {
                // Comparison is on the exact type, so a subclass of one of the three handled types
                // falls through to the exception.
                Type mtDataType = mtUpdate.GetType();

                InstrumentProperties instrumentProperties;
                if (mtDataType == typeof (SessionMTData)) {
                    instrumentProperties = applyMTUpdate((SessionMTData) mtUpdate);
                } else if (mtDataType == typeof (ContractMTData)) {
                    instrumentProperties = applyMTUpdate((ContractMTData) mtUpdate);
                } else if (mtDataType == typeof (ClearData)) {
                    instrumentProperties = applyMTUpdate((ClearData) mtUpdate);
                } else {
                    throw new ArgumentException("Unknown master table update type to cast", "mtUpdate");
                }

                // CurrentPrice is recomputed only when a settlement, close or last trade price
                // flag is reported, not on every master table update.
                if (isCurrentPriceRecalculationNeed(instrumentProperties)) {
                    recalculateCurrentPrice();
                }

                return instrumentProperties;
            }
        }

        /// <summary>
        /// Both sides of the book are scaled by tick size before the processor sees them, as with
        /// live DOM quotes.
        /// </summary>
        internal void ApplyInitialDom(DomQuote dom, DomQuote parsedMessages) {
            InstrumentStateUtility.AdjustByTickSize(dom.Bids, _tickSize);
            InstrumentStateUtility.AdjustByTickSize(dom.Asks, _tickSize);
            _domProcessor.ApplyInitialDom(dom, parsedMessages);
        }

        /// <summary>
        /// Returns whatever DomProcessor.ApplyQuote reports; CurrentPrice is not touched because it
        /// does not depend on the book.
        /// </summary>
        internal bool ApplyDomQuote(DomQuote dom) {
            InstrumentStateUtility.AdjustByTickSize(dom.Bids, _tickSize);
            InstrumentStateUtility.AdjustByTickSize(dom.Asks, _tickSize);
            return _domProcessor.ApplyQuote(dom);
        }

        internal void ApplySpecial(Special special) {
            _todayBar.Apply(special);
            recalculateCurrentPrice();
        }

        /// <summary>
        /// Updates tick direction, today's bar and the last trade from one trade; newHigh and
        /// newLow come from the today bar's Apply.
        /// </summary>
        internal void ApplyTrade(Trade tick, out bool newHigh, out bool newLow) {
            TimeSpan delay;
            // Delay is measured from the trade's exchange UTC time to now and fed to the counters
            // in milliseconds, only while the counter is enabled.
            if (_performanceCounterTrades.Enabled) {
                delay = DateTime.UtcNow - tick.UtcDateTime;
                _performanceCounterTrades.Increment();
                _performanceCounterTradeDelay.IncrementBy((int) delay.TotalMilliseconds);
            }
            ScaledPrice newPrice = DataServerPriceUtility.ConvertToScaledPrice(tick.Price, _tickSize);
            // Compares with the previous last trade, so this must run before updateLastTrade
            // overwrites LastTrade.
            if (newPrice > LastTrade) {
                _bate.SetUpTick();
            } else if (newPrice < LastTrade) {
                _bate.SetDownTick();
            } else {
                _bate.SetFlatTick();
            }

            _todayBar.Apply(tick, out newHigh, out newLow);
            // The trade time is taken from the tick, unlike the constructor which stores no time.
            updateLastTrade(newPrice, (int) tick.Volume, tick.UtcDateTime);

            _bate.SetLast(LastPriceType.Trade);
            recalculateCurrentPrice();
            // Once a real trade has printed, the indicative open no longer applies, so its prices
            // read as null from here on.
            _indicativeOpenIsValid = false;
        }

        /// <summary>
        /// Applies a best bid/ask message; a side that is null in the message is left as it was,
        /// and a side marked to clear is reset to an unset price with zero volume.
        /// </summary>
        internal void ApplyBestBidAsk(BestBidAsk bestBidAsk) {
            InstrumentStateUtility.AdjustByTickSize(bestBidAsk.BestBid, _tickSize);
            InstrumentStateUtility.AdjustByTickSize(bestBidAsk.BestAsk, _tickSize);
            // Today's bar sees the tick-adjusted sides before they are stored here.
            _todayBar.Apply(bestBidAsk);

            DateTime bbaTimeUtc = bestBidAsk.UtcDateTime;
            PriceVolumePair newAsk = bestBidAsk.BestAsk;
            if (newAsk != null) {
                Ask = (newAsk.ClearPrice) ? new PriceVolumePair(true, ScaledPrice.GetDoublePriceSafe(null), 0) : newAsk;
                BestAskTime = bbaTimeUtc;
                // When both sides are present, Bid is set last, so BATE ends on Bid.
                _bate.SetLast(LastPriceType.Ask);
            }
            PriceVolumePair newBid = bestBidAsk.BestBid;
            if (newBid != null) {
                Bid = (newBid.ClearPrice) ? new PriceVolumePair(true, ScaledPrice.GetDoublePriceSafe(null), 0) : newBid;
                BestBidTime = bbaTimeUtc;
                _bate.SetLast(LastPriceType.Bid);
            }

            if (ComponentHome<ILogger>.GetComponent().IsQuotesLoggingEnabled) {
                ComponentHome<ILogger>.GetComponent().Debug(LoggingUtility.BbaToLogString(InstrumentId,
                                                                                          Ask, BestAskTime,
                                                                                          Bid, BestBidTime,
                                                                                          _bate.LastPriceType));
            }

            recalculateCurrentPrice();
        }

        /// <summary>
        /// Copies another state into this one, moving each quote time only when its matching price
        /// changed, so an unchanged quote keeps its original time.
        /// </summary>
        internal void ApplyNewState(InstrumentState newState) {
            QUAREVIAUtils.VerifyArgumentNotNull(newState, "newState");

            if (!Ask.Equals(newState.Ask)) {
                Ask = newState.Ask;
                BestAskTime = newState.BestAskTime;
            }
            if (!Bid.Equals(newState.Bid)) {
                Bid = newState.Bid;
                BestBidTime = newState.BestBidTime;
            }
            // The trade time moves with the trade price or volume; a differing time alone is not
            // copied.
            if (LastTrade != newState.LastTrade || LastTradeVolume != newState.LastTradeVolume) {
                LastTrade = newState.LastTrade;
                LastTradeVolume = newState.LastTradeVolume;
                LastTradeTime = newState.LastTradeTime;
            }

            // Bars are taken by reference from newState, not copied.
            _todayBar = newState.TodayBar;
            _yesterdayBar = newState.YesterdayBar;
            _dayBeforeYesterdayBar = newState._dayBeforeYesterdayBar;
            _indicativeOpenIsValid = newState._indicativeOpenIsValid;
            // Reads the gated property, so an invalid indicative open in newState is stored here
            // as a null price.
            _indicativeOpenPrice = newState.IndicativeOpenPrice;
            _indicativeOpenVolume = newState._indicativeOpenVolume;

            recalculateCurrentPrice();
        }

        /// <summary>
        /// Drops the whole book by replacing the processor with a new one for the same instrument.
        /// </summary>
        internal void ClearDomSnapshot() {
            _domProcessor = new DomProcessor(InstrumentId);
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void checkValidityOfBba(BestBidAsk bestBidAsk) {
            PriceVolumePair ask = bestBidAsk.BestAsk;
            if (ask != null) {
                isPriceVolumePairValid(ask);
            }
            PriceVolumePair bid = bestBidAsk.BestBid;
            if (bid != null) {
                isPriceVolumePairValid(bid);
            }
        }

        /// <summary>
        /// A cleared pair must carry the not-set price and zero volume; an uncleared pair only
        /// needs a set price.
        /// </summary>
        private static bool isPriceVolumePairValid(PriceVolumePair pair) {
            if (pair.ClearPrice) {
                double price = pair.Price;
                return price.Equals(QuoteBase.PriceNotSet) && (ulong) 0 == pair.Volume;
            } else {
                return !pair.Price.Equals(QuoteBase.PriceNotSet);
            }
        }

        /// <summary>
        /// Replaces all three indicative open values at once; CurrentPrice is not recalculated
        /// since it does not use them.
        /// </summary>
        public void ApplyIndicativeOpen(IndicativeOpen indicativeOpen) {
            _indicativeOpenIsValid = indicativeOpen.Valid;
            _indicativeOpenPrice = indicativeOpen.Price.ConvertToScaledPrice(_tickSize);
            _indicativeOpenVolume = (int) indicativeOpen.Volume;
        }

        public override string ToString() {
            return new ToStringUtility(typeof (InstrumentState))
                .Append("InstrumentId", InstrumentId)
                .Append("LastTrade", LastTrade).Append("LastTradeVolume", LastTradeVolume).Append("LastTradeTime",
                                                                                                  LastTradeTime)
                .Append("BestBid", BestBid).Append("BestBidVolume", BestBidVolume).Append("BestBidTime", BestBidTime)
                .Append("BestAsk", BestAsk).Append("BestAskVolume", BestAskVolume).Append("BestAskTime", BestAskTime)
                .Append("CurrentPrice", CurrentPrice)
                .Append("TodayDayBarData", TodayBar).Append("YesterdayDayBar", YesterdayBar)
                .Append("DomSnapshot", DomSnapshot)
                .ToString();
        }

        /// <summary>
        /// Unlike GetYesterdaySettlement, this never falls back to the day before yesterday.
        /// </summary>
        private ScaledPrice getPreviousSettlement() {
            return (_yesterdayBar != null) ? _yesterdayBar.GetSettlementOrLast() : null;
        }

        /// <summary>
        /// Status of the properties, changed on the update.
        /// </summary>
        /// <param name="sessionMTData"></param>
        /// <returns></returns>
        private InstrumentProperties applyMTUpdate(SessionMTData sessionMTData) {
            // Only Today and Yesterday offsets are applied; any other offset returns empty
            // properties.
            InstrumentProperties instrumentProperties = new InstrumentProperties();
            if (sessionMTData.DayOffset == DayOffsetType.Today) {
                if (_todayBar != null) {
                    instrumentProperties.TodayBarProperties = _todayBar.Apply(sessionMTData);
                }
            } else {
                if (sessionMTData.DayOffset == DayOffsetType.Yesterday) {
                    if (_yesterdayBar != null) {
                        instrumentProperties.YesterdayBarProperties = _yesterdayBar.Apply(sessionMTData);
                    }
                }
            }

            return instrumentProperties;
        }

        /// <summary>
        /// Clear data passed
        /// </summary>
        /// <param name="clearMTData"></param>
        /// <returns>Status of the properties, changed on the update.</returns>
        private InstrumentProperties applyMTUpdate(ClearData clearMTData) {
            // Nothing is cleared unless DataCleared is set; then only the today or yesterday bar
            // is cleared, following the offset.
            InstrumentProperties instrumentProperties = new InstrumentProperties();
            if (clearMTData.DataCleared) {
                if (clearMTData.DayOffset == DayOffsetType.Today) {
                    if (_todayBar != null) {
                        instrumentProperties.TodayBarProperties = _todayBar.ClearData();
                    }
                } else {
                    if (clearMTData.DayOffset == DayOffsetType.Yesterday) {
                        if (_yesterdayBar != null) {
                            instrumentProperties.YesterdayBarProperties = _yesterdayBar.ClearData();
                        }
                    }
                }
            }

            return instrumentProperties;
        }

        /// <summary>
        /// This method update state of the instrument
        /// </summary>
        /// <param name="contractMTData"></param>
        /// <returns>Status of the properties, changed on the update.</returns>
        private InstrumentProperties applyMTUpdate(ContractMTData contractMTData) {
            // Each field is applied only if the update carries a value for it or an explicit clear
            // flag, and its flag in the result is set only when the stored value actually changed.
            InstrumentProperties instrumentProperties = new InstrumentProperties();
            InstrumentStatePropertyType instrumentStatePropertyType = InstrumentStatePropertyType.None;

            // Without an explicit BATE in the update, the last price type is set from which fields
            // arrived, in order Ask, Bid, Trade, so a trade in the same update is applied last.
            bool needSetLast = (contractMTData.BATe == MTUpdateBase.BateNotSet);

            bool clearAskPrice = MtClearFieldExtensions.HasFlag(contractMTData.ExplicitUpdateFlags, MtClearField.LastAsk);
            if (contractMTData.LastAsk.Equals(MTUpdateBase.PriceNotSet) == false || clearAskPrice) {
                // When clearing, LastAsk is the not-set price, so the stored ask becomes the
                // not-set value after adjustment.
                double lastAskValue = contractMTData.LastAsk.AdjustByTickSize(_tickSize);
                if (Ask.Price.Equals(lastAskValue) == false) {
                    Ask.SetPrice(lastAskValue);
                    instrumentStatePropertyType |= InstrumentStatePropertyType.Ask;
                }
                ulong? lastAskVolume = (ulong?) contractMTData.LastAskSize;
                if (clearAskPrice || lastAskVolume.HasValue) {
                    // On a clear without a size, volume is forced to 0 and Ask is flagged even if
                    // it was already 0; with a size, it is written only when different.
                    if (Ask.Volume != lastAskVolume || lastAskVolume.HasValue == false) {
                        Ask.SetVolume(lastAskVolume.GetValueOrDefault());
                        instrumentStatePropertyType |= InstrumentStatePropertyType.Ask;
                    }
                }
                if (needSetLast) {
                    _bate.SetLast(LastPriceType.Ask);
                    instrumentStatePropertyType |= InstrumentStatePropertyType.Bate;
                }
            }

            bool clearBidPrice = MtClearFieldExtensions.HasFlag(contractMTData.ExplicitUpdateFlags, MtClearField.LastBid);
            if (contractMTData.LastBid.Equals(MTUpdateBase.PriceNotSet) == false || clearBidPrice) {
                double lastBidValue = contractMTData.LastBid.AdjustByTickSize(_tickSize);
                if (Bid.Price.Equals(lastBidValue) == false) {
                    Bid.SetPrice(lastBidValue);
                    instrumentStatePropertyType |= InstrumentStatePropertyType.Bid;
                }
                ulong? lastBidVolume = (ulong?) contractMTData.LastBidSize;
                if (clearBidPrice || lastBidVolume.HasValue) {
                    // Same rule as the ask volume: a clear without size writes 0 and flags Bid.
                    if (Bid.Volume != lastBidVolume || lastBidVolume.HasValue == false) {
                        Bid.SetVolume(lastBidVolume.GetValueOrDefault());
                        instrumentStatePropertyType |= InstrumentStatePropertyType.Bid;
                    }
                }

                if (needSetLast) {
                    _bate.SetLast(LastPriceType.Bid);
                    instrumentStatePropertyType |= InstrumentStatePropertyType.Bate;
                }
            }

            bool clearLastPrice = MtClearFieldExtensions.HasFlag(contractMTData.ExplicitUpdateFlags, MtClearField.LastTrade);
            if (contractMTData.LastTrade.Equals(MTUpdateBase.PriceNotSet) == false || clearLastPrice) {
                ScaledPrice newLastTrade =
                    contractMTData.LastTrade.ConvertToScaledPrice(_tickSize);
                // A clear turns the not-set LastTrade into the stored last trade price.
                if (newLastTrade != LastTrade) {
                    instrumentStatePropertyType |= InstrumentStatePropertyType.LastTradePrice;
                    LastTrade = newLastTrade;
                }

                int? lastTradeSize = contractMTData.LastTradeSize;

                // A clear with no size sets the volume to null; a present size is compared and
                // copied.
                if (clearLastPrice || lastTradeSize.HasValue) {
                    int? value = (contractMTData.LastTradeSize == null)
                                     ? (Int32?) null
                                     : (Int32) contractMTData.LastTradeSize;
                    if (LastTradeVolume != value) {
                        instrumentStatePropertyType |= InstrumentStatePropertyType.LastTradeVolume;
                        LastTradeVolume = value;
                    }
                }

                // Uses the update's trade minute when it is a valid line time, else the update's
                // own UTC time.
                DateTime? lastTradeTime = fromLineTimeMinutesToUtc(contractMTData.TradeTime);
                DateTime newLastTradeTime = (lastTradeTime.HasValue)
                                                ? lastTradeTime.GetValueOrDefault()
                                                : contractMTData.UtcDateTime;
                if (LastTradeTime == null || LastTradeTime != newLastTradeTime) {
                    instrumentStatePropertyType |= InstrumentStatePropertyType.LastTradeTime;
                    LastTradeTime = newLastTradeTime;
                }

                if (needSetLast) {
                    _bate.SetLast(LastPriceType.Trade);
                    instrumentStatePropertyType |= InstrumentStatePropertyType.Bate;
                }
            }

            // An explicit BATE replaces the whole stored value only when its raw byte differs;
            // this runs after the field-based SetLast calls above.
            if (contractMTData.BATe != MTUpdateBase.BateNotSet && _bate.RawBate != contractMTData.BATe) {
                _bate = new BATE((byte) contractMTData.BATe);
                instrumentStatePropertyType |= InstrumentStatePropertyType.Bate;
            }

            // Validity changes only on its explicit flag, never just because a price or volume
            // arrived.
            if (MtClearFieldExtensions.HasFlag(contractMTData.ExplicitUpdateFlags, MtClearField.IndicativeOpenStatus)) {
                _indicativeOpenIsValid = contractMTData.IndicativeOpenStatus;
            }

            if (contractMTData.IndicativeOpenPrice.Equals(MTUpdateBase.PriceNotSet) == false ||
                MtClearFieldExtensions.HasFlag(contractMTData.ExplicitUpdateFlags, MtClearField.IndicativeOpenPrice)) {
                ScaledPrice newOpenPrice =
                    contractMTData.IndicativeOpenPrice.ConvertToScaledPrice(_tickSize);
                if (_indicativeOpenPrice != newOpenPrice) {
                    _indicativeOpenPrice = newOpenPrice;
                    instrumentStatePropertyType |= InstrumentStatePropertyType.IndicativeOpenPrice;
                }
            }

            if (contractMTData.IndicativeOpenVolume != MTUpdateBase.VolumeNotSet ||
                MtClearFieldExtensions.HasFlag(contractMTData.ExplicitUpdateFlags, MtClearField.IndicativeOpenVolume)) {
                // A clear with no volume writes the not-set volume marker, cast to int, into the
                // stored indicative open volume.
                if (_indicativeOpenVolume != contractMTData.IndicativeOpenVolume) {
                    _indicativeOpenVolume = (int) contractMTData.IndicativeOpenVolume;
                    instrumentStatePropertyType |= InstrumentStatePropertyType.IndicativeOpenVolume;
                }
            }

            instrumentProperties.StateProperties = instrumentStatePropertyType;
            return instrumentProperties;
        }

        /// <summary>
        /// Chooses the current price by priority: today's settlement once settled (even if null),
        /// then today's last, then the last trade, then yesterday's settlement, else null.
        /// </summary>
        private void recalculateCurrentPrice() {
            if (IsSettled) {
                CurrentPrice = _todayBar.Settlement;
            } else if (_todayBar.Last != null) {
                CurrentPrice = _todayBar.Last;
            } else if (LastTrade != null) {
                CurrentPrice = LastTrade;
            } else if (_yesterdayBar != null && _yesterdayBar.Settlement != null) {
                CurrentPrice = _yesterdayBar.Settlement;
            } else {
                CurrentPrice = null;
            }
        }

        /// <summary>
        /// Example: last 101.25 against previous settlement 100.50 gives 0.75; a missing last or
        /// settlement gives null.
        /// </summary>
        private ScaledPrice calculateNetChange(ScaledPrice last) {
            ScaledPrice prevSet = getPreviousSettlement();
            return (last != null && prevSet != null) ? last - prevSet : null;
        }

        /// <summary>
        /// Null or zero change is Flat; otherwise the sign gives Up or Down.
        /// </summary>
        private static PriceDirection calculatePriceDirection(ScaledPrice netChange) {
            return ReferenceEquals(netChange, null) || netChange.DecimalPrice == (decimal) 0
                       ? PriceDirection.Flat
                       : (netChange.DecimalPrice > (decimal) 0 ? PriceDirection.Up : PriceDirection.Down);
        }

        /// <summary>
        /// All three fields are overwritten together, so a null time or volume clears the earlier
        /// one.
        /// </summary>
        private void updateLastTrade(ScaledPrice lastTrade, int? lastTradeVolume, DateTime? lastTradeTime) {
            LastTrade = lastTrade;
            LastTradeVolume = lastTradeVolume;
            LastTradeTime = lastTradeTime;
        }

        /// <summary>
        /// True when any listed settlement, close or last trade price flag is present in the update
        /// result.
        /// </summary>
        private bool isCurrentPriceRecalculationNeed(InstrumentProperties instrumentProperties) {
            return
                checkFlagExist(instrumentProperties.TodayBarProperties, InstrumentBarPropertyType.Settlement)
                ||
                checkFlagExist(instrumentProperties.TodayBarProperties, InstrumentBarPropertyType.Close)
                ||
                checkFlagExist(instrumentProperties.YesterdayBarProperties, InstrumentBarPropertyType.Settlement)
                ||
                checkFlagExist(instrumentProperties.TodayBarProperties, InstrumentBarPropertyType.Settlement)
                ||
                checkFlagExist(instrumentProperties.StateProperties, InstrumentStatePropertyType.LastTradePrice);
        }

        /// <summary>
        /// True only when every bit of flag is set in enumeration.
        /// </summary>
        private bool checkFlagExist(InstrumentStatePropertyType enumeration, InstrumentStatePropertyType flag) {
            return (enumeration & flag) == flag;
        }

        private bool checkFlagExist(InstrumentBarPropertyType enumeration, InstrumentBarPropertyType flag) {
            return (enumeration & flag) == flag;
        }
    }
}
