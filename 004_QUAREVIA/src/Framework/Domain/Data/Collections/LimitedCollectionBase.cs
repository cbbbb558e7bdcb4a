using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
	/// <summary>
	/// Base class for collection with limited number of elements
	/// </summary>
	public class LimitedCollectionBase<T> : CollectionBase<T>, ILimitedReadOnlyCollection<T>
	{
		#region Events

		/// <summary>
		/// Fires when collection attains overflow
		/// </summary>
		public event EventHandler<CancelEventArgs> CancelOverflow;
		#endregion

		#region Properties
		/// <summary>
		/// Returns maximum allowed count of items in the collection
		/// </summary>
		int ILimitedReadOnlyCollection<T>.MaximumCount
		{
			[DebuggerStepThrough]
			get { return _maximumCount; }
		}

		#endregion

		#region Constructor
		/// <summary>
		/// Creates an instance of <see cref="LimitedCollectionBase{T}"/>
		/// </summary>
		/// <param name="maximumCount">Maximum allowed number of items</param>
		/// <param name="shallContainUniqueItems">Whether the collection shall contain unique items only</param>
		public LimitedCollectionBase(int maximumCount, bool shallContainUniqueItems) : 
			base(shallContainUniqueItems)
		{
			// At least one slot is required, because the overflow path removes an item before
			// inserting.
			QUAREVIAUtils.VerifyArgumentInRange(maximumCount, 1, int.MaxValue, "maximumCount");
			_maximumCount = maximumCount;
		}

		/// <summary>
		/// Creates an instance of <see cref="LimitedCollectionBase{T}"/>
		/// </summary>
		/// <param name="maximumCount">Maximum allowed number of items</param>
		public LimitedCollectionBase(int maximumCount) : this(maximumCount, false) { }
		#endregion

		#region Helper Methods

		/// <summary>
		/// Raises <see cref="CancelOverflow"/> event
		/// </summary>
		protected void OnCancelOverflow(CancelEventArgs args)
		{
			EventsHelper.InvokeEventHandler(CancelOverflow, this, args);
		}

		/// <summary>
		///  Inserts element at specified <para/>index<para/> on overflow
		/// </summary>
		protected virtual void InsertItemOnOverflow(int index, T item)
		{
			// An index at the end, equal to Count, is moved back to the last slot, so the new item
			// replaces the last element.
			int realIndex = index < Count ? index : Count - 1;
			RemoveItem(realIndex);
			InsertItem(realIndex, item);
		}
		#endregion

		#region Hook methods

		/// <summary>
		/// Inserts element.
		/// </summary>
		/// <param name="index">The zero-based index at which the element should be inserted.</param>
		/// <param name="item">The element to insert.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> 
		/// is less than zero or <paramref name="index"/> is greater than <see cref="CollectionBase{T}.Count"/>.</exception>
		protected override void InsertItem(int index, T item)
		{
			// Duplicates are checked before overflow handling, so a rejected item never fires
			// CancelOverflow or evicts anything.
			if (CanAddItem(item) == false) return;

			if (Count < _maximumCount)
			{
				// base is CollectionBase, so its CanAddItem check runs a second time.
				base.InsertItem(index, item);
			}
			else
			{
				CancelEventArgs args = new CancelEventArgs(false);
				// Handlers set Cancel to true to drop the new item and keep the full collection
				// unchanged.
				OnCancelOverflow(args);
				if (args.Cancel == false)
				{
					InsertItemOnOverflow(index, item);
				}
			}
		}

		/// <summary>
		/// Replaces collection content with specified ones
		/// </summary>
		/// <param name="items"></param>
		protected override void ReplaceItems(IEnumerable<T> items)
		{
			// The count is taken before deduplication, so a list with duplicates can be rejected
			// even if fewer unique items would fit.
			int newCount = CollectionsUtil.GetCount(items);
			// Oversized input throws instead of evicting items, unlike single inserts.
			QUAREVIAUtils.Verify(newCount <= _maximumCount, "Number of items shall not be greater than {0}.", _maximumCount);
			base.ReplaceItems(items);
		}
		#endregion

		#region Data Members
		private readonly int _maximumCount;
		#endregion //Data Members
	}
}
