/*
 * Sorts accounts by margin excess, ascending by default, and can return a new sorter for either
 * direction through GetBySortOrder.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    [SupportsDelayedSorting]
    [Serializable]
    public sealed class AccountByMarginExcessSort : SortBase<IAccount>, ISortChangeable<IAccount>
    {
        public AccountByMarginExcessSort() : base(true)
        {
        }

        AccountByMarginExcessSort(bool isAscending) : base(isAscending)
        {
        }

        public override int Compare(IAccount lhs, IAccount rhs)
        {
            // Both arguments must implement IAccountInternal; any other IAccount makes the cast
            // throw InvalidCastException.
            IAccountInternal lhsAccount = (IAccountInternal)lhs;
            IAccountInternal rhsAccount = (IAccountInternal)rhs;
            // Comparer<decimal?>.Default puts a null margin excess before any value, so accounts
            // without one come first in ascending order.
            return ApplyOrdering(Comparer<decimal?>.Default.Compare(lhsAccount.MarginExcessForSort, rhsAccount.MarginExcessForSort));
        }

        #region QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects.ISortChangeable<QUAREVIA.Trader.Domain.OrderRouting.Account.IAccount> Members

        public ISortChangeable<IAccount> GetBySortOrder(bool isAscending)
        {
            return new AccountByMarginExcessSort(isAscending);
        }

        #endregion
    }
}
