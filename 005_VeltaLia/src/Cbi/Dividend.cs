using System;
using System.ComponentModel;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Represents a dividend on a stock.
	/// </summary>
	public class Dividend : ICloneable
	{
		private double						amount;
		private DateTime					date;
		
		/// <summary>
		/// Gets or sets the dividend amount.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
		[Category("Misc")]
		[Description("Gets or sets the dividend amount.")]
		public double Amount
		{
			get { return amount; }
			// Zero or negative amounts are silently ignored and the old amount stays; the
			// constructors bypass this check.
			set { if (value <= 0) return; amount = value; }
		}

		public object Clone()
		{
			return new Dividend(Date, Amount);
		}

		/// <summary>
		/// Gets or sets the date of the dividend.
		/// </summary>
		[Category("Misc")]
		[Description("Gets or sets the date of the dividend.")]
		public DateTime Date
		{
			get { return date; }
			set { date = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Dividend()
		{
			date	= DateTime.Now.Date;
			amount	= 0.0;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public Dividend(DateTime date, double amount)
		{
			this.date		= date;
			this.amount		= amount;
		}
		
		/// <summary>
		/// Overrides base implementation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Date.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + "; " + Amount.ToString();
		}
	}
	
	/// <summary>
	/// Dividend collection class
	/// </summary>
	public class DividendCollection : NTCollection
	{
		public void Add(Dividend dividend)
		{
			int i = 0;
			for (i = 0; i < Count; i++) 
			{
				// Inserts before the first item whose date is on or after the new one, keeping
				// ascending date order; equal dates put the newest added first. Time of day is
				// ignored.
				if (!(dividend.Date.Date > this[i].Date.Date))
					break;
			}

			List.Insert(i, dividend);
		}

		public object Clone()
		{
			DividendCollection DividendCollection = new DividendCollection();
			foreach(Dividend DividendTemp in this) 
				DividendCollection.Add((Dividend) DividendTemp.Clone());
			return DividendCollection;
		}

		public void CopyTo(Dividend[] array, int index)
		{
			List.CopyTo(array, index);
		}
		
		public double GetDividendSum(DateTime atDate)
		{
			// Walks from the latest dividend backwards and stops at the first one on or before
			// atDate, which relies on the ascending order kept by Add. Example: dividends of 0.5
			// and 0.3 dated after atDate give 0.8.
			if (Count == 0) return 0.0;
			
			double result = 0.0;
			
			for (int i = Count - 1; i >= 0; i--)
			{
				// Compares full DateTime values here, unlike Add, so a dividend on atDate but
				// later in the day still counts.
				if (this[i].Date > atDate)
					result += this[i].Amount;
				else 
					break;
			}
			return result;
		}

		public Dividend this[int index]
		{
			get { return (Dividend)List[index]; }
		}
	}
}
