using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// A live, filtered and sorted view of business objects that reports every change through
	/// Changed.
	/// </summary>
	public interface IActiveCollection<T> : IEnumerable<T>
	{
		int Count { get; }

		T this[int index] { get; }

		/// <summary>
		/// True once the collection holds all the data its query asked for.
		/// </summary>
		bool DataComplete { get; }

		event Action<CollectionChangedEventArgs<T>> Changed;

		/// <summary>
		/// Raised when the data must be requested again (an account became authorized).
		/// </summary>
		event Action DataRerequestNeeded;
	}
}
