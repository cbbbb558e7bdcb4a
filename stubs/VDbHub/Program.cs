// Stand-in for the V.DB hub server, which can't be had: a small in-memory hub on 127.0.0.1 that
// keeps state, pulses and request queues by hub and path and serves the routes V's VHttpClient
// calls (auth, writes, peeks, deletes, subscriptions, REST polling and the binary WebSocket). On
// the Order hub it also stands in for the host's order executor.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VDbHub
{
    public class HubOptions
    {
        /// <summary>Offer the ReadByWebSockets feature; without it clients poll GET read.</summary>
        public bool WebSockets { get; set; } = true;
        /// <summary>When set, auth answers 302 with this endpoint, as a front node does.</summary>
        public string RedirectTo { get; set; }
        /// <summary>A WebSocket client that has not answered the last ping by the next is dropped.</summary>
        public TimeSpan PingInterval { get; set; } = TimeSpan.FromSeconds(10);
    }

    public static class Program
    {
        /// <summary>Usage: VDbHub [--urls http://127.0.0.1:PORT | PORT]; the default port is 5080.</summary>
        public static void Main(string[] args)
        {
            var url = "http://127.0.0.1:5080";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                    url = args[++i];
                else if (int.TryParse(args[i], out var port))
                    url = $"http://127.0.0.1:{port}";
            }
            var app = Start(url);
            Console.WriteLine($"V.DB hub stand-in listening on {url}");
            app.WaitForShutdown();
        }

        public static WebApplication Start(int port, HubOptions options = null) => Start($"http://127.0.0.1:{port}", options);

        /// <summary>Builds and starts the hub; dispose the returned application to stop it.</summary>
        public static WebApplication Start(string url, HubOptions options = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var hub = new Hub(options ?? new HubOptions());
            app.UseWebSockets();
            app.Run(hub.Handle);
            app.Start();
            return app;
        }
    }
}
