// Does what a caller of the QUAREVIA library (004) does, against the stand-ins of stubs/QuareviaServers,
// which it starts itself on 127.0.0.1:
//   dotnet build examples/QUAREVIA.Example && mono examples/QUAREVIA.Example/bin/Debug/net48/QUAREVIA.Example.exe
// It bootstraps ComponentManager from QUAREVIA.config, logs on once with a wrong password and prints the
// refusal, logs on with the right one up to the trader agreement, accepts it, logs on to the gateway and
// the data servers, resolves EP and CLE and prints the first best bid/ask of each as it arrives, prints the account summary, places a limit order, modifies and cancels it, buys 2 EP
// at market and prints the fill and the position, sells 1 at a higher price and prints the position and
// its realized P/L, logs off and stops.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using QuareviaServers;

internal static class Program
{
    private static int freePort()
    {
        // Binding port 0 lets the system choose a free loopback port, which is read and then
        // released for a server to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static SessionManagerResponseArgs logon(ISessionManager sessionManager, string password)
    {
        // Stays null if no callback comes within 30 seconds.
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
        // Send returns only after the function has run on the context, so result is set by the
        // time it returns.
        Synchronizer.Context.Send(state => result = function(), null);
        return result;
    }

    private static bool waitFor(Func<bool> condition)
    {
        // Polls up to 600 times at 50 ms, about 30 seconds, evaluating on the context each time;
        // one last evaluation is the result, so a condition met at the end still counts.
        for (int i = 0; i < 600 && !onContext(condition); i++)
        {
            Thread.Sleep(50);
        }
        return onContext(condition);
    }

    /// <summary>Places a market order for EP on account 101 through the OrderManager and prints its fill.</summary>
    private static void marketOrder(OrderSide side, int size)
    {
        var orderManager = ComponentHome<IOrderManager>.GetComponent();
        // The order is found later by its ActionGuid together with the same account 101.
        var order = new PlaceOrderMessage(101, "EP", size, side, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
        order.NewMarketOrder(OrderDuration.Day, DateTime.MinValue);
        // The 0 only gives onContext a result type.
        onContext(() => { orderManager.SendOrderAction(order); return 0; });
        IOrder placed = null;
        // placed is assigned inside the condition, so afterwards it holds the last order found,
        // filled or not, and stays null if none was found.
        waitFor(() => (placed = orderManager.GetOrderBiz(new OrderKey(order.ActionGuid, 101))) != null && placed.State == OrderState.Filled);
        Console.WriteLine("order: " + side + " " + size + " EP at market: " + (placed == null ? "none" : placed.State + " " + placed.CurrentFillSize + " at " + ScaledPrice.GetDecimalPriceSafe(placed.AverageFillPrice)));
    }

    /// <summary>Resolves the symbol through the metadata server and prints its first best bid/ask from the data server.</summary>
    private static bool printFirstQuote(string symbol)
    {
        IInstrument instrument = null;
        using (var resolved = new ManualResetEvent(false))
        using (var quoted = new ManualResetEvent(false))
        {
            // The callback sets the event even when no instrument comes back; a timeout and a null
            // instrument both end in false.
            ComponentHome<ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest(symbol, args => { instrument = args.Instrument; resolved.Set(); }, SymbolNameFormat.Custom);
            if (!resolved.WaitOne(30000) || instrument == null)
            {
                Console.WriteLine("quote: " + symbol + " not resolved");
                return false;
            }
            // Declared before it is assigned so the handler can remove itself.
            Action<BestBidAskArrivedEventArgs> print = null;
            print = args =>
            {
                // Runs on every best bid/ask arrival; Set returns true when it succeeds, so
                // printing and unsubscribing hinge on both sides being present.
                if (instrument.BestBid != null && instrument.BestAsk != null && quoted.Set())
                {
                    Console.WriteLine("quote: " + symbol + " bid " + ScaledPrice.GetDecimalPriceSafe(instrument.BestBid) + " ask " + ScaledPrice.GetDecimalPriceSafe(instrument.BestAsk));
                    instrument.BestBidAskArrived -= print;
                }
            };
            // Attached on the context, like every other use of the library's components.
            onContext(() => { instrument.BestBidAskArrived += print; return 0; });
            // True if a quote arrived within 30 seconds; Main ignores the result.
            return quoted.WaitOne(30000);
        }
    }

    private static void Main()
    {
        var instruments = new[] { new DataServerInstrument("EP", 101, 5001, 0.25, 12.5, 4500.25), new DataServerInstrument("CLE", 102, 5002, 0.01, 10, 70) };
        // The data server resolves and serves the instruments' metadata and publishes their quotes.
        using (var dataServer = new DataServer(instruments))
        using (var metadataServer = new MetadataServer(instruments))
        using (var gateway = new GatewayServer())
        using (var authService = new AuthService(freePort(), "127.0.0.1:" + dataServer.Port, "127.0.0.1:" + metadataServer.Port))
        using (var smartClient = new SmartClientService(freePort(), authService.Url, "127.0.0.1", gateway.Port))
        {
            // The same trader is registered on both servers so that one password serves the
            // session logon and the gateway logon.
            smartClient.AddTrader("trader", "secret", 7);
            gateway.AddTrader("trader", "secret", 7);
            // Every order, summary and position lookup below uses account 101.
            gateway.AddAccount("trader", new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101", Balance = 50000m });
            // Enablements name the base symbol: "F.US." and the symbol for a plain future.
            gateway.AllowInstrument(101, "F.US.EP", 2);
            gateway.AllowInstrument(101, "F.US.CLE", 2);
            gateway.SetOrderEnablements(5, "F.US.EP", "1:0.3;2:0.3");
            gateway.SetPrice("EP", 4500.25m);
            ComponentManager.LoadDefault();
            Console.WriteLine("bootstrap: started " + ComponentManager.IsStarted);
            ISessionManager sessionManager = ComponentHome<ISessionManager>.GetComponent();
            // The second list is passed empty.
            sessionManager.SetSCWebService(new[] { smartClient.Url }, new string[0]);

            SessionManagerResponseArgs refused = logon(sessionManager, "wrong");
            // A refusal arrives as args.Error rather than as an exception.
            Console.WriteLine("logon with a wrong password: " + (refused.Error == null ? "accepted" : "refused: " + refused.Error.Message));

            // The right password stops at the trader agreement, and Result says whether one is
            // required.
            SessionManagerResponseArgs agreement = logon(sessionManager, "secret");
            Console.WriteLine("logon: trader " + agreement.Result.TraderID + ", agreement required " + agreement.Result.AgreementRequired);
            using (var done = new ManualResetEvent(false))
            {
                // The wait ends on the acceptance callback or after 30 seconds.
                sessionManager.SetTraderAcceptance((error, exception) =>
                {
                    Console.WriteLine("agreement accepted: " + (error == null && exception == null));
                    done.Set();
                });
                done.WaitOne(30000);
            }

            IGatewaySession session = ComponentHome<IGatewaySession>.GetComponent();
            // The logon callback is ignored; the gateway session's state is polled instead.
            sessionManager.Logon("trader", "secret", false, (sender, args) => { });
            Console.WriteLine("gateway logon: " + (waitFor(() => session.State == LogicalSessionStates.Connected) ? "connected" : "not connected: " + session.State));
            printFirstQuote("EP");
            printFirstQuote("CLE");
            var accountManager = ComponentHome<IAccountManager>.GetComponent();
            // ToArray runs inside onContext so the accounts are enumerated on the context.
            Console.WriteLine("accounts: " + string.Join(", ", onContext(() => accountManager.GetAuthorizedAccounts().ToArray())));

            IAccountSummary summary = null;
            // Waits for a summary on account 101 that has a balance; the balance is read again on
            // the context for printing.
            waitFor(() => (summary = accountManager.GetAccount(101).GetAccountSummaryBizCollection().FirstOrDefault()) != null && summary.Data.Balance != null);
            Console.WriteLine("account summary: " + summary.CurrencySymbol + " balance " + onContext(() => summary.Data.Balance));

            var orderManager = ComponentHome<IOrderManager>.GetComponent();
            var limit = new PlaceOrderMessage(101, "EP", 1, OrderSide.Buy, false, false, new PlaceOrderMetrics(), DateTime.UtcNow);
            // A buy of 1 EP at 4490, below the 4500.25 set for EP; the wait ends once it is
            // InOrderBook.
            limit.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(4490m), OrderDuration.Day);
            onContext(() => { orderManager.SendOrderAction(limit); return 0; });
            IOrder working = null;
            // The same IOrder is watched by the later waits as it changes.
            waitFor(() => (working = orderManager.GetOrderBiz(new OrderKey(limit.ActionGuid, 101))) != null && working.State == OrderState.InOrderBook);
            Console.WriteLine("limit order: " + working.State + " at " + ScaledPrice.GetDecimalPriceSafe(working.LimitPrice));
            // Modify and cancel both name the order by its most recent gateway id and its client
            // guid, both read on the context.
            var modify = onContext(() => new ModifyOrderMessage(working.GetMostRecentIdFromGateway(), working.GuidFromClient, 101, DateTime.UtcNow));
            modify.ModifyLimitPrice(ScaledPrice.CreateScaledPriceSafe(4495m));
            onContext(() => { orderManager.SendOrderAction(modify); return 0; });
            // Ends once the order shows 4495 and is back InOrderBook.
            waitFor(() => ScaledPrice.GetDecimalPriceSafe(working.LimitPrice) == 4495m && working.State == OrderState.InOrderBook);
            Console.WriteLine("limit order modified: " + working.State + " at " + ScaledPrice.GetDecimalPriceSafe(working.LimitPrice));
            var cancel = onContext(() => new CancelOrderMessage(working.GetMostRecentIdFromGateway(), working.GuidFromClient, 101, DateTime.UtcNow));
            onContext(() => { orderManager.SendOrderAction(cancel); return 0; });
            waitFor(() => working.State == OrderState.Cancelled);
            Console.WriteLine("limit order cancelled: " + working.State);

            var positionManager = ComponentHome<IPositionManager>.GetComponent();
            IInstrumentPosition position = null;
            marketOrder(OrderSide.Buy, 2);
            // Ends when the position for EP on account 101 exists with a net of 2.
            waitFor(() => (position = positionManager.GetInstrumentPosition(accountManager.GetAccount(101), "EP")) != null && position.NetPosition == 2);
            Console.WriteLine("position: EP net " + position.NetPosition + " average " + onContext(() => position.AveragePrice));
            gateway.SetPrice("EP", 4510.50m);
            marketOrder(OrderSide.Sell, 1);
            // position is the object fetched after the buy; the wait ends when it shows net 1 and
            // a ProfitLoss.
            waitFor(() => position.NetPosition == 1 && position.ProfitLoss != null);
            Console.WriteLine("position: EP net " + position.NetPosition + " average " + onContext(() => position.AveragePrice) + " P/L " + onContext(() => position.ProfitLoss));

            using (var done = new ManualResetEvent(false))
            {
                // Logoff starts on the context; done is set by its callback, but the wait below
                // watches for the session to reach Closed.
                onContext(() => { sessionManager.Logoff((sender, args) => done.Set()); return 0; });
                Console.WriteLine("logoff: " + (waitFor(() => session.State == LogicalSessionStates.Closed) ? "closed" : session.State.ToString()));
            }
        }
        // The stand-ins have stopped; the library stops after them.
        using (var stopped = new ManualResetEvent(false))
        {
            // Attached before Stop so the Stopped event cannot be missed; the wait gives up after
            // 5 seconds.
            ComponentManager.Stopped += () => stopped.Set();
            ComponentManager.Stop();
            stopped.WaitOne(5000);
        }
        // Shutdown follows the stop, and IsStarted is printed once more afterwards.
        ComponentManager.Shutdown();
        Console.WriteLine("stop: started " + ComponentManager.IsStarted);
    }
}
