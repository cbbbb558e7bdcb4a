using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Component home for <see cref="IGatewayTransformer"/> It doesn't declare methods or properties,
    /// because its interface has pure client role
    /// </summary>
    public sealed class GatewayTransformerHome : ComponentHome<IGatewayTransformer>
    {
        /// <summary>
        /// Constructs an instance of a <see cref="GatewayTransformerHome"/>
        /// </summary>
        private GatewayTransformerHome()
        {
        }
    }
}
