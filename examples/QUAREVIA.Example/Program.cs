// Does what a caller of the QUAREVIA library (004) does, against the stand-ins of stubs/QuareviaServers,
// which it starts itself on 127.0.0.1:
//   dotnet build examples/QUAREVIA.Example && mono examples/QUAREVIA.Example/bin/Debug/net48/QUAREVIA.Example.exe
// It bootstraps ComponentManager from QUAREVIA.config, logs on once with a wrong password and prints the
// refusal, logs on with the right one up to the trader agreement, accepts it, logs on to the gateway,
// places a market order and prints its fill and the position it makes, logs off and stops.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using QuareviaServers;

internal static class Program
{
    private static int freePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static SessionManagerResponseArgs logon(ISessionManager sessionManager, string password)
    {
        SessionManagerResponseArgs answer = null;
        using (var done = new ManualResetEvent(false))
        {
            sessionManager.Logon("trader", password, false, (sender, args) => { answer = args; done.Set(); });
            done.WaitOne(30000);
        }
        return answer;
    }

    /// <summary>Runs on the library's synchronization context, where its components are used.</summary>
    private static T onContext<T>(Func<T> function)
    {
        T result = default(T);
        Synchronizer.Context.Send(state => result = function(), null);
        return result;
    }

    private static bool waitFor(Func<bool> condition)
    {
        for (int i = 0; i < 600 && !onContext(condition); i++)
        {
            Thread.Sleep(50);
        }
        return onContext(condition);
    }

    private static void Main()
    {
        using (var gateway = new GatewayServer())
        using (var authService = new AuthService(freePort(), "127.0.0.1:" + freePort(), "127.0.0.1:" + freePort()))
        using (var smartClient = new SmartClientService(freePort(), authService.Url, "127.0.0.1", gateway.Port))
        {
            smartClient.AddTrader("trader", "secret", 7);
            gateway.AddTrader("trader", "secret", 7);
            gateway.AddAccount("trader", new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101", Balance = 50000m });
            gateway.SetPrice("F.US.EPZ6", 4500.25m);
            ComponentManager.LoadDefault();
            Console.WriteLine("bootstrap: started " + ComponentManager.IsStarted);
            ISessionManager sessionManager = ComponentHome<ISessionManager>.GetComponent();
            sessionManager.SetSCWebService(new[] { smartClient.Url }, new string[0]);

            SessionManagerResponseArgs refused = logon(sessionManager, "wrong");
            Console.WriteLine("logon with a wrong password: " + (refused.Error == null ? "accepted" : "refused: " + refused.Error.Message));

            SessionManagerResponseArgs agreement = logon(sessionManager, "secret");
            Console.WriteLine("logon: trader " + agreement.Result.TraderID + ", agreement required " + agreement.Result.AgreementRequired);
            using (var done = new ManualResetEvent(false))
            {
                sessionManager.SetTraderAcceptance((error, exception) =>
                {
                    Console.WriteLine("agreement accepted: " + (error == null && exception == null));
                    done.Set();
                });
                done.WaitOne(30000);
            }

            IGatewaySession session = ComponentHome<IGatewaySession>.GetComponent();
            sessionManager.Logon("trader", "secret", false, (sender, args) => { });
            Console.WriteLine("gateway logon: " + (waitFor(() => session.State == LogicalSessionStates.Connected) ? "connected" : "not connected: " + session.State));
            var accountManager = ComponentHome<IAccountManager>.GetComponent();
            Console.WriteLine("accounts: " + string.Join(", ", onContext(() => accountManager.GetAuthorizedAccounts().ToArray())));

            var orderManager = ComponentHome<IOrderManager>.GetComponent();
            var order = new PlaceOrderMessage(101, "F.US.EPZ6", 2, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
            order.NewMarketOrder(OrderDuration.Day, DateTime.MinValue);
            onContext(() => { orderManager.SendOrderAction(order); return 0; });
            IOrder placed = null;
            waitFor(() => (placed = orderManager.GetOrderBiz(new OrderKey(order.ActionGuid, 101))) != null && placed.State == OrderState.Filled);
            Console.WriteLine("order: " + (placed == null ? "none" : placed.State + " " + placed.CurrentFillSize + " at " + placed.AverageFillPrice));

            var positionManager = ComponentHome<IPositionManager>.GetComponent();
            IInstrumentPosition position = null;
            waitFor(() => (position = positionManager.GetInstrumentPosition(accountManager.GetAccount(101), "F.US.EPZ6")) != null && position.NetPosition != 0);
            Console.WriteLine("position: " + (position == null ? "none" : position.FullSymbol + " net " + position.NetPosition + " average " + position.AveragePrice + " P/L " + position.ProfitLoss));

            using (var done = new ManualResetEvent(false))
            {
                sessionManager.Logoff((sender, args) => done.Set());
                Console.WriteLine("logoff: " + (waitFor(() => session.State == LogicalSessionStates.Closed) ? "closed" : session.State.ToString()));
            }
            using (var stopped = new ManualResetEvent(false))
            {
                ComponentManager.Stopped += () => stopped.Set();
                ComponentManager.Stop();
                stopped.WaitOne(5000);
            }
            ComponentManager.Shutdown();
            Console.WriteLine("stop: started " + ComponentManager.IsStarted);
        }
    }
}
