/*
 * Component home through which the connection status monitor component is reached; its constructor
 * is private, so no instances are created from outside.
 */
using QUAREVIA.Trader.Core.ComponentFramework;


namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
    /// <summary>
    /// Connection status monitor component.
    /// </summary>
    public sealed class ConnectionStatusMonitorHome : ComponentHome<IConnectionStatusMonitor>
    {
        #region Constructor

        ConnectionStatusMonitorHome() { }

        #endregion
    }
}
