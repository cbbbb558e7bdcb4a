/*
 * Checks the index sequence of the two failover strategies over three addresses. Login moves from
 * index 0 to the last one and stays there, turning reconnection off. Relogin, built with true,
 * wraps from 2 back to 0 and keeps both reconnection and configuration on.
 */
using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;
using Xunit;

namespace QUAREVIA.Tests.DataAccess
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, which keeps the shared
    /// DataAccessComponents registrations from being changed mid-test.
    /// </summary>
    [Collection(DataAccessComponents.Collection)]
    public class FailoverChoiceTests
    {
        [Fact]
        public void LoginWalksTheListOnceAndReloginWrapsAround()
        {
            DataAccessComponents.RegisterLogger();
            // Three addresses, a target name and an error callback that does nothing.
            using (var login = new LoginFailoverStrategyFactory().CreateFailoverStrategy(3, "Gateway", e => { }))
            {
                Assert.True(login.AllowReconnection);
                Assert.Equal(1, login.GetNextAddressIndex());
                Assert.Equal(2, login.GetNextAddressIndex());
                // Past the last address the choice stays there and reconnection stops.
                Assert.Equal(2, login.GetNextAddressIndex());
                Assert.False(login.AllowReconnection);
                Assert.False(login.RequiresConfiguration);
            }

            using (var relogin = new ReloginFailoverStrategyFactory(true).CreateFailoverStrategy(3, "Gateway", e => { }))
            {
                Assert.Equal(1, relogin.GetNextAddressIndex());
                Assert.Equal(2, relogin.GetNextAddressIndex());
                // Past the last index, relogin wraps to 0 rather than stopping.
                Assert.Equal(0, relogin.GetNextAddressIndex());
                Assert.Equal(1, relogin.GetNextAddressIndex());
                Assert.True(relogin.AllowReconnection);
                Assert.True(relogin.RequiresConfiguration);
            }
        }
    }
}
