// Stand-in for the QUAREVIA order gateway, which can't be had. It listens on 127.0.0.1 over the NETS
// replacement (stubs/Nets) and speaks the gateway XML of the client's own schema (document "O", C2S
// requests and S2C answers as payload type 4). It logs the traders it is given on and hands out their
// accounts; answers the list queries (QLIST) from the tables it keeps (order enablements, disallowed
// trading interfaces, balances, current day fills...) with the columns asked for and the filter applied;
// places, modifies and cancels orders, fills them against the prices it publishes, and reports each step
// as an ORDEREVENT with its transactions and trades; tells the accounts of position and balance changes
// and of (de)authorization through ENVCHANGE; and logs off. The XML is read and written with the client
// library's own schema classes (GatewayXmlSchema.cs). Going down, it ends its connections as lost ones,
// so its clients fail over to the next gateway address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Nets;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QuareviaServers
{
    public sealed class GatewayServer : IDisposable
    {
        /// <summary>NETS message type of the gateway XML (PayloadDataType.Gateway).</summary>
        private const int GATEWAY_PAYLOAD = 4;
        private const uint GATEWAY_SUBSYSTEM = 4;
        /// <summary>The disconnect code of a connection that timed out (NetsDisconnectCode.TimedOut).</summary>
        private const uint DISCONNECT_TIMED_OUT = 1;

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(GatewayXmlRoot));
        private static readonly XmlSerializerNamespaces _noNamespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) });

        public sealed class Account
        {
            public int Id;
            public int FcmId;
            public string FcmName;
            public string Name;
            public bool Authorized = true;
            public decimal Balance;
            public string Currency = "USD";
        }

        private sealed class Trader
        {
            public string Name;
            public string Password;
            public int Id;
            public readonly List<Account> Accounts = new List<Account>();
        }

        private sealed class Order
        {
            public string Id;
            public GatewayPlaceOrder PlaceOrder;
            public GatewayOrderState State;
            public int Size;
            public int FilledSize;
            public decimal FilledValue;
            public int FillCount;
            public string TimeFirst;
            public string TimeLast;
            public readonly List<GatewayTransactionState> Transactions = new List<GatewayTransactionState>();

            public bool Working
            {
                get { return State == GatewayOrderState.Placed; }
            }
        }

        private readonly object _sync = new object();
        private readonly IntPtr _group;
        private readonly IntPtr _subsystem;
        private readonly uint _listener;
        private readonly Thread _dispatcher;
        private volatile bool _stopped;
        private readonly Dictionary<string, Trader> _traders = new Dictionary<string, Trader>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The logged on connections: NETS session id to gateway session id and trader.</summary>
        private readonly Dictionary<uint, KeyValuePair<int, Trader>> _sessions = new Dictionary<uint, KeyValuePair<int, Trader>>();
        private readonly HashSet<uint> _connections = new HashSet<uint>();
        private readonly Dictionary<string, Order> _orders = new Dictionary<string, Order>();
        private readonly Dictionary<string, decimal> _prices = new Dictionary<string, decimal>();
        private readonly List<Dictionary<string, string>> _fills = new List<Dictionary<string, string>>();
        private readonly List<Dictionary<string, string>> _orderEnablements = new List<Dictionary<string, string>>();
        private readonly List<Dictionary<string, string>> _allowedInstruments = new List<Dictionary<string, string>>();
        private readonly List<KeyValuePair<int, int>> _disallowedInterfaces = new List<KeyValuePair<int, int>>();
        private int _lastSessionId;
        private int _lastId;

        /// <summary>Listens on 127.0.0.1 at a free port (<see cref="Port"/>).</summary>
        public GatewayServer()
        {
            int error;
            _group = NetsLibrary.InitializeGroup("GatewayServer", 0, null, out error);
            _subsystem = NetsLibrary.StartSubsystem(_group, GATEWAY_SUBSYSTEM, "Gateway", onMessage, out error);
            _listener = NetsLibrary.CreateListeningSession(_subsystem, 0, BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0), out error);
            if (error != ErrorCodes.Success)
            {
                throw new InvalidOperationException(NetsLibrary.GetErrorText(error, 0));
            }
            Port = NetsLibrary.GetListeningPort(_subsystem, _listener);
            var messages = new AutoResetEvent(false) { SafeWaitHandle = NetsLibrary.GetMsgEvent(_subsystem) };
            _dispatcher = new Thread(() =>
            {
                while (!_stopped)
                {
                    messages.WaitOne(100);
                    NetsLibrary.DispatchWaitingMsgs(_subsystem, -1);
                }
            }) { IsBackground = true, Name = "GatewayServer" };
            _dispatcher.Start();
        }

        public int Port { get; private set; }

        #region What the server is given

        public void AddTrader(string name, string password, int traderId)
        {
            lock (_sync)
            {
                _traders[name] = new Trader { Name = name, Password = password, Id = traderId };
            }
        }

        public void AddAccount(string traderName, Account account)
        {
            lock (_sync)
            {
                _traders[traderName].Accounts.Add(account);
            }
        }

        /// <summary>Lets an account trade a symbol, whose prices have the given number of decimals.</summary>
        public void AllowInstrument(int accountId, string symbol, int displayPriceScale)
        {
            lock (_sync)
            {
                _allowedInstruments.Add(row("acctid", text(accountId), "instrument", symbol, "displaypricescale", text(displayPriceScale)));
            }
        }

        /// <summary>The orders the accounts of an FCM may place for a symbol, as "ordertype:modifiersHex.durationsHex;..." (and "algo").</summary>
        public void SetOrderEnablements(int fcmId, string symbol, string enablements)
        {
            lock (_sync)
            {
                _orderEnablements.Add(row("fcmid", text(fcmId), "instrument", symbol, "enablement", enablements));
            }
        }

        /// <summary>Takes a trading interface (by its element id) away from the accounts of an FCM.</summary>
        public void DisallowTradingInterface(int fcmId, int tradingInterfaceElementId)
        {
            lock (_sync)
            {
                _disallowedInterfaces.Add(new KeyValuePair<int, int>(fcmId, tradingInterfaceElementId));
            }
        }

        /// <summary>Publishes the price of a symbol; working orders that it reaches are filled at it.</summary>
        public void SetPrice(string symbol, decimal price)
        {
            lock (_sync)
            {
                _prices[symbol] = price;
                foreach (Order order in _orders.Values.Where(o => o.Working && o.PlaceOrder.FullGatewayName == symbol).ToList())
                {
                    tryFill(order);
                }
            }
        }

        /// <summary>Gives an account to its trader or takes it away, and tells the trader's connections.</summary>
        public void SetAuthorization(int accountId, bool authorized)
        {
            lock (_sync)
            {
                foreach (Trader trader in _traders.Values)
                {
                    Account account = trader.Accounts.FirstOrDefault(a => a.Id == accountId);
                    if (account == null)
                    {
                        continue;
                    }
                    account.Authorized = authorized;
                    sendToTrader(trader, new GatewayEnvironmentChange
                    {
                        ChangeType = "account_authorization",
                        MessageId = nextId(),
                        IsLastChunk = GatewayBoolean.True,
                        FCMs = fcms(new[] { account }),
                        AdditionalData = new[] { GatewayDataList.FromRows("account_authorization", new[] { "gwacctid", "authorized" },
                            new[] { new[] { text(accountId), authorized ? "1" : "0" } }) }
                    });
                }
            }
        }

        /// <summary>The traders logged on now.</summary>
        public int ConnectionCount
        {
            get { lock (_sync) return _sessions.Count; }
        }

        #endregion

        #region Transport

        private bool onMessage(uint sessionId, int msgType, byte[] data)
        {
            if (msgType == SystemMessages.SessionAccepted)
            {
                lock (_sync)
                {
                    _connections.Add(BitConverter.ToUInt32(data, 0));
                }
                return true;
            }
            if (msgType == SystemMessages.Error)
            {
                lock (_sync)
                {
                    _sessions.Remove(sessionId);
                    _connections.Remove(sessionId);
                }
                return true;
            }
            if (msgType != GATEWAY_PAYLOAD)
            {
                return true;
            }
            GatewayXmlRoot root;
            using (var reader = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                root = (GatewayXmlRoot)_serializer.Deserialize(reader);
            }
            var request = root.Item as GatewayClientToServer;
            if (request != null)
            {
                lock (_sync)
                {
                    try
                    {
                        serve(sessionId, request.Item);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("GatewayServer: " + request.Item.GetType().Name + " failed: " + e);
                    }
                }
            }
            return true;
        }

        private void send(uint netsSession, int gatewaySession, GatewayServerToClient.ResponseBase message)
        {
            var root = new GatewayXmlRoot(new GatewayServerToClient { SessionId = text(gatewaySession), Item = message });
            var output = new StringBuilder();
            using (var writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                _serializer.Serialize(writer, root, _noNamespaces);
            }
            NetsLibrary.SendMessage(_subsystem, netsSession, GATEWAY_PAYLOAD, Encoding.ASCII.GetBytes(output.ToString()));
        }

        private void sendToTrader(Trader trader, GatewayServerToClient.ResponseBase message)
        {
            foreach (var session in _sessions.Where(s => s.Value.Value == trader).ToList())
            {
                send(session.Key, session.Value.Key, message);
            }
        }

        /// <summary>
        /// Goes down: every connection ends as a lost one (timed out, not a normal disconnect), so
        /// the clients fail over; the server no longer accepts new ones.
        /// </summary>
        public void Dispose()
        {
            _stopped = true;
            lock (_sync)
            {
                foreach (uint connection in _connections)
                {
                    NetsLibrary.CloseSession(_subsystem, connection, DISCONNECT_TIMED_OUT);
                }
                _connections.Clear();
                _sessions.Clear();
            }
            NetsLibrary.StopSubsystem(_subsystem);
            NetsLibrary.UninitializeGroup(_group);
        }

        #endregion

        #region Requests

        private void serve(uint netsSession, GatewayClientToServer.RequestBase request)
        {
            var logon = request as GatewayLogOn;
            if (logon != null)
            {
                logOn(netsSession, logon);
                return;
            }
            KeyValuePair<int, Trader> session;
            if (!_sessions.TryGetValue(netsSession, out session))
            {
                send(netsSession, 0, new GatewayClientMessage { Id = nextId(), When = now(), ErrorCode = "1", Message = new GatewayMessage { Severity = GatewayMessageSeverity.Error, Text = "Not logged on." } });
                return;
            }
            if (request is GatewayLogOff)
            {
                _sessions.Remove(netsSession);
                send(netsSession, session.Key, new GatewayLogOffAck { Success = GatewayBoolean.True });
            }
            else if (request is GatewayQuery)
            {
                answer(netsSession, session.Key, session.Value, (GatewayQuery)request);
            }
            else if (request is GatewayOrderAction)
            {
                act(session.Value, ((GatewayOrderAction)request).Item);
            }
        }

        private void logOn(uint netsSession, GatewayLogOn logon)
        {
            string name = logon.Source == null ? null : logon.Source.UserName;
            Trader trader;
            if (name == null || !_traders.TryGetValue(name, out trader) || trader.Password != logon.Password)
            {
                send(netsSession, 0, new GatewayLogOnAck { Success = GatewayBoolean.False, IsLastChunk = GatewayBoolean.True, Message = "Invalid user name or password." });
                return;
            }
            int sessionId = ++_lastSessionId;
            _sessions[netsSession] = new KeyValuePair<int, Trader>(sessionId, trader);
            send(netsSession, sessionId, new GatewayLogOnAck
            {
                Success = GatewayBoolean.True,
                TraderId = text(trader.Id),
                IsLastChunk = GatewayBoolean.True,
                FCMs = fcms(trader.Accounts.Where(a => a.Authorized))
            });
        }

        private static GatewayFcm[] fcms(IEnumerable<Account> accounts)
        {
            return accounts.GroupBy(a => a.FcmId).Select(g => new GatewayFcm
            {
                FcmId = text(g.Key),
                FcmName = g.First().FcmName,
                FcmType = GatewayFcmType.Futures,
                FcmClass = GatewayFcmClass.Broker,
                Accounts = g.Select(a => new GatewayAccount
                {
                    AccountId = new GatewayAccountId { Value = text(a.Id) },
                    FcmAccountId = a.Name,
                    Name = a.Name,
                    PreviousCloseDate = DateTime.UtcNow.Date.AddDays(-1).ToGatewayString()
                }).ToArray()
            }).ToArray();
        }

        #endregion

        #region Queries

        private void answer(uint netsSession, int sessionId, Trader trader, GatewayQuery query)
        {
            var response = new GatewayQueryResponse { QueryId = query.QueryId, IsLastChunk = GatewayBoolean.True };
            var orderQuery = query.Item as GatewayQueryCurrentDayOrder;
            var list = query.Item as QLISTType;
            if (orderQuery != null)
            {
                var accounts = new HashSet<string>((orderQuery.AccountIds ?? new GatewayAccountId[0]).Select(a => a.Value));
                response.Items = _orders.Values
                    .Where(o => accountsOf(trader).Contains(o.PlaceOrder.AccountId.Value) && (accounts.Count == 0 || accounts.Contains(o.PlaceOrder.AccountId.Value)))
                    .Where(o => orderQuery.Filter != GatewayOrderStatusSimpleFilter.Live || o.Working)
                    .Select(status).ToArray();
            }
            else if (list != null)
            {
                List<Dictionary<string, string>> rows = table(trader, list.qtype);
                if (rows == null)
                {
                    response.ErrorCode = "1";
                    response.Message = "Unknown query type " + list.qtype;
                }
                else
                {
                    var accounts = new HashSet<string>((list.ACCTID ?? new GatewayAccountId[0]).Select(a => a.Value));
                    string[] columns = (list.QCOLUMN ?? new QCOLUMNType[0]).Where(c => c != null).Select(c => c.name).ToArray();
                    if (columns.Length == 0)
                    {
                        columns = rows.SelectMany(r => r.Keys).Distinct().ToArray();
                    }
                    var selected = rows.Where(r => accounts.Count == 0 || accounts.Contains(value(r, "gwacctid")) || accounts.Contains(value(r, "acctid")))
                        .Where(r => list.QLISTFLT == null || matches(r, list.QLISTFLT.QFLTEXPR));
                    response.Items = new object[] { GatewayDataList.FromRows(list.qtype, columns, selected.Select(r => columns.Select(c => value(r, c)))) };
                }
            }
            send(netsSession, sessionId, response);
        }

        private static string value(Dictionary<string, string> row, string column)
        {
            string result;
            return row.TryGetValue(column, out result) ? result : string.Empty;
        }

        private static bool matches(Dictionary<string, string> row, QFLTEXPRType expression)
        {
            if (expression == null || expression.Item == null)
            {
                return true;
            }
            var leaf = expression.Item as QFLTLEAFType;
            if (leaf != null)
            {
                int order = compare(value(row, leaf.colname), leaf.value);
                switch (leaf.leafop)
                {
                    case QFLTLEAFTypeLeafop.EQ: return order == 0;
                    case QFLTLEAFTypeLeafop.NE: return order != 0;
                    case QFLTLEAFTypeLeafop.LT: return order < 0;
                    case QFLTLEAFTypeLeafop.LE: return order <= 0;
                    case QFLTLEAFTypeLeafop.GT: return order > 0;
                    default: return order >= 0;
                }
            }
            var node = (QFLTNODEType)expression.Item;
            var children = node.QFLTEXPR ?? new QFLTEXPRType[0];
            switch (node.nodeop)
            {
                case QFLTNODETypeNodeop.OR: return children.Any(c => matches(row, c));
                case QFLTNODETypeNodeop.NOT: return !children.All(c => matches(row, c));
                default: return children.All(c => matches(row, c));
            }
        }

        private static int compare(string left, string right)
        {
            decimal l, r;
            if (decimal.TryParse(left, NumberStyles.Number, CultureInfo.InvariantCulture, out l) && decimal.TryParse(right, NumberStyles.Number, CultureInfo.InvariantCulture, out r))
            {
                return l.CompareTo(r);
            }
            return string.CompareOrdinal(left, right);
        }

        private static HashSet<string> accountsOf(Trader trader)
        {
            return new HashSet<string>(trader.Accounts.Where(a => a.Authorized).Select(a => text(a.Id)));
        }

        /// <summary>The rows of a list query of the trader's accounts; null for a list the gateway doesn't keep.</summary>
        private List<Dictionary<string, string>> table(Trader trader, string listType)
        {
            IEnumerable<Account> accounts = trader.Accounts.Where(a => a.Authorized);
            switch (listType)
            {
                case "orderenablements":
                    var fcmIds = new HashSet<string>(accounts.Select(a => text(a.FcmId)));
                    return _orderEnablements.Where(r => fcmIds.Contains(r["fcmid"])).ToList();
                case "allowedinstruments":
                    return _allowedInstruments.Where(r => accountsOf(trader).Contains(r["acctid"])).ToList();
                case "getalloweddata":
                    // The trader sees the quotes of what its accounts may trade.
                    return _allowedInstruments.Where(r => accountsOf(trader).Contains(r["acctid"])).GroupBy(r => r["instrument"])
                        .Select(g => row("instrument", g.Key, "displaypricescale", g.First()["displaypricescale"])).ToList();
                case "disallowedtradintrfelem":
                    return _disallowedInterfaces.Select(d => row("fcmid", text(d.Key), "TradingInterfaceElementID", text(d.Value))).ToList();
                case "getpreviousbalances":
                    return accounts.Select(a => row("gwacctid", text(a.Id), "stmtdate", DateTime.UtcNow.Date.AddDays(-1).ToGatewayString(), "currency", a.Currency,
                        "balance", text(a.Balance), "totalvalue", text(a.Balance), "ote", "0", "upl", "0", "mvo", "0", "cashexcess", text(a.Balance),
                        "collaterals", "0", "initmargin", "0", "maintmargin", "0")).ToList();
                case "getcurrentdayfills":
                    var ids = accountsOf(trader);
                    return _fills.Where(f => ids.Contains(f["gwacctid"])).ToList();
                case "getpreviousclosepositions":
                case "getcurrentcurrencyrates":
                case "traderfeatureenablements":
                case "accountriskparameters":
                case "nativestrategylegs":
                    // Nothing carried over from earlier days, one currency, no per-account limits.
                    return new List<Dictionary<string, string>>();
                default:
                    return null;
            }
        }

        private static Dictionary<string, string> row(params string[] namesAndValues)
        {
            var result = new Dictionary<string, string>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                result[namesAndValues[i]] = namesAndValues[i + 1];
            }
            return result;
        }

        #endregion

        #region Orders

        private void act(Trader trader, object action)
        {
            var place = action as GatewayPlaceOrder;
            var modify = action as GatewayModifyOrder;
            var cancel = action as GatewayCancelOrder;
            if (place != null)
            {
                if (!accountsOf(trader).Contains(place.AccountId.Value))
                {
                    reject(trader, OATYPE.PLACE, place.PlaceOrderGuid, null, "Account is not authorized.");
                    return;
                }
                // The gateway names the trader who placed the order.
                place.Source = new SRCType { QuareviaId = text(trader.Id), UserName = trader.Name };
                var order = new Order { Id = nextId(), PlaceOrder = place, Size = int.Parse(place.OrderItem.Size, CultureInfo.InvariantCulture), TimeFirst = now() };
                transaction(order, TSTypeTstat.INTRANSIT, GatewayOrderState.InTransit);
                transaction(order, TSTypeTstat.Placed, GatewayOrderState.Placed);
                _orders[order.Id] = order;
                report(trader, order);
                tryFill(order);
            }
            else if (modify != null)
            {
                Order order;
                if (!_orders.TryGetValue(modify.OrderId ?? string.Empty, out order) || !order.Working)
                {
                    reject(trader, OATYPE.MOD, modify.ModificationGuid, modify.OrderId, "Order is not working.");
                    return;
                }
                GatewayTransactionState ts = transaction(order, TSTypeTstat.AMOD, GatewayOrderState.Placed);
                if (!string.IsNullOrEmpty(modify.ModifiedSize))
                {
                    ts.OldOrderSize = text(order.Size);
                    order.Size = int.Parse(modify.ModifiedSize, CultureInfo.InvariantCulture);
                    order.PlaceOrder.OrderItem.Size = ts.NewOrderSize = modify.ModifiedSize;
                }
                setPrices(order.PlaceOrder.OrderItem, modify, ts);
                report(trader, order);
                tryFill(order);
            }
            else if (cancel != null)
            {
                Order order;
                if (!_orders.TryGetValue(cancel.OrderId ?? string.Empty, out order) || !order.Working)
                {
                    reject(trader, OATYPE.CANCEL, cancel.CancelGuid, cancel.OrderId, "Order is not working.");
                    return;
                }
                transaction(order, TSTypeTstat.ACAN, GatewayOrderState.Cancelled);
                report(trader, order);
            }
        }

        private static void setPrices(GatewayOrderItem item, GatewayModifyOrder modify, GatewayTransactionState ts)
        {
            var limit = item as GatewayLimitOrder;
            var stop = item as GatewayStopOrder;
            var stopLimit = item as GatewayStopLimitOrder;
            if (!string.IsNullOrEmpty(modify.LimitPrice) && (limit != null || stopLimit != null))
            {
                ts.OldLimitPrice = limit != null ? limit.LimitPrice : stopLimit.LimitPrice;
                ts.NewLimitPrice = modify.LimitPrice;
                if (limit != null) limit.LimitPrice = modify.LimitPrice; else stopLimit.LimitPrice = modify.LimitPrice;
            }
            if (!string.IsNullOrEmpty(modify.StopPrice) && (stop != null || stopLimit != null))
            {
                ts.OldStopPrice = stop != null ? stop.StopPrice : stopLimit.StopPrice;
                ts.NewStopPrice = modify.StopPrice;
                if (stop != null) stop.StopPrice = modify.StopPrice; else stopLimit.StopPrice = modify.StopPrice;
            }
        }

        /// <summary>Fills a working order in full at the published price when the price reaches it.</summary>
        private void tryFill(Order order)
        {
            decimal price;
            if (!order.Working || !_prices.TryGetValue(order.PlaceOrder.FullGatewayName, out price))
            {
                return;
            }
            GatewayOrderItem item = order.PlaceOrder.OrderItem;
            bool buy = item.Side == GatewayOrderSide.Buy;
            Func<string, bool> reached = level => buy ? price <= parse(level) : price >= parse(level);
            Func<string, bool> triggered = level => buy ? price >= parse(level) : price <= parse(level);
            bool fills = item is GatewayMarketOrder
                || (item is GatewayLimitOrder && reached(((GatewayLimitOrder)item).LimitPrice))
                || (item is GatewayStopOrder && triggered(((GatewayStopOrder)item).StopPrice))
                || (item is GatewayStopLimitOrder && triggered(((GatewayStopLimitOrder)item).StopPrice) && reached(((GatewayStopLimitOrder)item).LimitPrice));
            if (!fills)
            {
                return;
            }
            int size = order.Size - order.FilledSize;
            order.FilledSize += size;
            order.FilledValue += size * price;
            order.FillCount++;
            string when = now();
            string statementDate = DateTime.UtcNow.Date.ToGatewayString();
            var trade = new GatewayTransactionTrade
            {
                TradeId = nextId(), StatementDate = statementDate, TradeDate = when, ContractType = "F", Currency = "USD",
                DisplayPrice = text(price), DoublePrice = text(price), Side = item.Side, Size = text(size),
                FullSymbol = order.PlaceOrder.FullGatewayName, TimeStamp = when
            };
            GatewayTransactionState ts = transaction(order, TSTypeTstat.FILL, order.FilledSize == order.Size ? GatewayOrderState.FilledOCO : GatewayOrderState.Placed);
            ts.FillSize = text(size);
            ts.FillPrice = text(price);
            ts.Trades = new[] { trade };
            _fills.Add(row("gwacctid", order.PlaceOrder.AccountId.Value, "contract", trade.FullSymbol, "ctype", "F", "currency", "USD", "qty", trade.Size,
                "side", buy ? "B" : "S", "gmttime", when, "price", trade.DoublePrice, "gwtradeid", trade.TradeId, "gworderid", order.Id,
                "gwtransid", ts.TransactionId, "stmtdate", statementDate, "dprice", trade.DisplayPrice, "legnum", "0",
                "unmapped_contract", trade.FullSymbol, "trader_name", order.PlaceOrder.Source.UserName));
            foreach (Trader trader in _traders.Values.Where(t => accountsOf(t).Contains(order.PlaceOrder.AccountId.Value)))
            {
                report(trader, order);
                foreach (string change in new[] { "current_day_position", "current_day_balance" })
                {
                    sendToTrader(trader, new GatewayEnvironmentChange
                    {
                        ChangeType = change, MessageId = nextId(), IsLastChunk = GatewayBoolean.True,
                        FCMs = fcms(trader.Accounts.Where(a => text(a.Id) == order.PlaceOrder.AccountId.Value))
                    });
                }
            }
        }

        private GatewayTransactionState transaction(Order order, TSTypeTstat type, GatewayOrderState state)
        {
            var ts = new GatewayTransactionState { TimeStamp = now(), TransactionId = nextId(), TransactionState = type };
            order.Transactions.Add(ts);
            order.State = state;
            order.TimeLast = ts.TimeStamp;
            return ts;
        }

        private void report(Trader trader, Order order)
        {
            sendToTrader(trader, new GatewayOrderEvent { OS = new[] { status(order) } });
        }

        private static GatewayOrderStatusMessage status(Order order)
        {
            string today = DateTime.UtcNow.Date.ToGatewayString();
            return new GatewayOrderStatusMessage
            {
                OrderId = order.Id,
                ConfirmationNumber = order.Id,
                OrderStatus = order.State,
                TimeFirst = order.TimeFirst,
                TimeLast = order.TimeLast,
                FillSize = text(order.FilledSize),
                FillsCount = text(order.FillCount),
                AverageFillPrice = order.FilledSize == 0 ? "0" : text(order.FilledValue / order.FilledSize),
                Error = GatewayBoolean.False,
                PlaceOrder = order.PlaceOrder,
                BusinessDayRange = new GatewayBusinessDaysRange { From = today, Till = today },
                Transactions = order.Transactions.ToArray()
            };
        }

        private void reject(Trader trader, OATYPE type, string guid, string orderId, string message)
        {
            sendToTrader(trader, new GatewayOrderEvent
            {
                // A gateway returns the client order ids with every order action's reject, 0 when the client gave none.
                REJECT = new GatewayReject { RejectCode = "1", OrderActionGuid = guid, OrderActionType = type, OrderActonOrderId = orderId, ClientOrderId = "0", OriginalClientOrderId = "0", When = now(), Message = message }
            });
        }

        #endregion

        private string nextId()
        {
            return text(++_lastId);
        }

        private static string now()
        {
            return DateTime.UtcNow.ToGatewayString();
        }

        private static decimal parse(string price)
        {
            return decimal.Parse(price, CultureInfo.InvariantCulture);
        }

        private static string text(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string text(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
