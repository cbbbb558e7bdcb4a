/*
 * Builds SignalR hub connections against one base address, starts them and keeps every started hub
 * in a list guarded by its own lock. Release takes a hub out again. GetMessages therefore reports
 * on hubs that have started and have not yet been released.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Modal.OpenApi.Client.Hubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Modal.OpenApi.Client
{
    /// <summary>
    /// 建立並連線 OpenApi 推播服務中樞
    /// </summary>
    public class OpenApiFactory
    {
        private readonly List<HubBase> _hubs = new List<HubBase>();

        /// <param name="baseAddress">服務網址，如 http://127.0.0.1:5080/</param>
        public OpenApiFactory(string baseAddress)
        {
            // The trailing slash makes relative resolution append the segment: a base path ending
            // in /api with segment quote gives a hub path ending in /api/quote. Without the slash,
            // the last base segment would be replaced, giving /quote.
            BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");
        }

        public Uri BaseAddress { get; }

        /// <summary>
        /// 建立並連線股票、報價推播服務中樞
        /// </summary>
        public async Task<StockQuoteHub> CreateStockQuoteHub()
        {
            var hub = new StockQuoteHubClient(this);
            await Connect(hub, hub.Segment);
            return hub;
        }

        /// <summary>
        /// 各已連線中樞的緩衝區計量
        /// </summary>
        public Dictionary<HubBase, Dictionary<string, object>> GetMessages()
        {
            // Each hub's own GetMessages runs while the list lock is held, so a slow hub also
            // delays Connect and Release.
            lock (_hubs)
                return _hubs.ToDictionary(hub => hub, hub => hub.GetMessages());
        }

        private async Task Connect(HubBase hub, string segment)
        {
            // Newtonsoft reads Transport.Parameters as plain values, so the symbol in Parameters[0] arrives as a string.
            hub.HubConnection = new HubConnectionBuilder().WithUrl(new Uri(BaseAddress, segment)).AddNewtonsoftJsonProtocol().Build();
            await hub.HubConnection.StartAsync();
            // The hub joins the list only after StartAsync completes, so a hub whose start throws
            // is never tracked.
            lock (_hubs)
                _hubs.Add(hub);
        }

        internal void Release(HubBase hub)
        {
            lock (_hubs)
                _hubs.Remove(hub);
        }
    }
}
