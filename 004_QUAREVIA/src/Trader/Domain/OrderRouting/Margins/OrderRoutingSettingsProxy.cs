/*
 * Keeps a local copy of order routing settings that Apply refreshes from another settings object.
 * It raises change events for the base currency and the calculation types, but only when they
 * actually change. Some values are fixed regardless of input: yesterday's settlement price is
 * never used and trade matching is always FIFO, so their events accept subscribers but never fire.
 * Until Apply runs, calculations use the last trade, both purchasing power modes are disabled,
 * margin is off and the currency is USD.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal sealed class OrderRoutingSettingsProxy : IOrderRoutingSettings
    {
        private const string DEFAULT_CURRENCY = "USD";

        private bool _allowRealtimeDataEventsForAccount;

        private CalculationType _oteCalculationType = CalculationType.LastTrade;
        private PurchasingPowerCalculationMode _oteInPurchasingPower = PurchasingPowerCalculationMode.Disabled;
        private PurchasingPowerCalculationMode _mvoInPurchasingPower = PurchasingPowerCalculationMode.Disabled;
        private CalculationType _mvoCalculationType = CalculationType.LastTrade;

        private bool _marginEnabled;
        private string _baseCurrencySymbol = DEFAULT_CURRENCY;

        #region IOrderRoutingSettings Members

        public event Action OteCalculationTypeChanged;

        /// <summary>
        /// The empty accessors discard handlers, since the value behind this event never changes.
        /// </summary>
        public event Action UseYesterdaySettlementPriceChanged { add { } remove { } }

        public event Action TradesMatchingTypeChanged { add { } remove { } }

        public event Action BaseCurrencySymbolChanged;

        public CalculationType OteCalculationType
        {
            get { return _oteCalculationType; }
        }

        public bool UseYesterdaySettlementPrice
        {
            get { return false; }
        }

        public PurchasingPowerCalculationMode OteInPurchasingPower
        {
            get { return _oteInPurchasingPower; }
        }

        public PurchasingPowerCalculationMode MvoInPurchasingPower
        {
            get { return _mvoInPurchasingPower; }
        }

        public CalculationType MvoCalculationType
        {
            get { return _mvoCalculationType; }
        }

        public bool MarginEnabled
        {
            get { return _marginEnabled; }
        }

        public TradesMatchingType TradesMatchingType
        {
            get { return TradesMatchingType.FIFO; }
        }

        public string BaseCurrencySymbol
        {
            get { return _baseCurrencySymbol; }
        }

        public bool AllowRealtimeDataEventsForAccount
        {
            get { return _allowRealtimeDataEventsForAccount; }
        }

        /// <summary>
        /// Plain values are copied without notification. The event-bearing values are applied last,
        /// and each raises its event only after its field already holds the new value, so handlers
        /// read the updated setting.
        /// </summary>
        public void Apply(IOrderRoutingSettings orderRoutingSettings)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");

            _allowRealtimeDataEventsForAccount = orderRoutingSettings.AllowRealtimeDataEventsForAccount;

            _oteInPurchasingPower = orderRoutingSettings.OteInPurchasingPower;
            _mvoInPurchasingPower = orderRoutingSettings.MvoInPurchasingPower;

            _marginEnabled = orderRoutingSettings.MarginEnabled;

            applyChangeAndNotify(orderRoutingSettings.BaseCurrencySymbol, ref _baseCurrencySymbol, BaseCurrencySymbolChanged);
            applyChangeAndNotify(orderRoutingSettings.OteCalculationType, ref _oteCalculationType, OteCalculationTypeChanged);
            applyChangeAndNotify(orderRoutingSettings.MvoCalculationType, ref _mvoCalculationType, OteCalculationTypeChanged);
        }


        /// <summary>
        /// Compares before assigning so that an equal value raises nothing. For example, changing
        /// the currency from "USD" to "EUR" fires once, and a second "EUR" does not. The current
        /// field must be non-null, because Equals is called on it.
        /// </summary>
        private static void applyChangeAndNotify<TFiled>(TFiled newValue, ref TFiled field, Action handler)
        {
            var unchanged = field.Equals(newValue);
            field = newValue;
            if (handler != null && !unchanged)
                handler();
        }
        #endregion
    }
}
