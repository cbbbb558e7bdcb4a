using QUAREVIA.Trader.Core.Utility;
using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// This is the base class for collections that use sorts that support delayed sorting.
	/// </summary>
	public abstract class DelayedSortActiveCollectionBase<TItem, TKey> : ActiveCollectionBase<TItem, TKey>, IDelayedSortActiveCollection<TItem>
		where TItem : class, IIdentityProvider<TKey> where TKey : IEquatable<TKey>
	{
		internal DelayedSortActiveCollectionBase(IFilter<TItem> filters, ISort<TItem> sorts, IEnumerable<TItem> inputData)
			: base(filters, sorts, inputData)
		{
		}

		internal DelayedSortActiveCollectionBase(ISort<TItem> sorts, IEnumerable<TItem> inputData)
			: base(sorts, inputData)
		{
		}

		/// <summary>
		/// Resort the collection.
		/// </summary>
		public virtual void Resort()
		{
			// Items are kept in the order of the last sort until resorted; one Collection event
			// replaces per-item moves.
			GetData().Sort();
			// once the collection is sorted, notify listeners of a collection change:
			OnChanged(new CollectionChangedEventArgs<TItem>(null, ChangeType.Collection, UNDEFINED_ITEM_INDEX));
		}
	}
}
