/*
 * Implements the order notification monitor contract with a StartMonitoring that ignores the
 * gateway order action message it is given.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;
using System.Diagnostics;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences
{
    /// <summary>
    /// Dummy order notification monitor
    /// </summary>
    [DebuggerStepThrough]
    sealed class OrderNotificationMonitorStub : IOrderNotificationMonitor
    {

        /// <summary>
        /// The body is empty, so calls return at once and keep no reference to the message.
        /// </summary>
        public void StartMonitoring(GatewayOrderActionMessage gatewayOrderActionMessage)
        {
        }
    }
}
