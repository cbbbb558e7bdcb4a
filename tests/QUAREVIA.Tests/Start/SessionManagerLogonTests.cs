/*
 * Logs on through the configured ISessionManager against a local
 * QuareviaServers.SmartClientService that holds one trader. A wrong password must come back as an
 * error, and the right one must succeed but stop at the agreement step. The private logon helper
 * turns the callback-based Logon into a blocking call, so each case can be checked in turn.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using Xunit;

namespace QUAREVIA.Tests.Start
{
    /// <summary>Logon through the configured SessionManager, up to the trader agreement, against the SmartClient stand-in.</summary>
    [Collection("ComponentManager")]
    public class SessionManagerLogonTests
    {
        /// <summary>
        /// The callback stores the response and sets the event while the caller blocks; after 20
        /// seconds the assertion fails and no answer is returned.
        /// </summary>
        private static SessionManagerResponseArgs logon(ISessionManager sessionManager, string password)
        {
            SessionManagerResponseArgs answer = null;
            using (var done = new ManualResetEvent(false))
            {
                sessionManager.Logon("trader", password, false, (sender, args) =>
                {
                    answer = args;
                    done.Set();
                });
                Assert.True(done.WaitOne(20000));
            }
            return answer;
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheRightOneStopsAtTheAgreement()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // the library's own one-thread context, as at the program's start: the test before
            // left the thread-pool context that StopAndShutdown stops with
            Synchronizer.Context = null;
            ComponentManager.LoadDefault();
            try
            {
                using (var smartClient = new QuareviaServers.SmartClientService(port, "http://127.0.0.1:1/AuthService.asmx", "127.0.0.1", 17001))
                {
                    // Registers the only trader the service accepts; the 7 comes back as TraderID
                    // in the update check.
                    smartClient.AddTrader("trader", "secret", 7);
                    ISessionManager sessionManager = ComponentHome<ISessionManager>.GetComponent();
                    sessionManager.SetSCWebService(new[] { smartClient.Url }, new string[0]);

                    SessionManagerResponseArgs refused = logon(sessionManager, "wrong");
                    // A refused password arrives in Error as an UpdateException, not as a thrown
                    // exception.
                    Assert.IsType<UpdateException>(refused.Error);

                    SessionManagerResponseArgs agreement = logon(sessionManager, "secret");
                    Assert.Null(agreement.Error);
                    Assert.True(agreement.Result.AgreementRequired);
                }
            }
            finally
            {
                ComponentManager.StopAndShutdown();
            }
        }
    }
}
