/*
 * Holds market analyzer columns in insertion order, with typed add, remove, search and an indexer
 * over the inner list, plus a Clone that copies each column.
 */
using System;
using System.Collections;
using VeltaLia.Cbi;

namespace VeltaLia.MarketAnalyzer
{
	public class ColumnBaseCollection : NTCollection, ICloneable
	{
		public void Add(ColumnBase columnBase)
		{
			List.Add(columnBase);
		}

		public object Clone()
		{
			ColumnBaseCollection ColumnBaseCollection = new ColumnBaseCollection();
			foreach(ColumnBase ColumnBaseTemp in this) 
			{
				ColumnBase ColumnBaseTemp2 = (ColumnBase) ColumnBaseTemp.Clone();
				// A column whose Clone returns null is left out, so the copy can hold fewer
				// columns than the source.
				if (ColumnBaseTemp2 != null) ColumnBaseCollection.Add(ColumnBaseTemp2);
			}
			return ColumnBaseCollection;
		}

		public bool Contains(ColumnBase value)
		{
			return ((IList)this).Contains(value);
		}

		public void CopyTo(ColumnBase[] array, int index)
		{
			((ICollection)this).CopyTo(array, index);
		}

		public void Remove(ColumnBase columnBase)
		{
			// Removes only the first entry that matches through Equals.
			List.Remove(columnBase);
		}

		public ColumnBase this[int index]
		{
			get { return (ColumnBase)List[index]; }
			set { List[index] = value; }
		}

		public int IndexOf(ColumnBase value) 
		{
			return ((IList)this).IndexOf(value);
		}
	}
}
