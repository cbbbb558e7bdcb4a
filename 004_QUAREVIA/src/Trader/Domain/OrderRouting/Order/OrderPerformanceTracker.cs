using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Performance;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	/// <summary>
	/// Sets the order performance counters from order updates: the time from placing an order
	/// until the gateway reports it in the book, and until a market order is filled. Each order
	/// is measured once per counter.
	/// </summary>
	internal static class OrderPerformanceTracker
	{
		private static readonly HashSet<Guid> _inBookMeasured = new HashSet<Guid>();
		private static readonly HashSet<Guid> _fillMeasured = new HashSet<Guid>();

		public static void TrackOrder(IOrder order)
		{
			if (order.State == OrderState.InOrderBook && _inBookMeasured.Add(order.GuidFromClient))
			{
				Counters.MillisecondsFromPlaceToInOrderBook.Get().RawValue = millisecondsSincePlaced(order);
			}
			else if (order.State == OrderState.Filled && order.Type == OrderType.Market && _fillMeasured.Add(order.GuidFromClient))
			{
				Counters.MillisecondsFromPlaceToFillForMarket.Get().RawValue = millisecondsSincePlaced(order);
				_inBookMeasured.Remove(order.GuidFromClient);
			}
		}

		private static long millisecondsSincePlaced(IOrder order)
		{
			return (long) (DateTime.UtcNow - order.PlacedOrderTimeFromClient).TotalMilliseconds;
		}
	}
}
