/*
 * Runs a rig with two simulated gateways. The session logs on at the first gateway, which is then
 * disposed, and the test checks that the session reconnects at the second and that account
 * initialization still completes there. Each gateway's connection count shows where the session
 * is, and the long WaitFor timeouts leave room for the reconnect. A static testing flag holds back
 * one gateway answer to catch an account mid-initialization.
 */
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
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
                // LogOn connects only to the first gateway; the second stays idle until failover.
                Assert.Equal(1, rig.Gateways[0].ConnectionCount);
                Assert.Equal(0, rig.Gateways[1].ConnectionCount);

                rig.Gateways[0].Dispose();
                // Disposing the first gateway drops the connection, so the second gateway should
                // see exactly one connection within 90 seconds.
                Assert.True(GatewayRig.WaitFor(() => rig.Gateways[1].ConnectionCount == 1, 90000), "logged on at the second gateway");
                // Reaching the second gateway is not enough: the logical session must also return
                // to Connected.
                Assert.True(GatewayRig.WaitFor(() => rig.Session.State == LogicalSessionStates.Connected, 60000), "gateway session state " + rig.Session.State);
            }
        }

        [Fact]
        public void AnAccountStillInitializingAtTheFailoverIsInitializedAtTheNextGateway()
        {
            using (var rig = new GatewayRig(2, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101" },
                new GatewayServer.Account { Id = 102, FcmId = 6, FcmName = "Other", Name = "ACC102", Authorized = false }))
            {
                rig.LogOn();
                var accountManager = ComponentHome<IAccountManager>.GetComponent();
                // the first gateway's answer on 102's trading interfaces is left unread: 102 is still initializing when it goes down
                EnablementsRequestTestingParameters.IgnoreAdditionalInterfaceEnablements = true;
                // The flag is static, so the finally block clears it even when the wait fails.
                // This keeps it from leaking into later tests in the collection.
                try
                {
                    rig.Gateway.SetAuthorization(102, true);
                    Assert.True(GatewayRig.WaitFor(() => accountManager.GetAuthorizedAccounts().Contains(102)), "102 authorized");
                    // The pause gives the first gateway's answer time to arrive while it is still
                    // being ignored.
                    Thread.Sleep(1000);
                }
                finally
                {
                    EnablementsRequestTestingParameters.IgnoreAdditionalInterfaceEnablements = false;
                }
                // Gateway 0 goes down while 102 is authorized but not yet initialized.
                rig.Gateways[0].Dispose();
                Assert.True(GatewayRig.WaitFor(() => rig.Gateways[1].ConnectionCount == 1, 90000), "logged on at the second gateway");
                // OrderView becoming enabled for 102 shows that its initialization was redone and
                // finished at the second gateway.
                Assert.True(GatewayRig.WaitFor(() => accountManager.GetAccount(102).CheckEnabledForTradingInterface(TradingInterfaceEnablements.OrderView, true)), "102 initialized");
            }
        }
    }
}
