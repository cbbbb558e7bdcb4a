/*
 * Builds a current day order query message from whichever filters can write to it, and sends it to
 * the gateway only when no query with the same accounts and state is already kept. Responses first
 * pass their orders to OrderQueryResponseArrived subscribers and then complete the query object. A
 * failed query is dropped from the cache so that it is sent again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    /// <summary>
    /// Sends the current day order queries to the gateway and keeps each query by its accounts
    /// and state filter, so an order collection asking again gets the query already issued.
    /// </summary>
    internal sealed class QueryManagerImpl : IQueryManager
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Keyed by account list and state; the message is kept so that ClearCacheForAccount can
        /// check its accounts.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<CurrentDayOrderQueryMessage, CurrentDayOrderQuery>> _queries =
            new Dictionary<string, KeyValuePair<CurrentDayOrderQueryMessage, CurrentDayOrderQuery>>();
        private readonly IGatewaySession _gatewaySession;
        private readonly ILogger _logger;

        [Microsoft.Practices.Unity.InjectionConstructor]
        public QueryManagerImpl([Microsoft.Practices.Unity.Dependency("GatewaySession")] IGatewaySession gatewaySession,
                                [Microsoft.Practices.Unity.Dependency("Logger")] ILogger logger)
        {
            _gatewaySession = gatewaySession;
            _logger = logger;
        }

        public event Action<GatewayOrderStatus[]> OrderQueryResponseArrived;

        public CurrentDayOrderQuery IssueOrderQuery(IFilter<IOrder> filters)
        {
            var message = new CurrentDayOrderQueryMessage();
            // Filters that cannot write to the query message are skipped.
            foreach (var filter in filters.GetAllFilters().OfType<IQueryFilter<CurrentDayOrderQueryMessage>>())
            {
                filter.Apply(message);
            }
            // Accounts 5 and 7 with state Working give "5,7|Working", and all accounts give
            // "*|Working"; the ids keep message order, so 7,5 makes a different key.
            string key = (message.IsAllAccountsRequested ? "*" : string.Join(",", message.AccountIds)) + "|" + message.State;
            CurrentDayOrderQuery query;
            // Lookup and insert share one lock, so concurrent callers with the same key get the
            // same query; the gateway call happens outside the lock.
            lock (_syncRoot)
            {
                KeyValuePair<CurrentDayOrderQueryMessage, CurrentDayOrderQuery> issued;
                if (_queries.TryGetValue(key, out issued))
                {
                    return issued.Value;
                }
                query = new CurrentDayOrderQuery(message, null);
                _queries[key] = new KeyValuePair<CurrentDayOrderQueryMessage, CurrentDayOrderQuery>(message, query);
            }
            // The callback captures the key and the query, so the response completes the right
            // object.
            _gatewaySession.Query(message, response => processResponse(key, query, response));
            return query;
        }

        private void processResponse(string key, CurrentDayOrderQuery query, S2CQueryResponse response)
        {
            // The orders reach the order manager before the query reports completion.
            var orders = response.Orders;
            var handler = OrderQueryResponseArrived;
            // An empty response raises no event.
            if (orders.Length != 0 && handler != null)
            {
                handler(orders.Select(order => new GatewayOrderStatus(order)).ToArray());
            }
            query.ApplyQueryResponse(response);
            if (!query.ResponseSuccessful)
            {
                // A failed query is asked again by the next collection that needs it.
                lock (_syncRoot)
                {
                    _queries.Remove(key);
                }
                _logger.Warn("Order query " + key + " failed: " + response.FailureMessage);
            }
        }

        public void ClearCache()
        {
            lock (_syncRoot)
            {
                _queries.Clear();
            }
        }

        public void ClearCacheForAccount(int accountId)
        {
            lock (_syncRoot)
            {
                // All-accounts queries are removed as well because they include the account; the
                // keys are copied to a list first because the dictionary cannot change while it is
                // enumerated.
                foreach (var key in _queries.Where(q => q.Value.Key.IsAllAccountsRequested || q.Value.Key.AccountIds.Contains(accountId)).Select(q => q.Key).ToList())
                {
                    _queries.Remove(key);
                }
            }
        }
    }
}
