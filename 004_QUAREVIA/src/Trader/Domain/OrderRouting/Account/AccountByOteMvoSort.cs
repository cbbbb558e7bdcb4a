/*
 * Orders accounts by their OTE/MVO sort value, read through the internal account interface, and
 * gives out a new instance for the other direction instead of changing an existing one.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// A sort class that sorts accounts by their OTE/MVO.
	/// </summary>
	[System.Serializable]
	[SupportsDelayedSorting]
	sealed public class AccountByOteMvoSort : SortBase<IAccount>, ISortChangeable<IAccount>
	{
		public AccountByOteMvoSort() : this(true) { }

		private AccountByOteMvoSort(bool isAscending) : base(isAscending) { }

		public override int Compare(IAccount lhs, IAccount rhs)
		{
			var lhsAccountInternal = (IAccountInternal)lhs;
			var rhsAccountInternal = (IAccountInternal)rhs;

			// Comparer<decimal?>.Default puts a null value before any number; the raw result then
			// goes through the base ApplyOrdering with the direction fixed at construction.
			return ApplyOrdering(Comparer<decimal?>.Default.Compare(lhsAccountInternal.OteMvoForSort, rhsAccountInternal.OteMvoForSort));
		}


		public ISortChangeable<IAccount> GetBySortOrder(bool isAscending)
		{
			return new AccountByOteMvoSort(isAscending);
		}
	}
}
