/*
 * Logs the session on through a one-gateway rig and off again, checking the trader id, the
 * gateway's connection count and the authorized accounts. It also checks that a password mismatch
 * fails the logon. Logoff is asynchronous: its callback sets an event the test waits on, and the
 * session state and connection count are then polled.
 */
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Gateway
{
    /// <summary>Gateway logon and logoff through the configured SessionManager and GatewaySession.</summary>
    [Collection("ComponentManager")]
    public class GatewayLogonTests
    {
        [Fact]
        public void LogonConnectsTheGatewaySessionWithTheTradersAccountsAndLogoffClosesIt()
        {
            using (var rig = new GatewayRig(1, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101", Balance = 50000m }))
            {
                rig.LogOn();
                Assert.Equal(7, rig.Session.TraderId);
                Assert.Equal(1, rig.Gateway.ConnectionCount);
                var accountManager = ComponentHome<IAccountManager>.GetComponent();
                Assert.Equal(new[] { 101 }, GatewayRig.OnContext(() => accountManager.GetAuthorizedAccounts().ToArray()));

                using (var done = new ManualResetEvent(false))
                {
                    // OnContext takes a function, so the action returns 0; the callback only
                    // signals that logoff was answered.
                    GatewayRig.OnContext(() => { rig.SessionManager.Logoff((sender, args) => done.Set()); return 0; });
                    Assert.True(done.WaitOne(30000), "logoff answered");
                    // The logoff answer can come before the session state changes, so the test
                    // polls for Closed.
                    Assert.True(GatewayRig.WaitFor(() => rig.Session.State == LogicalSessionStates.Closed));
                }
                // The gateway's count drops to zero only after the connection closes, so this is
                // polled as well.
                Assert.True(GatewayRig.WaitFor(() => rig.Gateway.ConnectionCount == 0));
            }
        }

        [Fact]
        public void AGatewayRefusingThePasswordFailsTheLogon()
        {
            using (var rig = new GatewayRig(1, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101" }))
            {
                // Gives the gateway a password for the trader that differs from the one the rig's
                // logon sends.
                rig.Gateway.AddTrader("trader", "changed", 7);
                // LogOnAnswer returns the response instead of requiring success, so the error can
                // be inspected.
                SessionManagerResponseArgs answer = rig.LogOnAnswer();
                Assert.IsType<GatewayLogonAckException>(answer.Error);
                Assert.NotEqual(LogicalSessionStates.Connected, rig.Session.State);
                // A refused logon leaves no connection open on the gateway.
                Assert.Equal(0, rig.Gateway.ConnectionCount);
            }
        }
    }
}
