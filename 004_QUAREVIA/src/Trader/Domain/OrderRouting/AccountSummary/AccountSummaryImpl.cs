/*
 * Keeps summary totals for one account in one currency in an AccountSummaryData, rebuilding them
 * from the account's instrument positions and historical balances. The constructor computes the
 * currency rate, then the historical balances, then the position totals, and only then subscribes
 * to account and settings events. Each event handler, and InstrumentPositionDataChanged, sets a
 * shared dirty flag and raises Changed; position totals are recomputed lazily the next time Data
 * is read. DetachFromEvents removes the four subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using System.Xml.Serialization;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.Instruments;



namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    internal sealed class AccountSummaryImpl : IAccountSummary
    {
        public AccountSummaryImpl(AccountImpl accountBiz, string currencySymbol, IOrderRoutingSettings orderRoutingSettings)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(accountBiz, "accountBiz");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(currencySymbol, "currencySymbol");
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");

            _account = accountBiz;
            _orderRoutingSettings = orderRoutingSettings;
            // The account id is followed by the symbol upper-cased under the invariant culture, so
            // account 42 with "usd" gives "42USD" whatever the user's locale is.
            _uniqueIdentifier = String.Concat(_account.AccountId, currencySymbol.ToUpper(CultureInfo.InvariantCulture));

            _data = new AccountSummaryData(currencySymbol);
            
            // Historical data must be loaded before the position totals, because Balance adds
            // PreviousDayBalance and NetLiquidity adds Collateral. The dirty flag starts true, so
            // the third call does a full pass.
            recalculateCurrency();
            recalculateHistoricalData();
            recalculateOteFromScratch();

            // The account and settings keep these handlers, and through them this object, until
            // DetachFromEvents removes them.
            _account.HistoricalBalancesUpdated += processHistoricalBalancesUpdated;
            _account.CurrencyUpdated += processCurrencyUpdated;
            _account.FillsUpdated += processFillsUpdated;
            _orderRoutingSettings.UseYesterdaySettlementPriceChanged += processUseYesterdaySettlementPriceChanged;
        }

        #region  IAccountSummary interface:
        public AccountSummaryData Data
        {
            get
            {
                // Reading Data triggers the lazy recompute; a clean summary is returned as it is,
                // without walking the positions.
                recalculateOteFromScratch();
                return _data;
            }
        }

        public string CurrencySymbol
        {
            get { return _data.CurrencySymbol; }
        }

        public string UniqueIdentifier
        {
            get { return _uniqueIdentifier; }
        }

        public IAccount Account
        {
            get { return _account; }
        }

        public void DetachFromEvents()
        {
            _account.HistoricalBalancesUpdated -= processHistoricalBalancesUpdated;
            _account.CurrencyUpdated -= processCurrencyUpdated;
            _account.FillsUpdated -= processFillsUpdated;
            _orderRoutingSettings.UseYesterdaySettlementPriceChanged -= processUseYesterdaySettlementPriceChanged;
        }
        #endregion

        /// <summary>
        /// Marks our data for recalculation and pushes a message to clients that our data has changed.
        /// </summary>
        /// <param name="shouldRaiseChangeEvent">
        /// The value that determines if the event should be raised.
        /// </param>
        public void InstrumentPositionDataChanged(bool shouldRaiseChangeEvent)
        {
            // The dirty flag is set whatever the argument is, so a caller passing false suppresses
            // the notification but still gets fresh totals on the next Data read.
            _summaryDataIsDirty = true;
            if (shouldRaiseChangeEvent)
            {
                onBizChanged();
            }
        }
       
        private void recalculateOteFromScratch()
        {
            // Does no work unless something has marked the data dirty since the last pass.
            if (_summaryDataIsDirty == false)
                return;

            _data.ProfitLoss = decimal.Zero;
            _data.GatewayBasedProfitLoss = decimal.Zero;
            _data.OTE = decimal.Zero;
            _data.GatewayBasedOTE = decimal.Zero;
            _data.UPL = decimal.Zero;
            _data.MVO = decimal.Zero;
            _data.GatewayBasedMVO = decimal.Zero;
            _data.Balance = decimal.Zero;
            // When yesterday settlement is off this is null, and lifted decimal addition with null
            // yields null, so the per-position additions below keep it null.
            _data.YesterdayBasedOte = _orderRoutingSettings.UseYesterdaySettlementPrice ? decimal.Zero : (decimal?)null;

            _data.HasManualFills = false;
            _data.InstrumentError = InstrumentError.NoError;

            foreach (IRealtimeInstrumentPosition realtimePosition in _account.GetAllInstrumentPositions())
            {
                IInstrumentPositionInternal positionBiz = (IInstrumentPositionInternal)realtimePosition.Position;
                // Positions with no trades, or in another currency, contribute nothing, not even
                // their error flags.
                if (positionBiz.HasTrades == false || !_data.CurrencySymbol.Equals(positionBiz.Currency))
                    continue;

                RealtimePositionInfo localInfo = realtimePosition.LocalRealtimeInfo;
                RealtimePositionInfo gatewayInfo = realtimePosition.GatewayRealtimeInfo;

                _data.HasManualFills |= positionBiz.HasManualFills;
                // Error flags from every counted position are OR-ed together, so the summary shows
                // their union.
                _data.InstrumentError |= localInfo.InstrumentError;

                // Missing metadata or a missing yesterday settlement leaves the position out of
                // every total, realized profit/loss included.
                if (localInfo.InstrumentError.IsFlagSet(InstrumentError.MetadataIsNotAvailable) || localInfo.InstrumentError.IsFlagSet(InstrumentError.YesterdaySettlementIsNotAvailable))
                    continue;

                _data.ProfitLoss = _data.ProfitLoss + positionBiz.ProfitLoss;
                if (realtimePosition.CanHaveOte)
                {
                    _data.GatewayBasedProfitLoss = _data.GatewayBasedProfitLoss + positionBiz.TrueProfitLoss;
                }

                // Without a price, realized ProfitLoss is still counted, but OTE, UPL, MVO,
                // yesterday OTE and the balance term are skipped for this position.
                if (localInfo.InstrumentError.IsFlagSet(InstrumentError.PriceIsNotAvailable))
                    continue;

                // Open-trade figures apply only to open positions, and each one only when the
                // position allows it; YesterdayBasedOte and Balance below are added for closed
                // positions too.
                if (positionBiz.PositionOpen)
                {
                    if (realtimePosition.CanHaveOte)
                    {
                        _data.OTE = _data.OTE + localInfo.OTE;
                        _data.GatewayBasedOTE = _data.GatewayBasedOTE + gatewayInfo.OTE;
                    }
                    if (realtimePosition.CanHaveUpl)
                    {
                        _data.UPL = _data.UPL + localInfo.UPL;
                    }
                    if (realtimePosition.CanHaveMvo)
                    {
                        _data.MVO = _data.MVO + localInfo.MVO;
                        _data.GatewayBasedMVO = _data.GatewayBasedMVO + gatewayInfo.MVO;
                    }
                }
                _data.YesterdayBasedOte = _data.YesterdayBasedOte + localInfo.YesterdayOTE;

                _data.Balance = _data.Balance + positionBiz.CalculateOptionPremiumMinusProfitLoss();
            }

            // Example: per-position terms summing to -50, with PreviousDayBalance 1000 and
            // ProfitLoss 200, give a Balance of 1150.
            _data.Balance = _data.Balance + (_data.PreviousDayBalance + _data.ProfitLoss);
            _data.TotalOTEAndPL = _data.OTE + _data.ProfitLoss;
            _data.TotalOteMvoAndPl = _data.TotalOTEAndPL + _data.MVO;
            _data.OteMvo = _data.OTE + _data.MVO;

            // A null YesterdayBasedOte counts as zero here. Example: Balance 1150, OTE 30, MVO 0,
            // Collateral 100 and a null yesterday OTE give 1280.
            _data.NetLiquidity = (_data.Balance + _data.OTE + _data.MVO + _data.Collateral + (_data.YesterdayBasedOte ?? decimal.Zero));

            _summaryDataIsDirty = false;
        }

       
        private bool recalculateHistoricalData()
        {
            // The three totals are reset and summed again over every historical balance row for
            // this currency; a null result leaves them at zero.
            AccountSummaryData oldData = _data;

            _data.Collateral = decimal.Zero;
            _data.CashExcess = decimal.Zero;
            _data.PreviousDayBalance = decimal.Zero;
            IEnumerable<HistoricalBalanceData> historicalBalances = _account.GetHistoricalBalances(_data.CurrencySymbol);
            if (historicalBalances != null)
            {
                foreach (HistoricalBalanceData hbd in historicalBalances)
                {
                    _data.Collateral = _data.Collateral + hbd.Collateral;
                    _data.CashExcess = _data.CashExcess + hbd.CashExcess;
                    _data.PreviousDayBalance = _data.PreviousDayBalance + hbd.PreviousDayBalance;
                }
            }
            // Returns true when _data no longer equals the value held in oldData; the caller marks
            // the data dirty and notifies only in that case.
            return _data.Equals(oldData) == false;
        }

        private bool recalculateCurrency()
        {
            decimal? oldRate = _data.CurrencyRate;
            // The rate is looked up from the account manager component by FcmId, this summary's
            // currency and the account's BaseCurrencySymbol.
            _data.CurrencyRate = ComponentHome<IAccountManager>.GetComponent().CurrencyRates.GetCurrencyRate(_account.FcmId, _data.CurrencySymbol, _account.BaseCurrencySymbol);
            // This is a lifted comparison, so a change from null to a value, or back, counts as a
            // change.
            return oldRate != _data.CurrencyRate;
        }

        private void processHistoricalBalancesUpdated()
        {
            // This handler and the currency one notify only when the recalculation reports a
            // change; the fills and settings handlers below always notify.
            bool dataChanged = recalculateHistoricalData();
            if (dataChanged)
            {
                this._summaryDataIsDirty = true;
                onBizChanged();
            }
        }

        private void processCurrencyUpdated()
        {
            bool dataChanged = recalculateCurrency();
            if (dataChanged)
            {
                this._summaryDataIsDirty = true;
                onBizChanged();
            }
        }

        private void processFillsUpdated()
        {
            this._summaryDataIsDirty = true;
            onBizChanged();
        }

        private void processUseYesterdaySettlementPriceChanged()
        {
            this._summaryDataIsDirty = true;
            onBizChanged();
        }

        private void onBizChanged()
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler is removed in between.
            Action<IAccountSummary> handler = this.Changed;
            if (handler != null)
                handler(this);
        }

        #region INotificationProvider<IAccountSummary> Members

        public event Action<IAccountSummary> Changed;
        #endregion

        private readonly AccountImpl _account;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly string _uniqueIdentifier;
        private AccountSummaryData _data;
        /// <summary>
        /// Starts true, so the first recalculateOteFromScratch call builds the totals.
        /// </summary>
        private bool _summaryDataIsDirty = true;
    }
}
