// Does what a caller of the QUAREVIA library (004) does, against the stand-ins of stubs/QuareviaServers,
// which it starts itself on 127.0.0.1:
//   dotnet build examples/QUAREVIA.Example && mono examples/QUAREVIA.Example/bin/Debug/net48/QUAREVIA.Example.exe
// It bootstraps ComponentManager from QUAREVIA.config, logs on once with a wrong password and prints the
// refusal, logs on with the right one up to the trader agreement, accepts it, and stops.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager;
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

    private static void Main()
    {
        using (var authService = new AuthService(freePort(), "127.0.0.1:17003", "127.0.0.1:17002"))
        using (var smartClient = new SmartClientService(freePort(), authService.Url, "127.0.0.1", 17001))
        {
            smartClient.AddTrader("trader", "secret", 7);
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
