namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    using System;
    using System.Diagnostics;

    using QUAREVIA.Market.Domain.Data;
    using QUAREVIA.Market.Domain.Data.Quote;
    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Trader.Core.Utility;
    using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;
    using QUAREVIA.Trader.DataAccess.DataServer.Price;
    using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
    using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
    using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
    using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
    using QUAREVIA.Trader.Domain.Instruments.TimeManager;

    /// <summary>Represents an daily bar of the instrument.</summary>
    [DebuggerDisplay("Date:{TradingDate}, O:{Open}, H:{High}, L:{Low}, L:{Last}")]
    public sealed class InstrumentDayBar
    {
        /// <summary>Instrument Open price.</summary>
        private ScaledPrice _open;

        /// <summary>Instrument High price.</summary>
        private ScaledPrice _high;

        /// <summary>Instrument Low price.</summary>
        private ScaledPrice _low;

        /// <summary>Instrument Last (Close) price.</summary>
        private ScaledPrice _last;

        /// <summary>Instrument Close (Settlement) price.</summary>
        private ScaledPrice _settlement;

        /// <summary>Time of settlement.</summary>
        private DateTime? _settlementTime;

        /// <summary>Minimum price increment the instrument can trade in.</summary>
        private readonly decimal _tickSize;

        /// <summary>
        /// Gets a value indicating if quotes logging is enabled.
        /// </summary>
        private readonly bool _isQuotesLoggingEnabled =
                        ComponentHome<ILogger>.GetComponent().IsQuotesLoggingEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentDayBar"/> class with a tick size of one.
        /// </summary>
        internal InstrumentDayBar()
        {
            // Used where no session metadata exists; a tick size of one keeps every later price
            // conversion on whole units.
            _tickSize = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentDayBar"/> class.
        /// </summary>
        /// <param name="sessionData">Day bar metadata.</param>
        /// <param name="priceCouldBeNegative">Whether raw data will be negative or not.</param>
        /// <param name="scale">The <see cref="DisplayScale"/>.</param>
        /// <param name="tickSize">The tick size.</param>
        /// <param name="instrumentId">The Instrument Id.</param>
        /// <param name="is32BitPrices">Whether raw data is 64 bit or not.</param>
        public InstrumentDayBar(ISessionData sessionData, bool priceCouldBeNegative, DisplayScale scale, decimal tickSize, int instrumentId, bool is32BitPrices)
        {
            // A zero tick size is replaced by one for later conversions, but the session prices
            // below are still converted with the tickSize argument as passed.
            _tickSize = tickSize == 0 ? 1 : tickSize;
            InstrumentId = instrumentId;
            // Session prices arrive as raw integers; priceCouldBeNegative, scale and is32BitPrices
            // decide how each raw value is read before scaling.
            _high = DataServerPriceUtility.ConvertToScaledPrice((long)sessionData.SessionHiPrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
            _low = DataServerPriceUtility.ConvertToScaledPrice((long)sessionData.SessionLowPrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
            _open = DataServerPriceUtility.ConvertToScaledPrice((long)sessionData.SessionOpenPrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
            _last = DataServerPriceUtility.ConvertToScaledPrice((long)sessionData.SessionClosePrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
            _settlement = DataServerPriceUtility.ConvertToScaledPrice((long)sessionData.Settlement, priceCouldBeNegative, scale, tickSize, is32BitPrices);
            // Volume, trading date and settlement time are copied as they arrive, so a bar built
            // from session data starts with the server's totals rather than zero.
            _settlementTime = sessionData.SettlementTime;
            Volume = sessionData.Volume;
            TradingDate = sessionData.TradeDateUtc;
        }

        /// <summary>
        /// Gets or sets the open price.
        /// </summary>
        public ScaledPrice Open
        {
            [DebuggerStepThrough]
            get
            {
                return _open;
            }
            set
            {
                _open = value;
                logDayBarChanges("Open", _open);
            }
        }

        /// <summary>
        /// Gets or sets the high price.
        /// </summary>
        public ScaledPrice High
        {
            [DebuggerStepThrough]
            get
            {
                return _high;
            }
            set
            {
                _high = value;
                logDayBarChanges("High", _high);
            }
        }

        /// <summary>
        /// Gets or sets the low price.
        /// </summary>
        public ScaledPrice Low
        {
            [DebuggerStepThrough]
            get
            {
                return _low;
            }
            set
            {
                _low = value;
                logDayBarChanges("Low", _low);
            }
        }

        /// <summary>
        /// Gets or sets the last close price.
        /// </summary>
        public ScaledPrice Last
        {
            [DebuggerStepThrough]
            get
            {
                return _last;
            }
            set
            {
                _last = value;
                logDayBarChanges("Last", _last);
            }
        }

        /// <summary>
        /// Gets or sets the settlement price.
        /// </summary>
        public ScaledPrice Settlement
        {
            [DebuggerStepThrough]
            get
            {
                return _settlement;
            }
            set
            {
                _settlement = value;
                logDayBarChanges("Settlement", _settlement);
            }
        }

        /// <summary>
        /// Gets a time of the settlement.
        /// </summary>
        public DateTime? SettlementTime
        {
            [DebuggerStepThrough]
            get
            {
                return _settlementTime;
            }
        }

        /// <summary>
        /// Gets a volume.
        /// </summary>
        public ulong Volume { get; private set; }

        /// <summary>
        /// Gets the trading date.
        /// </summary>
        public DateTime? TradingDate { get; private set; }

        /// <summary>
        /// Gets the instrument Id for this daybar.
        /// </summary>
        public int InstrumentId { get; private set; }

        /// <summary>
        /// Applies the change to the day bar according to stream data.
        /// </summary>
        /// <param name="sessionMTData">Session change description.</param>
        /// <returns>Types of properties that have consequently be changed.</returns>
        public InstrumentBarPropertyType Apply(SessionMTData sessionMTData)
        {
            // Each field is applied only when the update carries a value or an explicit clear
            // flag; the result is a flag set naming just the fields whose value really changed, so
            // an update repeating current values returns None.
            InstrumentBarPropertyType changedProperty = InstrumentBarPropertyType.None;
            // A clear flag with PriceNotSet still enters the block, so the converted "not set"
            // price replaces the stored open; this is how the server clears a field.
            if (!sessionMTData.Open.Equals(MTUpdateBase.PriceNotSet) || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.Open))
            {
                var scaledPrice = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Open, _tickSize);
                if (Open != scaledPrice)
                {
                    Open = scaledPrice;
                    changedProperty |= InstrumentBarPropertyType.Open;
                }
            }

            if (!sessionMTData.High.Equals(MTUpdateBase.PriceNotSet) || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.High))
            {
                var scaledPrice = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.High, _tickSize);
                if (High != scaledPrice)
                {
                    High = scaledPrice;
                    changedProperty |= InstrumentBarPropertyType.High;
                }
            }

            if (!sessionMTData.Low.Equals(MTUpdateBase.PriceNotSet) || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.Low))
            {
                var scaledPrice = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Low, _tickSize);
                if (Low != scaledPrice)
                {
                    Low = scaledPrice;
                    changedProperty |= InstrumentBarPropertyType.Low;
                }
            }

            // The stream's Close field feeds Last, and its change is reported as the Close
            // property type.
            if (!sessionMTData.Close.Equals(MTUpdateBase.PriceNotSet) || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.Close))
            {
                var scaledPrice = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Close, _tickSize);
                if (Last != scaledPrice)
                {
                    Last = scaledPrice;
                    changedProperty |= InstrumentBarPropertyType.Close;
                }
            }

            if (!sessionMTData.Settlement.Equals(MTUpdateBase.PriceNotSet) || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.Settlement))
            {
                var scaledPrice = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Settlement, _tickSize);
                if (Settlement != scaledPrice)
                {
                    Settlement = scaledPrice;
                    changedProperty |= InstrumentBarPropertyType.Settlement;
                }
            }

            // An INVALID_TIME date with the LastDate clear flag sets TradingDate to null rather
            // than leaving it alone.
            if (sessionMTData.TradingDate != QUAREVIAEpoch.INVALID_TIME || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.LastDate))
            {
                var date = sessionMTData.TradingDate == QUAREVIAEpoch.INVALID_TIME ? null : (DateTime?)sessionMTData.TradingDate;
                if (TradingDate != date)
                {
                    TradingDate = date;
                    changedProperty |= InstrumentBarPropertyType.TradingDate;
                }
            }

            // This block must run after the trading date block, because the settlement time is
            // built on the day just applied.
            if (sessionMTData.TimeOfSettlement != MTUpdateBase.TimeNotSet || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.TimeOfSettlement))
            {
                DateTime? date = null;
                // Without a trading date the current UTC day is used as the base, so a settlement
                // time that arrives before any date may sit on the wrong day.
                DateTime dayBeginning = TradingDate ?? DateTime.UtcNow.Date;

                // TimeOfSettlement is a time of day read through ConstructFromCST on the chosen
                // day and stored as UTC; for example, a base of one day plus a time of day gives
                // that day's moment converted to UTC.
                date = sessionMTData.TimeOfSettlement == MTUpdateBase.TimeNotSet ? ((DateTime?)null) : (ATime.ConstructFromCST(dayBeginning, sessionMTData.TimeOfSettlement).TimeUtc);
                if (_settlementTime != date)
                {
                    _settlementTime = date;
                    changedProperty |= InstrumentBarPropertyType.TimeOfSettlement;
                }
            }

            // VolumeNotSet with the TotalVolume clear flag assigns that marker value to Volume, as
            // the check below compares the raw value directly.
            if (sessionMTData.DailyVolume != MTUpdateBase.VolumeNotSet || MtClearFieldExtensions.HasFlag(sessionMTData.ExplicitUpdateFlags, MtClearField.TotalVolume))
            {
                if (Volume != sessionMTData.DailyVolume)
                {
                    Volume = sessionMTData.DailyVolume;
                    changedProperty |= InstrumentBarPropertyType.DailyVolume;
                }
            }

            return changedProperty;
        }

        /// <summary>
        /// Sets all values to Null and returns all instrument properties for broadcast as changed.
        /// </summary>
        /// <returns>All Properties.</returns>
        public InstrumentBarPropertyType ClearData()
        {
            // Fields are cleared directly so no per-field debug log is written; the caller
            // receives every flag so all properties are broadcast as changed.
            _open = null;
            _high = null;
            _low = null;
            _last = null;
            _settlement = null;
            _settlementTime = null;
            Volume = 0;
            TradingDate = null;
            return InstrumentBarPropertyType.Open |
                InstrumentBarPropertyType.High |
                InstrumentBarPropertyType.Low |
                InstrumentBarPropertyType.Close |
                InstrumentBarPropertyType.Settlement |
                InstrumentBarPropertyType.TimeOfSettlement |
                InstrumentBarPropertyType.DailyVolume |
                InstrumentBarPropertyType.TradingDate;
        }

        /// <summary>
        /// Applies the best bid and ask to the high and low according to the instrument's high/low rule.
        /// </summary>
        /// <param name="bestBidAsk">Best Bid Ask quote.</param>
        /// <returns><c>True</c>, when session has been updated by this quote.</returns>
        internal bool Apply(BestBidAsk bestBidAsk)
        {
            // The high/low rule is read per quote from metadata; with no metadata, or a rule not
            // listed below, the quote changes nothing and false is returned.
            var metadataAccess = ComponentHome<IMetadataAccess>.GetComponent();
            var metadata = metadataAccess.GetInstrumentMetadataByInstrumentId(bestBidAsk.InstrumentId);
            if (metadata == null)
            {
                return false;
            }

            var rule = metadata.HighLowRule;
            // A missing side or a PriceNotSet price becomes null, and each rule skips a null side.
            var bid = bestBidAsk.BestBid != null && bestBidAsk.BestBid.Price != QuoteBase.PriceNotSet ? DataServerPriceUtility.ConvertToScaledPrice(bestBidAsk.BestBid.Price, _tickSize) : null;
            var ask = bestBidAsk.BestAsk != null && bestBidAsk.BestAsk.Price != QuoteBase.PriceNotSet ? DataServerPriceUtility.ConvertToScaledPrice(bestBidAsk.BestAsk.Price, _tickSize) : null;
            switch (rule)
            {
                case HighLowRule.BidHighAskLowButNotFirst:
                    return this.applyAccordingBidHighAskLowButNotFirst(bid, ask);
                case HighLowRule.BidHighAskLowCanBeFirst:
                    return this.applyAccordingBidHighAskLowCanBeFirst(bid, ask);
                case HighLowRule.BidOrAskHighOrLow:
                    return this.applyAccordingBidOrAskHighOrLow(bid, ask);
            }

            return false;
        }

        /// <summary>
        /// Applies the specified trade.
        /// </summary>
        /// <param name="tick">The trade.</param>
        /// <param name="newHigh">if set to <c>true</c> trade caused new high.</param>
        /// <param name="newLow">if set to <c>true</c> trade caused new low.</param>
        public void Apply(Trade tick, out bool newHigh, out bool newLow)
        {
            bool newOpen;
            // The trade price always becomes Last, even when it sets no new high or low; the
            // newOpen result is discarded here.
            Last = this.applyTrade(tick, out newHigh, out newLow, out newOpen);
        }

        /// <summary>
        /// Applies special value to daily bar values.
        /// </summary>
        /// <param name="special">The special value.</param>
        public void Apply(Special special)
        {
            // Only fields carrying a value are applied, and no change detection is done, so every
            // set value is logged even when it is equal.
            if (DoubleUtil.IsValueSet(special.High))
            {
                High = DataServerPriceUtility.ConvertToScaledPrice(special.High, _tickSize);
            }

            if (DoubleUtil.IsValueSet(special.Low))
            {
                Low = DataServerPriceUtility.ConvertToScaledPrice(special.Low, _tickSize);
            }

            if (DoubleUtil.IsValueSet(special.Open))
            {
                Open = DataServerPriceUtility.ConvertToScaledPrice(special.Open, _tickSize);
            }

            if (DoubleUtil.IsValueSet(special.Close))
            {
                Last = DataServerPriceUtility.ConvertToScaledPrice(special.Close, _tickSize);
            }

            if (DoubleUtil.IsValueSet(special.Settlement))
            {
                Settlement = DataServerPriceUtility.ConvertToScaledPrice(special.Settlement, _tickSize);
            }

            // ulong.MaxValue marks a volume that is not set.
            if (special.DailyVolume != ulong.MaxValue)
            {
                Volume = special.DailyVolume;
            }
        }

        /// <summary>
        /// Applies the correction.
        /// </summary>
        /// <param name="quote">The trade or best bid ask.</param>
        /// <param name="correctionTime">The correction time.</param>
        /// <returns>
        ///   <c>True</c> when one of the daily prices has been changed by this correcting quote.
        /// </returns>
        internal bool ApplyCorrection(TradeBase quote, DateTime correctionTime)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(quote, "quote");
            // A correction applies only when it falls on the bar's trading date; with no trading
            // date every correction is ignored.
            if (TradingDate == null || TradingDate.Value.Date != correctionTime.Date)
            {
                return false;
            }

            if (quote is Trade)
            {
                bool newHigh, newLow, newOpen;
                // Unlike a live trade, a correction leaves Last unchanged, but its volume is still
                // added to Volume, so repeating one correction counts its volume again.
                this.applyTrade((Trade)quote, out newHigh, out newLow, out newOpen);
                return newHigh || newLow || newOpen;
            }

            // Any quote type other than Trade and BestBidAsk returns false.
            return quote is BestBidAsk && Apply((BestBidAsk)quote);
        }

        /// <summary>
        /// Gets the settlement or last.
        /// </summary>
        /// <returns>Settlement or last price.</returns>
        public ScaledPrice GetSettlementOrLast()
        {
            // Settlement has priority; Last is used only while no settlement is known, and null
            // comes back when neither is set.
            return Settlement ?? Last;
        }

        /// <summary>
        /// Applies the trade to daily bar.
        /// </summary>
        /// <param name="trade">The trade.</param>
        /// <param name="newHigh">if set to <c>true</c> [new high].</param>
        /// <param name="newLow">if set to <c>true</c> [new low].</param>
        /// <param name="newOpen">if set to <c>true</c> [new open].</param>
        /// <returns>Correct scaled price for this trade.</returns>
        private ScaledPrice applyTrade(Trade trade, out bool newHigh, out bool newLow, out bool newOpen)
        {
            newHigh = false;
            newLow = false;

            var price = DataServerPriceUtility.ConvertToScaledPrice(trade.Price, _tickSize);
            var volume = trade.Volume;

            // The open is set before high and low so the first trade of the day becomes open, high
            // and low at once.
            newOpen = this.setOpenIfNull(price);

            if (High == null || (price > High))
            {
                High = price;
                newHigh = true;
            }

            if (Low == null || (price < Low))
            {
                Low = price;
                newLow = true;
            }

            // Volume is cumulative; trades with no volume add zero.
            Volume += volume;
            return price;
        }

        /// <summary>
        /// Applies the quote type rule when both bid and ask are available either to high or low.
        /// </summary>
        /// <param name="bestBid">The scaled best bid price.</param>
        /// <param name="bestAsk">The scaled best ask price.</param>
        /// <returns><c>True</c>, when this quote changed day bar data.</returns>
        private bool applyAccordingBidOrAskHighOrLow(ScaledPrice bestBid, ScaledPrice bestAsk)
        {
            // Both calls must run, so the bitwise |= is used to avoid short-circuiting past the
            // ask side.
            var changed = setBidOrAskHighOrLow(bestBid);
            changed |= setBidOrAskHighOrLow(bestAsk);
            return changed;
        }

        /// <summary>
        /// Sets the bid or ask high or low.
        /// </summary>
        /// <param name="bestPrice">The last best price (buy or sell), that is used to set high or low.</param>
        /// <returns><c>True</c>, when the value has been changed.</returns>
        private bool setBidOrAskHighOrLow(ScaledPrice bestPrice)
        {
            bool changed = false;
            if (bestPrice != null)
            {
                // Null High and Low are checked after the comparison; either order gives the same
                // result here, as the null test still wins when the comparison is false.
                if ((bestPrice > High) || High == null)
                {
                    High = bestPrice;
                    changed = true;
                }

                if ((bestPrice < Low) || Low == null)
                {
                    Low = bestPrice;
                    changed = true;
                }

                // Under this rule a quote can also supply the open when none exists.
                changed |= this.setOpenIfNull(bestPrice);
            }

            return changed;
        }

        /// <summary>
        /// Sets the open if it was null.
        /// </summary>
        /// <param name="newOpen">The value to set to.</param>
        /// <returns><c>True</c> if open was null and <paramref name="newOpen"/> was provided.</returns>
        private bool setOpenIfNull(ScaledPrice newOpen)
        {
            if (Open != null)
            {
                return false;
            }

            Open = newOpen;
            return true;
        }

        /// <summary>
        /// Applies the quote type rule when bid is high and ask is low, but the quote itself can be first for the day bar.
        /// </summary>
        /// <param name="bestBid">The scaled best bid price.</param>
        /// <param name="bestAsk">The scaled best ask price.</param>
        /// <returns><c>True</c>, when this quote changed day bar data.</returns>
        private bool applyAccordingBidHighAskLowCanBeFirst(ScaledPrice bestBid, ScaledPrice bestAsk)
        {
            bool changed = false;
            if (bestBid != null)
            {
                // Bid only raises High and ask only lowers Low; unlike the either-side rule, this
                // never sets the open.
                if (High == null || bestBid > High)
                {
                    High = bestBid;
                    changed = true;
                }
            }

            if (bestAsk != null)
            {
                if (Low == null || bestAsk < Low)
                {
                    Low = bestAsk;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Applies the quote type rule when bid is high and ask is low, but the quote itself can NOT be first for the day bar.
        /// </summary>
        /// <param name="bestBid">The scaled best bid price.</param>
        /// <param name="bestAsk">The scaled best ask price.</param>
        /// <returns><c>True</c>, when this quote changed day bar data.</returns>
        private bool applyAccordingBidHighAskLowButNotFirst(ScaledPrice bestBid, ScaledPrice bestAsk)
        {
            var changed = false;
            // A quote can only extend a high or low already set, for example by a trade; it never
            // sets the first value.
            if ((High != null) && bestBid != null && bestBid > High)
            {
                High = bestBid;
                changed = true;
            }

            if ((Low != null) && bestAsk != null && bestAsk < Low)
            {
                Low = bestAsk;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Logs day bar changes.
        /// </summary>
        /// <param name="fieldname">Name of the field.</param>
        /// <param name="val">The val.</param>
        private void logDayBarChanges(string fieldname, object val)
        {
            // The flag is read once when the bar is created, so changing the logging setting later
            // has no effect on bars that already exist.
            if (_isQuotesLoggingEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug(
                    new ToStringUtility(typeof(InstrumentDayBar)).Append("InstrumentId", InstrumentId).Append("TradingDate", TradingDate).Append(fieldname, val));
            }
        }
        #region Overriden Object Methods
        /// <summary>
        /// Returns a description of the day bar values.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> listing the prices, volume, trading date and instrument id.
        /// </returns>
        public override string ToString()
        {
            return new ToStringUtility(typeof(InstrumentDayBar))
                .Append("Open", Open)
                .Append("High", High)
                .Append("Low", Low)
                .Append("Last", Last)
                .Append("Volume", Volume)
                .Append("Settlement", Settlement)
                .Append("TradingDate", TradingDate)
                .Append("InstrumentId", InstrumentId)
                .ToString();
        }
        #endregion
    }
}
