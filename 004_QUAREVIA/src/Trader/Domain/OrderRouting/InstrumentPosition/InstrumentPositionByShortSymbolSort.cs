/*
 * Orders realtime instrument positions by the short symbol of their position, ascending by
 * default. GetBySortOrder returns a fresh sort for the requested direction.
 */
using System;

using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
    [Serializable]
    public sealed class InstrumentPositionByShortSymbolSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
    {
        public InstrumentPositionByShortSymbolSort()
            : this(isAscending: true)
        {
        }

        public InstrumentPositionByShortSymbolSort(bool isAscending)
            : base(isAscending)
        { 
        }

        public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
        {
            // CompareOrdinal compares character codes regardless of culture. Upper-case symbols
            // sort before lower-case ones, so "ZB" comes before "es", and a null symbol sorts
            // before any text.
            return ApplyOrdering(string.CompareOrdinal(lhs.Position.ShortSymbol, rhs.Position.ShortSymbol));
        }

        public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
        {
            return new InstrumentPositionByShortSymbolSort(isAscending);
        }
    }
}
