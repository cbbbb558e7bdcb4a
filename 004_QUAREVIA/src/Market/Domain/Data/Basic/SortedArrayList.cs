using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Basic
{
	/// <summary>
	/// Class implements the assignable list of values with ability to add new values saving its initial order.
	/// </summary>
	internal class SortedArrayList<VType> : IAssignable, ICloneable where VType : struct
	{
		/// <summary>
		/// constructor.
		/// </summary>
		/// <param name="comparer">delegate to compare items in list.</param>
		public SortedArrayList(IComparer<VType> comparer)
			: this(DEFAULT_INITIAL_SIZE, DEFAULT_MAX_SIZE, comparer, DEFAULT_CHUNK_SIZE)
		{
		}

		/// <summary>
		/// constructor.
		/// </summary>
		/// <param name="initialSize">size of list.</param>
		/// <param name="comparer">delegate to compare items in list.</param>
		public SortedArrayList(int initialSize, IComparer<VType> comparer)
			: this(initialSize, DEFAULT_MAX_SIZE, comparer, DEFAULT_CHUNK_SIZE)
		{
		}

		/// <summary>
		/// constructor.
		/// </summary>
		/// <param name="initialSize">size of list.</param>
		/// <param name="maxSize">maximal size of list.</param>
		/// <param name="comparer">delegate to compare items in list.</param>
		public SortedArrayList(int initialSize, int maxSize, IComparer<VType> comparer)
			: this(initialSize, maxSize, comparer, DEFAULT_CHUNK_SIZE)
		{
		}
		
		/// <summary>
		/// constructor.
		/// </summary>
		/// <param name="initialSize">size of list.</param>
		/// <param name="maxSize">maximal size of list.</param>
		/// <param name="comparer">delegate to compare items in list.</param>
		/// <param name="chunkSize">chunk size to split contents of array</param>
		public SortedArrayList(int initialSize, int maxSize, IComparer<VType> comparer, ushort chunkSize)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(comparer, "comparer");
			QUAREVIAUtils.VerifyArgument(initialSize >= 0, "initialSize must be positive.");
			QUAREVIAUtils.VerifyArgument(maxSize >= 0, "maxSize must be positive.");
			QUAREVIAUtils.VerifyArgument(chunkSize > 0, "Chunk size must be positive.");
			QUAREVIAUtils.VerifyArgument(initialSize <= maxSize, "IntialSize exceeds maximum allowed.");
			_chunkSize = chunkSize;
			_comparer = comparer;
			// Up to chunkSize items live in one array and _arrayChunks stays null. Larger sizes
			// are split into chunks of _chunkSize, with the remainder in the last one, and _array
			// then aliases chunk 0. Example: 2500 with chunk 1024 gives 1024, 1024 and 452.
			if (initialSize <= _chunkSize)
			{
				_array = new VType[initialSize];
			}
			else
			{
				int numberOfChunks = getEffectiveChunkCount(initialSize);
				_arrayChunks = new List<VType[]>(numberOfChunks);
				for (int i = 0; i < numberOfChunks; ++i)
				{
					_arrayChunks.Add(new VType[getChunkElementCount(i, initialSize)]);
				}
				_array = _arrayChunks[0];
			}
			_size = initialSize;
			_maxSize = maxSize;
			_count = 0;
		}

		/// <summary>
		/// constructor.
		/// </summary>
		/// <param name="valuesToCopy">another list.</param>
		public SortedArrayList(SortedArrayList<VType> valuesToCopy)
			:this(valuesToCopy._size, valuesToCopy._maxSize, valuesToCopy._comparer, valuesToCopy._chunkSize)
		{
			// The delegated constructor already gives this list the source's size, so assign
			// copies without resizing.
			assign(valuesToCopy);
		}

		/// <summary>
		/// Gets best price first collection of items which is currently stored in sorted list.
		/// </summary>
		public IEnumerable<VType> Values
		{
			get
			{
				// Stops at _count; slots past it keep stale values from earlier removals or Clear.
				if (_arrayChunks == null)
				{
					for (int i = 0; i < _count; ++i)
					{
						yield return _array[i];
					}
				}
				else
				{
					int itemIndex = 0;
					foreach (VType[] chunk in _arrayChunks)
					{
						foreach (VType value in chunk)
						{
							if (itemIndex >= _count)
								yield break;
							yield return value;
							++itemIndex;
						}
					}
				}
			}
		}

        /// <summary>
        /// Trim items income.
        /// </summary>
        /// <param name="count">Required items count.</param>
        public void TrimItems(int count)
        {
            if (count < 0)
            {
                Log.Warn("Trimming to {0} have been required", count);
                count = 0;
            }
            // Trimming can only lower the count, never raise it; a negative request is logged and
            // treated as 0.
            _count = Math.Min(_count, count);
        }

		/// <summary>
		/// Gets current number of items stored in list.
		/// </summary>
		public int Count
		{
			get { return _count; }
			protected set { _count = value; }
		}

		/// <summary>
		/// Gets maximum number of items can be added without an expansion of the list.
		/// </summary>
		public int Size
		{
			get { return _size; }
		}

		/// <summary>
		/// Gets an item which is stored in list by specified on.
		/// </summary>
		/// <param name="index">index of item.</param>
		/// <returns>item at specified index.</returns>
		public VType this[int index]
		{
			get
			{
				if (index >= _count || index < 0)
				{
					throw new ArgumentOutOfRangeException("index",
						string.Format("Requested index is out of range in SortedArrayList {0} ",
							index));
				}
                if (_arrayChunks == null)
                {
                    return _array[index];
                }
                else
                {
                    // Every chunk except the last holds exactly _chunkSize items, so division
                    // finds the chunk and the remainder the slot. Example: index 2050 with chunk
                    // 1024 is chunk 2, slot 2.
                    return _arrayChunks[index / _chunkSize][index % _chunkSize];
                }
			}
		}

		#region IAssignable Members

		public void Assign(Object valuesToCopy)
		{
			assign((SortedArrayList<VType>)valuesToCopy);
		}

		#endregion

		#region API implementation
		/// <summary>
		/// Clears the sorted array list.
		/// </summary>
		public void Clear()
		{
			// Storage is kept and old values stay in place; only the count is reset.
			_count = 0;
		}


		/// <summary>
		/// Finds an index on the item in the list.
		/// </summary>
		/// <param name="val">item.</param>
		/// <returns>index of item if item was found on not found.</returns>
		/// <remarks>If item wasn't found - itemse index is the inverse's index of item
		/// where item must be added without breaking the order.</remarks>
		public int IndexOf(VType val)
		{
            if (_arrayChunks == null)
            {
                // Array.BinarySearch returns the bitwise complement of the insertion point when
                // the value is absent.
                return Array.BinarySearch(_array, 0, _count, val, _comparer);
            }
            else
            {
                int chunkIndex = 0;
                var currentChunk = _arrayChunks[chunkIndex];
                int totalChunkCount = getEffectiveChunkCount(_count);
                
                // Skips every full chunk whose last element sorts before val, so the search runs
                // in just one chunk.
                while (chunkIndex < (totalChunkCount - 1) 
                    && _comparer.Compare(val, currentChunk[currentChunk.Length - 1]) > 0)
                {   //go to the next chunk if we are not in last chunk and the element is greater than last element
                    ++chunkIndex;
                    currentChunk = _arrayChunks[chunkIndex];
                }
                
                int elementCountInChunk = getChunkElementCount(chunkIndex, _count);
                int baseIndex = Array.BinarySearch(currentChunk, 0, elementCountInChunk, val, _comparer);
                if (baseIndex < 0)
                {
                    // Turns a chunk-local insertion point into a list-wide one that is still
                    // complemented. Example: local point 5 in chunk 1 with chunk 1024 returns
                    // ~1029.
                    return ~(~(baseIndex) + chunkIndex * _chunkSize);
                }
                else
                {
                    return baseIndex + chunkIndex * _chunkSize;
                }
            }
		}

		/// <summary>
		/// Adds item into the list saving its sort order.
		/// </summary>
		/// <param name="val">item to add.</param>
		/// <returns>index of item.</returns>
		public int Add(VType val)
		{
			//Expand array if Size exceeded.
			if (_count == _size)
			{
				// Grows to 2n+1 (16 becomes 33), capped at _maxSize inside resize; resize throws
				// once the size already equals the maximum.
				resize(_size * 2 + 1);
			}
			int res;
			if (_count == 0) // the list is empty
			{
				_array[0] = val;
				_count = 1;
				res = 0;
			}
			else
			{
				// Fast path: a value sorting after the last item is appended without a search. An
				// equal value still goes through IndexOf.
				if (_comparer.Compare(val, this[_count - 1]) > 0) //we are at end of list
				{
					res = _count;
				}
				else
				{
					res = IndexOf(val);
					// A value equal under the comparer overwrites the stored item and leaves the
					// count unchanged, so Add never keeps two items with the same key.
					if (res >= 0)
					{
						//item exists - it is replaced
						setAt(res, val);
						return res;
					}
					// At this point the complement is the insertion point.
					res = ~res; //it's assumed, that item cannot be found

					if (res < _count)//new index is availabe for more itmes - so it will be shifted
					{
						rightShift(res);
					}
				}
				setAt(res, val);//place ne item
				_count++; //increment items count
			}
			return res;
		}

		/// <summary>
		/// Adds item into the end of list.
		/// </summary>
		/// <param name="val">item to add.</param>
		/// <returns>index of item.</returns>
		public int AddLast(VType val)
		{
			//Expand array if Size exceeded.
			if (_count == _size)
			{
				resize(_size * 2 + 1);
			}
			// No order check here; the caller must append only values that sort after the current
			// last item.
			setAt(_count, val);
			_count ++; //increment items count
			return _count - 1;
		}

		/// <summary>
		/// Adds item into the beginning of the list.
		/// </summary>
		/// <param name="val">item to add.</param>
		public void AddFirst(VType val)
		{
			//Expand array if Size exceeded.
			if (_count == _size)
			{
				resize(_size * 2 + 1);
			}
			// Writing _array[0] also works when chunked, because _array aliases the first chunk.
			rightShift(0);
			_array[0] = val;
			_count ++; //increment items count
		}

		/// <summary>
		/// Removes item from list referenced by index.
		/// </summary>
		/// <param name="index">index of item to remove.</param>
		/// <returns>removed item.</returns>
		public VType RemoveAt(int index)
		{
			// The indexer throws ArgumentOutOfRangeException for a bad index before anything is
			// shifted.
			VType res = this[index];
			leftShift(index);
			this.Count--;
			return res;
		}

		/// <summary>
		/// Remove item from list.
		/// </summary>
		/// <param name="value">value to remove.</param>
		/// <returns>index where item was found or -1.</returns>
		public int Remove(VType value)
		{
            if (_count == 0)
            {	// Nothing to delete
                return -1;
            }
            int last = _count - 1;
            
            // Comparing with the last item first avoids a binary search for the common removal at
            // the end.
            if (_comparer.Compare(value, this[last]) == 0)
            {	// optimization - removing is last element
                this.RemoveAt(last);
                return last;
            }
            //use base binSearch
            int index = IndexOf(value);
            
            if (index >= 0)
            {	// found node to remove
                this.RemoveAt(index);
                return index;
            }
            // item to remove wasn't found
            return -1;
		}

		#region Support methods

        /// <summary>
        /// Calculates number of element in specific chunk of arrches chunks.
        /// </summary>
        /// <param name="chunkIndex">Index of chunk in arrches chunks list.</param>
        /// <param name="totalElementCount">Count of all elements across all chunks.</param>
        /// <returns>Number of elements in chunk</returns>
        private int getChunkElementCount(int chunkIndex, int totalElementCount)
        {
            // Chunk indices past the last used chunk get 0.
            int totalChunkCount = getEffectiveChunkCount(totalElementCount);
            int result = 0;
            if (chunkIndex < (totalChunkCount - 1))
            {
                result = _chunkSize;            //full chunk size for all not a last chunk. 
            }
            else if (chunkIndex == (totalChunkCount - 1))
            {
                // The last chunk holds the remainder. Example: 2500 items with chunk 1024 gives 3
                // chunks, the last holding 2500 - 2048 = 452.
                result = totalElementCount - (totalChunkCount - 1) * _chunkSize; //number of elements in last chunk
            }
            return result;
        }

		/// <summary>
		/// Place item into list by the specified index, but don't sort.
		/// </summary>
		/// <param name="index">item index.</param>
		/// <param name="value">item to add.</param>
		private void setAt(int index, VType value)
		{
            if (_arrayChunks == null)
            {
                _array[index] = value;
            }
            else
            {
                _arrayChunks[index / _chunkSize][index % _chunkSize] = value;
            }
		}

		/// <summary>
		/// Shifts items of list right by one item from specified index to the end of the list.
		/// </summary>
		/// <param name="fromIndex">index of item from which to shift.</param>
		private void rightShift(int fromIndex)
		{
            if (_arrayChunks == null)
            {
                // Needs one free slot after _count; every caller resizes first when the list is
                // full.
                Array.Copy(_array, fromIndex, _array, fromIndex + 1, _count - fromIndex);
            }
            else
            {   //we've got chunks
                int startChunkIndex = fromIndex / _chunkSize;
                // This is the chunk that will receive the item moving into index _count.
                int lastChunkIndex = _count / _chunkSize;

                //shift right chunks staring from last till we've got start chunk
                for (int chunkIndex = lastChunkIndex; chunkIndex > startChunkIndex; --chunkIndex)
                {
                    var nextChunk = _arrayChunks[chunkIndex];
                    Array.Copy(nextChunk, 0, nextChunk, 1, nextChunk.Length - 1);           //shift chunk contents
                    var previousChunk = _arrayChunks[chunkIndex - 1];
                    nextChunk[0] = previousChunk[previousChunk.Length - 1];                 //get last element of previous chunk
                }
                var currentChunk = _arrayChunks[startChunkIndex];                           //take desired chunk
                int elementIndex = fromIndex % _chunkSize;                                  //position of inserting element
                // The last element of this chunk was already copied into the next chunk, so
                // dropping it here loses nothing.
                Array.Copy(currentChunk, elementIndex, currentChunk, elementIndex + 1, currentChunk.Length - elementIndex - 1);
            }
		}

		/// <summary>
		/// Shifts items of list left by one item from some index to the end of the list. Item on specified index is removed.
		/// </summary>
		/// <param name="toIndex">index of item to which to shift.</param>
		private void leftShift(int toIndex)
		{
            // Removing the last item needs no move; the caller's count decrement drops it.
            if (toIndex == (_count - 1))
            {
                return;
            }

            if (_arrayChunks == null)
            {
                Array.Copy(_array, toIndex + 1, _array, toIndex, _count - toIndex - 1);
            }
            else
            {
                int startChunkIndex = toIndex / _chunkSize;
                var currentChunk = _arrayChunks[startChunkIndex];
                int removeIndex = toIndex % _chunkSize;
                
                Array.Copy(currentChunk, removeIndex + 1, currentChunk, removeIndex, currentChunk.Length - removeIndex - 1);
                
                // Pulls each following chunk's first element into the last slot of the chunk
                // before it.
                for (int chunkIndex = startChunkIndex; chunkIndex < (getEffectiveChunkCount(_count) - 1); ++chunkIndex)
                {
                    var nextChunk = _arrayChunks[chunkIndex + 1];               
                    _arrayChunks[chunkIndex][_arrayChunks[chunkIndex].Length - 1] = nextChunk[0];
                    Array.Copy(nextChunk, 1, nextChunk, 0, nextChunk.Length - 1);
                }
            }
		}

        /// <summary>
        /// Gives number of used chunks for given count of items.
        /// </summary>
        /// <param name="count">Count of items.</param>
        /// <returns>Number of arrays.</returns>
        private int getEffectiveChunkCount(int count)
        {
            // Ceiling division: 1025 items with chunk 1024 need 2 chunks, and 0 items need 0.
            return (count + _chunkSize - 1) / _chunkSize;
        }

		/// <summary>
		/// Resizes list to specified value.
		/// </summary>
		/// <param name="desiredSize">list value.</param>
		private void resize(int desiredSize)
		{
			// Throws only when the list is already at _maxSize; any other request is clamped
			// below.
			if (_maxSize == _size)
			{
				throw new ArgumentOutOfRangeException("desiredSize",
					string.Format("Cannot resize list up to {0} because maximal allowed size of {1} is achieved",
						desiredSize, _maxSize));
			}
			desiredSize = Math.Min(desiredSize, _maxSize);
			// Stays a single array while the new size fits in one chunk.
			if (_arrayChunks == null && desiredSize <= _chunkSize) //Resizing in a single array
			{
				VType[] newArray = new VType[desiredSize];
				Array.Copy(_array, newArray, _size);
				_array = newArray;
			}
			else if (desiredSize >= _size)
			{
                VType[] lastChunk;
                if (_arrayChunks == null)
                {   //Resizing in a single array zhat exceeds chunk size
                    _arrayChunks = new List<VType[]>();
                    // The existing single array becomes the first chunk, copied into an array of
                    // full chunk length.
                    lastChunk = _array;
                }
                else
                {
                    lastChunk = _arrayChunks[_arrayChunks.Count - 1];
                    _arrayChunks.RemoveAt(_arrayChunks.Count - 1);
                }
                // The old last chunk is replaced by a longer copy, sized as a full chunk or as the
                // new remainder.
                VType[] newLastChunk = new VType[getChunkElementCount(_arrayChunks.Count, desiredSize)];
                Array.Copy(lastChunk, newLastChunk, lastChunk.Length);
                _arrayChunks.Add(newLastChunk);
                // Chunk 0 may have just been replaced, so the alias is refreshed.
                _array = _arrayChunks[0];

                while (_arrayChunks.Count < getEffectiveChunkCount(desiredSize))
                {
                    _arrayChunks.Add(new VType[getChunkElementCount(_arrayChunks.Count, desiredSize)]);
                }
			}
			_size = desiredSize;
		}

		/// <summary>
		/// Makes assign of specified list to a current instance.
		/// </summary>
		/// <param name="valuesToCopy">list to copy values from.</param>
		private void assign(SortedArrayList<VType> valuesToCopy)
		{
			_maxSize = valuesToCopy._maxSize;
			// Only grows; a larger target keeps its current size.
			if (_size < valuesToCopy._size)
			{
				resize(valuesToCopy._size);
			}
			_count = valuesToCopy._count;
			_comparer = valuesToCopy._comparer;
            if (valuesToCopy._arrayChunks == null)
            {
                // Copies the whole source array, not just the used items.
                valuesToCopy._array.CopyTo(_array, 0);
            }
            else
            {
                for (int chunkIndex = 0; chunkIndex < valuesToCopy._arrayChunks.Count; ++chunkIndex)
                {
                    valuesToCopy._arrayChunks[chunkIndex].CopyTo(_arrayChunks[chunkIndex], 0);
                }
            }
		}

		#endregion
		#endregion
        #region Constants
        /// <summary>
        /// Maximum allowed size of array.
        /// </summary>
        public const int DEFAULT_MAX_SIZE = int.MaxValue;
        
        /// <summary>
        /// Defines initial size of list.
        /// </summary>
        public const int DEFAULT_INITIAL_SIZE = 16;
        
        /// <summary>
        /// Maximum size of chunk in huge array.
        /// </summary>
        public const UInt16 DEFAULT_CHUNK_SIZE = 1024;
        
        #endregion
        #region Private members
        
        private readonly UInt16 _chunkSize;
        private IComparer<VType> _comparer;	//comparer to detect item's position in list

		/// <summary>
		/// This is the only storage when _arrayChunks is null; otherwise it aliases chunk 0.
		/// </summary>
		private VType[] _array; //array to store values
        private IList<VType[]> _arrayChunks;    // reference to chunks in list

		private int _size; //current array size
		private int _count; //count of items
		private int _maxSize; //maximal size of 

		#endregion

        #region IClonable implementation

        public Object Clone()
        {
            // The clone gets its own storage but shares the comparer instance.
            return new SortedArrayList<VType>(this);
        }

        #endregion
    }
}
