/*
 * Keeps realtime instrument positions whose net position is nonzero, using one shared instance
 * exposed through a static property.
 */
using System.Diagnostics;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
    public sealed class InstrumentPositionByIsOpenPositionFilter : FilterBase<IRealtimeInstrumentPosition>
    {
        // Singleton
        private InstrumentPositionByIsOpenPositionFilter()
        { }

        /// <summary>
        /// Built once at type initialization; the private constructor means every caller shares
        /// this instance.
        /// </summary>
        private static readonly FilterBase<IRealtimeInstrumentPosition> _instance = new InstrumentPositionByIsOpenPositionFilter();

        public static FilterBase<IRealtimeInstrumentPosition> Instance
        {
            [DebuggerStepThrough]
            get
            {
                return _instance;
            }
        }

        public override bool Matches(IRealtimeInstrumentPosition realtimeInstrumentPosition)
        {
            // Negative values such as -3 match as well as positive ones; only exactly 0 fails.
            return (realtimeInstrumentPosition.Position.NetPosition != 0L);
        }
    }
}
