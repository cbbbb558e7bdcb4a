/*
 * Stores one filter value and defines when two filters are equal: they must be exactly the same
 * runtime class and their values must compare equal.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    public abstract class TransactionFilterBase<TFilter> : FilterBase<ITransaction>
    {
        private readonly TFilter _filterValue;

        protected TransactionFilterBase(TFilter filterValue)
        {
            _filterValue = filterValue;
        }

        public override bool Equals(object obj)
        {
            // Comparing runtime types keeps, for example, a FromTimeTransactionFilter and a
            // CreationTimeTransactionFilter with the same DateTime from counting as equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            TransactionFilterBase<TFilter> other = obj as TransactionFilterBase<TFilter>;

            // EqualityComparer<TFilter>.Default also handles null values of reference-type
            // filters.
            return other != null && EqualityComparer<TFilter>.Default.Equals(other.FilterValue, FilterValue);
        }

        protected TFilter FilterValue
        {
            get { return _filterValue; }
        }
    }
}
