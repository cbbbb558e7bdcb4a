/*
 * Typed client for order traffic: it sends create, update and cancel requests for one order model
 * type through a state execution monitor. Each request's path is built from the current source,
 * the publish channel and the order's account, ID and symbol. OrderMonitorSetup must run before
 * any send, update or cancel call, since the monitor is unset until then; it also sets the source
 * that every built path begins with. Create paths are cached per account, while update and cancel
 * paths are rebuilt on each call. The nested OrderKey type builds and compares the 'List' and
 * 'Compl' keys used to clear orders.
 */
using Modal.OMS.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using V.DB;
using V.DB.Execution;
using V.DB.PubSub;

namespace Modal.API.Commands.TypedClients
{
    /// <summary>
    /// The order model must derive from ClientOrderRequest so its Account, OrderID and Symbol can
    /// be read when paths are built.
    /// </summary>
    public class VOrderClient<TOrderModel> : VTypedClient, IVValueSubscriberClient<ExchangeOrderSummary, int, string> 
        where TOrderModel : ClientOrderRequest
    {
        public VOrderClient(IVClient baseClient, string publishChannel = null, string subscribeChannel = null) : base(baseClient, publishChannel, subscribeChannel) 
        {
            CreatePaths = new Dictionary<int, string[]>();
        }

        public override VHubType Type => VHubType.Order;

        /// <summary>
        /// Null until OrderMonitorSetup runs; each later setup disposes the old monitor and
        /// replaces it.
        /// </summary>
        IStateExecutionMonitor<TOrderModel> OrderMonitor { get; set; }

        /// <summary>
        /// Cache of create paths keyed by account. The dictionary is only read and written under
        /// its own lock.
        /// </summary>
        Dictionary<int, string[]> CreatePaths { get; }
        /// <summary>
        /// Set only by OrderMonitorSetup and used as the first element of every create and update
        /// path; a create path already in the cache keeps the value it was built with until the
        /// cache is cleared.
        /// </summary>
        string Source { get; set; }

        /// <summary>
        /// Create uses the cached per-account path, e.g. Source s, PublishChannel c and account 12
        /// give s/Create/c/12, so every order for that account shares one array instance.
        /// </summary>
        public void SendOrder(TOrderModel request, int timeout)
        {
            OrderMonitor.Create(request, timeout, GetOrAddCreatePath(request));
        }

        public Task<RequestResult> SendOrderAsync(TOrderModel request, int timeout)
        {
            return OrderMonitor.CreateAsync(request, timeout, GetOrAddCreatePath(request));
        }

        /// <summary>
        /// Update and cancel address one order, so their path is rebuilt on each call from the
        /// request's account, ID and symbol rather than cached.
        /// </summary>
        public void UpdateOrder(TOrderModel request, int timeout)
        {
            OrderMonitor.Update(request, timeout, GetUpdatePath(request));
        }

        public Task<RequestResult> UpdateOrderAsync(TOrderModel request, int timeout)
        {
            return OrderMonitor.UpdateAsync(request, timeout, GetUpdatePath(request));
        }


        public void CancelOrder(TOrderModel request, int timeout)
        {
            OrderMonitor.Delete(request, timeout, GetUpdatePath(request));
        }

        public Task<RequestResult> CancelOrderAsync(TOrderModel request, int timeout)
        {
            return OrderMonitor.DeleteAsync(request, timeout, GetUpdatePath(request));
        }

        /// <summary>
        /// The lookup and the add run under one lock, so two threads never both call Add, which
        /// would throw on a duplicate key.
        /// </summary>
        string[] GetOrAddCreatePath(TOrderModel request)
        {
            lock(CreatePaths)
            {
                if (!CreatePaths.TryGetValue(request.Account, out var GetOrAddCreatePathResult))
                    CreatePaths.Add(request.Account, GetOrAddCreatePathResult = new string[] { Source, "Create", PublishChannel, request.Account.ToString() });
                return GetOrAddCreatePathResult;
            }
        }

        string[] GetUpdatePath(TOrderModel request)
        {
            // The shape is Source/List/channel/account/orderID/symbol, the same six-element layout
            // as the setPath the monitor is built with.
            return new string[] { Source, "List", PublishChannel, request.Account.ToString(), request.OrderID, request.Symbol };
        }

        public void ClearMonitor()
        {
            // Clearing the cache too means the next create rebuilds its path from whatever Source
            // is at that time.
            OrderMonitor.Clear();
            lock(CreatePaths)
                CreatePaths.Clear();
        }

        public Task OrderMonitorSetup(string source, int account, Func<TOrderModel, Token<ExchangeOrderSummary>, Task> stateHandler = null)
            => OrderMonitorSetup(source, account, null, stateHandler);
        /// <summary>
        /// Calling this again replaces the previous monitor, which is disposed first. Source is set
        /// before the new monitor exists, and create paths cached earlier are dropped so they are
        /// rebuilt from the new source.
        /// </summary>
        public async Task OrderMonitorSetup(string source, int account, Func<TOrderModel, Token<RequestResult>, Task> pipeHandler = null, Func<TOrderModel, Token<ExchangeOrderSummary>, Task> stateHandler = null)
        {
            if (OrderMonitor is not null)
                OrderMonitor.Dispose();

            Source = source;
            lock(CreatePaths)
                CreatePaths.Clear();
            // Account 0 means every account and becomes the wildcard, e.g. 0 gives "*" and 12
            // gives "12".
            var accountPath = account == 0 ? "*" : account.ToString();
            // The get and set paths mirror the create and update path shapes with the channel left
            // open; the state path has the same tail as the set path but drops the source element.
            var options = new StateMonitorOptions(
                getPath: new string[] { source, "Create", "*", accountPath },
                setPath: new string[] { source, "List", "*", accountPath, "*", "*" },
                statePath: new string[] { "List", "*", accountPath, "*", "*" },
                StateMonitorMode.None);

            var monitor = new StateExecutionMonitor<TOrderModel, ExchangeOrderSummary>(BaseClient, options);
            // The monitor is published before its Setup is awaited, so calls made in the meantime
            // reach a monitor whose setup has not finished.
            OrderMonitor = monitor;
            await monitor.Setup(pipeHandler, stateHandler);
        }

        public void ClearOrder(string channel, int account, string orderID, string symbol)
        {
            // Both keys address the same order, one under the 'List' prefix and one under 'Compl',
            // and each is deleted in turn.
            var orderKey = PathHelper.OrderKey.ToSummaryListURI(channel, account, orderID, symbol);
            var complementKey = PathHelper.OrderKey.ToComplementListURI(channel, account, orderID, symbol);

            BaseClient.DeleteState(orderKey.ToArray());
            BaseClient.DeleteState(complementKey.ToArray());
        }

        /// <summary>
        /// The order ID slot is always the wildcard, so the subscription covers every order for the
        /// given account and symbol on the subscribe channel.
        /// </summary>
        public Task<IVSubscription<ExchangeOrderSummary>> Subscribe(Func<Token<ExchangeOrderSummary>, Task> dataHandler, int account, string symbol = "*")
            => BaseClient.Subscribe.ToAsyncValue<ExchangeOrderSummary>(VTypes.Order, dataHandler, new string[] { "List", SubscribeChannel, Extensions.ToKey(account, "*"), "*", Extensions.ToKey(symbol, "*") });

        /// <summary>
        /// Builds a five-element path with no source, in the same layout the OrderKey path
        /// constructor reads.
        /// </summary>
        public static string[] GetOrderSummaryPath<TExecutionIdentity>(string channel, TExecutionIdentity message) where TExecutionIdentity : IExecutionIdentity
            => new string[] { "List", channel, message.Account.ToString(), message.OrderID, message.Symbol };

        public class CreateOrderRequest : ClientOrderRequest
        {
            public CreateOrderRequest() { }
        }

        public class ChangeOrderRequest : ClientOrderRequest
        {
            public ChangeOrderRequest() { }
        }

        public static class PathHelper
        {
            public struct OrderKey : IEquatable<OrderKey>
            {
                /// <summary>
                /// Reads a create path and skips its second element, e.g. Source/Create/c/12 gives
                /// Prefix Source, Channel c and Account 12, leaving OrderID and Symbol null.
                /// </summary>
                public static OrderKey FromRequest(string[] path)
                    => new OrderKey { Prefix = path[0], Channel = path[2], Account = path[3], };
                public static OrderKey FromURI(string[] path)
                    => new OrderKey(path);

                public static OrderKey ToSummaryListURI(string channel, IExecutionPreview message)
                    => ToSummaryListURI(channel, message.Account, message.OrderID, message.Symbol);

                public static OrderKey ToComplementListURI(string channel, IExecutionPreview message)
                    => ToComplementListURI(channel, message.Account, message.OrderID, message.Symbol);

                public static OrderKey ToSummaryListURI(string channel, int account, string orderID, string symbol)
                    => new OrderKey { Prefix = "List", Channel = channel, Account = account.ToString(), OrderID = orderID, Symbol = symbol };

                public static OrderKey ToComplementListURI(string channel, int account, string orderID, string symbol)
                    => new OrderKey { Prefix = "Compl", Channel = channel, Account = account.ToString(), OrderID = orderID, Symbol = symbol };

                /// <summary>
                /// These keys carry no prefix, so their four elements start at the channel.
                /// </summary>
                internal static OrderKey ToSubscribeOrders(string[] keys)
                => new OrderKey { Prefix = "List", Channel = keys[0], Account = keys[1], OrderID = keys[2], Symbol = keys[3] };

                internal static OrderKey ToSubscribeComplement(string[] keys)
                    => new OrderKey { Prefix = "Compl", Channel = keys[0], Account = keys[1], OrderID = keys[2], Symbol = keys[3] };



                /// <summary>
                /// Needs at least five elements, in prefix, channel, account, order ID, symbol
                /// order.
                /// </summary>
                public OrderKey(string[] path)
                {
                    Prefix = path[0];
                    Channel = path[1];
                    Account = path[2];
                    OrderID = path[3];
                    Symbol = path[4];
                }

                public string Prefix { get; set; }
                public string Channel { get; set; }
                public string Account { get; set; }
                public string OrderID { get; set; }
                public string Symbol { get; set; }
                internal string[] ToArray() => new string[] { Prefix, Channel ?? "*", Account ?? "*", OrderID ?? "*", Symbol ?? "*" };
                /// <summary>
                /// Equality ignores Prefix and Channel, so the 'List' and 'Compl' keys of one order
                /// compare equal whatever their channel.
                /// </summary>
                public bool Equals(OrderKey other)
                    => Account == other.Account && OrderID == other.OrderID && Symbol == other.Symbol;
                /// <summary>
                /// Sums the hashes of the same three fields that Equals compares, so equal keys get
                /// equal hashes.
                /// </summary>
                public override int GetHashCode()
                    => Account.GetHashCode() + (OrderID?.GetHashCode() ?? 0) + (Symbol?.GetHashCode() ?? 0);
                public override bool Equals(object obj)
                    => (obj is OrderKey idx) && Equals(idx);
            }
        }
    }
}
