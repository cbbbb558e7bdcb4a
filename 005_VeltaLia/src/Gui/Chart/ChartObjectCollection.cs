/*
 * Provides a ChartObject-typed wrapper over the list held by NTCollection. Adding, removing,
 * searching and copying go through that list, the indexer casts each element back to ChartObject,
 * and ToString reports only the element count.
 */
#region Using declarations
using System;
using System.Collections;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui.Chart
{
	public class ChartObjectCollection : NTCollection
	{
		public void Add(ChartObject chartObject)
		{
			List.Add(chartObject);
		}

		public ChartObject this[int index]
		{
			get { return (ChartObject) List[index]; }
			set { List[index] = value; }
		}

		public bool Contains(ChartObject value)
		{
			return ((IList) this).Contains(value); 
		}
		
		public void CopyTo(ChartObject[] array, int index)
		{
			((ICollection) this).CopyTo(array, index);
		}
		
		public int IndexOf(ChartObject value)
		{
			return ((IList) this).IndexOf(value);
		}
		
		public void Remove(ChartObject chartObject)
		{
			List.Remove(chartObject);
		}
		
		public override string ToString()
		{
			return Count.ToString();
		}
	}
}
