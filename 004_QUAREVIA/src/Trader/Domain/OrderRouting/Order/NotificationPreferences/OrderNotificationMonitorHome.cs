/*
 * Typed home for the IOrderNotificationMonitor component; its private constructor prevents any
 * instance.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences
{
	public sealed class OrderNotificationMonitorHome : ComponentHome<IOrderNotificationMonitor>
	{
		private OrderNotificationMonitorHome() { }
	}
}
