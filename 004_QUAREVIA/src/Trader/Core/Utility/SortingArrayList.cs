using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// A non-thread safe data structure which combines key-value collection similar to Dictionary,
    /// with automatic key sorting using the provided implementation of IComparer.
    /// </summary>
    /// <remarks>
    /// The structure is used for sorting of notifications on presentation layer.
    /// </remarks>
    /// <typeparam name="TKey">The type of keys</typeparam>
    /// <typeparam name="TValue">The type of values</typeparam>
	public class SortingArrayList<TKey, TValue> : IEnumerable<TKey>
	{
        private readonly IComparer<TKey> _comparer;
		private List<TKey> _keys=new List<TKey>();
		private IList<TValue> _values=new List<TValue>();

        /// <summary>
        /// Creates instance of SortingArrayList class.
        /// </summary>
        /// <param name="comparer">Comarer used for sorting the keys</param>
        public SortingArrayList(IComparer<TKey> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer", "comparer is null");
            }
            _comparer = comparer;
        }

        /// <summary>
        /// Returns count of items in the collection.
        /// </summary>
		public int Count {  get { return _keys.Count; } }

        /// <summary>
        /// Returns the value at the specified location in the collection.
        /// </summary>
        /// <param name="index">Zero-based index of the value</param>
        /// <returns>Value at the specified location</returns>
		public object this[int index] { get { return _values[index]; } }

        /// <summary>
        /// Returns the collection of keys in the data structure;
        /// </summary>
        public IList<TKey> Keys
        {
            // A copy is returned, so callers cannot reorder the keys apart from their values.
            get { return new List<TKey>(_keys); }
        }

        /// <summary>
        /// Non-generic enumerator of keys in the structure.
        /// </summary>
        /// <returns>IEnumerator over keys of the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Generic enumerator of keys in the structure.
        /// </summary>
        /// <returns>IEnumerator over keys of the collection.</returns>
        public IEnumerator<TKey> GetEnumerator()
        {
            return _keys.GetEnumerator();
        }

        /// <summary>
        /// Adds key-value pair to the structure if such a key is not already defined in the collection.
        /// The pair is insert into the collection at index based on key sorting. If a pair with such
        /// a key already exists in the structure the method does nothing.
        /// </summary>
        /// <param name="newKey">Key to be added</param>
        /// <param name="newValue">Value to be added</param>
        /// <returns>Index where the key-value was inserted, or existing index if a pair with such
        /// a key already exists in the structure</returns>
        /// <remarks>
        /// The method does a binary search when inserting a new pair in the structure.
        /// </remarks>
		public int Add(TKey newKey, TValue newValue)
		{
            // The returned index is after any keys that compare equal, so equal keys keep their
            // insertion order and duplicates are allowed rather than rejected.
            int newIndex = getInsertionIndex(newKey);
            // An index equal to Count means the key sorts after every existing key, so it is
            // appended.
            if (newIndex >= Count)
            {
                _keys.Add(newKey);
                _values.Add(newValue);
            }
            else
            {
                // Keys and values are kept in two parallel lists; every change must touch both at
                // the same index or the pairs fall out of step.
                _keys.Insert(newIndex, newKey);
                _values.Insert(newIndex, newValue);
            }
			return newIndex;
		}

        /// <summary>
        /// Inserts key-value pair into the structure at specified location.
        /// If the key in the specified location is not in correct sorting order,
        /// the collection is re-sorted  according to IComparer given at construction time.
        /// </summary>
        /// <param name="index">Requested insertion index.</param>
        /// <param name="newKey">Key to be inserted.</param>
        /// <param name="newValue">Value to be inserted.</param>
        /// <returns>Actual index where key-value pair was inserted to.</returns>
		public int Insert(int index, TKey newKey, TValue newValue)
		{
			// Index equal to Count is allowed and means append.
			if ((index < 0) || (index>_keys.Count))
				throw new ArgumentOutOfRangeException("index", index, "insertion index is out of list range");
			
			_keys.Insert(index,newKey);
			_values.Insert(index,newValue);
			
            // Only the two neighbours are checked, so a misplaced key triggers a full re-sort of
            // the whole collection.
            if ((index>0 && _comparer.Compare(newKey,_keys[index-1])<0)||
                ((index<_keys.Count-1) && _comparer.Compare(newKey,_keys[index+1])>0))
			{	
				//array is unsorted. resort
				Sort();
				// After re-sorting, the position is found by value with the default equality, so
				// if an equal value appears earlier, that earlier index is returned.
				return IndexOfValue(newValue);
			}
			return index;
		}
        /// <summary>
        /// Returns the index of specified value in the collection.
        /// </summary>
        /// <param name="inputValue">Value to check for.</param>
        /// <returns>Zero-based index of the value in the collection.</returns>
		public int IndexOfValue(TValue inputValue)
		{
			return _values.IndexOf(inputValue);
		}

        /// <summary>
        /// Returns key at specified location.
        /// </summary>
        /// <param name="index">Zero-based index of key in the collection.</param>
        /// <returns>Key of generic type.</returns>
		public TKey GetKey(int index)
		{
			return _keys[index];
		}

        /// <summary>
        /// Removes key-value pair at the specified location.
        /// </summary>
        /// <param name="index">Zero-based index of pair to be removed.</param>
		public void RemoveAt(int index)
		{
			_keys.RemoveAt(index);
			_values.RemoveAt(index);
		}

        /// <summary>
        /// Clears all key-value pairs from the collection.
        /// </summary>
		public void Clear()
		{
			_keys.Clear();
			_values.Clear();
		}

        /// <summary>
        /// Convenient string representation of the collection.
        /// </summary>
        /// <returns>String containing concatenated string representations of all values in the collection</returns>
		override public string ToString()
		{
            return new ToStringUtility(GetType()).Append("Keys", _keys).Append("Values", _values).ToString();
		}
	
        public void Sort()
        {
            // The old lists are swapped out first so Add can rebuild fresh lists by re-inserting
            // every pair in order.
            IList<TKey> keysWithWrongOrder = _keys;
            IList<TValue> valuesWithWrongOrder = _values;
            _keys = new List<TKey>(2 * keysWithWrongOrder.Count);
            _values = new List<TValue>(2 * valuesWithWrongOrder.Count);

            // Re-adding pairs in their old order keeps equal keys in their previous relative
            // order, because Add places a key after its equals.
            for (int i = 0; i < keysWithWrongOrder.Count; ++i)
            {
                Add(keysWithWrongOrder[i], valuesWithWrongOrder[i]);
            }
        }

        private int getInsertionIndex(TKey inputKey) 
        {
            // BinarySearch relies on the keys already being sorted by the same comparer.
            int binarySearchIndex = _keys.BinarySearch(inputKey, _comparer);
            if (binarySearchIndex >= 0)
            {
                //Found key with compare(key, key[i])==0, inserting at index of first i[0], such
                // that and compare(key, key[i[0]])==0 or at the end if there's no i[0].
                while (binarySearchIndex < _keys.Count
                       && _comparer.Compare(inputKey, _keys[binarySearchIndex]) == 0)
                    ++binarySearchIndex;
                // Example: keys 1,2,2,3 and input 2 yield index 3, just after the last 2.
                return binarySearchIndex;
            }
            //if not found, BinarySearch returns ~index_of_first_greater_element
            return ~binarySearchIndex;
        }

    }
}
