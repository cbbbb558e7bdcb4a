namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Account;
    using BusinessObjects;
    using Core.Logger;
    using Core.Utility;
    using Core.ComponentFramework;
    using DataAccess.DataServer.Price;
    using DataAccess.SessionManager;
    using DataAccess.Gateway;
    using Instruments.Data;
    using Instruments.Data.Metadata;
    using Instruments.Subscription;
    using Trader.Domain.OrderRouting.TradeMatching;

    /// <summary>
    /// Position of an account in a single instrument.
    /// </summary>
    internal sealed class InstrumentPositionImpl : IInstrumentPositionInternal, IInstrumentPosition, IIdentityProvider<string>
    {
        #region Fields

        private readonly IAccount _account;
        private readonly string _fullGatewayName;
        private readonly string _id;
        private Action<IInstrumentPosition> _positionChangeHandler;
        private Action<IInstrumentPosition> _instrumentChangeHandler;
        private TradeMatcherBase _tradeMatcher;
        private bool _isNetPositionOverflow;
        /// <summary>
        /// Meaningful only while _isNetPositionOverflow is false.
        /// </summary>
        private long _netPosition;
        /// <summary>
        /// Stays false until instrument resolution has called back.
        /// </summary>
        private bool _resolutionComplete;
        private IInstrument _instrument;
        /// <summary>
        /// decimal.MinValue means no yesterday settlement price has been seen yet, so the first
        /// real price always counts as a change.
        /// </summary>
        private decimal _lastYesterdaySettlementPrice = decimal.MinValue;
        private bool _subscribedToStateChange;

        #endregion

        #region Constructors

        public InstrumentPositionImpl(
            string gatewaySymbolName,
            IAccount account,
            TradeMatcherBase tradeMatcher,
            Action<IInstrumentPosition> positionChangeHandler,
            Action<IInstrumentPosition> instrumentChangeHandler,
            ISubscriptionManager subscriptionManager)
        {
            // Each argument is checked before any field is set, so a bad argument fails
            // construction without a resolution request being made.
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(gatewaySymbolName, "gatewaySymbolName");
            QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
            QUAREVIAUtils.VerifyArgumentNotNull(positionChangeHandler, "positionChangeHandler");
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentChangeHandler, "instrumentChangeHandler");
            QUAREVIAUtils.VerifyArgumentNotNull(subscriptionManager, "subscriptionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(tradeMatcher, "tradeMatcher");

            _account = account;
            _fullGatewayName = gatewaySymbolName;
            // The hash code makes the id unique per instance, so two positions for the same
            // account and symbol never share an id.
            _id = string.Concat(_account.AccountId, _fullGatewayName, GetHashCode());
            _positionChangeHandler = positionChangeHandler;
            _instrumentChangeHandler = instrumentChangeHandler;
            _tradeMatcher = tradeMatcher;

            // Resolution is requested last, after every field is set, because the callback may run
            // before the constructor returns and reads the account, matcher and handlers.
            subscriptionManager.ProcessInstrumentResolutionRequest(_fullGatewayName, processInstrumentResolution, SymbolNameFormat.Gateway);
        }

        #endregion

        #region Events

        public event Action<IInstrumentPosition> NetPositionChanged;

        public event Action<IInstrument> InstrumentMetadataChanged;

        #endregion

        #region IInstrumentPosition

        public string UniqueIdentifier
        {
            get { return _id; }
        }

        public IAccount Account
        {
            get { return _account; }
        }

        public IInstrument Instrument
        {
            get { return _instrument; }
        }

        public bool ResolutionComplete
        {
            get { return _resolutionComplete; }
        }

        public string FullSymbol
        {
            get { return _fullGatewayName; }
        }

        /// <summary>
        /// The symbol without its suffixes once the instrument is resolved, the gateway name until
        /// then.
        /// </summary>
        public string ShortSymbol
        {
            get { return _instrument != null ? _instrument.GetSymbolShortName() : _fullGatewayName; }
        }

        /// <summary>
        /// The instrument's currency, or the currency of the trades while it is not resolved.
        /// </summary>
        public string Currency
        {
            get
            {
                if (_instrument != null && !string.IsNullOrEmpty(_instrument.Currency))
                    return _instrument.Currency;
                var trade = _tradeMatcher.GetAllTrades().FirstOrDefault();
                return trade != null ? trade.CurrencySymbol : null;
            }
        }

        /// <summary>
        /// Bought minus sold quantity over all trades; zero while the sum overflows.
        /// </summary>
        public long NetPosition
        {
            get { return _isNetPositionOverflow ? 0 : _netPosition; }
        }

        public long TotalLongValue
        {
            get { return _tradeMatcher.GetAllTrades().Sum(trade => (long) trade.LongValue); }
        }

        public long TotalShortValue
        {
            get { return _tradeMatcher.GetAllTrades().Sum(trade => (long) trade.ShortValue); }
        }

        public bool PositionOpen
        {
            get { return _isNetPositionOverflow || _netPosition != 0; }
        }

        /// <summary>
        /// Realized profit and loss: the sum over the matched pairs, at the trade prices in use
        /// (yesterday's settlement for older trades when the setting asks for it). Null until the
        /// instrument is known or while a price is missing.
        /// </summary>
        public decimal? ProfitLoss
        {
            get { return sumOverMatches(match => match.ProfitLoss); }
        }

        /// <summary>
        /// Realized profit and loss at the prices the trades were made at.
        /// </summary>
        public decimal? TrueProfitLoss
        {
            get { return sumOverMatches(match => match.TrueProfitLoss); }
        }

        /// <summary>
        /// Average price of the open (unmatched) quantity; null when nothing is open.
        /// </summary>
        public decimal? AveragePrice
        {
            get
            {
                var open = _tradeMatcher.GetUnmatchedTrades().ToList();
                long quantity = open.Sum(trade => trade.Quantity);
                if (quantity == 0)
                    return null;
                decimal? amount = 0;
                foreach (var trade in open)
                    amount += trade.TradePrice * trade.Quantity;
                return amount / quantity;
            }
        }

        public bool HasManualFills
        {
            get { return _tradeMatcher.HasManualFills; }
        }

        public bool HasTrades
        {
            get { return _tradeMatcher.GetAllTrades().Any(); }
        }

        public IEnumerable<ITrade> GetMatchedTrades()
        {
            return _tradeMatcher.GetMatchedTrades();
        }

        public IEnumerable<ITrade> GetUnmatchedTrades()
        {
            return _tradeMatcher.GetUnmatchedTrades();
        }

        #endregion

        #region IInstrumentPositionInternal

        /// <summary>
        /// Signed money on the open trades at the prices in use: bought quantity counts positive,
        /// sold negative, times the price multiplier. OTE is the current value of the net position
        /// less this amount.
        /// </summary>
        public decimal? AmountOfMoneyOnUnmatchedTrades
        {
            get { return amountOnUnmatchedTrades(trade => trade.TradePrice); }
        }

        /// <summary>
        /// As AmountOfMoneyOnUnmatchedTrades, at the prices the trades were made at.
        /// </summary>
        public decimal? TrueAmountOfMoneyOnUnmatchedTrades
        {
            get { return amountOnUnmatchedTrades(trade => trade.InitialTradePrice); }
        }

        /// <summary>
        /// The part of the position's profit that older trades made up to yesterday's settlement:
        /// the gap between the figures at the trades' own prices and those at the prices in use,
        /// realized and open. Zero when no trade is repriced.
        /// </summary>
        public decimal? YesterdayOTE
        {
            get
            {
                return (TrueProfitLoss - ProfitLoss) + (AmountOfMoneyOnUnmatchedTrades - TrueAmountOfMoneyOnUnmatchedTrades);
            }
        }

        /// <summary>
        /// What the position adds to the cash balance besides the realized profit: for an option
        /// the premium of today's trades stands in place of its profit, other instruments add
        /// nothing.
        /// </summary>
        public decimal? CalculateOptionPremiumMinusProfitLoss()
        {
            var premium = _tradeMatcher.OptionPremium;
            if (premium == null)
                return decimal.Zero;
            return premium - (ProfitLoss ?? decimal.Zero);
        }

        public void ProcessTrade(ITrade trade)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(trade, "trade");

            // A trade seen before is a correction and replaces the stored one.
            if (_tradeMatcher.ContainsTrade(trade))
                _tradeMatcher.ModifyTrade(trade);
            else
                _tradeMatcher.AddTrade(trade);

            onTradesChanged();
        }

        public void ProcessTrades(IEnumerable<ITrade> trades)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(trades, "trades");

            // The batch is matched once, after every trade is stored.
            _tradeMatcher.AddTrades(trades, false);
            _tradeMatcher.Rematch();

            onTradesChanged();
        }

        public void DeleteTrade(GatewayId gatewayId)
        {
            if (!_tradeMatcher.GetAllTrades().Any(trade => trade.TransactionId == gatewayId))
                return;

            _tradeMatcher.DeleteTrade(gatewayId);
            onTradesChanged();
        }

        public void DeleteManualFill(int localTradeId)
        {
            var manualTrade = _tradeMatcher.GetAllTrades()
                .FirstOrDefault(trade => trade.IsManualTrade() && trade.LocalTradeId == localTradeId);
            if (manualTrade == null)
                return;

            _tradeMatcher.DeleteTrade(manualTrade.TransactionId);
            onTradesChanged();
        }

        public void ClearOutdatedManualFills()
        {
            if (!_tradeMatcher.HasManualFills)
                return;

            _tradeMatcher.ClearOutdatedManualFills(_account.LastStatementDate);
            onTradesChanged();
        }

        /// <summary>
        /// Moves every trade to the new matcher, which then matches them by its own rule.
        /// </summary>
        public void ChangeTradeMatcher(TradeMatcherBase tradeMatcher)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(tradeMatcher, "tradeMatcher");

            var trades = _tradeMatcher.GetAllTrades().ToList();
            tradeMatcher.Instrument = _instrument;
            tradeMatcher.AddTrades(trades, false);
            tradeMatcher.Rematch();
            _tradeMatcher = tradeMatcher;

            onTradesChanged();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stops the position's notifications; called when it is dropped from the position lists.
        /// </summary>
        public void Release()
        {
            _positionChangeHandler = null;
            _instrumentChangeHandler = null;
            unsubscribeFromStateChange();
            if (_instrument != null)
                _instrument.MetadataChanged -= processMetadataChanged;
        }

        public override string ToString()
        {
            return new ToStringUtility(GetType())
                .Append("Id", _id)
                .Append("FullSymbol", _fullGatewayName)
                .Append("NetPosition", NetPosition)
                .ToString();
        }

        private void processInstrumentResolution(InstrumentResolutionResponseEventArgs args)
        {
            // A failed resolution leaves the position without instrument; its trades still count,
            // only the figures that need prices stay empty.
            if (args.HasException)
            {
                ComponentHome<ILogger>.GetComponent().Warn(string.Format(
                    "Position {0}: instrument {1} could not be resolved: {2}", _id, _fullGatewayName, args.Exception.Message));
                return;
            }

            _instrument = args.Instrument;
            _tradeMatcher.Instrument = _instrument;
            _resolutionComplete = true;
            _instrument.MetadataChanged += processMetadataChanged;
            updateStateSubscription();

            onInstrumentMetadataChanged();
        }

        private void processMetadataChanged(MetadataChangedEventArgs args)
        {
            // Trades are priced again, as the multiplier or the settlement may have changed.
            _tradeMatcher.Instrument = _instrument;
            onInstrumentMetadataChanged();
        }

        /// <summary>
        /// Older trades are priced at yesterday's settlement; when it changes they are priced
        /// again.
        /// </summary>
        private void processStateArrived(IInstrument instrument)
        {
            var settlement = instrument.YesterdayBarSettlementOrLast;
            decimal settlementPrice = settlement != null ? settlement.DecimalPrice : decimal.MinValue;
            if (settlementPrice == _lastYesterdaySettlementPrice)
                return;

            _lastYesterdaySettlementPrice = settlementPrice;
            _tradeMatcher.Instrument = _instrument;
            if (_instrumentChangeHandler != null)
                _instrumentChangeHandler(this);
        }

        /// <summary>
        /// Quotes are asked for only while the position has trades.
        /// </summary>
        private void updateStateSubscription()
        {
            if (_instrument == null)
                return;

            if (HasTrades && !_subscribedToStateChange)
            {
                _instrument.StateArrived += processStateArrived;
                _subscribedToStateChange = true;
            }
            else if (!HasTrades)
            {
                unsubscribeFromStateChange();
            }
        }

        private void unsubscribeFromStateChange()
        {
            if (_subscribedToStateChange && _instrument != null)
                _instrument.StateArrived -= processStateArrived;
            _subscribedToStateChange = false;
        }

        private void onTradesChanged()
        {
            recalculateNetPosition();
            updateStateSubscription();

            var handler = NetPositionChanged;
            if (handler != null)
                handler(this);
            if (_positionChangeHandler != null)
                _positionChangeHandler(this);
        }

        private void onInstrumentMetadataChanged()
        {
            var handler = InstrumentMetadataChanged;
            if (handler != null)
                handler(_instrument);
            if (_instrumentChangeHandler != null)
                _instrumentChangeHandler(this);
        }

        private void recalculateNetPosition()
        {
            try
            {
                long net = 0;
                foreach (var trade in _tradeMatcher.GetAllTrades())
                    net = checked(net + trade.SignedQuantity());
                _netPosition = net;
                _isNetPositionOverflow = false;
            }
            catch (OverflowException)
            {
                _isNetPositionOverflow = true;
            }
        }

        private decimal? sumOverMatches(Func<MatchedTrade, decimal?> value)
        {
            if (_instrument == null)
                return null;

            // A missing value makes the sum missing (decimal? addition).
            decimal? result = decimal.Zero;
            foreach (var match in _tradeMatcher.GetMatches())
                result += value(match);
            return result;
        }

        private decimal? amountOnUnmatchedTrades(Func<ITrade, decimal?> price)
        {
            if (_instrument == null)
                return null;

            decimal? result = decimal.Zero;
            foreach (var trade in _tradeMatcher.GetUnmatchedTrades())
                result += price(trade) * trade.SignedQuantity();
            return result * _instrument.PriceMultiplier;
        }

        #endregion
    }
}
