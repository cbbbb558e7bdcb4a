using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Gateway
{
    /// <summary>
    /// The library as the program wires it (ComponentManager.LoadDefault and QUAREVIA.config), logged on
    /// through the SmartClient and AuthService stand-ins to the gateway stand-in(s), which know the trader
    /// "trader"/"secret" and the accounts given, and to the data and metadata server stand-ins, which know
    /// the instrument EP (tick 0.25 worth 12.5).
    /// </summary>
    internal sealed class GatewayRig : IDisposable
    {
        public readonly GatewayServer[] Gateways;
        public static readonly DataServerInstrument[] Instruments = { new DataServerInstrument("EP", 101, 5001, 0.25, 12.5, 4000) };
        // Quotes are no part of the gateway's jobs: the data server publishes none.
        private readonly DataServer _dataServer = new DataServer(Instruments, System.Threading.Timeout.Infinite);
        private readonly MetadataServer _metadataServer = new MetadataServer(Instruments);
        private readonly AuthService _authService;
        private readonly SmartClientService _smartClient;

        public GatewayRig(int gatewayCount, params GatewayServer.Account[] accounts)
        {
            Gateways = new GatewayServer[gatewayCount];
            for (int i = 0; i < gatewayCount; i++)
            {
                Gateways[i] = new GatewayServer();
                Gateways[i].AddTrader("trader", "secret", 7);
                foreach (var account in accounts)
                {
                    Gateways[i].AddAccount("trader", account);
                }
            }
            _authService = new AuthService(FreePort(), "127.0.0.1:" + _dataServer.Port, "127.0.0.1:" + _metadataServer.Port);
            _smartClient = new SmartClientService(FreePort(), _authService.Url, "127.0.0.1", Gateways[0].Port);
            for (int i = 1; i < gatewayCount; i++)
            {
                _smartClient.AddGateway("127.0.0.1", Gateways[i].Port);
            }
            _smartClient.AddTrader("trader", "secret", 7);
            // the library's own one-thread context, as at the program's start: the test before
            // left the thread-pool context that StopAndShutdown stops with
            Synchronizer.Context = null;
            ComponentManager.LoadDefault();
            SessionManager = ComponentHome<ISessionManager>.GetComponent();
            SessionManager.SetSCWebService(new[] { _smartClient.Url }, new string[0]);
            Session = ComponentHome<IGatewaySession>.GetComponent();
        }

        public ISessionManager SessionManager { get; private set; }

        public IGatewaySession Session { get; private set; }

        public GatewayServer Gateway
        {
            get { return Gateways[0]; }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Logs on (accepting the agreement when asked) and waits until the gateway session is connected.</summary>
        public void LogOn()
        {
            acceptAgreement();
            // The answer of this logon waits for every session; the gateway's is the one looked at.
            SessionManagerResponseArgs answer = null;
            SessionManager.Logon("trader", "secret", false, (sender, args) => answer = args);
            Assert.True(WaitFor(() => Session.State == LogicalSessionStates.Connected || (answer != null && answer.Error != null)),
                "gateway session state " + Session.State);
            Assert.True(Session.State == LogicalSessionStates.Connected, "logon failed: " + (answer == null ? null : answer.Error));
        }

        /// <summary>Logs on, accepting the agreement when asked, and returns the answer: a failure, or success once every session is connected.</summary>
        public SessionManagerResponseArgs LogOnAnswer()
        {
            acceptAgreement();
            return logOn();
        }

        private void acceptAgreement()
        {
            Assert.True(logOn().Result.AgreementRequired);
            using (var done = new ManualResetEvent(false))
            {
                SessionManager.SetTraderAcceptance((error, exception) => done.Set());
                Assert.True(done.WaitOne(20000));
            }
        }

        private SessionManagerResponseArgs logOn()
        {
            SessionManagerResponseArgs answer = null;
            using (var done = new ManualResetEvent(false))
            {
                SessionManager.Logon("trader", "secret", false, (sender, args) => { answer = args; done.Set(); });
                Assert.True(done.WaitOne(60000));
            }
            return answer;
        }

        /// <summary>Runs on the library's synchronization context, where its components are used.</summary>
        public static T OnContext<T>(Func<T> function)
        {
            T result = default(T);
            using (var done = new ManualResetEvent(false))
            {
                Synchronizer.Context.Post(state => { try { result = function(); } finally { done.Set(); } }, null);
                Assert.True(done.WaitOne(20000));
            }
            return result;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!OnContext(condition))
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            ComponentManager.StopAndShutdown();
            foreach (var gateway in Gateways)
            {
                gateway.Dispose();
            }
            _smartClient.Dispose();
            _authService.Dispose();
            _metadataServer.Dispose();
            _dataServer.Dispose();
        }
    }
}
