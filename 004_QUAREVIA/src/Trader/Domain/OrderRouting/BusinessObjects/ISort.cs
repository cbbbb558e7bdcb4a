using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// Orders the business objects of a collection.
	/// </summary>
	public interface ISort<T> : IComparer<T>
	{
		SortOrder SortOrder { get; set; }

		/// <summary>
		/// The leaf sorts this sort is made of (itself for a single sort).
		/// </summary>
		IEnumerable<ISort<T>> GetAllSorts();
	}
}
