using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Market
{
    /// <summary>
    /// The market data side against its stand-ins: the component framework from the shipped
    /// configuration, logged on through the SessionManager (agreement accepted) to the data and
    /// metadata server stand-ins that the AuthService stand-in balances it to.
    /// </summary>
    internal sealed class MarketSession : IDisposable
    {
        public static readonly DataServerInstrument[] Instruments =
        {
            new DataServerInstrument("EP", 101, 5001, 0.25, 12.5, 4000),
            new DataServerInstrument("CLE", 102, 5002, 0.01, 10, 70)
        };

        public readonly DataServer DataServer = new DataServer(Instruments);
        public readonly MetadataServer MetadataServer = new MetadataServer(Instruments);
        public readonly GatewayServer Gateway = new GatewayServer();
        private readonly AuthService _authService;
        private readonly SmartClientService _smartClient;

        public MarketSession()
        {
            _authService = new AuthService(freePort(), "127.0.0.1:" + DataServer.Port, "127.0.0.1:" + MetadataServer.Port);
            Gateway.AddTrader("trader", "secret", 7);
            Gateway.AddAccount("trader", new GatewayServer.Account { Id = 11, FcmId = 1, FcmName = "FCM", Name = "Account 11", Balance = 100000 });
            foreach (DataServerInstrument instrument in Instruments)
            {
                // Enablements name the base symbol, "F.US." and the symbol for a plain future.
                Gateway.AllowInstrument(11, "F.US." + instrument.Symbol, 2);
            }
            _smartClient = new SmartClientService(freePort(), _authService.Url, "127.0.0.1", Gateway.Port);
            _smartClient.AddTrader("trader", "secret", 7);
            try
            {
                logOnAll();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private void logOnAll()
        {
            // the library's own one-thread context, as at the program's start: the test before
            // left the thread-pool context that StopAndShutdown stops with
            Synchronizer.Context = null;
            ComponentManager.LoadDefault();
            SessionManager = ComponentHome<ISessionManager>.GetComponent();
            SessionManager.SetSCWebService(new[] { _smartClient.Url }, new string[0]);
            Assert.True(logon().Result.AgreementRequired);
            using (var accepted = new ManualResetEvent(false))
            {
                SessionManager.SetTraderAcceptance((error, exception) => accepted.Set());
                Assert.True(accepted.WaitOne(20000));
            }
            // This logon answers once every session (gateway, metadata, data server) is connected.
            Assert.Null(logon().Error);
        }

        public ISessionManager SessionManager { get; private set; }

        public static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 600 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), what);
        }

        public void Dispose()
        {
            try
            {
                ComponentManager.StopAndShutdown();
            }
            finally
            {
                _smartClient.Dispose();
                _authService.Dispose();
                Gateway.Dispose();
                MetadataServer.Dispose();
                DataServer.Dispose();
            }
        }

        private SessionManagerResponseArgs logon()
        {
            SessionManagerResponseArgs answer = null;
            using (var done = new ManualResetEvent(false))
            {
                SessionManager.Logon("trader", "secret", false, (sender, args) => { answer = args; done.Set(); });
                Assert.True(done.WaitOne(20000));
            }
            return answer;
        }

        private static int freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
