/*
 * Exposes the ILocalConfigurator component through ComponentHome; the private constructor blocks
 * outside instantiation.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
    public sealed class LocalConfiguratorHome : ComponentHome<ILocalConfigurator>
    {
        private LocalConfiguratorHome() { }
    }
}
