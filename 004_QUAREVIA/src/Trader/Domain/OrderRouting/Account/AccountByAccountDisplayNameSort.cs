/*
 * Orders accounts by display name with an ordinal comparison. GetBySortOrder hands out a new
 * instance for the requested direction and leaves this one unchanged.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    using Domain.OrderRouting.BusinessObjects;

    [Serializable]
    public sealed class AccountByAccountDisplayNameSort : SortBase<IAccount>, ISortChangeable<IAccount>
    {
        public AccountByAccountDisplayNameSort()
            : base(true)
        { }

        private AccountByAccountDisplayNameSort(bool isAscending)
            : base(isAscending)
        { }

        public override int Compare(IAccount lhs, IAccount rhs)
        {
            // CompareOrdinal compares UTF-16 code units, so it is case-sensitive and "Zeta" sorts
            // before "alpha". A null name sorts before any non-null one, and ApplyOrdering
            // receives the raw result together with the direction given at construction.
            return ApplyOrdering(string.CompareOrdinal(lhs.AccountDisplayName, rhs.AccountDisplayName));
        }

        public ISortChangeable<IAccount> GetBySortOrder(bool isAscending)
        {
            return new AccountByAccountDisplayNameSort(isAscending);
        }
    }
}
