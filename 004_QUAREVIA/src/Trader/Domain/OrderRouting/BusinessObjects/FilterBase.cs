using System.Collections.Generic;

#pragma warning disable 1591
namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Represents a BusinessOject filter object which might be used to check whether a business object 
    /// satisfies various conditions.
    /// </summary>
    public abstract class FilterBase<T> : IFilter<T>
    {
        /// <summary>
        /// Determines whether the object matches the filter.
        /// </summary>
        public abstract bool Matches(T bizObject);

	    /// <summary>
	    /// A single filter yields only itself; FilterAnd overrides this to list the leaf filters.
	    /// </summary>
	    public virtual IEnumerable<IFilter<T>> GetAllFilters()
	    {
	        yield return this;
	    }

	    /// <summary>
	    /// Both filters must match. The right filter is not evaluated when the left one fails.
	    /// </summary>
	    public static FilterBase<T> operator &(FilterBase<T> lhs, FilterBase<T> rhs)
        {
	        return new FilterAnd<T>(lhs, rhs);
	    }
    }
}
