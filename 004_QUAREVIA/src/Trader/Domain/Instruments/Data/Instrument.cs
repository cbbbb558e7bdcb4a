/*
 * Represents one tradable contract on the client side. It holds the contract's metadata and live
 * InstrumentState, takes in quotes, master-table data, corrections and subscription responses from
 * the data layer, and republishes them as typed events. The set of attached listeners drives the
 * data-server subscription: every add or remove of a handler recomputes the wanted level and sends
 * it through the subscription manager. Each response may recompute the level again, or drop the
 * state when the contract is no longer subscribed. Instruments not enabled for real-time quotes
 * still feed quotes into their state, but their price properties read a frozen snapshot that
 * changes only on the first state and on ForceTick.
 */
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess;
using QUAREVIA.Trader.DataAccess.DataServer.DoM;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Abstract base for all instruments; the debugger shows the gateway name and the id. No
    /// locking is done anywhere in the class, and the listener delegates, the state and the
    /// requested level are plain fields changed in place by the Apply, event and response methods.
    /// </summary>
    [DebuggerDisplay("{FullNameInGatewayFormat}, {InstrumentID}")]
    internal abstract class Instrument : IInstrumentInternal
    {
        /// <summary>
        /// Bit tested against the commodity's client-side control flags in setIsIndicative. For
        /// example, flags 0x0301 give 0x0301 &amp; 0x0100 = 0x0100, so the instrument is
        /// indicative, while flags 0x0201 give 0 and it is not.
        /// </summary>
        private const uint INDICATIVE_MASK = 0x0100;

        #region Nested Type: PricesForDisabledRealtimeQuotes

        /// <summary>
        /// Frozen copy of the quote fields. The public price properties read it instead of the live
        /// InstrumentState when the instrument is not enabled for real-time quotes. It changes only
        /// through ForceUpdate, so those properties keep showing the last copied values while the
        /// live state keeps moving.
        /// </summary>
        private sealed class PricesForDisabledRealtimeQuotes
        {
            public ScaledPrice CurrentPrice { get; private set; }

            public PriceVolumePair Bid { get; private set; }

            public PriceVolumePair Ask { get; private set; }

            public ScaledPrice BestBid { get; private set; }

            public int? BestBidVolume { get; private set; }

            public DateTime? BestBidTime { get; private set; }

            public ScaledPrice BestAsk { get; private set; }

            public int? BestAskVolume { get; private set; }

            public DateTime? BestAskTime { get; private set; }

            public ScaledPrice LastTrade { get; private set; }

            public ScaledPrice LastAvailableTrade { get; private set; }

            public ScaledPrice LastAvailableQuote { get; private set; }

            public int? LastTradeVolume { get; private set; }

            public DateTime? LastTradeTime { get; private set; }

            public bool IsSettled { get; private set; }

            public PriceDirection LastTradePriceChangeDirection { get; private set; }

            public ScaledPrice NetChangeByTrade { get; private set; }

            public ScaledPrice NetChange { get; private set; }

            public ScaledPrice YesterdaySettlement { get; private set; }

            public ScaledPrice YesterdayBarSettlementOrLast { get; private set; }

            /// <summary>
            /// Copies every field from the given state in one step, or with null resets them to
            /// defaults: null prices and times, not settled, Flat direction. The two yesterday
            /// values are computed at copy time, so later changes to the state's yesterday data
            /// show up only after the next call.
            /// </summary>
            public void ForceUpdate(InstrumentState instrumentState)
            {
                if (instrumentState != null)
                {
                    LastTrade = instrumentState.LastTrade;
                    LastAvailableTrade = instrumentState.LastAvailableTrade;
                    LastAvailableQuote = instrumentState.LastQuote;
                    CurrentPrice = instrumentState.CurrentPrice;
                    Ask = instrumentState.Ask;
                    Bid = instrumentState.Bid;
                    BestAsk = instrumentState.BestAsk;
                    BestBid = instrumentState.BestBid;
                    IsSettled = instrumentState.IsSettled;
                    LastTradePriceChangeDirection = instrumentState.LastTradePriceChangeDirection;
                    NetChangeByTrade = instrumentState.NetChangeByTrade;
                    LastTradeVolume = instrumentState.LastTradeVolume;
                    LastTradeTime = instrumentState.LastTradeTime;
                    BestBidVolume = instrumentState.BestBidVolume;
                    BestBidTime = instrumentState.BestBidTime;
                    BestAskVolume = instrumentState.BestAskVolume;
                    BestAskTime = instrumentState.BestAskTime;
                    YesterdaySettlement = instrumentState.GetYesterdaySettlement();
                    YesterdayBarSettlementOrLast = instrumentState.YesterdayBar.GetSettlementOrLast();
                    NetChange = instrumentState.NetChange;
                }
                else
                {
                    LastTrade = null;
                    LastAvailableTrade = null;
                    LastAvailableQuote = null;
                    CurrentPrice = null;
                    Ask = null;
                    Bid = null;
                    BestAsk = null;
                    BestBid = null;
                    IsSettled = false;
                    LastTradePriceChangeDirection = PriceDirection.Flat;
                    NetChangeByTrade = null;
                    LastTradeVolume = null;
                    LastTradeTime = null;
                    BestBidVolume = null;
                    BestBidTime = null;
                    BestAskVolume = null;
                    BestAskTime = null;
                    YesterdaySettlement = null;
                    YesterdayBarSettlementOrLast = null;
                    NetChange = null;
                } // if
            }
        }

        #endregion

        #region Instrument protected constructors

        /// <summary>
        /// Requires metadata. The id is copied once here and does not follow later metadata
        /// replacements. Real-time enablement and DOM permission are also read only here and stay
        /// fixed for the object's life. The ContractStatus is obtained from the subscription
        /// manager by contract number rather than created locally.
        /// </summary>
        protected Instrument(InstrumentMetadata metadata)
        {
            if (null == metadata) throw new ArgumentNullException("metadata");
            _metadata = metadata;
            _instrumentId = metadata.InstrumentID;
            _enabledForRealTimeQuotes = ComponentHome<ISymbolEnablementProvider>.GetComponent()
                                           .IsSymbolEnabledForRealtimeQuotes(_metadata.FullNameInGatewayFormat);

            // In simple mode DOM subscriptions are not allowed, and adjustSubscriptionLevels then
            // never picks RealTimeDOM, even when DoMArrived has listeners.
            _isDomSubscriptionAllowed = !ComponentHome<IFeatureEnablementsManager>.GetComponent().IsSimpleModeEnabled;

            ContractStatus = ComponentHome<ISubscriptionManager>.GetComponent()
                                              .GetOrCreateContractStatus(metadata.ContractNumber);
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            // Formatting is done only when info logging is on, so the string building costs
            // nothing otherwise.
            if (logger.IsInfoEnabled)
            {
                string message = string.Format("Created instrument [{0}, CNum={1}, ID={2}]{3}",
                                                GetMetadata().FullNameInGatewayFormat,
                                                GetMetadata().ContractNumber, GetMetadata().InstrumentID,
                                                _enabledForRealTimeQuotes ? "." : " is not enabled for real-time quotes.");
                logger.Info(message);
                logger.Info("Created instrument has metadata: " + GetMetadata());
            }
            // Created last because it is given this instance; metadata, id and ContractStatus are
            // already set by then.
            SettlementInfo = new SettlementInfo(this);
        }

        #endregion

        /// <summary>
        /// Instrument subscription level
        /// </summary>
        public InstrumentSubscriptionLevel SubscriptionLevel { [DebuggerStepThrough] get { return ContractStatus.CurrentSubscriptionLevel; } }

        #region Instrument - properties - prices for subscription level

        /// <summary>
        /// Each price property in this region follows one rule. With real-time quotes enabled it
        /// reads the live InstrumentState and gives null (or false, or Flat) while no state exists;
        /// otherwise it reads the frozen snapshot. For a disabled instrument, Bid therefore stays
        /// the same between ForceTick calls even while bid quotes keep arriving in the state.
        /// </summary>
        public PriceVolumePair Bid
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState==null? null: InstrumentState.Bid : _pricesForDisabledRealtimeQuotes.Bid; }
        }

        public PriceVolumePair Ask
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.Ask : _pricesForDisabledRealtimeQuotes.Ask; }
        }

        /// <summary>
        /// Instrument - BestBid price from BestBidAsk quote 
        /// </summary>
        public ScaledPrice BestBid
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.BestBid : _pricesForDisabledRealtimeQuotes.BestBid; }
        }

        /// <summary>
        /// Instrument - BestBidVolume price from BestBidAsk quote 
        /// </summary>
        public int? BestBidVolume
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.BestBidVolume : _pricesForDisabledRealtimeQuotes.BestBidVolume; }
        }

        /// <summary>
        /// Instrument - BestBidTime price from BestBidAsk quote 
        /// </summary>
        public DateTime? BestBidTime
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null :  InstrumentState.BestBidTime : _pricesForDisabledRealtimeQuotes.BestBidTime; }
        }

        /// <summary>
        /// Instrument - BestAsk price from BestBidAsk quote 
        /// </summary>
        public ScaledPrice BestAsk
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.BestAsk : _pricesForDisabledRealtimeQuotes.BestAsk; }
        }

        /// <summary>
        /// Instrument - BestAskVolume price from BestBidAsk quote 
        /// </summary>
        public int? BestAskVolume
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.BestAskVolume : _pricesForDisabledRealtimeQuotes.BestAskVolume; }
        }

        /// <summary>
        /// Instrument - BestAskTime price from BestBidAsk quote 
        /// </summary>
        public DateTime? BestAskTime
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.BestAskTime : _pricesForDisabledRealtimeQuotes.BestAskTime; }
        }

        /// <summary>
        /// Instrument - fair price 
        /// </summary>
        public ScaledPrice CurrentPrice
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.CurrentPrice : _pricesForDisabledRealtimeQuotes.CurrentPrice; }
        }

        /// <summary>
        /// Instrument - last price from trade quote (last trade, day high, etc.)
        /// </summary>
        public ScaledPrice LastTrade
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.LastTrade : _pricesForDisabledRealtimeQuotes.LastTrade; }
        }

        /// <summary>
        /// Same as LastTrade but if LastTrade is not available then returns prices available from BestBidAsk quote.
        /// </summary>
        public ScaledPrice LastAvailableTrade
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.LastAvailableTrade : _pricesForDisabledRealtimeQuotes.LastAvailableTrade; }
        }

        /// <summary>
        /// Instrument - last price from trade quote or from best Bid/Offer quote, whichever arrived later.
        /// </summary>
        public ScaledPrice LastAvailableQuote
        {
            // The live value comes from the state's LastQuote member; the snapshot keeps the same
            // value under LastAvailableQuote.
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.LastQuote: _pricesForDisabledRealtimeQuotes.LastAvailableQuote; }
        }

        /// <summary>
        /// Instrument - YesterdaySettlement price
        /// </summary>
        public ScaledPrice YesterdaySettlement
        {
            // On the live path the settlement is computed from the state on every read; the
            // snapshot holds the value computed at its last copy.
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.GetYesterdaySettlement() : _pricesForDisabledRealtimeQuotes.YesterdaySettlement; }
        }

        /// <summary>
        /// Instrument - YesterdayBarSettlementOrLast price
        /// </summary>
        public ScaledPrice YesterdayBarSettlementOrLast
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.YesterdayBar.GetSettlementOrLast() : _pricesForDisabledRealtimeQuotes.YesterdayBarSettlementOrLast; }
        }

        /// <summary>
        /// Instrument -  LastTradeVolume
        /// </summary>
        public int? LastTradeVolume
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.LastTradeVolume : _pricesForDisabledRealtimeQuotes.LastTradeVolume; }
        }

        /// <summary>
        /// Instrument -  LastTradeTime
        /// </summary>
        public DateTime? LastTradeTime
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.LastTradeTime : _pricesForDisabledRealtimeQuotes.LastTradeTime; }
        }

        /// <summary>
        /// Instrument -  IsSettled
        /// </summary>
        public bool IsSettled
        {
            // Without a state an enabled instrument reports not settled, matching the snapshot's
            // reset value.
            get { return EnabledForRealtimeQuotes ? InstrumentState != null && InstrumentState.IsSettled : _pricesForDisabledRealtimeQuotes.IsSettled; }
        }

        /// <summary>
        /// Instrument  - LastTradePriceChangeDirection quote
        /// </summary>
        public PriceDirection LastTradePriceChangeDirection
        {
            get
            {
                // Indicative instruments always report Flat. This check comes before the real-time
                // branch, so it covers both the live state and the snapshot.
                if (IsIndicative) return PriceDirection.Flat;
                return EnabledForRealtimeQuotes ? InstrumentState == null ? PriceDirection.Flat : InstrumentState.LastTradePriceChangeDirection : _pricesForDisabledRealtimeQuotes.LastTradePriceChangeDirection;
            }
        }

        /// <summary>
        /// Instrument - NetChangeByTrade quote
        /// </summary>
        public ScaledPrice NetChangeByTrade
        {
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.NetChangeByTrade : _pricesForDisabledRealtimeQuotes.NetChangeByTrade; }
        }

        /// <summary>
        /// Instrument - NetChange quote
        /// </summary>
        public ScaledPrice NetChangeByLastQuote
        {
            // Maps to the state's NetChange, the change based on the last quote, as opposed to
            // NetChangeByTrade above.
            get { return EnabledForRealtimeQuotes ? InstrumentState == null ? null : InstrumentState.NetChange : _pricesForDisabledRealtimeQuotes.NetChange; }
        }

        /// <summary>        
        /// Instrument - Top nineteen DoM elements quote
        /// </summary>
        public DoM DomSnapshot
        {
            get
            {
                // Falls back to DoMFactory's empty snapshot for this id in three cases: the
                // instrument is disabled, no state exists yet, or the state has no DOM. Callers
                // never get null from this property.
                return EnabledForRealtimeQuotes && InstrumentState != null && InstrumentState.DomSnapshot != null ? InstrumentState.DomSnapshot : DoMFactory.CreateEmptyDomSnapshot(InstrumentID);
            }
        }

        #endregion

        public bool IsIndicative { get { return _isIndicative; } }

        /// <summary>
        /// Set once in the constructor. Its CurrentSubscriptionLevel is what SubscriptionLevel
        /// reports, and its IsSubscribed decides whether a subscription response drops the state.
        /// </summary>
        public ContractStatus ContractStatus { get; private set; }

        /// <summary>
        /// Only futures request legs, and only while _legs is still null. The command is given
        /// legsRequestCompleted as its callback, which stores the list it receives in _legs.
        /// Setting _legs to an empty list right after Execute makes later calls skip sending
        /// another request.
        /// </summary>
        public void RequestLegs()
        {
            if (GetMetadata().InstrumentType == InstrumentType.Future && _legs == null)
            {
                NativeStrategiesLegsProcessingCommand command = new NativeStrategiesLegsProcessingCommand((FullNameInGatewayFormat), legsRequestCompleted);
                command.Execute();
                _legs = new List<StrategyLegInfo>();
            }
        }

        public SettlementInfo SettlementInfo { get; private set; }

        /// <summary>
        /// Fires on MetadataResponse events regardless of whether they had exception or not; 
        /// consumers can distinguish notifications with excpetion from successeful notifications 
        /// through the MetadataChangedEventArgs object
        /// </summary>
        public event Action<MetadataChangedEventArgs> MetadataChanged;

        /// <summary>
        /// True from the moment a re-resolve request is sent until its response callback runs,
        /// whether that response succeeds or fails.
        /// </summary>
        public bool ReresolveInProgress { get; private set; }

        public bool EnabledForRealtimeQuotes { get { return _enabledForRealTimeQuotes; } }

        /// <summary>
        /// Resubscribe existing subscription for current symbol.
        /// </summary>
        public void Resubscribe()
        {
            // First reconciles the contract number held by ContractStatus with the one in the
            // metadata. On a mismatch the subscription manager is told to move from the status
            // number to the metadata number, and an expired contract is marked expired and not
            // resubscribed. The Resubscribe level passes the unchanged-level check in
            // adjustSubscriptionLevels, so a request goes out even for the same listener set,
            // unless adjusting is suspended, the contract is expired or the id is 0.
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (_metadata.ContractNumber != ContractStatus.ContractNumber)
            {
                if (logger.IsWarnEnabled)
                    logger.Warn("Inconsistency IMS and DS contract numbers, probably the NWayMove message was missed.");
                ComponentHome<ISubscriptionManager>.GetComponent()
                    .UpdateContractNumber(ContractStatus.ContractNumber, _metadata.ContractNumber);
                if (_metadata.Expired)
                {
                    ComponentHome<ISubscriptionManager>.GetComponent().ExpireContractStatus(_metadata.ContractNumber);
                    return;
                }
            }
            logger.Debug("Resubscription for instrument " + (FullNameInGatewayFormat));
            adjustSubscriptionLevels(InstrumentSubscriptionLevel.Resubscribe);
        }

        /// <summary>
        /// Seeds the DOM from a full book. Nothing happens for a disabled instrument, before the
        /// first state, or for a null or invalid book. The snapshot and the parsed-messages quote
        /// are built from the same book and handed to the state together, then DoMArrived fires
        /// with the new snapshot.
        /// </summary>
        public void ApplyDoMBookRawData(DoMBookRawData domBook)
        {
            if (!EnabledForRealtimeQuotes || null == _instrumentState || null == domBook || !domBook.Valid)
                return;

            var domSnapshot = DoMFactory.CreateInitialDomSnapshot(this, domBook);
            var parsedMessagesQuote = DoMFactory.CreateParsedMessagesQuote(this, domBook);
            _instrumentState.ApplyInitialDom(domSnapshot, parsedMessagesQuote);
            invokeGenericAction(_domArrived, new DoMArrivedEventArgs(this, domSnapshot));
        }

        /// <summary>
        /// Both receiver views are this same object, exposed through narrower interfaces.
        /// </summary>
        public ISubscriptionEventsReceiver SubscriptionEventsReceiver { get { return this; } }

        public IQuoteReceiver QuoteReceiver { get{ return this; } }

        /// <summary>
        /// Incremental DOM quotes are dropped for disabled instruments and before the first state.
        /// DoMArrived fires only when the state's ApplyDomQuote returns true.
        /// </summary>
        public void ApplyDomQuote(DomQuote dom)
        {
            if (!EnabledForRealtimeQuotes || null == _instrumentState)
                return;

            logQuote(dom);
            if (_instrumentState.ApplyDomQuote(dom))
                invokeGenericAction(_domArrived, new DoMArrivedEventArgs(this, dom));
        }

        /// <summary>
        /// The state is updated even when real-time quotes are disabled, so a later ForceTick
        /// copies the newest best bid/ask into the snapshot. Only the events are limited to enabled
        /// instruments.
        /// </summary>
        public void ApplyBestBidAsk(BestBidAsk bestBidAsk)
        {
            logQuote(bestBidAsk);
            if (null != _instrumentState)
                _instrumentState.ApplyBestBidAsk(bestBidAsk);
            if(!EnabledForRealtimeQuotes)
                return;
            // BestBidAskWithVolumeArrived fires on every quote. The plain BestBidAskArrived fires
            // when the volume event has no listeners, or when bestBidAskPriceChanged reports a new
            // bid or ask price. Because of the short-circuit, _lastBestBid and _lastBestAsk are
            // refreshed only while volume listeners exist.
            invokeGenericAction(_bestBidAskWithVolumeArrived, new BestBidAskArrivedEventArgs(this, bestBidAsk));
            if (null == _bestBidAskWithVolumeArrived || bestBidAskPriceChanged(bestBidAsk))
                invokeGenericAction(_bestBidAskArrived, new BestBidAskArrivedEventArgs(this, bestBidAsk));
        }

        /// <summary>
        /// The state reports whether this trade made a new day high or low. Those flags back
        /// IsLastQuoteContainsNewHigh/Low but are stored only for enabled instruments, so disabled
        /// ones keep their previous values. TickArrived fires under the same condition, while the
        /// new-high/low debug line is written regardless of enablement.
        /// </summary>
        public void ApplyTrade(Trade trade)
        {
            logQuote(trade);
            bool newHigh = false;
            bool newLow = false;
            if (null != _instrumentState)
                _instrumentState.ApplyTrade(trade, out newHigh, out newLow);
            if (EnabledForRealtimeQuotes)
            {
                _lastnewHigh = newHigh;
                _lastnewLow = newLow;
                invokeGenericAction(_tickArrived, new TickArrivedEventArgs(this, trade));
            }
            var logger = ComponentHome<ILogger>.GetComponent();
            if(logger.IsQuotesLoggingEnabled && ( newHigh || newLow) )
                logger.Debug(string.Format("Instrument {0} ({1}).  NewHigh: {2}, NewLow: {3}", InstrumentID, FullNameInGatewayFormat, newHigh, newLow));
        }

        /// <summary>
        /// Settlement info is refreshed from the state after the special is applied. SpecialArrived
        /// fires even when there is no state and even for disabled instruments, unlike the trade
        /// and best bid/ask paths.
        /// </summary>
        public void ApplySpecial(Special special)
        {
            logQuote(special);
            if (null != _instrumentState)
            {
                _instrumentState.ApplySpecial(special);
                SettlementInfo.UpdateInfo(_instrumentState, "Special quote");
            }
            invokeGenericAction(_specialArrived, special);
        }

        /// <summary>
        /// The quote is formatted into the message only when quote logging is on.
        /// </summary>
        private void logQuote(QuoteBase quote)
        {
            var logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsQuotesLoggingEnabled)
                logger.Debug(string.Format("Instrument {0} ({1}) applied {2}.",
                    InstrumentID, FullNameInGatewayFormat, quote));
        }

        /// <summary>
        /// Created on the first call and reused by every later call.
        /// </summary>
        public SnakeDataSource GetSnakeDataSource()
        {
            return _snakeDataSource ?? (_snakeDataSource = new SnakeDataSource(this));
        }

        /// <summary>
        /// Acts only on instruments disabled for real-time quotes that already have a state. It
        /// refreshes the frozen snapshot from the live state and fires StateArrived so listeners
        /// re-read the price properties. Enabled instruments already read live data, so for them
        /// nothing happens.
        /// </summary>
        public void ForceTick()
        {
            if (!EnabledForRealtimeQuotes && null != _instrumentState)
            {
                _pricesForDisabledRealtimeQuotes.ForceUpdate(_instrumentState);
                fireStateArrivedSafe();
            }
        }

        /// <summary>
        /// A contract-number mismatch between the master-table record and the metadata is only
        /// logged; the data is still applied. The new InstrumentState is applied, which fires
        /// StateArrived, before the indicative flag is evaluated. Listeners of that event therefore
        /// still see IsIndicative from the previous master-table data.
        /// </summary>
        public void ApplyMasterTableData(IContractData contractData)
        {
            ICommonContractInfo mt = contractData.CommonContractInfo;
            if (mt.ContractNumber != GetMetadata().ContractNumber)
            {
                var warning = string.Format("For instrument {0}, Id {1}, CNum {2} differs from ContractNumber(IMS) {3}",
                    GetMetadata().FullNameInGatewayFormat, _instrumentId, mt.ContractNumber, GetMetadata().ContractNumber);
                ComponentHome<ILogger>.GetComponent().Warn(warning);
            }
            ApplyInstrumentState(new InstrumentState(GetMetadata(), contractData));
            MasterTable mtTable = ComponentHome<ISubscriptionManager>.GetComponent().MasterTable;
            // Without a master table, or with commodity index 0, the indicative flag keeps its
            // previous value. The same holds when the lookup finds no commodity.
            if (mtTable == null || mt.CommodityIndex == 0)
                return;
            ICommodityData commodity = mtTable.LookupCommodity((uint)mt.CommodityIndex);
            if (commodity != null)
                setIsIndicative(commodity.CommonCommodityInfo.ClientSideControlFlags);
        }

        /// <summary>
        /// Updates are merged into the existing state. Events fire only when the state reports a
        /// change, in this order: settlement refresh, StateArrived, then PropertyChanged with the
        /// changed properties. An update that arrives before the first state is logged as an error
        /// and discarded.
        /// </summary>
        public void ApplyMasterTableUpdate(MTUpdateBase mtUpdate)
        {
            if (null != _instrumentState)
            {
                var properties = _instrumentState.ApplyMTUpdate(mtUpdate);
                if (properties.IsSomethingChanged)
                {
                    SettlementInfo.UpdateInfo(_instrumentState, "ApplyMasterTableUpdate." + mtUpdate.GetType().Name);
                    fireStateArrivedSafe();
                    invokeGenericAction(PropertyChanged, new InstrumentPropertyChangedEventArgs(this, properties));
                }                            
            }
            else
                ComponentHome<ILogger>.GetComponent().Error(string.Format("Can't apply MasterTableUpdate for {0} because there is no InstrumentState. MT is {1}. Is Subscribed: {2}",
                    FullNameInGatewayFormat, mtUpdate, ContractStatus.IsSubscribed));
        }

        /// <summary>
        /// The argument check rejects a null correction. A correction without quote data is logged
        /// as a warning and otherwise ignored.
        /// </summary>
        public void ApplyCorrection(QPCorrection correction)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(correction, "correction");
            var logger = ComponentHome<ILogger>.GetComponent();
            if (null == correction.CorrectionData)
            {
                if (logger.IsWarnEnabled)
                    logger.Warn(string.Format("Correction without quote is received for instrument {0}",
                        _instrumentId));
                return;
            }
            // Only the three insert operation types are handled, and only once a state exists. Any
            // other operation type is dropped without a log line.
            if (null == _instrumentState || !isCorrectionTypeInsert(correction.CorrectionOperationType))
                return;
            if (logger.IsQuotesLoggingEnabled)
            {
                logger.Debug(
                    string.Format("Insert correction is received for {0} id = {1}. Corrected Quote Time = {2}, Exchange Sequence Number {3}. Current Instrument State = {4}. Correction Quote Type = {5}, Correction Operation Type = {6}, Correction Quote = {7}, ", 
                    FullNameInGatewayFormat, _instrumentId, correction.CorrectedQuoteTime, correction.ExchangeSequenceNumber, _instrumentState,
                    correction.CorrectionQuoteType, correction.CorrectionOperationType, correction.CorrectionData));
            }
            // InsertUpdateAtEnd is treated as the newest quote and replayed through ApplyTrade or
            // ApplyBestBidAsk. It therefore moves the live prices and raises the same events and
            // log lines as a freshly received quote.
            if ( correction.CorrectionOperationType == CorrectionOperationType.InsertUpdateAtEnd)
            {
                if ( logger.IsDebugEnabled )
                    logger.Debug(string.Format("Insert correction for {0} id = {1} applied as last quote. CorrectedTime {2}, ExchSeqNum {3}. Correction Quote = {4}",
                        FullNameInGatewayFormat, _instrumentId, correction.CorrectedQuoteTime, correction.ExchangeSequenceNumber, correction.CorrectionData));
                applyTradeOrBba(correction.CorrectionData);
            }
            else if (null != _instrumentState.TodayBar &&  _instrumentState.TodayBar.ApplyCorrection(correction.CorrectionData, correction.CorrectedQuoteTime))
            {
                // Reached for InsertAtBegining and InsertAtEnd only when a today bar exists and
                // reports that the correction changed it. Otherwise these corrections leave no
                // trace and fire no event.
                SettlementInfo.UpdateInfo(_instrumentState, "ApplyCorrection");
                if (logger.IsDebugEnabled)
                    logger.Debug(string.Format("Insert correction for {0} id = {1} changed day bar. CorrectedTime {2}, ExchSeqNum {3}. Correction Quote = {4}",
                        FullNameInGatewayFormat, _instrumentId, correction.CorrectedQuoteTime, correction.ExchangeSequenceNumber, correction.CorrectionData));
                fireStateArrivedSafe();
            }
        }

        /// <summary>
        /// Dispatches on the runtime type; a quote that is neither a Trade nor a BestBidAsk is
        /// ignored.
        /// </summary>
        private void applyTradeOrBba(TradeBase quote)
        {
            var trade = quote as Trade;
            if (null != trade)
                ApplyTrade(trade);
            var bba = quote as BestBidAsk;
            if (null != bba)
                ApplyBestBidAsk(bba);
        }

        /// <summary>
        /// Ignored before the first state. Once a state exists, StateArrived fires whether or not
        /// real-time quotes are enabled.
        /// </summary>
        public void ApplyIndicativeOpen(IndicativeOpen indicativeOpen)
        {
            if(null == _instrumentState)
                return;
            _instrumentState.ApplyIndicativeOpen(indicativeOpen);
            fireStateArrivedSafe();         
        }

        /// <summary>
        /// The first state object is stored as is. For disabled instruments it is copied into the
        /// snapshot at once so the price properties have values. Later states are merged into the
        /// existing object with ApplyNewState, so the _instrumentState reference stays the same; a
        /// merge does not refresh the snapshot, which waits for ForceTick. Settlement info is
        /// updated and StateArrived fires in both cases.
        /// </summary>
        internal void ApplyInstrumentState(InstrumentState state)
        {
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsDebugEnabled)
                logger.Debug(string.Format("InstrumentState created, now applying to Instrument [{0}, CNum={1}, ID={2}]",GetMetadata().FullNameInGatewayFormat, GetMetadata().ContractNumber, GetMetadata().InstrumentID));
            bool isFirstState = null == _instrumentState;
            if (isFirstState)
            {
                _instrumentState = state;
                if (!EnabledForRealtimeQuotes)
                    _pricesForDisabledRealtimeQuotes.ForceUpdate(_instrumentState);
            }
            else
                _instrumentState.ApplyNewState(state);
            SettlementInfo.UpdateInfo(_instrumentState, "ApplyInstrumentState");
            if (logger.IsQuotesLoggingEnabled)
                logger.Debug(string.Format("Instrument {0} ({1}) applied {2}.  FirstState: {3}",
                    InstrumentID, FullNameInGatewayFormat, state, isFirstState));
            fireStateArrivedSafe();
        }

        #region re-resolve logic

        /// <summary>
        /// Marks a re-resolve as running and asks the subscription manager to resolve this
        /// instrument again by its gateway name. The response comes back through
        /// processInstumentResolutionResponse.
        /// </summary>
        internal void ReresolveInstrumentByFullGatewayName()
        {
            ReresolveInProgress = true;
            ComponentHome<ISubscriptionManager>.GetComponent()
                .ProcessInstrumentResolutionRequest(FullNameInGatewayFormat,
                    new Action<InstrumentResolutionResponseEventArgs>(
                        processInstumentResolutionResponse), SymbolNameFormat.Gateway);
        }

        /// <summary>
        /// Clears the in-progress flag for every response. Only a failure is acted on here:
        /// MetadataChanged fires with the instrument id and the exception so listeners can tell it
        /// from a normal change. A successful response does nothing more in this method.
        /// </summary>
        private void processInstumentResolutionResponse(QUAREVIAEventArgs eventArgs)
        {
            ReresolveInProgress = false;
            if (eventArgs.HasException)
            {
                ComponentHome<ILogger>.GetComponent().Error(string.Format("Instrument resolution response with exception. Instrument: {0}, Exception: {1}", this, eventArgs.Exception));
                onMetadataChanged(new MetadataChangedEventArgs(_instrumentId, eventArgs.Exception));
            }
        }

        #endregion

        /// <summary>
        /// Equal metadata is a no-op. Otherwise, contract-number and invariant-id changes are only
        /// logged, the new metadata replaces the old, the subscription level is recomputed, and
        /// MetadataChanged fires last. InstrumentID and the readonly enablement flags keep the
        /// values taken in the constructor. FullNameInGatewayFormat and the other metadata-backed
        /// properties follow the new object.
        /// </summary>
        public void ProcessMetadataChanged(InstrumentMetadata updatedMetadata)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(updatedMetadata, "updatedMetadata");
            QUAREVIAUtils.Verify(null != _metadata, "_metadata can't be null here");
            if (_metadata.Equals(updatedMetadata))
                return;

            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (_metadata.ContractNumber != updatedMetadata.ContractNumber && logger.IsInfoEnabled)
                logger.Info(
                    string.Format(
                        "ContractNumber changed for '{0}': [OldMetadataContractNumber={1} NewMetadataContractNumber={2} DataServerContractNumber={3}]",
                        updatedMetadata.FullNameInGatewayFormat, _metadata.ContractNumber,
                        updatedMetadata.ContractNumber, ContractStatus.ContractNumber));

            if (_metadata.InvariantID != updatedMetadata.InvariantID && logger.IsInfoEnabled)
                logger.Info(string.Format("InvariantID has been changed for '{0}': [OldInvariantID={1} NewInvariantID={2}]",
                                          updatedMetadata.FullNameInGatewayFormat, _metadata.InvariantID,
                                          updatedMetadata.InvariantID));

            _metadata = updatedMetadata;
            //MTID changed => send new subscription request with new MTID 
            adjustSubscriptionLevels();
            onMetadataChanged(new MetadataChangedEventArgs(_metadata));
        }

        private void onMetadataChanged(MetadataChangedEventArgs instrumentMetadataEventArgs)
        {
            // The event is read into a local once, so the null check and the call use the same
            // delegate.
            Action<MetadataChangedEventArgs> metadataChangedHandler = MetadataChanged;
            if (null != metadataChangedHandler)
                metadataChangedHandler(instrumentMetadataEventArgs);
        }

        #region Subscription Requests

        /// <summary>
        /// Level most recently sent to the subscription manager. Every subscription response sets
        /// it to Unknown, so the next adjustSubscriptionLevels call sends a request even when the
        /// computed level equals the last one sent.
        /// </summary>
        private InstrumentSubscriptionLevel _requestedSubscriptionLevel;

        private InstrumentState _instrumentState;

        // warning - don't use it for control for subscribing/unsubscribing. It needs for cache purpose only
        private string _nameForSorting;
        private InstrumentMetadata _metadata;
        /// <summary>
        /// While true, every subscription adjustment is skipped, including an explicit Resubscribe.
        /// SuspendAdjusting sets it and ResumeAdjusting clears it.
        /// </summary>
        private bool _inSuspendAdjustingSubscription;

        /// <summary>
        /// Each custom event accessor in this region first removes every existing copy of the
        /// handler, then adds it once. Adding the same handler twice therefore leaves a single
        /// entry, and a single removal fully detaches it. Every add or remove recomputes the
        /// subscription level from the new listener set.
        /// </summary>
        public event Action<TickArrivedEventArgs> TickArrived
        {
            add
            {
                _tickArrived =
                    (Action<TickArrivedEventArgs>)
                    Delegate.RemoveAll(_tickArrived, value);
                _tickArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _tickArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        public event Action<DoMArrivedEventArgs> DoMArrived
        {
            add
            {
                _domArrived =
                    (Action<DoMArrivedEventArgs>)
                    Delegate.RemoveAll(_domArrived, value);
                _domArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _domArrived -= value;
                adjustSubscriptionLevels();
            }
        }
        
        public event Action<BestBidAskArrivedEventArgs> BestBidAskArrived
        {
            add
            {
                _bestBidAskArrived =
                    (Action<BestBidAskArrivedEventArgs>)
                    Delegate.RemoveAll(_bestBidAskArrived, value);
                _bestBidAskArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _bestBidAskArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        public event Action<BestBidAskArrivedEventArgs> BestBidAskWithVolumeArrived
        {
            add
            {
                _bestBidAskWithVolumeArrived =
                    (Action<BestBidAskArrivedEventArgs>)
                    Delegate.RemoveAll(_bestBidAskWithVolumeArrived, value);
                _bestBidAskWithVolumeArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _bestBidAskWithVolumeArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        /// <summary>
        /// A handler added after the first state exists is also called once at once with this
        /// instance. Late subscribers thus get the current state without waiting for the next
        /// update; the call happens after the level adjustment.
        /// </summary>
        public event Action<IInstrument> StateArrived
        {
            add
            {
                _stateArrived =
                    (Action<IInstrument>)
                    Delegate.RemoveAll(_stateArrived, value);
                _stateArrived += value;
                adjustSubscriptionLevels();
                if (null != InstrumentState)
                    value(this);
            }
            remove
            {
                _stateArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        /// <summary>
        /// Fires on any instrument's properties data change (ld tick, etc.)
        /// </summary>
        public event Action<InstrumentPropertyChangedEventArgs> PropertyChanged;
        /// <summary>
        /// Adding or removing a handler here also recomputes the level. adjustSubscriptionLevels
        /// does not look at _specialArrived, so these listeners alone leave the computed level at
        /// Unsubscribe.
        /// </summary>
        public event Action<Special> SpecialArrived
        {
            add
            {
                _specialArrived = (Action<Special>)Delegate.RemoveAll(_specialArrived, value); 
                _specialArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _specialArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        #endregion

        private readonly bool _isDomSubscriptionAllowed;
        /// <summary>
        /// New-high and new-low flags from the most recent trade applied to an enabled instrument;
        /// they back IsLastQuoteContainsNewHigh and IsLastQuoteContainsNewLow.
        /// </summary>
        private bool _lastnewHigh;
        private bool _lastnewLow;
        /// <summary>
        /// Null until RequestLegs runs for a future; after that it is a list.
        /// </summary>
        private IEnumerable<StrategyLegInfo> _legs;
        private bool _isIndicative;
        /// <summary>
        /// Prices of the previous best bid/ask quote, compared in bestBidAskPriceChanged; null when
        /// that side was missing.
        /// </summary>
        private ScaledPrice _lastBestBid;
        private ScaledPrice _lastBestAsk;
        private readonly int _instrumentId;

        /// <summary>
        /// Lets a caller change several listeners without sending a request for each change. Every
        /// adjustment, including Resubscribe, is skipped until ResumeAdjusting runs.
        /// </summary>
        public void SuspendAdjusting()
        {
            _inSuspendAdjustingSubscription = true;
        }

        /// <summary>
        /// With true, one level is computed from the final listener set and sent if it differs.
        /// With false, the last request stands until the next listener change or response.
        /// </summary>
        public void ResumeAdjusting(bool adjustLevels)
        {
            _inSuspendAdjustingSubscription = false;
            if (adjustLevels)
                adjustSubscriptionLevels();
        }

        /// <summary>
        /// Derives the wanted level from the current listeners. Later checks override earlier ones,
        /// so the highest level needed wins. Tick, state or plain best bid/ask listeners need
        /// RealTimeTicks. For enabled instruments, a volume listener raises that to
        /// RealTimeBestBidAskWithVolume, and a DOM listener raises it to RealTimeDOM when DOM is
        /// allowed. Example: an enabled instrument with StateArrived and DoMArrived listeners gets
        /// RealTimeTicks in simple mode and RealTimeDOM otherwise. A disabled instrument never goes
        /// above RealTimeTicks.
        /// </summary>
        private void adjustSubscriptionLevels()
        {
            InstrumentSubscriptionLevel newLevel = InstrumentSubscriptionLevel.Unsubscribe;
            if (null != _tickArrived || null != _stateArrived || null != _bestBidAskArrived)
                newLevel = InstrumentSubscriptionLevel.RealTimeTicks;
            if (EnabledForRealtimeQuotes)
            {
                if (null != _bestBidAskWithVolumeArrived)
                    newLevel = InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume;
                if (null != _domArrived && _isDomSubscriptionAllowed)
                    newLevel = InstrumentSubscriptionLevel.RealTimeDOM;
            }
            adjustSubscriptionLevels(newLevel);
        }        

        /// <summary>
        /// Skipped while suspended, or when either the metadata or ContractStatus says expired. A
        /// request is sent only when the level differs from the last one sent or is Resubscribe,
        /// and only for a non-zero InstrumentID. With id 0 nothing is sent and
        /// _requestedSubscriptionLevel is left as it was.
        /// </summary>
        private void adjustSubscriptionLevels(InstrumentSubscriptionLevel newLevel)
        {
            if (_inSuspendAdjustingSubscription)
                return;
            if (GetMetadata().Expired || ContractStatus.IsExpired)
                return;
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsQuotesLoggingEnabled)
                logger.Debug(string.Format(
                    "Checking subscription level for ({0}:{1}): _requestedLevel = {2}, newLevel = {3}",
                    FullNameInGatewayFormat, _instrumentId, SubscriptionLevel, newLevel));
            if (_requestedSubscriptionLevel != newLevel || newLevel == InstrumentSubscriptionLevel.Resubscribe)
            {
                if (logger.IsQuotesLoggingEnabled)
                    logger.Debug(string.Format("Subscribing ({0}:{1}) to new level: {2}", FullNameInGatewayFormat,
                        _instrumentId, newLevel));
                if (0 != InstrumentID)
                {
                    ComponentHome<ISubscriptionManager>.GetComponent()
                        .ProcessSubscriptionRequest(this, newLevel);
                    _requestedSubscriptionLevel = newLevel;
                }
                // Clears the state's DOM snapshot when the contract currently sits at RealTimeDOM
                // and the level just requested is something else. A Resubscribe request leaves the
                // DOM in place, and nothing is cleared when no state exists.
                if (ContractStatus.CurrentSubscriptionLevel == InstrumentSubscriptionLevel.RealTimeDOM &&
                    ContractStatus.CurrentSubscriptionLevel != _requestedSubscriptionLevel &&
                    _requestedSubscriptionLevel != InstrumentSubscriptionLevel.Resubscribe &&
                    null != _instrumentState)
                {
                    _instrumentState.ClearDomSnapshot();
                }
            }
        }

        /// <summary>
        /// Null-checked dispatch: with no listeners nothing is called. Exceptions thrown by
        /// handlers are not caught here.
        /// </summary>
        private void fireStateArrivedSafe()
        {
            invokeGenericAction(_stateArrived, this);
        }

        #region ISubscriptionEventsReceiver Members

        /// <summary>
        /// Null before the first state is applied, and again after a subscription response finds
        /// the contract unsubscribed.
        /// </summary>
        public InstrumentState InstrumentState
        {
            get { return _instrumentState; }
        }

        /// <summary>
        /// Null until RequestLegs runs, then the empty placeholder or the list passed to
        /// legsRequestCompleted.
        /// </summary>
        public IEnumerable<StrategyLegInfo> Legs { [DebuggerStepThrough] get { return _legs; } }

        public void ProcessSubscriptionResponse(SubscriptionResponseEventArgs ea)
        {
            // Raw listeners of SubscriptionResponseRecieved are told first, before any level
            // bookkeeping, for successes and failures alike.
            Action<SubscriptionResponseEventArgs> subscriptionResponseRecievedEvent = SubscriptionResponseRecieved;
            if (null != subscriptionResponseRecievedEvent)
                subscriptionResponseRecievedEvent(ea);

            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if (null == ea.Exception)
            {
                if (logger.IsQuotesLoggingEnabled)
                    logger.Debug(string.Format(
                        "Subscribed ({0}:{1}) to new level: {2}",
                        FullNameInGatewayFormat, _instrumentId, ea.SubscriptionLevel));

                // On success the requested level is reset to Unknown, then recomputed when the
                // response was a Resubscribe, or when a subscribe was confirmed while the last
                // request was Unsubscribe. Example: a RealTimeTicks request is followed by removal
                // of all listeners, which sends Unsubscribe. When the RealTimeTicks confirmation
                // arrives, adjustSubscriptionLevels runs again. Since the requested level is now
                // Unknown, it sends the level for the current listeners, here Unsubscribe.
                InstrumentSubscriptionLevel requestedSubscriptionLevel = _requestedSubscriptionLevel;
                // It's required to reset it first to avoid subscription level adjusting inside ContractStatus.SubscriptionChanged
                _requestedSubscriptionLevel = InstrumentSubscriptionLevel.Unknown;

                if (ea.SubscriptionLevel == InstrumentSubscriptionLevel.Resubscribe ||
                    (ea.SubscriptionLevel != InstrumentSubscriptionLevel.Unsubscribe &&
                     requestedSubscriptionLevel == InstrumentSubscriptionLevel.Unsubscribe))
                    adjustSubscriptionLevels();
            }
            else
            {
                if (logger.IsErrorEnabled)
                    logger.Error(string.Format(
                        "Exception has occurred when trying to subscribe ({0}:{1}) to new level: {2}",
                        FullNameInGatewayFormat, _instrumentId, _requestedSubscriptionLevel), ea.Exception);

                // On failure the requested level is reset as well. A request timeout starts a
                // fresh adjustment, so the level for the current listeners is requested again. Any
                // other error raises SubscriptionFailed with a new InstrumentSubscriptionException
                // built from DisplayName; the original exception appears only in the log.
                _requestedSubscriptionLevel = InstrumentSubscriptionLevel.Unknown;
                if (ea.Exception is QUAREVIA.Trader.DataAccess.DataServer.Protocol.ClientRequestTimeoutException)
                {
                    // If request was timed out - it not means that subscriptions in DS was not changed
                    // Let's think that something went wrong with PLE, TP, GW connection
                    // And we should recreate DsOids and requests for all instruments in case when we will establish it

                    adjustSubscriptionLevels();
                }
                else
                {
                    var handler = SubscriptionFailed;
                    if (null != handler)
                        handler(new
                                    SubscriptionResponseEventArgs(
                                    new InstrumentSubscriptionException(
                                        DisplayName)));
                }
            }
            // If it was reset explicitly or subscription response with exception arrived
            if (!ContractStatus.IsSubscribed)
            {
                if (logger.IsDebugEnabled)
                    logger.Debug(
                            string.Format(
                                "InstrumentState for ({0}:{1}) become null (contract unsubscribed)",
                                FullNameInGatewayFormat, _instrumentId));
                // Whenever ContractStatus reports not subscribed after a response, success or
                // failure, the live state is dropped, settlement info is reset and StateArrived
                // fires, so listeners see InstrumentState as null. The next master-table data is
                // then applied as a first state.
                _instrumentState = null;
                SettlementInfo.Reset();
                fireStateArrivedSafe();
            }
        }

        public event Action<SubscriptionResponseEventArgs> SubscriptionResponseRecieved;

        public event Action<SubscriptionResponseEventArgs> SubscriptionFailed;

        #endregion

        #region On instrument state changed

        /// <summary>
        /// Snapshot read by the price properties of disabled instruments; refreshed only in
        /// ApplyInstrumentState on the first state and in ForceTick.
        /// </summary>
        private readonly PricesForDisabledRealtimeQuotes _pricesForDisabledRealtimeQuotes = 
            new PricesForDisabledRealtimeQuotes();

        /// <summary>
        /// Fixed at construction; it selects between live and snapshot prices and limits which
        /// events fire and which subscription levels are chosen.
        /// </summary>
        private readonly bool _enabledForRealTimeQuotes;
        private Action<TickArrivedEventArgs> _tickArrived;
        private Action<DoMArrivedEventArgs> _domArrived;

        private Action<BestBidAskArrivedEventArgs> _bestBidAskArrived;
        private Action<BestBidAskArrivedEventArgs> _bestBidAskWithVolumeArrived;
        private Action<IInstrument> _stateArrived;
        private Action<Special> _specialArrived;
        private SnakeDataSource _snakeDataSource;

        /// <summary>
        /// Each count is the length of the delegate's invocation list, or 0 with no handlers. The
        /// add accessors remove duplicates first, so a handler added twice counts once.
        /// </summary>
        public int TickArrivedListenersCount
        {
            get { return getCountEventListner(_tickArrived); }
        }

        public int DoMArrivedListenersCount
        {
            get { return getCountEventListner(_domArrived); }
        }

        public int BestBidAskArrivedListenersCount
        {
            get { return getCountEventListner(_bestBidAskArrived); }
        }

        public int BestBidAskWithVolumeArrivedListenersCount
        {
            get { return getCountEventListner(_bestBidAskWithVolumeArrived); }
        }

        public int SpecialArrivedListenersCount
        {
            get { return getCountEventListner(_specialArrived); }
        }

        public int StateArrivedListenersCount
        {
            get { return getCountEventListner(_stateArrived); }
        }

        #endregion

        #region Instrument properties

        /// <summary>
        /// Fixed at construction; it is also the hash code and the key checked before any
        /// subscription request is sent.
        /// </summary>
        public int InstrumentID { get { return _instrumentId; } }

        public string FullNameInGatewayFormat { get { return GetMetadata().FullNameInGatewayFormat; } }

        public string DisplayName { get { return GetMetadata().DisplayName; } }

        public string Currency { get { return GetMetadata().Currency; } }

        public ScaledPrice MinTickSize { get { return GetMetadata().MinTickSize; } }

        public ScaledPrice TickValue { get { return GetMetadata().TickValue; } }

        public string Description { get { return GetMetadata().Description; } }

        public bool IsExpired { [DebuggerStepThrough] get { return GetMetadata().Expired; } }

        public InstrumentType InstrumentType { get { return GetMetadata().InstrumentType; } }

        /// <summary>
        /// Computed on first read and then cached; it is not recomputed after
        /// ProcessMetadataChanged replaces the metadata.
        /// </summary>
        public string NameForSorting { get { return _nameForSorting ?? (_nameForSorting = InstrumentUtilities.GetSymbolInGatewayFormatWithExpirationDate(this)); } }
        /// <summary>
        /// Recomputed on each read from the current metadata. For example, a tick value of 12.5 and
        /// a minimum tick of 0.25 give 12.5 / 0.25 = 50.
        /// </summary>
        public decimal PriceMultiplier { get { return TickValue.DecimalPrice/MinTickSize.DecimalPrice; } }

        /// <summary>
        /// Set only by ApplyTrade for enabled instruments; it reflects the last trade applied, not
        /// the last quote of every kind.
        /// </summary>
        public bool IsLastQuoteContainsNewHigh { [DebuggerStepThrough] get { return _lastnewHigh; } }

        public bool IsLastQuoteContainsNewLow { [DebuggerStepThrough] get { return _lastnewLow; } }

        #endregion

        /// <summary>
        /// Returns the current metadata object, which ProcessMetadataChanged replaces when
        /// different metadata arrives.
        /// </summary>
        public InstrumentMetadata GetMetadata()
        {
            return _metadata;
        }

        /// <summary>
        /// Callback of the legs command; it overwrites _legs with the list received.
        /// </summary>
        private void legsRequestCompleted(List<StrategyLegInfo> legsOutput)
        {
            _legs = legsOutput;
        }

        /// <summary>
        /// Converts each present side's price from double to ScaledPrice, using null for a missing
        /// side. It then compares the pair with the previous pair and stores the new pair for the
        /// next call. The first call compares against nulls, so any quote that carries a price
        /// reports a change.
        /// </summary>
        private bool bestBidAskPriceChanged(BestBidAsk bestBidAsk)
        {
            ScaledPrice bidPrice = bestBidAsk.BestBid != null ? ScaledPrice.CreateScaledPriceSafeFromDouble(bestBidAsk.BestBid.Price) : null;
            ScaledPrice askPrice = bestBidAsk.BestAsk != null ? ScaledPrice.CreateScaledPriceSafeFromDouble(bestBidAsk.BestAsk.Price) : null;
            bool result = _lastBestBid != bidPrice || _lastBestAsk != askPrice;
            _lastBestBid = bidPrice;
            _lastBestAsk = askPrice;
            return result;
        }

        /// <summary>
        /// Overwrites the flag on every call, so a commodity without the bit clears an earlier
        /// indicative state. The debug line is written only for indicative instruments.
        /// </summary>
        private void setIsIndicative(uint flags)
        {
            _isIndicative = (flags & INDICATIVE_MASK) == INDICATIVE_MASK;
            var logger = ComponentHome<ILogger>.GetComponent();
            if (_isIndicative && logger.IsDebugEnabled)
                logger.Debug(string.Format("Instrument {0} with id {1} is indicative. UE_CntlFlags is 0x{2:X}", FullNameInGatewayFormat, InstrumentID, flags));
        }

        /// <summary>
        /// The three insert kinds that ApplyCorrection acts on; every other operation type makes it
        /// return early.
        /// </summary>
        private static bool isCorrectionTypeInsert(CorrectionOperationType correctionType)
        {
            return correctionType == CorrectionOperationType.InsertAtBegining ||
                correctionType == CorrectionOperationType.InsertAtEnd ||
                correctionType == CorrectionOperationType.InsertUpdateAtEnd;
        }

        /// <summary>
        /// Invocation-list length of a multicast delegate, or 0 for null.
        /// </summary>
        private int getCountEventListner(Delegate dDelegate)
        {
            return (null != dDelegate) ? dDelegate.GetInvocationList().Length : 0;
        }

        #region Standard methods

        /// <summary>
        /// Uses only the id fixed at construction, so the hash stays stable across metadata
        /// replacements.
        /// </summary>
        public override int GetHashCode()
        {
            return _instrumentId.GetHashCode();
        }

        /// <summary>
        /// Includes the full instrument state, so the output grows with that object's own ToString;
        /// ApplyMasterTableData logs metadata separately.
        /// </summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof(Instrument)).Append("InstrumentID", _instrumentId).
                Append("FullNameInGatewayFormat", FullNameInGatewayFormat).
                Append("DisplayName", DisplayName).
                Append("Currency", Currency).
                Append("MinTickSize", MinTickSize).
                Append("TickValue", TickValue).
                Append("Description", Description).
                Append("InstrumentType", InstrumentType).
                Append("InstrumentState", _instrumentState).ToString();
        }

        #endregion

        /// <summary>
        /// Calls the delegate value passed in, after a null check. A handler removed while the call
        /// runs does not change this invocation. Exceptions from handlers propagate to the caller
        /// of the Apply or event method.
        /// </summary>
        private static void invokeGenericAction<TEventArgs>(Action<TEventArgs> handler, TEventArgs args)
        {
            if (handler != null)
                handler(args);
        }
    }
}
