/*
 * Singleton comparer that orders realtime instrument positions by full symbol in ascending order.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
    public sealed class InstrumentPositionByFullSymbolSort : SortBase<IRealtimeInstrumentPosition>
    {
        /// <summary>
        /// The constructor is private so that the shared Instance is the only one, and it is always
        /// created ascending.
        /// </summary>
        private InstrumentPositionByFullSymbolSort()
            : base(true)
        {
        }

        private static readonly ISort<IRealtimeInstrumentPosition> _instance = new InstrumentPositionByFullSymbolSort();
        public static ISort<IRealtimeInstrumentPosition> Instance { get { return _instance; } }

        public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
        {
            // Ordinal comparison uses character codes and is case-sensitive. For example, "ZN"
            // sorts before "es" because 'Z' (90) is less than 'e' (101), and a null symbol sorts
            // before any non-null one.
            return ApplyOrdering(string.CompareOrdinal(lhs.Position.FullSymbol, rhs.Position.FullSymbol));
        }
    }
}
