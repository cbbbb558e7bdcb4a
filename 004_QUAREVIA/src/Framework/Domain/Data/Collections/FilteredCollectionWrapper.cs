/*
 * Presents a live, filtered view over another read-only collection by keeping a sorted list of the
 * wrapped positions whose items pass a predicate. The constructor builds that list and subscribes
 * to the wrapped collection's events. Single-item inserts, replaces and removes there shift the
 * stored positions and are re-raised with positions in the filtered view, while a wholesale
 * replacement rebuilds the list. ApplyFilter swaps the predicate and either rebuilds or only
 * prunes. Dispose is reached through IDisposable; it unsubscribes and empties the view, after
 * which ApplyFilter, IsSynchronized and SyncRoot throw ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
    /// <summary>
    /// Provide framework to wrap already created collection and filter it by a user-defined predicate.
    /// GetEnumerator gives enumerator for current filtered list. Indexing [] also supported.
    /// ApplyFilter method could be called to re-filter collection with new filter or filter refreshed collection.
    /// Note: it's your responsibility to call Dispose method.
    /// </summary>
    public sealed class FilteredCollectionWrapper<T> : DataContract.Collections.IReadOnlyCollection<T>, IDisposable
    {
        /// <summary>
        /// Doubles as the disposed flag: it is null only after Dispose, which is what checkDisposed
        /// and a repeated Dispose test.
        /// </summary>
        private DataContract.Collections.IReadOnlyCollection<T> _wrappedCollection;
        /// <summary>
        /// Ascending positions in the wrapped collection of the items that pass the filter; an
        /// entry's position in this list is the item's index in the filtered view. Example: wrapped
        /// items a,b,c,d with b and d passing give [1,3], so this[1] is d.
        /// </summary>
        private readonly List<int> _filteredIndices = new List<int>();
        /// <summary>
        /// Null means no filter, so every item matches.
        /// </summary>
        private Predicate<T> _filter;

        #region ctor
        public FilteredCollectionWrapper(DataContract.Collections.IReadOnlyCollection<T> wrappedCollection)
        {
            _wrappedCollection = QUAREVIAUtils.EnsureArgumentNotNull(wrappedCollection, "wrappedCollection");
            // Runs before the event subscriptions and with no filter set, so the view starts as
            // the whole wrapped collection; the CollectionReplaced it raises reports an old count
            // of 0.
            filterAllItems();
            _wrappedCollection.CollectionReplaced += wrappedCollectionReplaced;
            _wrappedCollection.ItemOperationCompleted += wrappedCollectionItemOperationCompleted;
        }
        #endregion ctor

        #region public methods
        /// <summary>
        /// Apply filter to wrapped collection
        /// </summary>
        /// <param name="filter">The predicate function to test applicability to each element from source collection</param>
        /// <param name="toFilterAllItems">Specifies whether to re-evaluate all elements or only the ones existed during last calculation</param>
        public void ApplyFilter(Predicate<T> filter, bool toFilterAllItems)
        {
            checkDisposed();
            _filter = filter;
            // A full pass re-tests every wrapped item and raises one CollectionReplaced; otherwise
            // only items already shown are re-tested, each failing one raises its own Remove, and
            // items hidden by the previous filter stay hidden.
            if (toFilterAllItems)
            {
                filterAllItems();
                return;
            }
            updateFilteredItems();
        }

        #region events
        /// <summary>
        /// Notifies about insertion, replacement or removal of single items of the filtered collection
        /// </summary>
        public event EventHandler<ItemOperationCompletedEventArgs<T>> ItemOperationCompleted;

        /// <summary>
        /// Notifies about changes of the whole filtered collection
        /// </summary>
        public event EventHandler<CollectionReplacedEventArgs> CollectionReplaced;
        #endregion events

        #region IReadOnlyCollection<T> methods
        /// <summary>
        /// Item of current filtered list at the given index
        /// </summary>
        public T this[int index]
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Maps the view index to a wrapped index, so an index outside the filtered range
                // throws from the list lookup; there is no disposed check, and after Dispose the
                // list is empty.
                int idx = _filteredIndices[index];
                return _wrappedCollection[idx];
            }
        }
        int DataContract.Collections.IReadOnlyCollection<T>.IndexOf(T item)
        {
            // Linear scan with Object.Equals; the result is the first matching position in the
            // filtered view, not in the wrapped collection.
            for (int i = 0; i < _filteredIndices.Count; ++i)
            {
                if (Object.Equals(this[i], item))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion IReadOnlyCollection<T> methods

        #region ICollection methods
        void ICollection.CopyTo(Array array, int index)
        {
            // Materializes the filtered items through GetEnumerator into a temporary list, whose
            // CopyTo then checks the array and index.
            ICollection copyToList = new List<T>(this);
            copyToList.CopyTo(array, index);
        }

        /// <summary>
        /// Reads the index list directly, so it returns 0 rather than throwing after Dispose.
        /// </summary>
        int ICollection.Count
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _filteredIndices.Count; }
        }

        /// <summary>
        /// The view has no storage besides the index list, so synchronization state comes from the
        /// wrapped collection.
        /// </summary>
        bool ICollection.IsSynchronized
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                checkDisposed();
                return _wrappedCollection.IsSynchronized;
            }
        }

        object ICollection.SyncRoot
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                checkDisposed();
                return _wrappedCollection.SyncRoot;
            }
        }
        #endregion ICollection methods

        #region IEnumerable methods
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The iterator is lazy and walks the live index list, so an insert or remove in the
            // wrapped collection during enumeration changes that list and the List enumerator
            // throws InvalidOperationException.
            foreach (var idx in _filteredIndices)
            {
                yield return _wrappedCollection[idx];
            }
        }
        #endregion IEnumerable methods

        #region IDisposable methods
        void IDisposable.Dispose()
        {
            if (_wrappedCollection == null)
            {
                // Already disposed
                return;
            }

            // Detaching the handlers stops the wrapper from reacting to later changes in the
            // wrapped collection.
            _wrappedCollection.CollectionReplaced -= wrappedCollectionReplaced;
            _wrappedCollection.ItemOperationCompleted -= wrappedCollectionItemOperationCompleted;
            _wrappedCollection = null;
            _filter = null;
            var oldItemsCount = _filteredIndices.Count;
            _filteredIndices.Clear();
            // Listeners get a CollectionReplaced with the count the view had, so they can clear
            // their copies.
            onFilteredCollectionReplaced(oldItemsCount);
        }
        #endregion IDisposable methods
        #endregion public methods

        #region private methods
        private void checkDisposed()
        {
            if (_wrappedCollection == null)
            {
                // Already disposed
                throw new ObjectDisposedException("The instance of filtered collection wrapper is disposed.");
            }
        }

        private void onFilteredCollectionReplaced(int oldItemsCount)
        {
            EventsHelper.InvokeEventHandler(CollectionReplaced, this, new CollectionReplacedEventArgs(oldItemsCount));
        }

        private void onFilteredCollectionItemOperationCompleted(ItemOperationCompletedEventArgs<T> args)
        {
            EventsHelper.InvokeEventHandler(ItemOperationCompleted, this, args);
        }

        private void filterAllItems()
        {
            // Captured before clearing so CollectionReplaced can report how many items the view
            // held before the rebuild.
            var oldItemsCount = _filteredIndices.Count;
            _filteredIndices.Clear();

            for (int i = 0; i < _wrappedCollection.Count; ++i)
            {
                var item = _wrappedCollection[i];
                if (isMatched(item))
                {
                    _filteredIndices.Add(i);
                }
            }
            onFilteredCollectionReplaced(oldItemsCount);
        }

        private void updateFilteredItems()
        {
            // Walks backwards so that removing entry i does not shift the entries not yet visited.
            for (var i = _filteredIndices.Count - 1; i >= 0; --i)
            {
                var item = this[i];
                if (!isMatched(item))
                {
                    removeAt(i, item);
                }
            }
        }

        #region handle wrapped collection change events
        private void wrappedCollectionReplaced(object sender, EventArgs e)
        {
            filterAllItems();
        }

        /// <summary>
        /// Adds offset to every stored wrapped index greater than threshold; entries at or below it
        /// keep their value.
        /// </summary>
        private void shiftFilteredIndices(int threshold, int offset)
        {
            for (var i = 0; i < _filteredIndices.Count; ++i)
            {
                var index = _filteredIndices[i];
                if (index > threshold)
                {
                    _filteredIndices[i] = index + offset;
                }
            }
        }

        private int getInsertionIndex(int index)
        {
            // First view position whose wrapped index exceeds index, or the end of the list, which
            // keeps the list ascending. Example: [0,4,6] and index 3 give 1.
            int result = _filteredIndices.FindIndex(filteredIndex => filteredIndex > index);
            if (result != -1)
            {
                return result;
            }
            return _filteredIndices.Count;
        }

        private void wrappedCollectionItemOperationCompleted(object sender, ItemOperationCompletedEventArgs<T> e)
        {
            switch (e.Operation)
            {
                case ItemOperation.Insert:
                    insert(e.Index, e.Item);
                    break;
                case ItemOperation.Replace:
                    replace(e.Index, e.Item, e.OldItem);
                    break;
                case ItemOperation.Remove:
                    remove(e.Index, e.Item);
                    break;
                // Any other operation value is ignored.
                default:
                    return;
            }
        }

        private bool isMatched(T item)
        {
            return _filter == null || _filter(item);
        }

        private void insert(int index, T item)
        {
            // Every stored index at or after the inserted position moves up by one, even when the
            // new item is filtered out. Example: [0,3,5] with an insert at 3 becomes [0,4,6]; if
            // the item matches it goes in at view position 1, giving [0,3,4,6], and Insert is
            // raised with index 1.
            shiftFilteredIndices(index - 1, 1);
            if(!isMatched(item))
            {
                return;
            }

            var insertionIndex = getInsertionIndex(index);
            _filteredIndices.Insert(insertionIndex, index);//Important - index in the WRAPPED collection
            onFilteredCollectionItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(insertionIndex, item, ItemOperation.Insert));
        }

        private void replace(int index, T item, T oldItem)
        {
            // Wrapped indices do not change on replace, so the slot is found by value; -1 means
            // the slot is not in the view.
            var i = _filteredIndices.IndexOf(index);
            if(i == -1)
            {
                return;
            }

            // A replacement that fails the filter leaves the view as a Remove carrying the old
            // item.
            if(!isMatched(item))
            {
                removeAt(i, oldItem);
                return;
            }

            onFilteredCollectionItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(i, item, ItemOperation.Replace, oldItem));
        }

        private void remove(int index, T item)
        {
            // The lookup runs before the shift, because the shift changes stored values. Example:
            // [0,3,5] removing at 3 gives i 1, the shift gives [0,3,4], and removeAt(1) leaves
            // [0,4].
            var i = _filteredIndices.IndexOf(index);
            shiftFilteredIndices(index, -1);
            if (i == -1)
            {
                return;
            }
            removeAt(i, item);
        }

        private void removeAt(int i, T item)
        {
            // i is the position in the filtered view, so the raised event carries a view index,
            // not a wrapped one.
            _filteredIndices.RemoveAt(i);
            onFilteredCollectionItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(i, item, ItemOperation.Remove));
        }
        #endregion handle wrapped collection change events
        #endregion private methods
    }
}
