/*
 * Orders accounts by their internal sort balance. The default constructor sorts ascending, and
 * GetBySortOrder returns a new sorter for the other direction rather than changing this one.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// A comparing algorithm of the accounts by their balance.
    /// </summary>
    [Serializable]
    [SupportsDelayedSorting]
    public sealed class AccountByAccountBalanceSort : SortBase<IAccount>,
                                                      ISortChangeable<IAccount>
    {
        public AccountByAccountBalanceSort()
            : this(true)
        {
        }

        public AccountByAccountBalanceSort(bool isAscending)
            : base(isAscending)
        {
        }

        public override int Compare(IAccount lhs, IAccount rhs)
        {
            // Any IAccount that does not also implement IAccountInternal makes this cast throw
            // InvalidCastException.
            var internalLhs = (IAccountInternal) lhs;
            var internalRhs = (IAccountInternal) rhs;
            // The default nullable comparer ranks a null balance below every value, before the
            // result goes through ApplyOrdering.
            return ApplyOrdering(
                Comparer<decimal?>.Default.Compare(internalLhs.BalanceForSort, internalRhs.BalanceForSort));
        }

        public ISortChangeable<IAccount> GetBySortOrder(bool isAscending)
        {
            return new AccountByAccountBalanceSort(isAscending);
        }
    }
}
