using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// Tells whether a business object belongs to a collection.
	/// </summary>
	public interface IFilter<T>
	{
		bool Matches(T bizObject);

		/// <summary>
		/// The leaf filters this filter is made of (itself for a single filter).
		/// </summary>
		IEnumerable<IFilter<T>> GetAllFilters();
	}
}
