namespace QUAREVIA.Framework.Domain.Data.Collections
{
	/// <summary>
	/// MRU type collection
	/// </summary>
	public sealed class CollectionMRU<T> : LimitedCollectionBase<T>
	{
		/// <summary>
		/// Creates an instance of <see cref="CollectionMRU{T}"/> class
		/// </summary>
		public CollectionMRU(int maximumCount) : base(maximumCount, true) {}
		/// <summary>
		/// Marks <see paramref="item"/> as most recently used
		/// </summary>
		/// <param name="item">Item to mark as most recently used</param>
		public void SetMostRecentItem(T item)
		{
            // Index -1 means a new item, which is inserted at the front; index 0 is already most
            // recent and is left alone.
            int index = IndexOf(item);
			if (index > 0)
			{
				// Removing first keeps the unique-item check from rejecting the reinsertion.
				RemoveAt(index);
			}
			if (index != 0)
			{
				Insert(0, item);
			}
		}

		/// <summary>
		/// Inserts element at specified <para/>index<para/> on overflow
		/// </summary>
		protected override void InsertItemOnOverflow(int index, T item)
		{
			// The oldest item, at the tail, is evicted, and the new one goes in at the requested
			// index, or at the end when that index is now past it.
			RemoveItem(Count - 1);
			InsertItem(index > Count ? Count : index, item);
		}
	}
}
