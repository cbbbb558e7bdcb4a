/*
 * Supplies fixed order-routing settings. OTE and MVO use last-trade calculation, purchasing power
 * uses trading-system modes, and trades match FIFO against USD as the base currency. Margin,
 * realtime account events and yesterday's settlement price are all off.
 */
using System;

using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    internal sealed class OrderRoutingSettingsStub : IOrderRoutingSettings
    {
        /// <summary>
        /// These change events exist for the interface, but nothing here raises them, since none of
        /// the values can change; subscribed handlers are never called.
        /// </summary>
        public event Action BaseCurrencySymbolChanged;
        public event Action OteCalculationTypeChanged;
        public event Action TradesMatchingTypeChanged;
        public event Action UseYesterdaySettlementPriceChanged;

        public CalculationType OteCalculationType
        {
            get { return CalculationType.LastTrade; }
        }

        public PurchasingPowerCalculationMode OteInPurchasingPower
        {
            get { return PurchasingPowerCalculationMode.TradingSystem; }
        }

        public PurchasingPowerCalculationMode MvoInPurchasingPower
        {
            get { return PurchasingPowerCalculationMode.TradingSystem; }
        }

        public CalculationType MvoCalculationType
        {
            get { return CalculationType.LastTrade; }
        }

        public bool MarginEnabled
        {
            get { return false; }
        }

        public TradesMatchingType TradesMatchingType
        {
            get { return TradesMatchingType.FIFO; }
        }

        public string BaseCurrencySymbol
        {
            // A constant string, so every caller sees the same base currency.
            get { return "USD"; }
        }

        public bool AllowRealtimeDataEventsForAccount
        {
            get { return false; }
        }

        public bool UseYesterdaySettlementPrice
        {
            get { return false; }
        }
    }
}
