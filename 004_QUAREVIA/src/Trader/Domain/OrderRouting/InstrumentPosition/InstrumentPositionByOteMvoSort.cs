/*
 * Orders real-time instrument positions by OteOrMvoForSort, a nullable decimal, with ascending as
 * the default. GetBySortOrder returns a new sorter with the requested direction.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
    [Serializable]
    [SupportsDelayedSorting]
    public sealed class InstrumentPositionByOteMvoSort : SortBase<IRealtimeInstrumentPosition>,
                                                         ISortChangeable<IRealtimeInstrumentPosition>
    {
        public InstrumentPositionByOteMvoSort()
            : this(true)
        {
        }

        public InstrumentPositionByOteMvoSort(bool isAscending)
            : base(isAscending)
        {
        }

        public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
        {
            // Comparer<decimal?>.Default treats null as smaller than any value, so null against -5
            // gives a negative result, which ApplyOrdering then adjusts for direction.
            return ApplyOrdering(Comparer<decimal?>.Default.Compare(lhs.OteOrMvoForSort, rhs.OteOrMvoForSort));
        }

        public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
        {
            return new InstrumentPositionByOteMvoSort(isAscending);
        }
    }
}
