namespace QUAREVIA.Trader.DataAccess.Gateway
{
    using QUAREVIA.Trader.Core.ComponentFramework;

    /// <summary>
    /// Provides access to IGatewaySession.
    /// </summary>
    public sealed class GatewaySessionHome : ComponentHome<IGatewaySession>
    {
        private GatewaySessionHome()
        {}
    }
}
