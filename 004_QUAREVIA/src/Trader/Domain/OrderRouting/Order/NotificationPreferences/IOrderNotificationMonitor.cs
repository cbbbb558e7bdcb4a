using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences
{
    /// <summary>
    /// Component that starts monitoring
    ///     whether or not confirmation message should be shown for the order action with given GUID.
    /// </summary>
    [ComponentName("OrderNotificationMonitor")]
    public interface IOrderNotificationMonitor
    {
        /// <summary>
        ///     Delays verification whether or not confirmation message should be shown for the order action.
        /// </summary>
        /// <param name="gatewayOrderActionMessage">The order action message</param>
        void StartMonitoring(GatewayOrderActionMessage gatewayOrderActionMessage);
    }
}
