using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
	/// <summary>
	/// Base class of collections, that raises events about various operatins applied to the collection
	/// </summary>
	public class CollectionBase<T> : Collection<T>, DataContract.Collections.IReadOnlyCollection<T>
	{
		#region Events

		/// <summary>
		/// Fires when any operation (insertion, removal, or replacing) complete
		/// </summary>
		public event EventHandler<ItemOperationCompletedEventArgs<T>> ItemOperationCompleted;

		/// <summary>
		/// Fires when collection replaced in whole
		/// </summary>
		public event EventHandler<CollectionReplacedEventArgs> CollectionReplaced;

		#endregion
		
		/// <summary>
		/// When true, adds and replacements silently drop duplicates by Contains, and SetItem does
		/// not check for them.
		/// </summary>
		private readonly bool _shallContainUniqueItems;
		#region Constructor
		/// <summary>
		/// Creates an instance
		/// </summary>
		/// <param name="shallContainUniqueItems">Denotes whether the collection shall contain unique items only</param>
		public CollectionBase(bool shallContainUniqueItems)
		{
			_shallContainUniqueItems = shallContainUniqueItems;
		}

		/// <summary>
		/// Creates an instance
		/// </summary>
		public CollectionBase() : this(false) {}
		
		/// <summary>
		/// Initializes a new instance of the CollectionBase class that uses <see paraml="list"/> for internal storage.
		/// </summary>
		public CollectionBase(IList<T> list) : base(list) {}
		#endregion

		#region IReadOnlyCollection

		/// <summary>
		/// Replaces all items in the collection with specified ones
		/// </summary>
		public void ReplaceCollection(IEnumerable<T> items)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(items, "items");
			// Fails for a collection wrapping a read-only list, such as one built from an array
			// through the IList constructor.
			QUAREVIAUtils.Verify(Items.IsReadOnly == false, "Collection is read-only!");

			ReplaceItems(items);
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Raises <see cref="ItemOperationCompleted"/> event
		/// </summary>
		protected void OnItemOperationCompleted(ItemOperationCompletedEventArgs<T> args)
		{
			EventsHelper.InvokeEventHandler(ItemOperationCompleted, this, args);
		}

		/// <summary>
		/// Raises <see cref="CollectionReplaced"/> event
		/// </summary>
		protected void OnCollectionReplaced(CollectionReplacedEventArgs args)
		{
			EventsHelper.InvokeEventHandler(CollectionReplaced, this, args);
		}

		/// <summary>
		/// Replaces collection content with specified ones
		/// </summary>
		/// <param name="items"></param>
		protected virtual void ReplaceItems(IEnumerable<T> items)
		{
			int oldCount = Count;

			// Writes go straight to Items, so there is one CollectionReplaced event and no
			// per-item events. Duplicates within the input are filtered in unique mode.
			Items.Clear();
			foreach (T item in items)
			{
				if (CanAddItem(item))
				{
					Items.Add(item);
				}
			}

			// Only the old count is reported; handlers read the new content from the collection
			// itself.
			OnCollectionReplaced(new CollectionReplacedEventArgs(oldCount));
		}

		/// <summary>
		/// Checks if item can be added
		/// </summary>
		protected bool CanAddItem(T item)
		{
			// Contains is a linear scan, so adding to a unique collection costs O(n).
			return (_shallContainUniqueItems == false) || Items.Contains(item) == false;
		}
		#endregion

		#region Hook methods

		/// <summary>
		/// Inserts element.
		/// </summary>
		/// <param name="index">The zero-based index at which the element should be inserted.</param>
		/// <param name="item">The element to insert.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> 
		/// is less than zero or <paramref name="index"/> is greater than <see cref="Collection{T}.Count"/>.</exception>
		protected override void InsertItem(int index, T item)
		{
			// A rejected duplicate is dropped without an exception or an event, so Add can leave
			// Count unchanged.
			if (CanAddItem(item))
			{
				base.InsertItem(index, item);
				OnItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(index, item, ItemOperation.Insert));
			}
		}

		/// <summary>
		/// Removes element at specified <para/>index<para/>.
		/// </summary>
		/// <param name="index">The index of the element to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> 
		/// is less than zero or is greater than <see cref="Collection{T}.Count"/>.</exception>
		protected override void RemoveItem(int index)
		{
			// The item is captured before removal so the event can report what was removed.
			T oldItem = base[index];
			base.RemoveItem(index);
			OnItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(index, oldItem, ItemOperation.Remove));
		}

		/// <summary>
		/// Sets value of item at specified <para/>index<para/>.
		/// </summary>
		/// <param name="index">The index of the element to remove.</param>
		/// <param name="item">New value of element.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> 
		/// is less than zero or is greater than <see cref="Collection{T}.Count"/>.</exception>
		protected override void SetItem(int index, T item)
		{
			T oldItem = base[index];
			base.SetItem(index, item);
			OnItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(index, item, ItemOperation.Replace, oldItem));
		}

		/// <summary>
		/// Clears the items.
		/// </summary>
		protected override void ClearItems()
		{
			int oldCount = Count;
			base.ClearItems();
			// Clear reports a whole replacement rather than one Remove per item.
			OnCollectionReplaced(new CollectionReplacedEventArgs(oldCount));
		}
		#endregion
	}
}
