/*
 * Orders accounts by their UplForSort value, ascending by default, and returns a new instance when
 * the other direction is requested.
 */
using System;
using System.Collections.Generic;

using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    [Serializable]
    [SupportsDelayedSorting]
    public sealed class AccountByUplSort : SortBase<IAccount>, ISortChangeable<IAccount>
    {
        public AccountByUplSort() : this(isAscending: true)
        {
        }

        private AccountByUplSort(bool isAscending)
            : base(isAscending)
        {
        }

        public override int Compare(IAccount lhs, IAccount rhs)
        {
            // The casts require every compared account to also implement IAccountInternal; any
            // other IAccount type throws InvalidCastException.
            var leftAccount = (IAccountInternal)lhs;
            var rightAccount = (IAccountInternal)rhs;

            // Comparer<decimal?>.Default ranks a null value below any number, so accounts without
            // a value come first before ApplyOrdering adjusts the result for direction.
            return ApplyOrdering(Comparer<decimal?>.Default.Compare(leftAccount.UplForSort, rightAccount.UplForSort));
        }

        public ISortChangeable<IAccount> GetBySortOrder(bool isAscending)
        {
            return new AccountByUplSort(isAscending);
        }
    }
}
