/*
 * Runs one login session end to end through the IAuthServiceProxy component. A local
 * QuareviaServers.AuthService is started on a free port and the configured proxy is pointed at it.
 * The token from Authenticate then drives the balancing and log out calls that follow. The
 * Collection attribute groups this class with the other ComponentManager tests, which xUnit runs
 * one after another, because they all load and shut down the same shared component manager.
 */
using System.Net;
using System.Net.Sockets;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService;
using Xunit;

namespace QUAREVIA.Tests.Start
{
    /// <summary>Web services calls: the configured AuthServiceProxy against the AuthService stand-in.</summary>
    [Collection("ComponentManager")]
    public class AuthServiceTests
    {
        [Fact]
        public void AuthenticateBalanceAndLogOutThroughTheConfiguredProxy()
        {
            // Binding to port 0 lets the system choose a free port, and the listener is stopped at
            // once so the service can take it.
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
                using (var service = new QuareviaServers.AuthService(port, "127.0.0.1:17003", "127.0.0.1:17002"))
                {
                    IAuthServiceProxy proxy = ComponentHome<IAuthServiceProxy>.GetComponent();
                    // Redirects the proxy from its configured address to the local service.
                    proxy.Url = service.Url;

                    Assert.Equal("1.0", proxy.GetVersion());
                    AuthenticationResult result = proxy.Authenticate(7, "trader", new byte[0], "LOC", "test");
                    Assert.Equal(RequestStatus.Success, result.RequestStatus);
                    // The service records each login under the token's ClientRomNumber, so this
                    // ties the token to the user name.
                    Assert.Equal("trader", service.LoggedIn[result.Token.ClientRomNumber]);

                    BalancingResult balancing = proxy.BalanceClient(result.Token.ClientRomNumber, result.Token.SessionInfo,
                        ServiceTypes.DataServer | ServiceTypes.MetadataServer, false);
                    Assert.Equal(RequestStatus.Success, balancing.RequestStatus);
                    // The servers come back in the order the service was given them, and
                    // Assert.Equal compares the arrays element by element.
                    Assert.Equal(new[] { "127.0.0.1:17003", "127.0.0.1:17002" }, System.Array.ConvertAll(balancing.Servers, s => s.ExternalAddress));

                    Assert.Equal(RequestStatus.Success, proxy.LogOut(result.Token.ClientRomNumber, result.Token.SessionInfo));
                    // The token ended: a second log out and a balancing request are refused.
                    Assert.Equal(RequestStatus.NotAuthenticated, proxy.LogOut(result.Token.ClientRomNumber, result.Token.SessionInfo));
                    Assert.Equal(RequestStatus.NotAuthenticated, proxy.BalanceClient(result.Token.ClientRomNumber, result.Token.SessionInfo, ServiceTypes.DataServer, false).RequestStatus);
                }
            }
            finally
            {
                // Runs even after a failed assertion, so the next test in the collection starts
                // from a shut down manager.
                ComponentManager.StopAndShutdown();
            }
        }
    }
}
