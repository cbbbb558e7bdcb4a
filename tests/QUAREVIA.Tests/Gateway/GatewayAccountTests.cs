/*
 * Logs on to one simulated gateway with two accounts and checks what the account manager then
 * reports: the authorized account list, the first account's summary, and how authorization changes
 * pushed by the gateway reach that list. Calls into the components go through
 * GatewayRig.OnContext, and asynchronous results are polled with GatewayRig.WaitFor.
 */
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Gateway
{
    /// <summary>Accounts, their summary and their authorization through the configured AccountManager.</summary>
    [Collection("ComponentManager")]
    public class GatewayAccountTests
    {
        [Fact]
        public void TheAccountSummaryShowsTheBalanceAndAuthorizationChangesReachTheAccountList()
        {
            // Account 102 starts unauthorized, so after logon only 101 is listed.
            using (var rig = new GatewayRig(1,
                new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101", Balance = 50000m },
                new GatewayServer.Account { Id = 102, FcmId = 5, FcmName = "Broker", Name = "ACC102", Balance = 1000m, Authorized = false }))
            {
                rig.LogOn();
                var accountManager = ComponentHome<IAccountManager>.GetComponent();
                Assert.Equal(new[] { 101 }, GatewayRig.OnContext(() => accountManager.GetAuthorizedAccounts().ToArray()));
                IAccountSummary summary = null;
                // The assignment inside the condition keeps the last summary read. The wait also
                // requires a balance, so the assertions below never read a summary whose balance
                // is still null.
                Assert.True(GatewayRig.WaitFor(() => (summary = accountManager.GetAccount(101).GetAccountSummaryBizCollection().FirstOrDefault()) != null && summary.Data.Balance != null), "summary");
                Assert.Equal(50000m, summary.Data.Balance);
                // USD comes back even though neither account above sets a currency.
                Assert.Equal("USD", summary.CurrencySymbol);

                rig.Gateway.SetAuthorization(102, true);
                // The list is sorted before comparing, so the check does not depend on the order
                // in which accounts are returned.
                Assert.True(GatewayRig.WaitFor(() => accountManager.GetAuthorizedAccounts().OrderBy(a => a).SequenceEqual(new[] { 101, 102 })), "102 authorized");
                rig.Gateway.SetAuthorization(101, false);
                Assert.True(GatewayRig.WaitFor(() => accountManager.GetAuthorizedAccounts().SequenceEqual(new[] { 102 })), "101 revoked");
                // A revoked account can still be fetched by id; it just reports IsAuthorized as
                // false.
                Assert.False(GatewayRig.OnContext(() => accountManager.GetAccount(101).IsAuthorized));
            }
        }
    }
}
