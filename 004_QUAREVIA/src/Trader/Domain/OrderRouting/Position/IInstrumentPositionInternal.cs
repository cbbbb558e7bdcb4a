using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// Internal view of a position. It exposes trade processing, manual-fill cleanup and matcher
    /// switching inside this assembly only, while IInstrumentPosition stays read-only for callers
    /// outside it.
    /// </summary>
    internal interface IInstrumentPositionInternal : IInstrumentPosition
    {
        #region Public events

        /// <summary>
        /// Raised when instrument metadata changed.
        /// </summary>
        event Action<IInstrument> InstrumentMetadataChanged;

        #endregion
        /// <summary>
        /// Removes manual fills that are outdated. Manual fills are local trades, handled apart
        /// from the gateway trades that DeleteTrade removes by GatewayId.
        /// </summary>
        void ClearOutdatedManualFills();
        /// <summary>
        /// Adds a single trade to the list of trades contained within this position object.
        /// </summary>
        /// <param name="trade">Trade to be added</param>
        /// <exception cref="ArgumentNullException">thrown if trade is null</exception>
        /// <exception cref="ArgumentNullException">thrown if symbol or account id of middleware object don't match</exception>
        void ProcessTrade(ITrade trade);

        /// <summary>
        /// Assigns each trade to one of the lists (matched or unmatched) according to the current matching algorithm.
        /// </summary>
        /// <param name="trades">trades collection</param>
        void ProcessTrades(IEnumerable<ITrade> trades);

        /// <summary>
        ///     Removes all trades that are identified by GatewayId.
        /// </summary>
        /// <param name="gatewayId">Gateway id of the trades.</param>
        void DeleteTrade(GatewayId gatewayId);

        /// <summary>
        ///     Removes manual fill with specified trade Id.
        /// </summary>
        /// <param name="localTradeId">Trade Id.</param>
        void DeleteManualFill(int localTradeId);

        /// <summary>
        /// Replaces the matcher that ProcessTrades uses to split trades into matched and unmatched
        /// lists. After a switch, those lists and the profit-and-loss values built on them can
        /// change.
        /// </summary>
        void ChangeTradeMatcher(TradeMatcherBase tradeMatcher);

        /// <summary>
        /// Calculates the option premium minus profit loss.
        /// </summary>
        /// <returns>Option premium minus profit loss.</returns>
        decimal? CalculateOptionPremiumMinusProfitLoss();

        /// <summary>
        /// Gets the amount of money spend on unmatched trades.
        /// </summary>
        /// <value>
        /// The amount of money spend on unmatched trades.
        /// </value>
        decimal? AmountOfMoneyOnUnmatchedTrades { get; }

        /// <summary>
        /// Gets the amount of money spend on unmatched trades with true contract value.
        /// </summary>
        /// <value>
        /// The amount of money spend on unmatched trades with true contract value.
        /// </value>
        decimal? TrueAmountOfMoneyOnUnmatchedTrades { get; }

        /// <summary>
        /// Gets the yesterday settlement OTE.
        /// </summary>
        decimal? YesterdayOTE { get; }
    }
}
