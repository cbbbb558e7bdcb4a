using System;
using System.ComponentModel;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Represents a stock split.
	/// </summary>
	public class Split : ICloneable
	{
		private DateTime					date;
		private double						factor;
		
		public object Clone()
		{
			return new Split(Date, Factor);
		}
		
		/// <summary>
		/// Gets or sets the date of the stock split.
		/// </summary>
		[Category("Misc")]
		[Description("Gets or sets the date of the stock split.")]
		public DateTime Date
		{
			get { return date; }
			set { date = value; }
		}

		/// <summary>
		/// Gets or sets the split factor.
		/// </summary>
		[Category("Misc")]
		[Description("Gets or sets the split factor.")]
		[RefreshProperties(RefreshProperties.All)]
		public double Factor
		{
			get { return factor; }
			// A factor of zero or below is ignored so the product in GetSplitFactor can never
			// become zero or change sign.
			set { if (value <= 0) return; factor = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Split()
		{
			date	= DateTime.Now.Date;
			factor	= 1.0;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public Split(DateTime date, double factor)
		{
			this.date		= date;
			this.factor		= factor;
		}
		
		/// <summary>
		/// Overrides base implementation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Date.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + "; " + Factor.ToString();
		}
	}
	
	/// <summary>
	/// Split collection class
	/// </summary>
	public class SplitCollection : NTCollection
	{
		public void Add(Split split)
		{
			int i = 0;
			for (i = 0; i < Count; i++) 
			{
				// Keeps ascending date order, comparing dates without the time of day; on equal
				// dates the newest added comes first.
				if (!(split.Date.Date > this[i].Date.Date))
					break;
			}

			List.Insert(i, split);
		}

		public object Clone()
		{
			SplitCollection SplitCollection = new SplitCollection();
			foreach(Split SplitTemp in this) 
				SplitCollection.Add((Split) SplitTemp.Clone());
			return SplitCollection;
		}

		public void CopyTo(Split[] array, int index)
		{
			List.CopyTo(array, index);
		}
		
		public double GetSplitFactor(DateTime atDate)
		{
			// No splits means no adjustment, so the neutral factor 1 is returned.
			if (Count == 0) return 1.0;
			
			double result = 1.0;
			
			// Multiplies the factors of all splits after atDate, from the latest backwards,
			// stopping at the first on or before atDate. Example: factors 2 and 3 after atDate
			// give 6.
			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i].Date > atDate)
					result *= this[i].Factor;
				else 
					break;
			}
			return result;
		}

		public Split this[int index]
		{
			get { return (Split)List[index]; }
		}
	}
}
