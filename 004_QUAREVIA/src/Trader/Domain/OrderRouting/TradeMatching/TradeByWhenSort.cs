using System;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
	/// <summary>
	/// Orders trades by execution time, oldest first, so FIFO matching takes the earliest fills
	/// first.
	/// </summary>
	internal sealed class TradeByWhenSort : SortBase<ITrade>
	{
		public static readonly TradeByWhenSort Instance = new TradeByWhenSort();

		private TradeByWhenSort()
			: base(true)
		{
		}

		public override int Compare(ITrade lhs, ITrade rhs)
		{
			return ApplyOrdering(DateTime.Compare(lhs.When, rhs.When));
		}
	}
}
