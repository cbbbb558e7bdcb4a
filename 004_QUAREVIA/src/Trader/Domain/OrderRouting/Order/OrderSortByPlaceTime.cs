using System;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	/// <summary>
	/// Orders orders by the time the client placed them, oldest first by default.
	/// </summary>
	public sealed class OrderSortByPlaceTime : SortBase<IOrder>, ISortChangeable<IOrder>
	{
		public OrderSortByPlaceTime()
			: this(true)
		{
		}

		public OrderSortByPlaceTime(bool isAscending)
			: base(isAscending)
		{
		}

		public override int Compare(IOrder lhs, IOrder rhs)
		{
			return ApplyOrdering(DateTime.Compare(lhs.PlacedOrderTimeFromClient, rhs.PlacedOrderTimeFromClient));
		}

		public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
		{
			return new OrderSortByPlaceTime(isAscending);
		}
	}
}
