// Stand-in for the stock-quote SignalR hub server that Modal.OpenApi.Client's StockQuoteHub connects to;
// the real server can't be had. ASP.NET Core SignalR (JSON protocol) on 127.0.0.1, hub path /hubs/stockquote.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace QuoteHub
{
    public static class QuoteHubHost
    {
        public const string Path = "/hubs/stockquote";

        /// <summary>Runs the stand-in: `QuoteHub [port]` (default 5080) or `QuoteHub --urls http://127.0.0.1:PORT`.</summary>
        public static void Main(string[] args)
        {
            var app = Build(args);
            if (app.Configuration["urls"] == null)
                app.Urls.Add("http://127.0.0.1:" + (args.Length == 1 ? args[0] : "5080"));
            app.Run();
        }

        /// <summary>Builds and starts the stand-in in-process; port 0 takes a free port (read it from app.Urls).</summary>
        public static async Task<WebApplication> StartAsync(int port)
        {
            var app = Build(new string[0]);
            app.Urls.Add("http://127.0.0.1:" + port);
            await app.StartAsync();
            return app;
        }

        private static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSignalR();
            builder.Services.AddSingleton<QuoteStore>();
            var app = builder.Build();
            app.MapHub<StockQuoteHubServer>(Path);
            return app;
        }
    }
}
