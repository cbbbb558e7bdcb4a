/*
 * Opens a market session, waits until the data server session connects, and checks that the
 * TimeManager's UTC clock then lies between two minutes behind the machine clock and the machine
 * clock itself.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using Xunit;

namespace QUAREVIA.Tests.Market
{
    /// <summary>Time sync: the data server logon's line time sets the TimeManager's clock.</summary>
    [Collection("ComponentManager")]
    public class TimeSyncTests
    {
        [Fact]
        public void TheDataServerLogonSetsTheTimeManagerToTheLineTime()
        {
            using (new MarketSession())
            {
                ITimeManager time = ComponentHome<ITimeManager>.GetComponent();
                // The clock is read only after the session reports connected, because the logon is
                // what sets it.
                MarketSession.WaitFor(() => ComponentHome<IDataServerSession>.GetComponent().IsConnected, "the data server session connects");
                // The line time counts whole minutes.
                Assert.InRange(DateTime.UtcNow - time.GetUtcTime(), TimeSpan.Zero, TimeSpan.FromMinutes(2));
                // The returned time must be marked Utc, not Local or Unspecified.
                Assert.Equal(DateTimeKind.Utc, time.GetUtcTime().Kind);
            }
        }
    }
}
