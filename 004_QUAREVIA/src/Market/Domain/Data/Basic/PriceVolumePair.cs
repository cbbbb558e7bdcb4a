/*
 * Holds one mutable price, volume and clear flag. SerializeTo and the reader constructor use the
 * same order: flag, price as a double, then volume as a variable-length number. Equality covers
 * all three values, with the price compared through DoubleUtility.Compare. The nested comparers
 * order pairs or plain doubles by price in either direction, and the static markers give the
 * values for an unset price or volume.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Basic
{
    /// <summary>
    /// A price with its volume.
    /// </summary>
    [DebuggerDisplay("Price = {Price}, Volume = {Volume}")]
    public class PriceVolumePair : ICloneable, IEquatable<PriceVolumePair>, IAssignable
    {
        private bool _clearPrice;
        private double _price;
        private ulong _volume;

        public bool ClearPrice
        {
            get { return _clearPrice; }
        }

        public double Price
        {
            get { return _price; }
        }

        public ulong Volume
        {
            get { return _volume; }
        }

        /// <summary>
        /// This form leaves the clear flag false.
        /// </summary>
        public PriceVolumePair(double price, ulong volume)
        {
            _clearPrice = false;
            _price = price;
            _volume = volume;
        }

        public PriceVolumePair(bool clearPrice, double price, ulong volume)
        {
            _clearPrice = clearPrice;
            _price = price;
            _volume = volume;
        }

        /// <summary>
        /// Copies all three fields from source; a null source throws NullReferenceException when
        /// its fields are read.
        /// </summary>
        public PriceVolumePair(PriceVolumePair source)
        {
            assign(source);
        }

        /// <summary>
        /// Reads in the order SerializeTo writes, so the two must change together.
        /// </summary>
        public PriceVolumePair(IBitReader reader)
        {
            _clearPrice = reader.ReadBool();
            _price = reader.ReadDouble();
            _volume = reader.ReadVarByteULong();
        }

        public void SerializeTo(IBitWriter writer)
        {
            writer.WriteBool(ClearPrice);
            writer.WriteDouble(Price);
            writer.WriteVarByteULong(Volume);
        }

        public override bool Equals(object obj)
        {
            PriceVolumePair other = obj as PriceVolumePair;
            return Equals(other);
        }

        public bool Equals(PriceVolumePair other)
        {
            if (other == null)
            {
                return false;
            }
            return ClearPrice == other.ClearPrice
                && DoubleUtility.Compare(Price, other.Price) == 0
                && Volume == other.Volume;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(PriceVolumePair))
                .Append("ClearPrice", ClearPrice)
                .Append("Price", Price)
                .Append("Volume", Volume)
                .ToString();
        }

        public object Clone()
        {
            return new PriceVolumePair(this);
        }

        public void SetPrice(double price)
        {
            _price = price;
        }

        public void SetClearPrice(bool clearPrice)
        {
            _clearPrice = clearPrice;
        }

        public void SetVolume(ulong volume)
        {
            _volume = volume;
        }

        /// <summary>
        /// Adds to the stored volume rather than replacing it; for example, 10 plus 5 leaves 15.
        /// </summary>
        public void AddVolume(ulong someMoreVolume)
        {
            _volume += someMoreVolume;
        }

        /// <summary>
        /// Casts obj to PriceVolumePair, so any other type throws InvalidCastException.
        /// </summary>
        public void Assign(object obj)
        {
            assign((PriceVolumePair)obj);
        }

        private void assign(PriceVolumePair obj)
        {
            _clearPrice = obj._clearPrice;
            _price = obj._price;
            _volume = obj._volume;
        }

        /// <summary>
        /// The same value that PriceVolumeList.Equals checks and that MTUpdateBase.PriceNotSet
        /// holds.
        /// </summary>
        public static readonly double PriceNotSet = -1e+28;
        public static readonly ulong VolumeNotSet = 0ul;
        public static readonly IComparer<double> AscendingComparer = new AscendingSorter();
        public static readonly IComparer<double> DescendingComparer = new DescendingSorter();
        public static readonly IComparer<PriceVolumePair> AscendingPVComparer = new AscendingPVSorter();
        public static readonly IComparer<PriceVolumePair> DescendingPVComparer = new DescendingPVSorter();

        /// <summary>
        /// Orders by price only, so two pairs with equal prices compare as 0 whatever their volumes
        /// or clear flags; a null pair sorts before any non-null one.
        /// </summary>
        private class AscendingPVSorter : IComparer<PriceVolumePair>
        {
            public int Compare(PriceVolumePair pair1, PriceVolumePair pair2)
            {
                if (pair1 == null)
                {
                    return pair2 != null ? -1 : 0;
                }
                if (pair2 == null)
                {
                    return 1;
                }
                double price1 = pair1.Price;
                double price2 = pair2.Price;
                if (price1 == price2)
                {
                    return 0;
                }
                return price1 < price2 ? -1 : 1;
            }
        }

        /// <summary>
        /// Puts higher prices first: for 101.0 and 100.0 the result is -1, so 101.0 sorts ahead. A
        /// null pair sorts after any non-null one.
        /// </summary>
        private class DescendingPVSorter : IComparer<PriceVolumePair>
        {
            public int Compare(PriceVolumePair pair1, PriceVolumePair pair2)
            {
                if (pair2 == null)
                {
                    return pair1 != null ? -1 : 0;
                }
                if (pair1 == null)
                {
                    return 1;
                }
                double price2 = pair2.Price;
                double price1 = pair1.Price;
                if (price2 == price1)
                {
                    return 0;
                }
                return price2 < price1 ? -1 : 1;
            }
        }

        /// <summary>
        /// Uses double.CompareTo, which orders NaN before every other value.
        /// </summary>
        private class AscendingSorter : IComparer<double>
        {
            public int Compare(double x, double y)
            {
                return x.CompareTo(y);
            }
        }

        /// <summary>
        /// Swaps the arguments of CompareTo, so larger values come first.
        /// </summary>
        private class DescendingSorter : IComparer<double>
        {
            public int Compare(double x, double y)
            {
                return y.CompareTo(x);
            }
        }
    }
}
