/*
 * Collects the gateway, IMS and data-server sessions into a new list on every call, each only when
 * its component is configured. Components that are not configured are left out without error, so
 * the list can be empty. The order of the checks fixes the order of the result.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.IMS;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>The logical sessions of the configured components, in the order they are logged on.</summary>
    internal static class SessionFactory
    {
        public static IEnumerable<ILogicalSession> GetSessionsList()
        {
            var sessions = new List<ILogicalSession>();
            if (ComponentHome<IGatewaySession>.IsComponentConfigured())
                sessions.Add(ComponentHome<IGatewaySession>.GetComponent());
            if (ComponentHome<IImsSession>.IsComponentConfigured())
                sessions.Add(ComponentHome<IImsSession>.GetComponent());
            if (ComponentHome<IDataServerSession>.IsComponentConfigured())
                sessions.Add(ComponentHome<IDataServerSession>.GetComponent());
            return sessions;
        }
    }
}
