/*
 * Holds a price, a volume and a clear-price flag as a mutable value type, together with shared
 * comparers that sort pairs or raw doubles by price, ascending or descending. A pair round-trips
 * through a bit writer and a bit reader in one fixed field order. Equality checks all three
 * fields, but the comparers look only at price.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Market.Domain.Data.Basic
{
   public struct PriceVolumePairStruct : IEquatable<PriceVolumePairStruct>
   {
		/// <summary>
		/// Each comparer is stateless, so one shared instance per order serves every caller.
		/// </summary>
		public static readonly IComparer<double> AscendingComparer = new AscendingSorter();
		public static readonly IComparer<double> DescendingComparer = new DescendingSorter();
		public static readonly IComparer<PriceVolumePairStruct> AscendingPVComparer = new AscendingPVSorter();
		public static readonly IComparer<PriceVolumePairStruct> DescendingPVComparer = new DescendingPVSorter();

		private class AscendingPVSorter : IComparer<PriceVolumePairStruct>
		{
			public int Compare(PriceVolumePairStruct pair1, PriceVolumePairStruct pair2)
			{
				double price1 = pair1.Price;
				double price2 = pair2.Price;
				// Equal prices give 0 whatever the volume or flag, so a comparer-based search
				// treats two pairs at the same price as the same item.
				if(price1 == price2)
					return 0;
				if(price1 < price2)
					return -1;
				return 1;
			}
		}

		private class DescendingPVSorter : IComparer<PriceVolumePairStruct>
		{
			public int Compare(PriceVolumePairStruct pair1, PriceVolumePairStruct pair2)
			{
				// The operands are swapped so that a higher price sorts first: for prices 5 and 7,
				// Compare(5, 7) sees price1 = 7 and price2 = 5 and returns 1, which puts 7 ahead
				// of 5.
				double price1 = pair2.Price; //pair1 - must be second
				double price2 = pair1.Price; //pair2 - must be first
				if(price1 == price2)
					return 0;
				if(price1 < price2)
					return -1;
				return 1;
			}
		}
		
		private class AscendingSorter : IComparer<double>
		{
			public int Compare(double x, double y)
			{
				return x.CompareTo(y);
			}
		}

		private class DescendingSorter : IComparer<double>
		{
			public int Compare(double x, double y)
			{
				return y.CompareTo(x);
			}
		}

      #region Private Members:
      private bool _clearPrice;
      private double _price;
      private ulong _volume;
      #endregion Private Members:

      #region Public Properties:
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
      #endregion Public Properties:

      #region Construction:
      /// <summary>
      /// The clear-price flag defaults to false.
      /// </summary>
      public PriceVolumePairStruct(double price, ulong volume)
         :this(false, price, volume)
      {
      }

      /// <summary>
      /// Creates PriceVolumnPairStruct instance with specified Value and Volume. 
      /// </summary>
      public PriceVolumePairStruct(bool clearPrice, double price, ulong volume)
      {
         _clearPrice = clearPrice;
         _price = price;
         _volume = volume;
      }

      public PriceVolumePairStruct(PriceVolumePairStruct source)
      {
         _clearPrice = source._clearPrice;
         _price = source._price;
         _volume = source._volume;
      }

      public PriceVolumePairStruct(IBitReader reader)
      {
         // The fields are read in the order SerializeTo writes them (flag, double, variable-length
         // volume), so changing one method means changing the other.
         _clearPrice = reader.ReadBool();
         _price = reader.ReadDouble();
         _volume = reader.ReadVarByteULong();
      }
      #endregion Construction:

		#region IWritable Members
		public void SerializeTo(IBitWriter writer)
		{
			writer.WriteBool(ClearPrice);
			writer.WriteDouble(Price);
			writer.WriteVarByteULong(Volume);
		}
		#endregion

		#region IEquatable<PriceVolumePairStruct> Members

		public bool Equals(PriceVolumePairStruct other)
		{
			// Price goes through DoubleUtility.Compare rather than ==, unlike the sorters above.
			return ClearPrice == other.ClearPrice
				&& DoubleUtility.Compare(Price, other.Price) == 0
				&& Volume == other.Volume;
		}

		#endregion

		#region Auto-generated code
		public override bool Equals(object obj)
		{
			return obj is PriceVolumePairStruct && Equals((PriceVolumePairStruct)obj);
		}

		public bool Equals(PriceVolumePairStruct? other)
		{
			// A null nullable is never equal; otherwise the value-based overload decides.
			return other != null && Equals(other.Value);
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(PriceVolumePairStruct))
				.Append("ClearPrice", ClearPrice)
				.Append("Price", Price)
				.Append("Volume", Volume)
			.ToString();
		}

		#endregion

		#region Update stucture.
		/// <summary>
		/// Sets the new value.
		/// </summary>
		/// <param name="price">nev value.</param>
		public void SetPrice(double price)
		{
			// This struct is a value type, so calling a setter on a copy, such as one returned
			// from a collection indexer, changes only that copy.
			_price = price;
		}

		/// <summary>
		/// Sets the new value.
		/// </summary>
		/// <param name="clearPrice">new value (true - clear value, false - not).</param>
		public void SetClearPrice(bool clearPrice)
		{
			_clearPrice = clearPrice;
		}

		/// <summary>
		/// Sets the new volume.
		/// </summary>
		/// <param name="volume">new volume value.</param>
		public void SetVolume(ulong volume)
		{
			_volume = volume;
		}

		/// <summary>
		/// Adds some new volume.
		/// </summary>
		/// <param name="someMoreVolume">some volume to add</param>
		public void AddVolume(ulong someMoreVolume)
		{
			// In an unchecked context, a sum past ulong.MaxValue wraps around instead of throwing.
			_volume += someMoreVolume;
		}
		#endregion
	}
}
