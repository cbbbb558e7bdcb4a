using System;

namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
    /// <summary>
    /// The event args for the collection changed event. Provides the ability for the collection to get the changed operations corresponding
    /// to the event.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ItemOperationCompletedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Index of an item in the collection.
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Item: initial for add and remove operations, updated for update operation.
        /// </summary>
        public readonly T Item;

        /// <summary>
        /// Performed operation. 
        /// </summary>
        public readonly ItemOperation Operation;

        /// <summary>
        /// Item before update operation in case of update operation. Same as item for add and remove operations.
        /// </summary>
        public readonly T OldItem;

        /// <summary>
        /// The instance initialization. No update operation performed, so old item set equal to the item.
        /// </summary>
        /// <param name="index">Added or removed item index.</param>
        /// <param name="item">Added or removed item.</param>
        /// <param name="operation">Operation performed.</param>
        public ItemOperationCompletedEventArgs(int index, T item, ItemOperation operation)
            : this(index, item, operation, item)
        {
        }

        /// <summary>
        /// The instance initialization.
        /// </summary>
        /// <param name="index">Added, removed or updated item index</param>
        /// <param name="item">Added, removed or updated item</param>
        /// <param name="operation">Operation performed.</param>
        /// <param name="oldItem">Item before an update.</param>
        public ItemOperationCompletedEventArgs(int index, T item, ItemOperation operation, T oldItem)
        {
            // Callers that do not pass oldItem get the item itself here, so OldItem is never left
            // at its default by the shorter constructor.
            Index = index;
            Item = item;
            Operation = operation;
            OldItem = oldItem;
        }
    }

    /// <summary>
    /// Event args of a collection replaced event.
    /// </summary>
    public sealed class CollectionReplacedEventArgs : EventArgs
    {
        /// <summary>
        /// Old items count.
        /// </summary>
        public int OldItemsCount;

        /// <summary>
        /// Initialize data.
        /// </summary>
        /// <param name="oldItemsCount">Old items count.</param>
        public CollectionReplacedEventArgs(int oldItemsCount)
        {
            OldItemsCount = oldItemsCount;
        }
    }
}
