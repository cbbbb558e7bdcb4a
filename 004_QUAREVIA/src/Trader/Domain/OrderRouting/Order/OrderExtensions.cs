using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using GatewayOrderState = QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	/// <summary>
	/// State questions about an order that the order manager, the bracket controller and the
	/// cancel report ask.
	/// </summary>
	public static class OrderExtensions
	{
		/// <summary>
		/// The id the gateway knows the order by now: the id of its last modification, or its
		/// original id.
		/// </summary>
		public static GatewayId GetMostRecentIdFromGateway(this IOrder order)
		{
			return order.NewIdFromGateway.IsValid ? order.NewIdFromGateway : order.OriginalIdFromGateway;
		}

		/// <summary>
		/// The order is not final: on its way, in the book, or being modified or cancelled.
		/// </summary>
		public static bool InWorkingState(this IOrder order)
		{
			return OrderStateUtilities.OrderMatchesFilter(GatewayOrderState.NotFinal, order);
		}

		/// <summary>
		/// The order can still trade: it is not final, or it is parked.
		/// </summary>
		public static bool IsWorkingOrder(this IOrder order)
		{
			return order.InWorkingState() || OrderStateUtilities.OrderMatchesFilter(GatewayOrderState.Parked, order);
		}

		/// <summary>
		/// The order can be modified and still has an unfilled quantity to resize.
		/// </summary>
		public static bool SizeCanBeModified(this IOrder order)
		{
			return order.CanBeModified && order.CurrentFillSize < order.Size;
		}

		/// <summary>
		/// Whether a group action (cancel all, activate all) with these filters, as the gateway
		/// applies them, takes this order: same account, symbol when given, side when given, and
		/// parked or working as the filter asks.
		/// </summary>
		public static bool MatchFilters(this IOrder order, IEnumerable<DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter> filters)
		{
			return filters.Any(filter =>
				filter.AccountID == order.AccountId
				&& (filter.Symbol == null || filter.Symbol == order.Symbol)
				&& (filter.Side == AllOrderFilterSide.All
					|| (filter.Side == AllOrderFilterSide.Buy) == (order.Side == OrderSide.Buy))
				&& (filter.Parked
					? OrderStateUtilities.OrderMatchesFilter(GatewayOrderState.Parked, order)
					: order.InWorkingState()));
		}
	}
}
