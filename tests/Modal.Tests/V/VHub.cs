/*
 * Runs the hub in-process for client tests and collects what subscription handlers receive. VHub
 * finds a free loopback port, starts Program.Start on it, and hands out clients built with fixed
 * test credentials; DisposeAsync stops the app. Inbox buffers handler items in an unbounded
 * channel, so tests can await them in arrival order with a timeout or check that nothing came.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using V.DB;
using V.DB.Messages;
using V.Http.Client;
using VDbHub;

namespace Modal.Tests.V
{
    /// <summary>Starts the V.DB hub stand-in in-process on a free 127.0.0.1 port and connects clients to it.</summary>
    public sealed class VHub : IAsyncDisposable
    {
        public VHub(HubOptions options = null)
        {
            // Port 0 makes the OS pick a free port, which is read back and released so the hub can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Uri = new Uri($"http://127.0.0.1:{port}/");
            App = Program.Start(port, options ?? new HubOptions());
        }

        public Uri Uri { get; }
        public WebApplication App { get; }

        /// <summary>
        /// The optional uri lets a test aim a client at another address. Client errors are only
        /// written to the console.
        /// </summary>
        public Task<VHttpClient> Connect(string hub, bool webSockets = true, Uri uri = null)
            => VHttpClient.Create(uri ?? Uri, new UserCredentials { User = "tester", Password = "secret", ConnectionName = "test", TargetHubName = hub, Options = new ConnectionOptions { ReadByWebSockets = webSockets } }, e => Console.WriteLine(e));

        public ValueTask DisposeAsync() => App.DisposeAsync();
    }

    /// <summary>Collects what a handler is given.</summary>
    public sealed class Inbox<T>
    {
        readonly Channel<T> _tokens = Channel.CreateUnbounded<T>();

        public Task Add(T item) => _tokens.Writer.WriteAsync(item).AsTask();

        public async Task<T> Next(int timeout = 5000)
        {
            var read = _tokens.Reader.ReadAsync().AsTask();
            // If the delay finishes first, a TimeoutException is thrown instead of returning a
            // value.
            return await Task.WhenAny(read, Task.Delay(timeout)) == read ? read.Result : throw new TimeoutException("nothing delivered");
        }

        /// <summary>
        /// Returns true when the buffer is still empty after the wait; it checks once, and reads
        /// one item if one is there.
        /// </summary>
        public async Task<bool> Quiet(int wait = 300)
        {
            await Task.Delay(wait);
            return !_tokens.Reader.TryRead(out _);
        }
    }
}
