using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    /// <summary>
    ///     Query manager component.
    /// </summary>
    [ComponentName("QueryManager")]
    public interface IQueryManager
    {
        /// <summary>
        ///     Raised when order query response arrived.
        /// </summary>
        event Action<GatewayOrderStatus[]> OrderQueryResponseArrived;

        /// <summary>
        ///     Prepares the query and checks cache for results (results may come in response immediately).
        /// </summary>
        /// <param name="filters">Filters for the query</param>
        /// <returns>Query which is ready to be issued.</returns>
        CurrentDayOrderQuery IssueOrderQuery(IFilter<IOrder> filters);

        /// <summary>
        /// Clears the cache.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Clears the cache for certain account.
        /// </summary>
        /// <param name="accountId">The account id.</param>
        void ClearCacheForAccount(int accountId);
    }
}
