/*
 * Orders realtime instrument positions by their nullable UplForSort value, passed through
 * SortBase's ApplyOrdering with the direction given to the constructor. The default constructor
 * sorts ascending.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
    [Serializable]
    [SupportsDelayedSortingAttribute]
    public sealed class InstrumentPositionByUplSort
        :  SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
    {
        public InstrumentPositionByUplSort() : this(true)
        {
        }

        public InstrumentPositionByUplSort(bool isAscending)
            : base(isAscending)
        {
        }

        public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
        {
            // The default nullable comparer places a null UPL before any value. For example, null,
            // -5 and 3 are ordered null, -5, 3 before the direction is applied.
            return ApplyOrdering(Comparer<decimal?>.Default.Compare(lhs.UplForSort, rhs.UplForSort));
        }

        public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
        {
            // A new instance is returned for the requested direction.
            return new InstrumentPositionByUplSort(isAscending);
        }
    }
}
