/*
 * Client for a hub server over HTTP: it authenticates with a POST that may send it to another
 * endpoint, writes and deletes values with REST calls, and delivers subscription data through a
 * VSubscriptionManager. Create builds the instance and awaits Authenticate before returning it,
 * since the auth response supplies the cookie, tab id and feature set that later calls depend on.
 * The first successful subscription starts one background receive loop, either a binary WebSocket
 * reader or a repeated REST read, chosen from the server features and the connection options.
 * ReadSemaphore is shared by subscribe requests and both loops, so dispatching received messages
 * never overlaps a subscribe call. Dispose does its work once: it closes the socket, stops the
 * subscription manager and HTTP client, and waits for the receive loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using V.DB;
using V.DB.Logging;
using V.DB.Messages;
using V.DB.Payload;
using V.DB.PubSub;
using V.DB.Security;
using System.Net.Http;
using System.Net.WebSockets;
using ArraySegment = System.ArraySegment<byte>;

namespace V.Http.Client
{

    public class VHttpClient : IVClient, IVLogger, IDisposable
    {
        private VSubscriptionManager _subscribe;
        /// <summary>
        /// _messageType, _pathId, _payloadLength, _subscriptionId and _payload hold the message the
        /// WebSocket loop is handling and are overwritten on each header read; _lastSocketMsgCount
        /// counts pings and payload messages taken from the current socket and is sent as
        /// last-count when the next socket opens.
        /// </summary>
        private V.DB.Messages.MessageTypes _messageType;
        private int _pathId,
            _payloadLength,
            _subscriptionId,
            _lastSocketMsgCount;
        private BytePayload _payload;

        /// <summary>
        /// WSocket is replaced on each reconnect; WSId counts the connections made and tags ping
        /// failure reports.
        /// </summary>
        WebSocket WSocket;
        internal int WSId;

        V.DB.Messages.UserCredentials CachedCredentials;
        /// <summary>
        /// The single running receive loop, null until the first subscription completes; a
        /// WebSocket restart replaces it with the new loop's task.
        /// </summary>
        Task ReceiveTask;
        // True inside the receive loops (and the handlers they call), where Dispose must not wait for
        // the loop it is called from.
        static readonly AsyncLocal<bool> InReceiveLoop = new AsyncLocal<bool>();
        /// <summary>
        /// 0 while live, 1 once Dispose has claimed it through CompareExchange.
        /// </summary>
        int DisposedState;
        VAuthResponse AuthResponse;

        public static async Task<VHttpClient> Create(Uri baseAddress, UserCredentials credentials, Action<ExceptionReport> onException)
        {
            return await VHttpClient.Create(baseAddress, credentials, CreateHttpClient(), CreateWebSocket, onException);
        }
        /// <summary>
        /// Default socket factory: the cookie and tab id from the auth response go out as request
        /// headers, the same values the HTTP calls carry.
        /// </summary>
        static async Task<WebSocket> CreateWebSocket(Uri uri, string cookie, string tabId)
        {
            var webSocket = new ClientWebSocket();
            webSocket.Options.SetRequestHeader("Cookie", cookie);
            webSocket.Options.SetRequestHeader("tab-id", tabId);
            await webSocket.ConnectAsync(uri, CancellationToken.None);
            return webSocket;
        }
        static HttpClient CreateHttpClient()
        {
            // Redirects are not followed automatically, so the 302 replies that Authenticate and
            // PeekAsync handle reach this code.
            var client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate, AllowAutoRedirect = false });
            client.DefaultRequestHeaders.Add("Accept-Content", "gzip");
            return client;
        }
        /// <summary>
        /// Takes the HTTP client and socket factory as parameters; the returned instance has
        /// already authenticated, so its cookie headers and feature set are in place.
        /// </summary>
        internal static async Task<VHttpClient> Create(Uri baseAddress, UserCredentials credentials, HttpClient httpClient, Func<Uri, string, string, Task<WebSocket>> webSocketProvider, Action<ExceptionReport> onException)
        {

            var adapter = new VHttpClient(baseAddress, credentials, httpClient, webSocketProvider, onException);


            await adapter.Authenticate();

            return adapter;
        }
        VHttpClient(Uri baseAddress, UserCredentials credentials, HttpClient client, Func<Uri, string, string, Task<WebSocket>> webSocketProvider, Action<ExceptionReport> onException = null)
        {
            Name = credentials.ConnectionName;

            CachedCredentials = credentials;
            // Without options, reading by WebSockets is requested; it is still used only when the
            // server also lists the feature.
            if (CachedCredentials.Options == null)
            {
                CachedCredentials.Options = new ConnectionOptions { ReadByWebSockets = true };
            }

            BaseAddress = baseAddress;

            Client = client;
            WebSocketProvider = webSocketProvider;

            // One permit: subscribe calls and message dispatch from the receive loops take turns.
            ReadSemaphore = new SemaphoreSlim(1, 1);

            OnException = onException;

            _subscribe = new VSubscriptionManager(new Subscriber(this), this);
        }
        SemaphoreSlim ReadSemaphore { get; }

        public string TabId { get; private set; }

        public string User => CachedCredentials.User;

        protected Action<ExceptionReport> OnException { get; }

        static Task TaskOK = Task.FromResult(0);

        /// <summary>
        /// 64 MiB (67,108,864 bytes); a header announcing more than this is treated as a stream
        /// that has lost sync.
        /// </summary>
        public static int MaxPayloadSize = 1024 * 1024 * 64;

        public IVSubscriptionManager Subscribe => _subscribe;




        /// <summary>
        /// Fills the whole segment, looping because one ReceiveAsync may return fewer bytes than
        /// asked. Each pass moves the segment start to receiveCount and shrinks it by the bytes
        /// just read: for a 10-byte segment, a 4-byte receive leaves offset 4 and count 6. Returns
        /// false when a Close frame arrives, after answering with its own close if the socket is
        /// still open.
        /// </summary>
        async Task<bool> ReadWebSocket(WebSocket webSocket, ArraySegment buffer)
        {
            int receiveCount = 0;

            var expectedCount = buffer.Count;

            WebSocketReceiveResult result = null;

            do
            {
                result = await webSocket.ReceiveAsync(buffer, CancellationToken.None);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    var state = webSocket.State;
                    if (state == WebSocketState.Open)
                    {
                        await webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, ":)", CancellationToken.None);
                    }

                    return false;
                }

                receiveCount += result.Count;

                buffer = new ArraySegment(buffer.Array, receiveCount, buffer.Count - result.Count);
            }

            while (receiveCount < expectedCount);

            return true;
        }

        /// <summary>
        /// Starts or restarts the WebSocket loop. When an earlier loop exists, as when the loop
        /// calls this after its socket closed, a continuation reports that task's eventual
        /// exception through OnException, since ReceiveTask will point at the new loop instead.
        /// Unwrap makes ReceiveTask track the async loop itself rather than the task that only
        /// started it.
        /// </summary>
        void StartWebSocketTask()
        {
            if (ReceiveTask != null)
            {
                ReceiveTask.ContinueWith(x =>
                {
                    var ex = x.Exception;
                    if (ex != null)
                    {
                        OnException(new ExceptionReport { Info = new string[] { nameof(ReceiveTask), ex.ToString() } });
                    }
                });
            }

            ReceiveTask = Task.Factory.StartNew(ReceiveFromWS, CancellationToken.None, TaskCreationOptions.PreferFairness, TaskScheduler.Default).Unwrap();
        }

        public void Dispose()
        {
            // Only the first call does the teardown; later calls return at once.
            if (Interlocked.CompareExchange(ref DisposedState, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // The close handshake gets three seconds; any failure is swallowed so the rest of
                // the teardown still runs.
                if (WSocket != null)
                {
                    Task.Run(new Func<Task>(async () =>
                    {
                        await WSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Dispose", CancellationToken.None);
                    }))
                    .Wait(3000);
                }
            }
            catch { }

            WSocket.Kill();
            _subscribe.Kill();

            Client.Kill();

            try
            {
                // Outside the loop, the loop gets up to 30 seconds to end; a timeout or a fault of
                // the loop task is reported instead of thrown.
                if (ReceiveTask != null && !InReceiveLoop.Value && !ReceiveTask.Wait(30000))
                {
                    OnException(new ExceptionReport { Info = new string[] { $"{nameof(Dispose)}.{nameof(ReceiveTask)}", "Timeout" } });
                }
            }
            catch (Exception ex)
            {
                OnException(new ExceptionReport { Info = new string[] { $"{nameof(Dispose)}.{nameof(ReceiveTask)}", ex.ToString() } });
            }
        }
        /// <summary>
        /// Opens a socket to ws/{hub} with last-count set to the messages handled on the previous
        /// socket, then reads header and payload pairs until disposal. Each message is a fixed-size
        /// server header followed by PayloadLength bytes. A Close from the server without disposal
        /// starts a fresh loop and ends this one; any exception disposes the whole client.
        /// </summary>
        async Task ReceiveFromWS()
        {
            InReceiveLoop.Value = true;
            ArraySegment serverHeader = new ArraySegment(new byte[Protocol.ServerHeaderSize]),
                clientHeader = new ArraySegment(new byte[Protocol.ClientHeaderSize]);

            try
            {
                var uri = new Uri(BaseAddress, $"ws/{CachedCredentials.TargetHubName}?last-count={_lastSocketMsgCount}");
                // The socket scheme mirrors the base address: https becomes wss, anything else ws.
                var wsUri = new UriBuilder(uri) { Scheme = uri.Scheme == "https" ? "wss" : "ws" }.Uri;

                WSocket = await WebSocketProvider(wsUri, AuthResponse.Cookie, AuthResponse.TabId);
                WSId++;
                // The count restarts for each socket, after its old value has gone into the URI
                // above.
                _lastSocketMsgCount = 0;

                while (!Disposed)
                {
                    if (!await ReadWebSocket(WSocket, serverHeader))
                    {
                        if (Disposed)
                        {
                            break;
                        }

                        StartWebSocketTask();
                        break;
                    }

                    _messageType = (V.DB.Messages.MessageTypes)Protocol.ReadByte(serverHeader.Array, V.DB.Protocol.ServerFields.MessageType);

                    // Only values in the open range between Not_Used and Ping are rejected here;
                    // the rest go on to the ping check or to MessageFactory.
                    if (((byte)_messageType) > (byte)MessageTypes.Not_Used && ((byte)_messageType) < (byte)MessageTypes.Ping)
                    {
                        // this error suggests that the byte array is out of sync....
                        throw new Exception($"Message type was off - {_messageType}");
                    }

                    _pathId = Protocol.ReadInt(serverHeader.Array, V.DB.Protocol.ServerFields.PathId);
                    _subscriptionId = Protocol.ReadInt(serverHeader.Array, V.DB.Protocol.ServerFields.SubscriptionId);

                    _payloadLength = Protocol.ReadInt(serverHeader.Array, V.DB.Protocol.ServerFields.PayloadLength); //pull from the array

                    if (_payloadLength < 0 || _payloadLength > MaxPayloadSize)
                    {
                        // this error suggests that the byte array is out of sync....
                        throw new Exception($"Payload length was {_payloadLength} - {serverHeader.Count} - {System.Text.Encoding.UTF8.GetString(serverHeader.Array)}");
                    }

                    // Reset so a message without payload does not carry the previous message's
                    // buffer.
                    _payload = null;

                    if (_payloadLength > 0)
                    {
                        // The buffer comes from a pool sized to the announced length; a Close
                        // while reading it is fatal, unlike a Close between messages.
                        _payload = BytePayload.FromPool(_payloadLength);

                        if (!(await ReadWebSocket(WSocket, _payload.Buffer)))
                        {
                            throw new Exception($"Body read failed => {_messageType} / {_payloadLength}");
                        }
                    }

                    // A ping is echoed back as a header plus the same payload. The header ends the
                    // message when there is no payload; otherwise the payload goes out as the final
                    // frame of the same message.
                    if (_messageType == MessageTypes.Ping)
                    {
                        // The echo header fills only the type and length fields.
                        Protocol.WriteByte(clientHeader.Array, V.DB.Protocol.ClientFields.MessageType, ((byte)_messageType));

                        Protocol.WriteInt(clientHeader.Array, V.DB.Protocol.ClientFields.PayloadLength, _payloadLength);

                        try
                        {
                            await WSocket.SendAsync(clientHeader, WebSocketMessageType.Binary, _payload == null, CancellationToken.None);

                            if (_payload != null)
                            {
                                await WSocket.SendAsync(_payload.Buffer, WebSocketMessageType.Binary, true, CancellationToken.None);
                            }
                        }
                        catch (Exception ex)
                        {
                            OnException(new ExceptionReport { Connected = true, ConnectionId = WSId, DateTime = DateTime.UtcNow, Info = new string[] { "Ping", "Response Failed", ex.ToString() } });
                        }

                        // Pings count toward last-count just like payload messages.
                        _lastSocketMsgCount++;
                        continue;
                    }

                    var msg = MessageFactory.CreateClientMessage(_messageType, _pathId, _subscriptionId, _payload);

                    if (msg is IPayloadMessage pmsg)
                    {
                        // Waits synchronously for the permit, so a Subscribe call in progress
                        // delays dispatch until it has passed its id to next.
                        ReadSemaphore.Wait();

                        try
                        {
                            await _subscribe.ReceiveAsync(pmsg);
                        }
                        finally
                        {
                            ReadSemaphore.Release();

                            _lastSocketMsgCount++;
                        }

                        continue;
                    }

                    // Any other message kind ends the loop through the catch below.
                    throw new Exception($"Message type was not expected ({msg.GetMessageType()})");
                }
            }
            catch (Exception ex)
            {
                // Disposed is read before Dispose runs, so an error caused by an outside Dispose
                // closing the socket under the read is not reported, while other failures are.
                var disposed = Disposed;
                Dispose();
                WSocket.Kill();

                if (!disposed)
                {
                    OnException(new ExceptionReport { Info = new string[] { "ReadFromWS", ex.ToString() } });
                }
            }
        }
        /// <summary>
        /// Polling alternative to the WebSocket loop: each GET to read returns a JSON object whose
        /// values are arrays of HttpReadResult, and the whole batch is dispatched under
        /// ReadSemaphore. The loop ends only through disposal or an exception, and either way
        /// disposes the client in finally.
        /// </summary>
        async Task ReceiveFromREST()
        {
            InReceiveLoop.Value = true;
            try
            {
                var uri = new Uri(BaseAddress, "read");

                while (!Disposed)
                {
                    using (var response = await Client.GetAsync(uri))
                    {
                        var messages = await response.Content.ReadAsJsonAsync<Dictionary<string, HttpReadResult[]>>();

                        await ReadSemaphore.WaitAsync();

                        try
                        {
                            foreach (var to in messages)
                            {
                                foreach (var item in to.Value)
                                {
                                    // Each item takes exactly one path, checked in this order:
                                    // snapshot end, unsubscribe end, delete, else data; an item
                                    // with several flags set is handled by the first that matches.
                                    if (item.SnapshotComplete)
                                    {
                                        SnapshotComplete(item.SubId);
                                        continue;
                                    }

                                    if (item.UnsubscribeComplete)
                                    {
                                        UnsubscribeComplete(item.SubId);
                                        continue;
                                    }

                                    if (item.Delete)
                                    {
                                        await DeleteToSubs(item.SubId, item.Path);
                                        continue;
                                    }

                                    await DataToSubs(item.SubId, item.Path, item.Data);
                                }
                            }
                        }
                        finally
                        {
                            ReadSemaphore.Release();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Disposed)
                {
                    OnException(new ExceptionReport { Info = new string[] { "ReadFromREST", ex.ToString() } });
                }
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// This and the next three helpers drop items whose subscription id the manager does not
        /// hold.
        /// </summary>
        private void SnapshotComplete(int subId)
        {
            if (!_subscribe.Subscriptions.TryGetValue(subId, out var route))
            {
                return;
            }

            route.Subscription.SnapshotCompleted();
        }
        private void UnsubscribeComplete(int subId)
        {
            if (!_subscribe.Subscriptions.TryGetValue(subId, out var route))
            {
                return;
            }

            route.Subscription.UnsubscribeCompleted();
        }
        private async Task DataToSubs(int subId, string[] path, IFlexObject value)
        {
            if (!_subscribe.Subscriptions.TryGetValue(subId, out var route))
            {
                return;
            }

            // REST results carry no path id, so 0 is passed; the JSON value is wrapped as a
            // FlexPayload.
            await _subscribe.OnData(subId, 0, path, new FlexPayload(value));
        }
        private async Task DeleteToSubs(int subId, string[] path)
        {
            if (!_subscribe.Subscriptions.TryGetValue(subId, out var route))
            {
                return;
            }

            await _subscribe.OnDelete(subId, 0, path);
        }
        /// <summary>
        /// Bridge through which VSubscriptionManager sends subscribe and unsubscribe requests as
        /// HTTP calls against the adapter's base address and hub.
        /// </summary>
        class Subscriber : IVSubscriber
        {
            public Subscriber(VHttpClient adapter)
            {
                Adapter = adapter;
            }
            public string HubName => Adapter.CachedCredentials.TargetHubName;
            public VHttpClient Adapter { get; }
            /// <summary>
            /// PATCHes {type}/subscriptions/{hub}/{path}, reads the new subscription id from the
            /// JSON body, hands it to next and then makes sure a receive loop runs. The semaphore
            /// is held throughout, so no received message is dispatched before next has run. Any
            /// failure, including one thrown by next, is rethrown wrapped with the URL as its
            /// message.
            /// </summary>
            public async Task Subscribe(VTypes type, string[] path, Action<int> next)
            {
                var url = new Uri(Adapter.BaseAddress, $"{type.ToString()}/subscriptions/{Adapter.CachedCredentials.TargetHubName}/{string.Join("/", path)}").ToString();


                await Adapter.ReadSemaphore.WaitAsync();

                try
                {
                    using (var response = await Adapter.Client.PatchAsync(url))
                    {
                        response.EnsureSuccessStatusCode();

                        var id = await response.Content.ReadAsJsonAsync<int>();

                        next.Invoke(id);

                        CompleteSubscription();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(url, ex);
                }
                finally
                {
                    Adapter.ReadSemaphore.Release();
                }
            }
            /// <summary>
            /// Same flow as the path-based overload, but the subscription is described by
            /// SubscriptionOptions sent as a JSON body to subscriptions/{hub}.
            /// </summary>
            public async Task Subscribe(SubscriptionOptions parameters, Action<int> next)
            {
                var url = new Uri(Adapter.BaseAddress, $"subscriptions/{Adapter.CachedCredentials.TargetHubName}").ToString();

                await Adapter.ReadSemaphore.WaitAsync();

                try
                {
                    using (var response = await Adapter.Client.PatchJsonAsync(url, parameters))
                    {
                        response.EnsureSuccessStatusCode();

                        var id = await response.Content.ReadAsJsonAsync<int>();

                        next.Invoke(id);

                        CompleteSubscription();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(url, ex);
                }
                finally
                {
                    Adapter.ReadSemaphore.Release();
                }
            }
            /// <summary>
            /// Starts the receive loop on the first successful subscription; later calls find
            /// ReceiveTask set and do nothing. WebSockets need both the ReadByWebSockets feature
            /// from authentication and the connection option; otherwise REST polling is used.
            /// </summary>
            void CompleteSubscription()
            {
                if (Adapter.ReceiveTask == null)
                {
                    if (Adapter.EnabledFeatures.Contains("ReadByWebSockets") && Adapter.CachedCredentials.Options.ReadByWebSockets)
                    {
                        Adapter.StartWebSocketTask();

                        return;
                    }

                    Adapter.ReceiveTask = Task.Factory.StartNew(Adapter.ReceiveFromREST, CancellationToken.None, TaskCreationOptions.PreferFairness, TaskScheduler.Default).Unwrap();
                }
            }
            /// <summary>
            /// DELETEs {type}/{hub}/subscriptionid/{id} and returns the server's map from
            /// subscription id to path; a non-success status throws.
            /// </summary>
            public async Task<IDictionary<int, string[]>> Unsubscribe(VTypes type, int id, string[] path)
            {
                using (var response = await Adapter.Client.DeleteAsync(new Uri(Adapter.BaseAddress, $"{type.ToString()}/{Adapter.CachedCredentials.TargetHubName}/subscriptionid/{id}")))
                {
                    return await response.EnsureSuccessStatusCode().Content.ReadAsJsonAsync<Dictionary<int, string[]>>();
                }
            }
        }

        public string Name { get; }

        public Uri BaseAddress { get; private set; }
        private HttpClient Client { get; }
        private Func<Uri, string, string, Task<WebSocket>> WebSocketProvider { get; }
        private bool Disposed => DisposedState == 1;

        public bool EnableSquish { get; set; }
        /// <summary>
        /// Makes at most three auth calls. A result without Success can only come from the 302
        /// branch of InternalAuthenticate, since the other branch throws, so it is taken as a
        /// redirect: BaseAddress moves to EndPoint for the next try and for every later call. The
        /// counter drops in the loop test, so the reported remaining counts are 2, 1 and 0. On
        /// success the features and the auth response are kept for the socket and loop choice.
        /// </summary>
        async Task Authenticate()
        {
            int maxRedirects = 3;

            VAuthResponse authResponse = default;

            while (maxRedirects-- >= 1)
            {
                authResponse = await InternalAuthenticate(this.Client, BaseAddress, CachedCredentials);

                if (!authResponse.Success)
                {
                    OnException(new ExceptionReport { Info = new string[] { $"Client was redirected (redirects remaining = {maxRedirects})", $"Current address: " + BaseAddress.ToString(), $"Redirected to: " + authResponse.EndPoint }, DateTime = DateTime.UtcNow, Connected = true });

                    BaseAddress = new Uri(authResponse.EndPoint);

                    continue;
                }

                EnabledFeatures = new HashSet<string>(authResponse.Features ?? new string[] { });

                AuthResponse = authResponse;

                break;
            }
        }

        /// <summary>
        /// POSTs the credentials as JSON to auth, setting Version on the passed object. A 302
        /// returns its body, whose EndPoint must be non-empty, and leaves the client headers alone.
        /// Otherwise the status must be a success and Success true, or it throws; the cookies for
        /// baseAddress are joined as name=value pairs with ';' (a=1 and b=2 give "a=1;b=2") and,
        /// with the tab id, added to the client's default headers so later HTTP calls carry them.
        /// </summary>
        internal static async Task<VAuthResponse> InternalAuthenticate(HttpClient client, Uri baseAddress, UserCredentials credentials)
        {
            credentials.Version = 6u;

            using (var response = await client.PostAsJsonAsync(new Uri(baseAddress, "auth").ToString(), credentials, false))
            {
                if (response.StatusCode == HttpStatusCode.Found)
                {
                    var _authResponse = await response.Content.ReadAsJsonAsync<VAuthResponse>();
                    if (string.IsNullOrEmpty(_authResponse.EndPoint))
                        throw new Exception($"No EndPoint was obtained on 302");

                    return _authResponse;
                }

                var cookies = response.Cookies(baseAddress);

                var authResponse = await response.EnsureSuccessStatusCode().Content.ReadAsJsonAsync<VAuthResponse>();

                if (!authResponse.Success)
                {
                    throw new Exception(authResponse.Message);
                }

                authResponse.Cookie = string.Join(";", cookies.Select(x => (string.Join("=", new string[] { x.Key, x.Value }))));

                client.DefaultRequestHeaders.Add("Cookie", authResponse.Cookie);
                client.DefaultRequestHeaders.Add("tab-id", authResponse.TabId);

                return authResponse;
            }
        }

        internal HttpClient InternalHttpClient => this.Client;

        private HashSet<string> EnabledFeatures { get; set; }

        public Task<T> PeekState<T>(params string[] path)
        {
            return PeekAsync<T>(VTypes.State, CachedCredentials.TargetHubName, path);
        }
        public Task<T[]> PeekRequest<T>(params string[] path)
        {
            return PeekAsync<T[]>(VTypes.Request, CachedCredentials.TargetHubName, path);
        }
        /// <summary>
        /// GETs {type}/{hub}/{path} and follows at most two 302 Location redirects by hand, since
        /// the loop test pre-decrements from 3. Any non-success final status, a third 302 included,
        /// yields default(T) instead of throwing.
        /// </summary>
        private async Task<T> PeekAsync<T>(VTypes type, string hubName, params string[] path)
        {
            int maxRedirectCount = 3;

            var response = await Client.GetAsync(new Uri(BaseAddress, type.ToString() + "/" + hubName + "/" + string.Join("/", path)));

            while (--maxRedirectCount > 0 && response.StatusCode == HttpStatusCode.Found)
            {
                var uri = response.Headers.Location;
                response = await this.Client.GetAsync(uri);
            }

            if (!response.IsSuccessStatusCode)
            {
                return default;
            }

            return await response.Content.ReadAsJsonAsync<T>();
        }

        /// <summary>
        /// Blocks until the delete ends; Task.Run keeps the awaited calls off the caller's
        /// synchronization context while Wait blocks it.
        /// </summary>
        public void DeleteState(Delete delete)
        {
            Task.Run(async () =>
            {
                return await DeleteStateAsync(delete.PathParts);
            }).Wait();
        }
        public void State(State state)
        {
            Write(state.GetMessageType().ToString(), state.Payload.Data, state.PathParts);
        }
        public void Pulse(Pulse pipe)
        {
            Write(pipe.GetMessageType().ToString(), pipe.Payload.Data, pipe.PathParts);
        }
        public void Request(Request queue)
        {
            Write(queue.GetMessageType().ToString(), queue.Payload.Data, queue.PathParts);
        }
        /// <summary>
        /// Synchronous wrapper behind every State, Pulse and Request overload, which pass either
        /// the message's type name or the method name as the first URL segment. The PUT runs on the
        /// thread pool and .Result blocks until it ends, so HTTP errors surface wrapped in an
        /// AggregateException.
        /// </summary>
        private string Write(string messageType, object data, params string[] path)
        {
            return Task.Run(async () =>
            {
                return await WriteAsync(messageType, data, path);
            }).Result;
        }

        public void State<T>(T data, params string[] path)
        {
            Write(nameof(State), data, path);
        }
        public void Pulse<T>(T data, params string[] path)
        {
            Write(nameof(Pulse), data, path);
        }
        public void Request<T>(T data, params string[] path)
        {
            Write(nameof(Request), data, path);
        }

        /// <summary>
        /// PUTs data serialized with Newtonsoft.Json to {messageType}/{hub}/{path}: State with hub
        /// h and path a, b gives State/h/a/b under BaseAddress. A non-success status throws; the
        /// reply is read as a JSON string.
        /// </summary>
        private async Task<string> WriteAsync(string messageType, object data, params string[] path)
        {
            var uri = new Uri(BaseAddress, $"{messageType}/{CachedCredentials.TargetHubName}/{string.Join("/", path)}").ToString();

            using (var response = await Client.PutAsStringAsync(uri, Newtonsoft.Json.JsonConvert.SerializeObject(data)))
            {
                return await response.EnsureSuccessStatusCode().Content.ReadAsJsonAsync<string>();
            }
        }

        public void DeleteState(params string[] path)
        {
            Task.Run(async () =>
            {
                return await DeleteStateAsync(path);
            }).Wait();
        }

        /// <summary>
        /// Unlike WriteAsync, the status is not checked; the body is read as a JSON string whatever
        /// it holds.
        /// </summary>
        public async Task<string> DeleteStateAsync(params string[] path)
        {
            using (var response = await Client.DeleteAsync(new Uri(BaseAddress, $"state/{CachedCredentials.TargetHubName}/{string.Join("/", path)}").ToString()))
            {
                return await response.Content.ReadAsJsonAsync<string>();
            }
        }

        /// <summary>
        /// DELETEs queue/{hub}/{path}?count={count} and waits for it; the response is neither
        /// checked nor read.
        /// </summary>
        public void Dequeue(int count, params string[] path)
        {
            Task.Run(async () =>
            {
                return await Client.DeleteAsync(new Uri(BaseAddress, $"queue/{CachedCredentials.TargetHubName}/{string.Join("/", path)}?count={count}").ToString());
            }).Wait();
        }

        /// <summary>
        /// Hands the path straight back to the callback on the calling thread.
        /// </summary>
        public void GetStoredPath(VPath storedPath, Action<VPath> onStore)
        {
            onStore(storedPath);
        }

        /// <summary>
        /// Log entries go out through OnException alongside errors, with the exception text in the
        /// last Info slot, null when there is none.
        /// </summary>
        public void Log(string loggerName, string logLevel, string message, Exception exception = null)
        {
            OnException(new ExceptionReport { DateTime = DateTime.UtcNow, Connected = true, Info = new string[] { loggerName, logLevel, message, exception?.ToString() } });
        }

        /// <summary>
        /// One entry of a REST read batch. The three flags use DefaultValueHandling.Ignore, so
        /// false values are left out when serialized and a missing flag reads as false.
        /// </summary>
        struct HttpReadResult
        {
            public int SubId { get; set; }
            [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
            public bool Delete { get; set; }
            [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
            public bool SnapshotComplete { get; set; }
            [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
            public bool UnsubscribeComplete { get; set; }
            public string[] Path { get; set; }
            public IFlexObject Data { get; set; }
        }
    }
}
