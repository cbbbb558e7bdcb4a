/*
 * Keeps the margin figures of one account. It asks MarginInfoQueue for gateway data, takes the
 * reply through ApplyCollateralResponse, converts the amounts with ICurrencyRates into the
 * account's BaseCurrencySymbol, derives collateral balance and purchasing power from them and the
 * account summary totals, then raises Changed. Three state flags record whether gateway data is
 * present, whether collection events are subscribed and whether base-currency changes are
 * subscribed. Subscribing happens only while Changed has a listener, so handlers must be attached
 * before StartAutomaticDataUpdate or StartManuallyDataUpdate. Stop removes subscriptions only once
 * no listener remains, and Clean and Release empty the listeners first so that Stop undoes
 * everything.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
	/// <summary>
	/// Used to communicate with Gateway about margins for selected account
	/// </summary>
	internal sealed class MarginInfo
	{
	    /// <summary>
	    /// Bit flags combined in the single _state byte through setStateFlag, clearStateFlag and
	    /// isStateFlagSet.
	    /// </summary>
	    [Flags]
	    private enum State : byte
	    {
	        GatewayDataAvailable = 1,
            DataEventsSubscribed = 2,
            BaseCurrencyChangeSubscribed = 4
	    }

		private readonly IActiveCollection<IRealtimeInstrumentPosition> _instrumentPositions;
		private readonly IOrderRoutingSettings _orderRoutingSettings;
		private readonly MarginInfoQueue _marginInfoQueue;
		private readonly IActiveCollection<IAccountSummary> _accountSummaryCollection;
		private AccountSummaryData _summaryTotalData;
		private readonly ICurrencyRates _currencyRates;
	    private readonly IAccount _account;
        /// <summary>
        /// Collateral balance from the last gateway reply, already converted. It is the starting
        /// value each time CollateralBalance is recalculated.
        /// </summary>
        private decimal? _gatewayBasedCollateralBalance { get; set; }
		private readonly IActiveCollection<IOrder> _orderCollection;
        /// <summary>
        /// Base currency symbol last read from the settings. The initial value is replaced when the
        /// base-currency subscription is made.
        /// </summary>
        private string _baseCurrencySymbol = "USD";
        private State _state;
        /// <summary>
        /// Converted profit/loss from the last gateway reply. In NrlegAll OTE mode it is taken out
        /// of the collateral balance so that the current summary profit/loss can replace it.
        /// </summary>
        private decimal? _profitLossOffset;
		/// <summary>
		/// Backing delegate for Changed. A null value is read throughout as "no listeners" and
		/// gates subscribing and unsubscribing.
		/// </summary>
		private Action _changed;

		public MarginInfo(IAccount account, IOrderRoutingSettings orderRoutingSettings, IActiveCollection<IOrder> orderCollection, ICurrencyRates currencyRates, MarginInfoQueue marginInfoQueue)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
			QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");
			QUAREVIAUtils.VerifyArgumentNotNull(currencyRates, "currencyRates");
			QUAREVIAUtils.VerifyArgumentNotNull(orderCollection, "orderCollection");
    
			_accountSummaryCollection = account.GetAccountSummaryBizCollection();
			_account = account;
			_orderRoutingSettings = orderRoutingSettings;
			_instrumentPositions = account.GetAllPositions(PositionCollectionUpdateType.NetPositionChange);
			_currencyRates = currencyRates;
			_orderCollection = orderCollection;
			_marginInfoQueue = marginInfoQueue;
		}

		public IOrderRoutingSettings OrderRoutingSettings
	    {
	        get { return _orderRoutingSettings; }
	    }

	    public event Action Changed
		{
			add { _changed += value; }
			remove { _changed -= value; }
		}

		public decimal? CollateralBalance { get; private set; }

		public decimal? PurchasingPower { get; private set; }

		public decimal? TotalMarginValue { get; private set; }

		/// <summary>
		/// Reads the summary totals taken at the last recalculation that had a gateway collateral
		/// balance.
		/// </summary>
		public decimal? Ote
		{
			get { return _summaryTotalData.GatewayBasedOTE; }
		}

		public decimal? Mvo
		{
			get { return _summaryTotalData.GatewayBasedMVO; }
		}

		public bool IsDataAvailable
		{
			get { return isStateFlagSet(State.GatewayDataAvailable); }
		}

		/// <summary>
		/// Requests a single update without subscribing to collection changes. In this mode
		/// ApplyCollateralResponse clears GatewayDataAvailable again once the reply has been
		/// applied.
		/// </summary>
		public void StartManuallyDataUpdate()
		{
			_marginInfoQueue.StartDataUpdate(_account.AccountId);
			subcribeToBaseCurrencyChangeIfNeeded();
		}

        public void StartAutomaticDataUpdate()
		{
            // Needs at least one listener. A repeated call neither doubles the handlers nor sends
            // a second data request.
            if ((_changed != null) && !isStateFlagSet(State.DataEventsSubscribed))
			{
				_orderCollection.Changed += processNetValueAndOrderCollectionChanged;
				_instrumentPositions.Changed += processNetValueAndOrderCollectionChanged;
				_accountSummaryCollection.Changed += processAccountSummaryCollectionChanged;

                setStateFlag(State.DataEventsSubscribed);

				_marginInfoQueue.StartDataUpdate(_account.AccountId);
			}
            subcribeToBaseCurrencyChangeIfNeeded();
		}

        private void subcribeToBaseCurrencyChangeIfNeeded()
        {
            if ((_changed != null) && !isStateFlagSet(State.BaseCurrencyChangeSubscribed))
            {
                _orderRoutingSettings.BaseCurrencySymbolChanged += processBaseCurrencySymbolChanged;
                _baseCurrencySymbol = _orderRoutingSettings.BaseCurrencySymbol;

                setStateFlag(State.BaseCurrencyChangeSubscribed);
            }
        }

		///<summary>
		///Stops monitoring .
		///</summary>
		public void Stop()
		{
            // While listeners remain, the collection handlers stay attached.
            if ((_changed == null) && isStateFlagSet(State.DataEventsSubscribed))
            {
                _orderCollection.Changed -= processNetValueAndOrderCollectionChanged;
                _instrumentPositions.Changed -= processNetValueAndOrderCollectionChanged;
                _accountSummaryCollection.Changed -= processAccountSummaryCollectionChanged;

                clearStateFlag(State.DataEventsSubscribed);
            }

		    // Also reached in manual mode with listeners present: the queue is stopped and the
		    // data flag is cleared.
		    if (!isStateFlagSet(State.DataEventsSubscribed))
		    {
		        _marginInfoQueue.Stop(_account.AccountId);
		        clearStateFlag(State.GatewayDataAvailable);
		    }

            if ((_changed == null) && isStateFlagSet(State.BaseCurrencyChangeSubscribed))
            {
                _orderRoutingSettings.BaseCurrencySymbolChanged -= processBaseCurrencySymbolChanged;
                clearStateFlag(State.BaseCurrencyChangeSubscribed);
            }
		}

		public void ProcessEnvironmentChangeEvent()
		{
		    // Re-requests data only in automatic mode; manual mode ignores the event.
		    if (isStateFlagSet(State.DataEventsSubscribed))
		    {
		        _marginInfoQueue.StartDataUpdate(_account.AccountId);
		    }
		}

		public void ApplyCollateralResponse(decimal? totalMargin, decimal? collateralBalance, decimal? profitLoss, string currencyOfValues)
		{
            // The flag is set before recalculating so that IsDataAvailable reads true inside the
            // Changed handlers, even in manual mode where it is cleared right after.
            setStateFlag(State.GatewayDataAvailable);
			recalculateValues(totalMargin, collateralBalance, profitLoss, currencyOfValues);

		    if (!isStateFlagSet(State.DataEventsSubscribed))
		    {
                clearStateFlag(State.GatewayDataAvailable);
		    }
		}

		/// <summary>
		/// Cleans this instance.
		/// </summary>
		public void Clean()
		{
            // Emptying the listeners first lets every null check in Stop pass, so all
            // subscriptions are removed.
            _changed = null;
		    Stop();
		}

		/// <summary>
		/// Cleans and hands back the listeners, and whether automatic updates were running.
		/// </summary>
		internal Action Release(out bool automaticUpdate)
		{
			// Captured before Clean, which wipes both the listeners and the subscription flag.
			Action changed = _changed;
			automaticUpdate = isStateFlagSet(State.DataEventsSubscribed);
			Clean();
			return changed;
		}

        /// <summary>
        /// All three amounts are converted from the same currency. Each becomes null when it or the
        /// currency is missing.
        /// </summary>
        private void recalculateValues(decimal? totalMargin, decimal? collateralBalance, decimal? profitLoss, string currencyOfValues)
		{
            _gatewayBasedCollateralBalance = convertValueToSummaryCurrency(collateralBalance, currencyOfValues);
			_profitLossOffset = convertValueToSummaryCurrency(profitLoss, currencyOfValues);
			TotalMarginValue = convertValueToSummaryCurrency(totalMargin, currencyOfValues);

			recalculateCollateralBalanceAndPurchasingPower();

            // Copied to a local so that the null check and the call see the same delegate.
            Action changed = _changed;
            if (changed != null)
            {
                changed();
            }
		}

		private void processNetValueAndOrderCollectionChanged(object args)
		{
			_marginInfoQueue.StartDataUpdate(_account.AccountId);
		}

		private void processAccountSummaryCollectionChanged(CollectionChangedEventArgs<IAccountSummary> collectionChangedEventArgs)
		{
			// Changed is raised only when purchasing power actually differs, and two nulls count
			// as equal.
			decimal? prevPurchasingPower = PurchasingPower;
			recalculateCollateralBalanceAndPurchasingPower();
			if (!Equals(prevPurchasingPower, PurchasingPower))
			{
				Action changed = _changed;
				if (changed != null)
				{
					changed();
				}
			}
		}

        private void processBaseCurrencySymbolChanged()
        {
            // Ordinal comparison, so a symbol that differs only in letter case still triggers a
            // recalculation.
            if (!String.Equals(_orderRoutingSettings.BaseCurrencySymbol, _baseCurrencySymbol, StringComparison.Ordinal))
            {
                // Stored amounts are reconverted with the previous symbol as their source
                // currency, and the symbol is updated only afterwards.
                recalculateValues(TotalMarginValue, _gatewayBasedCollateralBalance, _profitLossOffset, _baseCurrencySymbol);
                _baseCurrencySymbol = _orderRoutingSettings.BaseCurrencySymbol;
            }
        }

		/// <summary>
		/// Example: a balance of 1000, an offset of 50, a summary profit/loss of 80, NrlegAll for
		/// OTE and OTE of -200 give 1000 - 50 + 80 = 1030 collateral and 830 purchasing power. An
		/// MVO of 40 under NrlegGains then adds Math.Min(0, 40) = 0.
		/// </summary>
		private void recalculateCollateralBalanceAndPurchasingPower()
		{
			CollateralBalance = _gatewayBasedCollateralBalance;
			PurchasingPower = null;
			// Without a gateway balance both results stay null, and the summary totals are not
			// refreshed.
			if (!_gatewayBasedCollateralBalance.HasValue)
			{
				return;
			}

		    _summaryTotalData = _accountSummaryCollection.GetTotals();

		    if (_profitLossOffset.HasValue && canWeUndoOffsetPL(_orderRoutingSettings))
			{
				CollateralBalance -= _profitLossOffset.Value;
				// A missing summary profit/loss counts as zero.
				CollateralBalance += _summaryTotalData.GatewayBasedProfitLoss ?? 0m;
			}

			PurchasingPower = CollateralBalance;

			if (_summaryTotalData.GatewayBasedOTE != null)
			{
				PurchasingPower += getValueFromOteMvo(_orderRoutingSettings.OteInPurchasingPower, _summaryTotalData.GatewayBasedOTE.Value);
			}

			if (_summaryTotalData.GatewayBasedMVO != null)
			{
				PurchasingPower += getValueFromOteMvo(_orderRoutingSettings.MvoInPurchasingPower, _summaryTotalData.GatewayBasedMVO.Value);
			}
	    }

        private bool canWeUndoOffsetPL(IOrderRoutingSettings setings)
	    {
	        return setings.OteInPurchasingPower == PurchasingPowerCalculationMode.NrlegAll;
	    }

        private decimal? convertValueToSummaryCurrency(decimal? value, string currency)
        {
            if (value == null || string.IsNullOrEmpty(currency))
            {
                return null;
            }

            // Multiplies by the rate from the given currency to the account's base currency for
            // the account's FCM.
            return value * _currencyRates.GetCurrencyRate(_account.FcmId, currency, _account.BaseCurrencySymbol);
        }

        /// <summary>
        /// NrlegGains keeps only a non-positive amount (-30 stays -30, 30 becomes 0). NrlegNone
        /// adds nothing and NrlegAll adds the full amount. An unknown mode fails the Verify check
        /// and contributes 0.
        /// </summary>
        private static decimal getValueFromOteMvo(PurchasingPowerCalculationMode includingType, decimal value)
		{
			switch (includingType)
			{
				case PurchasingPowerCalculationMode.NrlegGains:
					return Math.Min(0, value);

				case PurchasingPowerCalculationMode.NrlegNone:
					return 0;

				case PurchasingPowerCalculationMode.NrlegAll:
					return value;

				default:
					QUAREVIAUtils.Verify(false, "Unexpected PurchasingPowerCalculationMode:" + includingType);
					return 0;
			}
		}
	    private bool isStateFlagSet(State flag)
	    {
	        // True only when every bit of the given flag is set.
	        return ((byte)_state & (byte) flag) == (byte)flag;
	    }

	    private void setStateFlag(State flag)
	    {
	        _state = (State) ((byte) _state | (byte) flag);
	    }

        private void clearStateFlag(State flag)
        {
            // The complement is cast to byte so that only the given bits are cleared.
            _state = (State)((byte)_state & (byte)~flag);
        }
    }
}
