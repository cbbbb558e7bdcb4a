/*
 * Declares a filter that applies itself to one C2SQueryMessage subtype.
 */
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    internal interface IQueryFilter<T> where T : C2SQueryMessage
    {
        void Apply(T query);
    }
}
