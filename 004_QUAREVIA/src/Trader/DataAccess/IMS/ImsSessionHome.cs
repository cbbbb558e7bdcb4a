/*
 * Exposes the IImsSession component through ComponentHome; outside instantiation is blocked.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.IMS
{
    public sealed class ImsSessionHome : ComponentHome<IImsSession>
    {
        private ImsSessionHome() { }
    }
}
