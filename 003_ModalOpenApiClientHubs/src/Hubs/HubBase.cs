/*
 * Base for hub clients that hold a factory-managed SignalR connection. Disposing first releases
 * the hub from its factory, then disposes the connection synchronously.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;

namespace Modal.OpenApi.Client.Hubs
{
    /// <summary>
    /// 推播服務中樞基底: 持有由 OpenApiFactory 建立並連線的 HubConnection
    /// </summary>
    public abstract class HubBase : IDisposable
    {
        private readonly OpenApiFactory _factory;

        protected HubBase(OpenApiFactory factory)
        {
            _factory = factory;
        }

        public HubConnection HubConnection { get; internal set; }

        /// <summary>
        /// 各緩衝區的計量，由 OpenApiFactory.GetMessages 彙整
        /// </summary>
        internal abstract Dictionary<string, object> GetMessages();

        public virtual void Dispose()
        {
            _factory.Release(this);
            // HubConnection may still be null if it was never assigned, hence the null check
            // before blocking on DisposeAsync.
            HubConnection?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
