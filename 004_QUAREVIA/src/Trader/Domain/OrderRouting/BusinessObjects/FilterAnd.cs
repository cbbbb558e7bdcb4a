/*
 * Combines two filters so that an object passes only if both filters accept it, and flattens
 * nested AND chains into their leaf filters.
 */
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Represents a filter that is composition of two filters with AND logical operator.
    /// </summary>
    internal sealed class FilterAnd<T> : FilterBase<T>
    {
        private readonly IFilter<T> _lhs;
        private readonly IFilter<T> _rhs;

        public FilterAnd(IFilter<T> lhs, IFilter<T> rhs)
        {
            _lhs = lhs;
            _rhs = rhs;
        }

        public override bool Matches(T bizObject)
        {
            // The && operator short-circuits, so the right filter is not evaluated when the left
            // one rejects the object.
            return _lhs.Matches(bizObject) && _rhs.Matches(bizObject);
        }

        public override IEnumerable<IFilter<T>> GetAllFilters()
        {
	        return getAllFilters(_lhs).Concat(getAllFilters(_rhs));
	    }

	    /// <summary>
	    /// Only FilterAnd nodes are expanded; for example, (a &amp; b) &amp; c yields a, b, c,
	    /// while any other filter is yielded as itself.
	    /// </summary>
	    private static IEnumerable<IFilter<T>> getAllFilters(IFilter<T> baseFilter)
	    {
	        if (baseFilter is FilterAnd<T>)
	        {
                foreach (var filter in baseFilter.GetAllFilters())
                    yield return filter;
	        }
	        else
                yield return baseFilter;
	    }
    }
}
