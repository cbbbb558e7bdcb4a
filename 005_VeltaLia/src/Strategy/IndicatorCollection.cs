#region Using declarations
using System;
using System.Collections;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Indicator
{
	/// <summary>
	/// Indicators of a strategy or of the performance chart, in the order added.
	/// </summary>
	public class IndicatorCollection : NTCollection
	{
		public void Add(IndicatorBase indicator)
		{
			List.Add(indicator);
		}

		public bool Contains(IndicatorBase indicator)
		{
			return List.Contains(indicator);
		}

		public void CopyTo(IndicatorBase[] array, int index)
		{
			((ICollection) this).CopyTo(array, index);
		}

		public int IndexOf(IndicatorBase indicator)
		{
			return List.IndexOf(indicator);
		}

		public void Remove(IndicatorBase indicator)
		{
			List.Remove(indicator);
		}

		public IndicatorBase this[int index]
		{
			get { return (IndicatorBase) List[index]; }
		}
	}
}
