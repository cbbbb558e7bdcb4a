// Stand-in for the V.DB hub server (see Program.cs): the store, the routes and the transports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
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
        enum Store { State, Pulse, Request }

        class Item
        {
            public MessageTypes Type;
            public int SubId;
            public string[] Path;
            public JToken Data;
        }

        class Session
        {
            public string Id, TabId;
            public Channel<Item> Outbox = Channel.CreateUnbounded<Item>();
            public Dictionary<string, int> PathIds = new Dictionary<string, int>();
            public volatile bool PingPending;
        }

        class Sub
        {
            public int Id;
            public Session Session;
            public string Hub;
            public VTypes Type;
            public string[] Pattern;
            public Store Store => Type == VTypes.Pulse || Type == VTypes.Struct ? Store.Pulse : Type == VTypes.Request || Type == VTypes.Queue ? Store.Request : Store.State;
        }

        readonly HubOptions _options;
        readonly object _gate = new object();
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly Dictionary<int, Sub> _subs = new Dictionary<int, Sub>();
        readonly Dictionary<string, (string[] Path, JToken Value)> _states = new Dictionary<string, (string[], JToken)>();
        readonly Dictionary<string, (string[] Path, List<JToken> Items)> _queues = new Dictionary<string, (string[], List<JToken>)>();
        int _nextSub, _nextOrder;

        public Hub(HubOptions options)
        {
            _options = options;
        }

        static string Key(string hub, IEnumerable<string> path) => hub + ":" + string.Join("/", path);

        /// <summary>"*" in the pattern matches any one segment; a prefix match lets the path go deeper.</summary>
        static bool Match(string[] pattern, string[] path, bool prefix)
        {
            if (path.Length < pattern.Length || (!prefix && path.Length != pattern.Length))
                return false;
            for (int i = 0; i < pattern.Length; i++)
                if (pattern[i] != "*" && pattern[i] != path[i])
                    return false;
            return true;
        }

        IEnumerable<string[]> StatePaths(string hub) => _states.Where(x => x.Key.StartsWith(hub + ":")).Select(x => x.Value.Path);

        /// <summary>The state at the path with every state below it set in as members.</summary>
        JToken Compose(string hub, string[] path)
        {
            _states.TryGetValue(Key(hub, path), out var own);
            var children = StatePaths(hub).Where(x => x.Length > path.Length && Match(path, x, true)).OrderBy(x => x.Length).ToList();
            if (children.Count == 0)
                return own.Value;
            var result = own.Value as JObject == null ? new JObject() : (JObject)own.Value.DeepClone();
            foreach (var child in children)
            {
                var target = result;
                for (int i = path.Length; i < child.Length - 1; i++)
                    target = target[child[i]] as JObject ?? (JObject)(target[child[i]] = new JObject());
                target[child[^1]] = _states[Key(hub, child)].Value.DeepClone();
            }
            return result;
        }

        void Send(Sub sub, MessageTypes type, string[] path, JToken data = null)
            => sub.Session.Outbox.Writer.TryWrite(new Item { Type = type, SubId = sub.Id, Path = path, Data = data });

        /// <summary>Sends each changed object path of a state subscription its value, or a delete.</summary>
        void NotifyStates(string hub, IEnumerable<string[]> changed)
        {
            foreach (var sub in _subs.Values.Where(x => x.Hub == hub && x.Store == Store.State))
            {
                foreach (var path in changed.Where(x => Match(sub.Pattern, x, true)).Select(x => x.Take(sub.Pattern.Length).ToArray()).DistinctBy(x => string.Join("/", x)))
                {
                    var value = Compose(hub, path);
                    Send(sub, value == null ? MessageTypes.Delete : MessageTypes.State, path, value);
                }
            }
        }

        /// <summary>A null state deletes the path and everything below it.</summary>
        void PutState(string hub, string[] path, JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
            {
                DeleteStates(hub, path);
                return;
            }
            _states[Key(hub, path)] = (path, value);
            NotifyStates(hub, new[] { path });
        }

        int DeleteStates(string hub, string[] pattern)
        {
            var removed = StatePaths(hub).Where(x => Match(pattern, x, true)).ToList();
            foreach (var path in removed)
                _states.Remove(Key(hub, path));
            NotifyStates(hub, removed);
            return removed.Count;
        }

        void PutPulse(string hub, string[] path, JToken value)
        {
            foreach (var sub in _subs.Values.Where(x => x.Hub == hub && x.Store == Store.Pulse && Match(x.Pattern, path, false)))
                Send(sub, MessageTypes.Pulse, path, value);
        }

        void PutRequest(string hub, string[] path, JToken value)
        {
            if (hub == "Order" && Execute(hub, path, value))
                return;
            var key = Key(hub, path);
            if (!_queues.ContainsKey(key))
                _queues[key] = (path, new List<JToken>());
            _queues[key].Items.Add(value);
            foreach (var sub in _subs.Values.Where(x => x.Hub == hub && x.Store == Store.Request && Match(x.Pattern, path, false)))
                Send(sub, MessageTypes.Request, path, value);
        }

        /// <summary>
        /// The host's order executor: a request at source/Create/channel/account opens an order, one
        /// at source/List/channel/account/order/symbol changes it (a null request cancels it). The
        /// result is pulsed on the request's path, then the order's state is written under List.
        /// </summary>
        bool Execute(string hub, string[] path, JToken request)
        {
            string[] statePath;
            JObject state = null;
            if (path.Length == 4 && path[1] == "Create")
            {
                state = (JObject)request.DeepClone();
                var id = (string)state["OrderID"];
                state["OrderID"] = string.IsNullOrEmpty(id) ? id = (++_nextOrder).ToString() : id;
                state["Status"] = "New";
                statePath = new[] { "List", path[2], path[3], id, (string)state["Symbol"] };
            }
            else if (path.Length == 6 && path[1] == "List")
            {
                statePath = path.Skip(1).ToArray();
                if (_states.TryGetValue(Key(hub, statePath), out var order))
                {
                    state = (JObject)order.Value.DeepClone();
                    if (request.Type == JTokenType.Null)
                        state["Status"] = "Canceled";
                    else
                    {
                        state.Merge(request);
                        state["Status"] = "Replaced";
                    }
                }
            }
            else
                return false;
            PutPulse(hub, path, JObject.FromObject(new { Success = state != null, Message = state == null ? "Unknown order" : "OK", Path = statePath }));
            if (state != null)
                PutState(hub, statePath, state);
            return true;
        }

        int Subscribe(Session session, string hub, VTypes type, string[] pattern)
        {
            var sub = new Sub { Id = ++_nextSub, Session = session, Hub = hub, Type = type, Pattern = pattern };
            _subs[sub.Id] = sub;
            if (sub.Store == Store.State && type != VTypes.Realtime)
            {
                foreach (var path in StatePaths(hub).Where(x => Match(pattern, x, true)).Select(x => x.Take(pattern.Length).ToArray()).DistinctBy(x => string.Join("/", x)).ToList())
                    Send(sub, MessageTypes.State, path, Compose(hub, path));
            }
            if (sub.Store == Store.Request)
            {
                foreach (var queue in _queues.Where(x => x.Key.StartsWith(hub + ":") && Match(pattern, x.Value.Path, false)).Select(x => x.Value).ToList())
                    foreach (var item in queue.Items)
                        Send(sub, MessageTypes.Request, queue.Path, item);
            }
            Send(sub, MessageTypes.SnapshotComplete, pattern);
            return sub.Id;
        }

        void Drop(Session session)
        {
            foreach (var sub in _subs.Values.Where(x => x.Session == session).ToList())
                _subs.Remove(sub.Id);
        }
    }
}
