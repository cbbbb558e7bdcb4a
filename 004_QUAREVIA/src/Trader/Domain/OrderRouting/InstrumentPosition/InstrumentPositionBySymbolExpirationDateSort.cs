/*
 * Orders realtime instrument positions by a text sort key, compared ordinally. The result is
 * passed through SortBase's ApplyOrdering together with the direction given to the constructor.
 * The default constructor sorts ascending.
 */
using System;

using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
    [Serializable]
    public sealed class InstrumentPositionBySymbolExpirationDateSort 
        :  SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
    {
        public InstrumentPositionBySymbolExpirationDateSort() : this(true)
        {
        }

        public InstrumentPositionBySymbolExpirationDateSort(bool isAscending)
            : base(isAscending)
        {
        }

        public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
        {
            // Ordinal comparison is case-sensitive and culture-independent. A null key sorts
            // before any non-null key.
            return ApplyOrdering(string.CompareOrdinal(getSymbol(lhs), getSymbol(rhs)));
        }

        public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
        {
            // A new instance is returned for the other direction rather than changing this one.
            return new InstrumentPositionBySymbolExpirationDateSort(isAscending);
        }
        
        // Sorts position list based on Symbol + Expiration.
        // If symbolName has null or empty values, it will be sorted on ShortSymbol.
        private static string getSymbol(IRealtimeInstrumentPosition realtimeInstrumentPosition)
        {
            var position = realtimeInstrumentPosition.Position;
            // A missing instrument is handled the same way as an empty sort name.
            if (position.Instrument != null && !string.IsNullOrEmpty(position.Instrument.NameForSorting))
            {
                return position.Instrument.NameForSorting;
            }
            return position.ShortSymbol;
        }
    }
}
