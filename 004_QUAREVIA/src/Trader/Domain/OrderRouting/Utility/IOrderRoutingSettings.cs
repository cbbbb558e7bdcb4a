using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    /// <summary>
    /// Order routing settings
    /// </summary>
    [ComponentName("OrderRoutingSettings")]
    public interface IOrderRoutingSettings
    {
        /// <summary>
        /// Occurs when ote calculation type changed
        /// </summary>
        event System.Action OteCalculationTypeChanged;

        /// <summary>
        /// Occurs when use yesterday settlement price changed
        /// </summary>
        event System.Action UseYesterdaySettlementPriceChanged;

        /// <summary>
        /// Occurs when trades matching type changed
        /// </summary>
        event System.Action TradesMatchingTypeChanged;

        /// <summary>
        /// Occurs when base currency symbol changed
        /// </summary>
        event System.Action BaseCurrencySymbolChanged;

        /// <summary>
        /// Gets the calculation type of OTE.
        /// </summary>
        CalculationType OteCalculationType { get; }

        /// <summary>
        /// Gets whether to use yesterday settlement price.
        /// </summary>
        bool UseYesterdaySettlementPrice { get; }

        /// <summary>
        /// Gets the calculation type of OTE in purchasing power.
        /// </summary>
        PurchasingPowerCalculationMode OteInPurchasingPower{ get; }

        /// <summary>
        /// Gets the calculation type of MVO in purchasing power.
        /// </summary>
        PurchasingPowerCalculationMode MvoInPurchasingPower { get; }
        
        /// <summary>
        /// Gets the calculation type of MVO.
        /// </summary>
        CalculationType MvoCalculationType { get; }

        /// <summary>
        /// Gets the solution preferences MarginEnabled
        /// </summary>
        bool MarginEnabled { get; }

        /// <summary>
        /// Gets the type of the trades matching.
        /// </summary>
        TradesMatchingType TradesMatchingType { get; }

        /// <summary>
        /// Gets the base currency symbol.
        /// </summary>
        /// <value>
        /// The base currency symbol.
        /// </value>
        string BaseCurrencySymbol { get; }

        /// <summary>
        /// Gets a value indicating whether [allow realtime data events for account].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow realtime data events for account]; otherwise, <c>false</c>.
        /// </value>
        bool AllowRealtimeDataEventsForAccount { get; }
    }
}
