// Stand-in for the V.DB hub server (see Program.cs): HTTP routes, REST polling and the WebSocket.
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using V.DB;
using V.DB.Messages;

namespace VDbHub
{
    public partial class Hub
    {
        const string Cookie = "vdb-session";

        static Task Json(HttpContext context, object value, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Routes: POST auth; GET read; ws/{hub}; PUT {State|Pulse|Request}/{hub}/{path};
        /// GET {type}/{hub}/{path}; PATCH {type}/subscriptions/{hub}/{path};
        /// DELETE {type}/{hub}/subscriptionid/{id}, state/{hub}/{path}, queue/{hub}/{path}?count=n.
        /// </summary>
        public async Task Handle(HttpContext context)
        {
            var seg = context.Request.Path.Value.Trim('/').Split('/');
            var method = context.Request.Method;
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var value = body.Length == 0 ? null : JToken.Parse(body);
            if (seg[0] == "auth" && method == "POST")
            {
                await Auth(context, value);
                return;
            }
            Session session;
            lock (_gate)
                _sessions.TryGetValue(context.Request.Cookies[Cookie] ?? "", out session);
            if (session == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            if (seg[0] == "read" && method == "GET")
            {
                await Read(context, session);
                return;
            }
            if (seg[0] == "ws" && context.WebSockets.IsWebSocketRequest)
            {
                await Socket(session, await context.WebSockets.AcceptWebSocketAsync());
                return;
            }
            if (seg.Length < 3)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var type = Enum.Parse<VTypes>(seg[0], true);
            object answer = null;
            lock (_gate)
            {
                if (method == "PATCH" && seg[1] == "subscriptions")
                    answer = Subscribe(session, seg[2], type, seg.Skip(3).ToArray());
                else if (method == "DELETE" && seg.Length == 4 && seg[2] == "subscriptionid")
                {
                    _subs.Remove(int.Parse(seg[3]), out var sub);
                    if (sub != null)
                        Send(sub, MessageTypes.UnsubscribeComplete, sub.Pattern);
                    answer = sub == null ? new JObject() : new JObject { [sub.Id.ToString()] = new JArray(sub.Pattern) };
                }
                else if (method == "DELETE" && seg[0] == "queue")
                {
                    if (_queues.TryGetValue(Key(seg[1], seg.Skip(2)), out var queue))
                        queue.Items.RemoveRange(0, Math.Min(int.Parse(context.Request.Query["count"]), queue.Items.Count));
                    answer = "";
                }
                else if (method == "DELETE")
                    answer = DeleteStates(seg[1], seg.Skip(2).ToArray()).ToString();
                else if (method == "PUT")
                {
                    var path = seg.Skip(2).ToArray();
                    if (type == VTypes.State)
                        PutState(seg[1], path, value);
                    else if (type == VTypes.Pulse)
                        PutPulse(seg[1], path, value);
                    else
                        PutRequest(seg[1], path, value);
                    answer = string.Join("/", path);
                }
                else if (method == "GET")
                    answer = Peek(seg[1], type, seg.Skip(2).ToArray());
            }
            await (answer == null ? Json(context, null, 404) : Json(context, answer));
        }

        /// <summary>State: the first object path that matches, composed; requests: the queued items.</summary>
        JToken Peek(string hub, VTypes type, string[] pattern)
        {
            if (type == VTypes.Request)
                return new JArray(_queues.Where(x => x.Key.StartsWith(hub + ":") && Match(pattern, x.Value.Path, false)).SelectMany(x => x.Value.Items));
            var path = StatePaths(hub).FirstOrDefault(x => Match(pattern, x, true));
            return path == null ? null : Compose(hub, path.Take(pattern.Length).ToArray());
        }

        async Task Auth(HttpContext context, JToken credentials)
        {
            if (_options.RedirectTo != null)
            {
                await Json(context, new { Success = false, EndPoint = _options.RedirectTo }, 302);
                return;
            }
            if (string.IsNullOrEmpty((string)credentials?["User"]))
            {
                await Json(context, new { Success = false, Message = "User required" });
                return;
            }
            var session = new Session { Id = Guid.NewGuid().ToString("N"), TabId = Guid.NewGuid().ToString("N") };
            lock (_gate)
                _sessions[session.Id] = session;
            context.Response.Cookies.Append(Cookie, session.Id, new CookieOptions { Path = "/", HttpOnly = true });
            await Json(context, new { Success = true, session.TabId, Features = _options.WebSockets ? new[] { "ReadByWebSockets" } : new string[0] });
        }

        /// <summary>Long poll: waits up to two seconds for traffic and returns it keyed by session.</summary>
        async Task Read(HttpContext context, Session session)
        {
            using (var wait = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted))
            {
                wait.CancelAfter(2000);
                try { await session.Outbox.Reader.WaitToReadAsync(wait.Token); } catch (OperationCanceledException) { }
            }
            var items = new JArray();
            while (session.Outbox.Reader.TryRead(out var item))
            {
                var result = new JObject { ["SubId"] = item.SubId, ["Path"] = new JArray(item.Path), ["Data"] = item.Data };
                if (item.Type == MessageTypes.Delete || item.Type == MessageTypes.SnapshotComplete || item.Type == MessageTypes.UnsubscribeComplete)
                    result[item.Type.ToString()] = true;
                items.Add(result);
            }
            await Json(context, new JObject { [session.Id] = items });
        }

        /// <summary>
        /// Sends the session's traffic as binary frames, announcing each path id once, and pings the
        /// client with an empty payload; a client that has not answered one ping by the next is
        /// dropped with its subscriptions.
        /// </summary>
        async Task Socket(Session session, WebSocket socket)
        {
            using var stop = new CancellationTokenSource();
            var receive = Task.Run(async () =>
            {
                var buffer = new byte[1024];
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result;
                    var message = new MemoryStream();
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    if (Protocol.ReadByte(message.GetBuffer(), Protocol.ClientFields.MessageType) == (byte)MessageTypes.Ping)
                        session.PingPending = false;
                }
                stop.Cancel();
            });
            var ping = Task.Run(async () =>
            {
                session.PingPending = false;
                while (!stop.IsCancellationRequested)
                {
                    if (session.PingPending)
                    {
                        lock (_gate)
                            Drop(session);
                        stop.Cancel();
                        break;
                    }
                    session.PingPending = true;
                    session.Outbox.Writer.TryWrite(new Item { Type = MessageTypes.Ping });
                    try { await Task.Delay(_options.PingInterval, stop.Token); } catch (OperationCanceledException) { }
                }
            });
            try
            {
                await foreach (var item in session.Outbox.Reader.ReadAllAsync(stop.Token))
                {
                    if (item.Type != MessageTypes.Ping && !session.PathIds.ContainsKey(string.Join("/", item.Path)))
                    {
                        var id = session.PathIds[string.Join("/", item.Path)] = session.PathIds.Count + 1;
                        await SendFrame(socket, MessageTypes.Path, id, 0, new JArray(item.Path));
                    }
                    await SendFrame(socket, item.Type, item.Type == MessageTypes.Ping ? 0 : session.PathIds[string.Join("/", item.Path)], item.SubId, item.Data);
                }
            }
            catch (Exception) { }
            if (socket.State == WebSocketState.Open)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            await Task.WhenAny(receive, Task.Delay(1000));
        }

        static Task SendFrame(WebSocket socket, MessageTypes type, int pathId, int subId, JToken data)
        {
            var payload = data == null || type == MessageTypes.Ping || type == MessageTypes.SnapshotComplete || type == MessageTypes.UnsubscribeComplete || type == MessageTypes.Delete
                ? new byte[0] : Encoding.UTF8.GetBytes(data.ToString(Formatting.None));
            var frame = new byte[Protocol.ServerHeaderSize + payload.Length];
            Protocol.WriteByte(frame, Protocol.ServerFields.MessageType, (byte)type);
            Protocol.WriteInt(frame, Protocol.ServerFields.PathId, pathId);
            Protocol.WriteInt(frame, Protocol.ServerFields.SubscriptionId, subId);
            Protocol.WriteInt(frame, Protocol.ServerFields.PayloadLength, payload.Length);
            payload.CopyTo(frame, Protocol.ServerHeaderSize);
            return socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None);
        }
    }
}
