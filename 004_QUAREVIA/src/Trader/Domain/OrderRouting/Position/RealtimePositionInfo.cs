/*
 * Computes OTE, MVO and UPL for one instrument position from realtime prices, together with
 * InstrumentError flags saying why a figure is missing or approximate. The figures are lazy: each
 * getter runs update, which does the work only when _isUpdated is false. Any price, net-position
 * or settings event clears that flag and calls the handler passed to the constructor. The
 * constructor subscribes to those events and Release detaches them. The realtime price
 * subscriptions follow the current OTE and MVO calculation types.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    public sealed class RealtimePositionInfo
    {
        private readonly RealtimeData _realtimeData;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly IInstrumentPositionInternal _instrumentPosition;
        /// <summary>
        /// Called after each invalidation so the owner can re-read the properties, which then
        /// recompute.
        /// </summary>
        private readonly Action _realtimeDataChangedHandler;

        private decimal? _ote;
        private decimal? _mvo;
        private decimal? _upl;
        private InstrumentError _instrumentError;
        /// <summary>
        /// Cache flag for update; only onRealtimeDataChanged clears it.
        /// </summary>
        private bool _isUpdated;

        internal RealtimePositionInfo(RealtimeData realtimeData, IOrderRoutingSettings orderRoutingSettings,
            IInstrumentPositionInternal instrumentPosition, Action realtimeDataChangedHandler)
        {
            _realtimeData = realtimeData;
            _orderRoutingSettings = orderRoutingSettings;
            _instrumentPosition = instrumentPosition;
            _realtimeDataChangedHandler = realtimeDataChangedHandler;

            subscribeToRealtimeData();
            _orderRoutingSettings.OteCalculationTypeChanged += processOteCalculationTypeChanged;
            _orderRoutingSettings.UseYesterdaySettlementPriceChanged += processOteCalculationTypeChanged;
            _instrumentPosition.NetPositionChanged += processNetPositionChanged;
        }

        #region properties
        public IOrderRoutingSettings OrderRoutingSettings
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _orderRoutingSettings; }
        }

        public InstrumentError InstrumentError
        {
            get
            {
                update();
                return _instrumentError;
            }
        }

        public decimal? OTE
        {
            get
            {
                update();
                return _ote;
            }
        }

        public decimal? MVO
        {
            get
            {
                update();
                return _mvo;
            }
        }

        public decimal? UPL
        {
            get
            {
                update();
                return _upl;
            }
        }

        public decimal? YesterdayOTE { get; private set; }
        #endregion

        #region methods
        public void Release()
        {
            _orderRoutingSettings.OteCalculationTypeChanged -= processOteCalculationTypeChanged;
            _orderRoutingSettings.UseYesterdaySettlementPriceChanged -= processOteCalculationTypeChanged;
            _instrumentPosition.NetPositionChanged -= processNetPositionChanged;
            _realtimeData.LastTradeChanged -= processLastTradeChnaged;
            _realtimeData.BbaChanged -= processBbaChanged;
        }

        private void update()
        {
            if (_isUpdated)
                return;

            // Everything is reset first, so any early return below leaves the figures null rather
            // than stale.
            _ote = null;
            _mvo = null;
            _upl = null;
            YesterdayOTE = null;
            _instrumentError = InstrumentError.NoError;

            var instrument = _instrumentPosition.Instrument;
            // Returns before _isUpdated is set, so while metadata is unresolved every read retries
            // instead of caching the error.
            if (instrument == null || !_instrumentPosition.ResolutionComplete)
            {
                _instrumentError = InstrumentError.MetadataIsNotAvailable;
                return;
            }

            // Zero here is only a non-null marker. Null means yesterday's settlement is required
            // but missing, and the lifted arithmetic later keeps the results null.
            decimal? yesterdayOte = 0;
            decimal? yesterdayMvo = 0;

            if (_orderRoutingSettings.UseYesterdaySettlementPrice && instrument.YesterdaySettlement == null)
            {
                // The missing settlement is reported as an error only for a position that has
                // trades.
                if (_instrumentPosition.HasTrades)
                    _instrumentError |= InstrumentError.YesterdaySettlementIsNotAvailable;

                yesterdayOte = null;
                yesterdayMvo = null;
            }

            // Set before the remaining early returns, so a missing price stays cached until the
            // next change event, unlike missing metadata.
            _isUpdated = true;

            // A closed position gets zero figures and takes yesterday's OTE from the position,
            // defaulting to 0.
            if (!_instrumentPosition.PositionOpen)
            {
                _ote = 0;
                _mvo = 0;
                _upl = 0;
                YesterdayOTE = _instrumentPosition.YesterdayOTE ?? 0;
                return;
            }           

            bool isOteCalculatedAsExpected;
            var ote = getPriceByType(_orderRoutingSettings.OteCalculationType, out isOteCalculatedAsExpected);
            if (ote == null || ote.DecimalPrice.IsNull())
            {
                _instrumentError |= InstrumentError.PriceIsNotAvailable;
                return;
            }

            ScaledPrice mvo;
            // The same calculation type means the same price, so the OTE price is reused.
            if (_orderRoutingSettings.MvoCalculationType == _orderRoutingSettings.OteCalculationType)
                mvo = ote;
            else
            {
                bool isMvoCalculatedAsExpected;
                mvo = getPriceByType(_orderRoutingSettings.MvoCalculationType, out isMvoCalculatedAsExpected);

                if (mvo == null || mvo.DecimalPrice.IsNull())
                {
                    _instrumentError |= InstrumentError.PriceIsNotAvailable;
                    return;
                }
            }

            if (!isOteCalculatedAsExpected)
                _instrumentError |= InstrumentError.OteCalculatedByYesterdaySettlement;

            if (!instrument.EnabledForRealtimeQuotes)
                _instrumentError |= InstrumentError.DataIsDelayed;

            // Reported only in settlement-price mode; otherwise it stays null.
            YesterdayOTE = _orderRoutingSettings.UseYesterdaySettlementPrice ? _instrumentPosition.YesterdayOTE : null;

            // Example: a net position of 3 and a multiplier of 50 give qty 150; at a price of
            // 100.25 the value is 15037.5.
            decimal qty = _instrumentPosition.NetPosition*instrument.PriceMultiplier;
            // A null marker is left null, so the subtractions below make _ote or _upl null as
            // well.
            if (yesterdayOte != null)
            {
                yesterdayOte = ote.DecimalPrice*qty;
                yesterdayMvo = mvo.DecimalPrice*qty;
            }
            var metadata = instrument.GetMetadata();

            var amountOnUnmatched = _orderRoutingSettings.UseYesterdaySettlementPrice
                ? _instrumentPosition.AmountOfMoneyOnUnmatchedTrades
                : _instrumentPosition.TrueAmountOfMoneyOnUnmatchedTrades;

            // Only one branch applies: OTE for instruments that can have it, otherwise MVO and
            // UPL; if neither applies, all three stay null. Example: a value of 15037.5 less 15000
            // on unmatched trades gives an OTE of 37.5.
            if (metadata.CanHaveOte)
                _ote = yesterdayOte - amountOnUnmatched;
            else if (metadata.CanHaveMvo)
            {
                _mvo = yesterdayMvo;
                _upl = yesterdayMvo - amountOnUnmatched;
            }
        }

        private ScaledPrice getPriceByType(CalculationType calculationType, out bool isCalculatedAsExpected)
        {
            // The flag passed is true when the position's total short value exceeds its total long
            // value.
            var result = TradeImpl.GetCalculationInstrumentPrice(_instrumentPosition.Instrument, calculationType,
                _instrumentPosition.TotalShortValue > _instrumentPosition.TotalLongValue, out isCalculatedAsExpected);

            return result;
        }

        private void processLastTradeChnaged(RealtimeData realtimeData)
        {
            onRealtimeDataChanged();
        }

        private void processBbaChanged(RealtimeData realtimeData)
        {
            onRealtimeDataChanged();
        }

        /// <summary>
        /// Handles both the calculation-type and the yesterday-settlement events. It resubscribes
        /// first because the prices that are needed may have changed.
        /// </summary>
        private void processOteCalculationTypeChanged()
        {
            subscribeToRealtimeData();
            onRealtimeDataChanged();
        }

        private void processNetPositionChanged(IInstrumentPosition obj)
        {
            onRealtimeDataChanged();
        }

        private void onRealtimeDataChanged()
        {
            // Cleared before notifying, so a handler that reads a property gets fresh figures.
            _isUpdated = false;
            _realtimeDataChangedHandler();
        }

        private void subscribeToRealtimeData()
        {
            // Both handlers are removed first so repeated calls leave at most one subscription
            // each. Example: OTE on BestBidAsk with MVO on LastTrade subscribes to both events;
            // with neither type in use, it subscribes to neither.
            _realtimeData.LastTradeChanged -= processLastTradeChnaged;
            _realtimeData.BbaChanged -= processBbaChanged;

            if (_orderRoutingSettings.OteCalculationType == CalculationType.BestBidAsk ||
                _orderRoutingSettings.MvoCalculationType == CalculationType.BestBidAsk)
            {
                _realtimeData.BbaChanged += processBbaChanged;
            }

            if (_orderRoutingSettings.OteCalculationType == CalculationType.LastTrade ||
                _orderRoutingSettings.MvoCalculationType == CalculationType.LastTrade)
            {
                _realtimeData.LastTradeChanged += processLastTradeChnaged;
            }
        }
        #endregion
    }
}
