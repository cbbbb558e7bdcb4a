/*
 * Gives the position manager its own ComponentHome type; the private constructor prevents
 * instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position.Interfaces
{
    public sealed class PositionManagerHome : ComponentHome<IPositionManager>
    {
        private PositionManagerHome()
        {
        }
    }
}
