using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// InstrumentPosition business object contains user's position/trades data for a specific account and symbol
    /// </summary>
    public interface IInstrumentPosition : IIdentityProvider<string>
    {
        /// <summary>
        /// Raised when Net position changed
        /// </summary>
        event Action<IInstrumentPosition> NetPositionChanged;

        /// <summary>
        /// Returns IAccount owning this position
        /// </summary>
        IAccount Account { get; }
        
        /// <summary>
        /// Gets the instrument.
        /// </summary>
        /// <value>
        /// The instrument.
        /// </value>
        IInstrument Instrument { get; }

        /// <summary>
        /// Returns whether resolution of this instrument position instance complete.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// Position cannot be resolved if there's no data about corresponding contract.
        /// Resolution might be incomplete for some time.
        /// </remarks>
        bool ResolutionComplete { get; }

        /// <summary>
        /// Gateway smbol (fullsymbol). 
        /// </summary>
        /// <value>The full symbol.</value>
        string FullSymbol { get; }

        /// <summary>
        /// very same value as ContractFromGateway acriptName
        /// </summary>
        /// <value>The short symbol.</value>
        string ShortSymbol { get; }

        
        /// <summary>
        /// Returns a currency for the given trades.
        /// </summary>
        /// <value>Currency in alphabetic code format.</value>
        /// <remarks>
        /// It may be more generic to pass currency object in constructor.
        /// </remarks>
        /// <exception cref="ArgumentNullException">in case of ContractData==null, for example</exception>
        string Currency { get; }

        /// <summary>
        /// Net Position 
        /// </summary>
        /// <value>Net position value</value>
        /// <remarks>Some cases might lead to long overflow, it's not validated</remarks>
        long NetPosition { get; }

        /// <summary>
        /// Total long value of FuturesPosition or OptionPosition
        /// </summary>
        /// <value>total long</value>
        long TotalLongValue { get; }

        /// <summary>
        /// Total short value of FuturesPosition or OptionPosition
        /// </summary>
        /// <value>total short</value>
        long TotalShortValue { get; }

        /// <summary>
        /// Returns whether this position is open
        /// </summary>
        /// <remarks>Position is called open if there are matched and unmatched trades for this contract</remarks>
        bool PositionOpen { get; }

        /// <summary>
        /// Gets the profit loss.
        /// </summary>
        /// <value>The profit loss.</value>
        decimal? ProfitLoss { get; }

        /// <summary>
        /// Gets the true PL.
        /// </summary>
        /// <value>
        /// PL without premium.
        /// </value>
        decimal? TrueProfitLoss { get; }

        /// <summary>
        /// Gets the average price.
        /// </summary>
        /// <value>The average price.</value>
        decimal? AveragePrice { get; }

        /// <summary>
        /// Gets value indicating whether position has any manual fill.
        /// </summary>
        bool HasManualFills { get; }

        /// <summary>
        /// Gets value indicating whether position has any trade.
        /// </summary>
        bool HasTrades { get; }

        /// <summary>
        /// Gets the matched trades.
        /// </summary>
        IEnumerable<ITrade> GetMatchedTrades();

        /// <summary>
        /// Gets the unmatched trades.
        /// </summary>
        IEnumerable<ITrade> GetUnmatchedTrades();
    }
}
