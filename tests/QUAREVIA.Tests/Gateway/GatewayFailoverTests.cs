using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Gateway
{
    /// <summary>The gateway channel's failover along the gateway addresses the SmartClient service gives.</summary>
    [Collection("ComponentManager")]
    public class GatewayFailoverTests
    {
        [Fact]
        public void WhenTheGatewayGoesDownTheSessionLogsOnAgainAtTheNextOne()
        {
            using (var rig = new GatewayRig(2, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101" }))
            {
                rig.LogOn();
                Assert.Equal(1, rig.Gateways[0].ConnectionCount);
                Assert.Equal(0, rig.Gateways[1].ConnectionCount);

                rig.Gateways[0].Dispose();
                Assert.True(GatewayRig.WaitFor(() => rig.Gateways[1].ConnectionCount == 1, 90000), "logged on at the second gateway");
                Assert.True(GatewayRig.WaitFor(() => rig.Session.State == LogicalSessionStates.Connected, 60000), "gateway session state " + rig.Session.State);
            }
        }
    }
}
