/*
 * Keeps price and volume entries ordered by price, ascending or descending, inside a
 * SortedArrayList of PriceVolumePairStruct values. It converts to and from PriceVolumePair objects
 * at the public boundary, so callers never hold a reference into the stored entries. The direction
 * chosen at construction picks the comparer. SerializeTo writes that direction first, so the
 * reader constructor rebuilds the list in the same order. Serialized prices after the first are
 * stored as offsets from the first price and added back on reading. Clone builds a default list
 * and fills it through Assign.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Basic
{
    /// <summary>
    /// Sorted list of prices with their volumes.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class PriceVolumeList : ICloneable, IAssignable
    {
        /// <summary>
        /// Chunk size handed to every SortedArrayList built here; it also caps the initial capacity
        /// chosen when deserializing.
        /// </summary>
        public const ushort CHUNK_SIZE = 1024;

        /// <summary>
        /// Created by each constructor; Assign copies into it rather than replacing it.
        /// </summary>
        private SortedArrayList<PriceVolumePairStruct> _listOfPricesWithVolume;
        /// <summary>
        /// True for ascending order; it selects the comparer and is the first value written by
        /// SerializeTo.
        /// </summary>
        private bool _isAscending;

        public int Count
        {
            get { return _listOfPricesWithVolume.Count; }
        }

        /// <summary>
        /// Builds a new List of fresh PriceVolumePair objects on each get, so changing the returned
        /// list or its items leaves this list untouched.
        /// </summary>
        public IList<PriceVolumePair> List
        {
            get
            {
                List<PriceVolumePair> pairs = new List<PriceVolumePair>();
                foreach (PriceVolumePairStruct item in _listOfPricesWithVolume.Values)
                {
                    pairs.Add(new PriceVolumePair(item.ClearPrice, item.Price, item.Volume));
                }
                return pairs;
            }
        }

        public PriceVolumeList()
            : this(true)
        {
        }

        /// <summary>
        /// The initial capacity is the smaller of 16 and maxSize, so maxSize 5 starts with room for
        /// 5 and maxSize 100 starts with room for 16.
        /// </summary>
        public PriceVolumeList(bool isAscending, int maxSize)
            : this(isAscending, maxSize, Math.Min(16, maxSize))
        {
        }

        public PriceVolumeList(bool isAscending, int maxSize, int initialSize)
        {
            _isAscending = isAscending;
            _listOfPricesWithVolume = new SortedArrayList<PriceVolumePairStruct>(
                initialSize,
                maxSize,
                _isAscending ? PriceVolumePairStruct.AscendingPVComparer : PriceVolumePairStruct.DescendingPVComparer,
                CHUNK_SIZE);
        }

        /// <summary>
        /// With no size given, the list is capped only at int.MaxValue and starts with room for 16
        /// entries.
        /// </summary>
        public PriceVolumeList(bool isAscending)
        {
            _isAscending = isAscending;
            _listOfPricesWithVolume = new SortedArrayList<PriceVolumePairStruct>(
                16,
                int.MaxValue,
                _isAscending ? PriceVolumePairStruct.AscendingPVComparer : PriceVolumePairStruct.DescendingPVComparer,
                CHUNK_SIZE);
        }

        public PriceVolumeList(IBitReader reader)
        {
            deserialize(reader);
        }

        /// <summary>
        /// Returns a new PriceVolumePair built from the stored entry, so setting its price or
        /// volume does not change the list.
        /// </summary>
        public PriceVolumePair this[int index]
        {
            get
            {
                PriceVolumePairStruct item = _listOfPricesWithVolume[index];
                return new PriceVolumePair(item.ClearPrice, item.Price, item.Volume);
            }
        }

        /// <summary>
        /// Looks the price up through IndexOf with a key of zero volume and returns 0 when nothing
        /// is found. A missing price and a price stored with zero volume therefore look the same to
        /// the caller.
        /// </summary>
        public ulong GetVolumeByPrice(double price)
        {
            PriceVolumePairStruct key = new PriceVolumePairStruct(price, 0ul);
            int index = _listOfPricesWithVolume.IndexOf(key);
            if (index >= 0)
            {
                return _listOfPricesWithVolume[index].Volume;
            }
            return 0ul;
        }

        public int Add(PriceVolumePair priceVolumePair)
        {
            return _listOfPricesWithVolume.Add(new PriceVolumePairStruct(priceVolumePair.ClearPrice, priceVolumePair.Price, priceVolumePair.Volume));
        }

        public int AddLast(PriceVolumePair priceVolumePair)
        {
            return _listOfPricesWithVolume.AddLast(new PriceVolumePairStruct(priceVolumePair.ClearPrice, priceVolumePair.Price, priceVolumePair.Volume));
        }

        public void AddFirst(PriceVolumePair priceVolumePair)
        {
            _listOfPricesWithVolume.AddFirst(new PriceVolumePairStruct(priceVolumePair.ClearPrice, priceVolumePair.Price, priceVolumePair.Volume));
        }

        /// <summary>
        /// When IndexOf finds an entry for the incoming price, that entry is copied, given the
        /// extra volume and handed back to Add, and the index found before that call is returned.
        /// Otherwise the pair goes in as a new entry. For example, 10 stored at 101.0 plus an
        /// incoming 5 at 101.0 hands Add an entry carrying 15.
        /// </summary>
        public int AddVolumeToPrice(PriceVolumePair priceVolumePair)
        {
            PriceVolumePairStruct newItem = new PriceVolumePairStruct(priceVolumePair.ClearPrice, priceVolumePair.Price, priceVolumePair.Volume);
            int index = _listOfPricesWithVolume.IndexOf(newItem);
            if (index >= 0)
            {
                PriceVolumePairStruct existing = _listOfPricesWithVolume[index];
                existing.AddVolume(priceVolumePair.Volume);
                _listOfPricesWithVolume.Add(existing);
                return index;
            }
            return _listOfPricesWithVolume.Add(newItem);
        }

        public int Remove(PriceVolumePair priceVolumePair)
        {
            return _listOfPricesWithVolume.Remove(new PriceVolumePairStruct(priceVolumePair.ClearPrice, priceVolumePair.Price, priceVolumePair.Volume));
        }

        public void RemoveAt(int index)
        {
            _listOfPricesWithVolume.RemoveAt(index);
        }

        public void Clear()
        {
            _listOfPricesWithVolume.Clear();
        }

        /// <summary>
        /// Compares entry by entry in stored order. Volumes must match exactly, and the value
        /// -1e+28 (PriceVolumePair.PriceNotSet) must appear on both sides or on neither. Other
        /// prices go through DoubleUtility.Compare. The sort direction itself is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (GetType() != obj.GetType())
            {
                return false;
            }
            PriceVolumeList other = (PriceVolumeList)obj;
            if (_listOfPricesWithVolume.Count != other._listOfPricesWithVolume.Count)
            {
                return false;
            }
            int count = _listOfPricesWithVolume.Count;
            for (int i = 0; i < count; i++)
            {
                PriceVolumePairStruct mine = _listOfPricesWithVolume[i];
                PriceVolumePairStruct theirs = other._listOfPricesWithVolume[i];
                if (mine.Volume != theirs.Volume)
                {
                    return false;
                }
                if (mine.Price == -1e+28 && theirs.Price != -1e+28)
                {
                    return false;
                }
                if (mine.Price != -1e+28 && theirs.Price == -1e+28)
                {
                    return false;
                }
                if (DoubleUtility.Compare(mine.Price, theirs.Price) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(PriceVolumeList));
            int count = _listOfPricesWithVolume.Count;
            ArrayList prices = new ArrayList(count);
            for (int i = 0; i < count; i++)
            {
                prices.Add(_listOfPricesWithVolume[i]);
            }
            builder.Append("Prices", prices);
            return builder.ToString();
        }

        public object Clone()
        {
            PriceVolumeList clone = new PriceVolumeList();
            clone.Assign(this);
            return clone;
        }

        /// <summary>
        /// Writes the direction flag, then the count as a variable-length number, then each entry's
        /// clear flag, price and volume. Only the first price is written in full; later ones are
        /// written as their difference from it. For example, prices 100.5, 101.0 and 102.0 go out
        /// as 100.5, 0.5 and 1.5.
        /// </summary>
        public void SerializeTo(IBitWriter messageWriter)
        {
            messageWriter.WriteBool(_isAscending);
            int count = _listOfPricesWithVolume.Count;
            messageWriter.WriteVarByteULong((ulong)count);
            double basePrice = 0d;
            bool isFirst = true;
            for (int i = 0; i < count; i++)
            {
                PriceVolumePairStruct item = _listOfPricesWithVolume[i];
                messageWriter.WriteBool(item.ClearPrice);
                if (isFirst)
                {
                    isFirst = false;
                    basePrice = item.Price;
                    messageWriter.WriteDouble(item.Price);
                }
                else
                {
                    messageWriter.WriteDouble(item.Price - basePrice);
                }
                messageWriter.WriteVarByteULong(item.Volume);
            }
        }

        /// <summary>
        /// Reads what SerializeTo wrote, in the same order, and rebuilds the sorted list with the
        /// comparer for the stored direction. Each later price is the first price plus its offset,
        /// so 100.5 followed by 0.5 gives back 101.0.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("BitReader reader");
            }
            _isAscending = reader.ReadBool();
            ulong count = reader.ReadVarByteULong();
            // Capacity is at least 1 and at most CHUNK_SIZE: a count of 0 gives 1, 10 gives 10 and
            // 5000 gives 1024.
            int capacity = count == 0ul ? 1 : (int)Math.Min(count, (ulong)CHUNK_SIZE);
            _listOfPricesWithVolume = new SortedArrayList<PriceVolumePairStruct>(
                capacity,
                int.MaxValue,
                _isAscending ? PriceVolumePairStruct.AscendingPVComparer : PriceVolumePairStruct.DescendingPVComparer,
                CHUNK_SIZE);
            // The first entry is read on its own because its price is the base that every later
            // offset is added to.
            if (count > 0ul)
            {
                bool clearPrice = reader.ReadBool();
                double basePrice = reader.ReadDouble();
                ulong volume = reader.ReadVarByteULong();
                _listOfPricesWithVolume.Add(new PriceVolumePairStruct(clearPrice, basePrice, volume));
                for (uint i = 1u; i < count; i++)
                {
                    clearPrice = reader.ReadBool();
                    double priceOffset = reader.ReadDouble();
                    volume = reader.ReadVarByteULong();
                    double price = basePrice + priceOffset;
                    _listOfPricesWithVolume.Add(new PriceVolumePairStruct(clearPrice, price, volume));
                }
            }
        }

        /// <summary>
        /// Casts to PriceVolumeList, so any other type throws InvalidCastException. The direction
        /// flag is copied and the entries are handed to SortedArrayList.Assign.
        /// </summary>
        public void Assign(object obj)
        {
            assign((PriceVolumeList)obj);
        }

        private void assign(PriceVolumeList obj)
        {
            _isAscending = obj._isAscending;
            _listOfPricesWithVolume.Assign(obj._listOfPricesWithVolume);
        }
    }
}
