using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
    /// <summary>
    /// Instrument position filter by all trades.
    /// </summary>
    public sealed class InstrumentPositionByHasAnyTradesFilter : FilterBase< IRealtimeInstrumentPosition > {

        /// <summary>
        /// Restrict public instantiation of the class.
        /// </summary>
        private InstrumentPositionByHasAnyTradesFilter() {
        }

        #region Instance
        /// <summary>
        /// Single instance of the trade instrument position category filter.
        /// </summary>
        /// <value>singleton instance</value>
        public static FilterBase< IRealtimeInstrumentPosition > Instance { [DebuggerStepThrough] get { return _instance; } }
        /// <summary>
        /// Stateless, so a single shared instance serves every caller.
        /// </summary>
        static readonly FilterBase< IRealtimeInstrumentPosition > _instance = new InstrumentPositionByHasAnyTradesFilter();
        #endregion

        #region FilterBase< IRealtimeInstrumentPosition > Members

        public override Boolean Matches( IRealtimeInstrumentPosition realtimeInstrumentPosition )
        {
            // Throws if Position is null.
            return realtimeInstrumentPosition.Position.HasTrades;
        }

        #endregion
    }
}
