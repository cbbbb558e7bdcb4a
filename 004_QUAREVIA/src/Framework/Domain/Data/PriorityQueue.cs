using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Represents a first-in, first-out priority collection of objects.
    /// </summary>
    /// <typeparam name="TPriority">Specifies the type of priority keys.</typeparam>
    /// <typeparam name="TValue">Specifies the type of elements in the queue.</typeparam>
    public class PriorityQueue<TPriority, TValue>
    {
        #region Private members

        /// <summary>
        /// Each priority key maps to its own FIFO queue, and the sorted dictionary yields keys
        /// lowest first, so Dequeue serves the lowest key, first in within that key.
        /// </summary>
        private readonly SortedDictionary<TPriority, Queue<TValue>> _innerSortedDictionary;

        #endregion

        #region public methods
        /// <summary>
        /// Initializes a new instance of the PriorityQueue class that is empty and uses the default IComparer for the sorting key.
        /// </summary>
        public PriorityQueue()
        {
            _innerSortedDictionary = new SortedDictionary<TPriority, Queue<TValue>>();
        }

        /// <summary>
        /// Initializes a new instance of the PriorityQueue class that is empty and uses the specified IComparer for the sorted key.
        /// </summary>
        /// <param name="comparer">The IComparer to use when comparing keys, or null to use the default comparer Comparer.</param>
        public PriorityQueue(IComparer<TPriority> comparer)
        {
            _innerSortedDictionary = new SortedDictionary<TPriority, Queue<TValue>>(comparer);
        }

        /// <summary>
        /// Adds an object to the end of the PriorityQueue.
        /// </summary>
        /// <param name="priority">The key of the enqueued value.</param>
        /// <param name="value">The object to add to the PriorityQueue.</param>
        public void Enqueue(TPriority priority, TValue value)
        {
            Queue<TValue> queue;
            // Values with an equal priority share one queue, which keeps their insertion order.
            if (!_innerSortedDictionary.TryGetValue(priority, out queue))
            {
                queue = new Queue<TValue>();
                _innerSortedDictionary.Add(priority, queue);
            }
            queue.Enqueue(value);
        }

        /// <summary>
        /// Removes and returns the object at the beginning of the PriorityQueue.
        /// </summary>
        /// <returns>The object that is removed from the beginning of the PriorityQueue.</returns>
        public TValue Dequeue()
        {
            // Only the first key is ever dequeued from; empty queues are removed as soon as they
            // empty, so the count check holds for any non-empty queue.
            foreach (var entry in _innerSortedDictionary)
            {
                if (entry.Value.Count > 0)
                {
                    var result = entry.Value.Dequeue();
                    if (entry.Value.Count == 0)
                    {
                        // Removing during the foreach is acceptable only because the method
                        // returns straight after it, before the enumerator advances again.
                        _innerSortedDictionary.Remove(entry.Key);
                    }
                    return result;
                }
            }
            // Calling Dequeue on an empty queue throws, so check IsEmpty first.
            throw new InvalidOperationException("The PriorityQueue<TPriority, TValue> is empty.");
        }
        /// <summary>
        /// Gets a value indicating if the PriorityQueue is empty
        /// </summary>
        public bool IsEmpty
        {
            // Empty queues are never kept in the dictionary, so an entry count of zero means no
            // values remain.
            get { return _innerSortedDictionary.Count == 0; }
        }
        #endregion

    }
}
