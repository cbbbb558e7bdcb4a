/*
 * Closes ComponentHome over ISessionManager, and the private constructor prevents creating
 * instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    public sealed class SessionManagerHome : ComponentHome<ISessionManager>
    {
        private SessionManagerHome()
        {
        }
    }
}
