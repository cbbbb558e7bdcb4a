using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    /// <summary>
    /// Provides access to reference of class ComponentHome for the query manager.
    /// </summary>
    public sealed class QueryManagerHome : ComponentHome<IQueryManager>
    {
        /// <summary>
        /// Private default constructor to prevent instances.
        /// </summary>
        private QueryManagerHome()
        {
        }
    }
}
