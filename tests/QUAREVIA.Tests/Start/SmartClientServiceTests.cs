/*
 * Checks the configured ISCWebService against a local QuareviaServers.SmartClientService. An
 * update check with the right password must return the trader, the agreement flag, and the login
 * server and gateway given to the service's constructor. It must then return the feature
 * enablements added to the service. checkForUpdate waits for the callback of CheckForUpdate and
 * hands back its result and error as one pair.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using Xunit;

namespace QUAREVIA.Tests.Start
{
    /// <summary>Web services calls: the configured SCWebService against the SmartClient stand-in.</summary>
    [Collection("ComponentManager")]
    public class SmartClientServiceTests
    {
        /// <summary>
        /// Port 0 makes the system pick a free port, and the listener is closed so the service can
        /// bind it.
        /// </summary>
        private static int freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Blocks for up to 20 seconds for the callback; on time out the assertion fails before a
        /// null pair could be returned.
        /// </summary>
        private static Tuple<CheckForUpdateResult, Exception> checkForUpdate(ISCWebService service, string password)
        {
            Tuple<CheckForUpdateResult, Exception> answer = null;
            using (var done = new ManualResetEvent(false))
            {
                service.CheckForUpdate("trader", password, "1.0", 0, false, (result, error) =>
                {
                    answer = Tuple.Create(result, error);
                    done.Set();
                });
                Assert.True(done.WaitOne(20000));
            }
            return answer;
        }

        [Fact]
        public void UpdateCheckGivesLoginServersAndGatewayAndTheEnablements()
        {
            // the library's own one-thread context, as at the program's start: the test before
            // left the thread-pool context that StopAndShutdown stops with
            Synchronizer.Context = null;
            ComponentManager.LoadDefault();
            try
            {
                using (var smartClient = new QuareviaServers.SmartClientService(freePort(), "http://127.0.0.1:1/AuthService.asmx", "127.0.0.1", 17001))
                {
                    smartClient.AddTrader("trader", "secret", 7);
                    // The pair's string becomes the Name of the one enablement that is read back
                    // below.
                    smartClient.FeatureEnablements.Add(new KeyValuePair<int, string>(3, "Algo"));
                    ISCWebService service = ComponentHome<ISCWebService>.GetComponent();
                    service.Configure(new[] { smartClient.Url }, new string[0]);

                    var accepted = checkForUpdate(service, "secret");
                    Assert.Null(accepted.Item2);
                    Assert.Equal(7, accepted.Item1.TraderID);
                    Assert.True(accepted.Item1.AgreementRequired);
                    Assert.Equal(new[] { "http://127.0.0.1:1/AuthService.asmx" }, accepted.Item1.LoginServers);
                    // The gateway port is the last constructor argument, and it is read after the
                    // update check has answered.
                    Assert.Equal(17001, service.GetGatewayServiceList()[0].Port);

                    TraderFeatureEnablement[] enablements = null;
                    // The result is read right after this call with no wait, so the check needs
                    // the callback to have run before the call returns; Assert.Single then needs
                    // exactly one entry.
                    service.GetFeatureEnablementsAsync((result, error) => enablements = result);
                    Assert.Equal("Algo", Assert.Single(enablements).Name);
                }
            }
            finally
            {
                ComponentManager.StopAndShutdown();
            }
        }
    }
}
