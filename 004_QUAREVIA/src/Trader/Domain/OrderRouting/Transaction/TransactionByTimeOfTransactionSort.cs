/*
 * Orders transactions by TimeOfTransaction, ascending or descending, with a shared ascending
 * instance.
 */
using System;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
	/// <summary>
	/// Orders transactions by the time the trading venue reported them.
	/// </summary>
	public sealed class TransactionByTimeOfTransactionSort : SortBase<ITransaction>, ISortChangeable<ITransaction>
	{
		public static readonly TransactionByTimeOfTransactionSort Ascending = new TransactionByTimeOfTransactionSort(true);

		public TransactionByTimeOfTransactionSort(bool isAscending)
			: base(isAscending)
		{
		}

		public override int Compare(ITransaction lhs, ITransaction rhs)
		{
			// DateTime.Compare compares ticks only, so the values' Kind is not taken into account.
			return ApplyOrdering(DateTime.Compare(lhs.TimeOfTransaction, rhs.TimeOfTransaction));
		}

		public ISortChangeable<ITransaction> GetBySortOrder(bool isAscending)
		{
			// Builds a new instance on each call rather than reusing Ascending.
			return new TransactionByTimeOfTransactionSort(isAscending);
		}
	}
}
