/*
 * Models a futures contract rollover: a contract month, a rollover date and a price offset, plus a
 * collection and two property-grid converters. RollOverCollection.Add keeps entries in ascending
 * contract-month order and ignores a second entry for a month already present. Append skips both
 * the ordering and the duplicate check. An offset of NaN means "not set". RollOverOffsetConverter
 * shows NaN as empty text and turns empty or unparseable text back into NaN, so the two directions
 * round-trip in the grid.
 */
using System.Globalization;
using System;
using System.ComponentModel;
using VeltaLia.Gui.Design;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Represents a rollover of a futures contract.
	/// </summary>
	/// 
	[TypeConverter(typeof(RollOverConverter))]
	public class RollOver : ICloneable
	{
		/// <summary>
		/// Only month and year matter to ToString and to the collection's ordering; the default
		/// constructor sets the day to 1.
		/// </summary>
		private DateTime					contractMonth;
		private DateTime					date;
		private double						offset;
		
		public object Clone()
		{
			return new RollOver(ContractMonth, Date, Offset);
		}
		
		/// <summary>
		/// Gets or sets the contract month.
		/// </summary>
		[Category("Misc")]
		[Description("Gets or sets the contract month.")]
		[Gui.Design.DisplayName("\t\tContract month")]
		[TypeConverter(typeof(Gui.Design.ExpiryConverter))]
		public DateTime ContractMonth
		{
			get { return contractMonth; }
			set { contractMonth = value; }
		}

		/// <summary>
		/// Gets or sets the rollover date.
		/// </summary>
		[Category("Misc")]
		[Description("Gets or sets the rollover date.")]
		[Gui.Design.DisplayName("\tRollover date")]
		public DateTime Date
		{
			get { return date; }
			set { date = value; }
		}
		
		/// <summary>
		/// Gets or sets the offset directly.
		/// </summary>
		[TypeConverter(typeof(RollOverOffsetConverter))]
		[Category("Misc")]
		[Description("Gets or sets the offset.")]		
		public double Offset
		{
			get { return offset; }
			// Rounds to 10 decimal places, so 1.23456789012345 is stored as 1.2345678901; NaN
			// passes through Math.Round unchanged.
			set { offset = Math.Round(value, 10); }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public RollOver()
		{
			contractMonth	= new DateTime(DateTime.Now.Date.Year, DateTime.Now.Date.Month, 1);
			date			= DateTime.Now.Date;
			// NaN marks the offset as unset, which the offset converter displays as an empty cell.
			offset			= double.NaN;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public RollOver(DateTime contractMonth, DateTime date, double offset)
		{
			// The fields are assigned directly, so the offset given here is not rounded the way
			// the Offset setter rounds it.
			this.contractMonth	= contractMonth;
			this.date			= date;
			this.offset			= offset;
		}
		
		/// <summary>
		/// Overrides base implementation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Shows the month and two-digit year joined by a hyphen, for example 03-07.
			return ContractMonth.ToString("MM") + "-" + ContractMonth.ToString("yy");
		}
	}
	
	/// <summary>
	/// RollOver collection class
	/// </summary>
	public class RollOverCollection : NTCollection
	{
		public void Add(RollOver rollOver)
		{
			int i = 0;
			for (i = 0; i < Count; i++) 
			{
				// The scan stops at the first entry whose month is not earlier than the new one.
				// With months Mar, Jun, Sep, a new Jul stops at index 2 and is inserted before
				// Sep, while a new Jun stops at index 1.
				if (!(rollOver.ContractMonth.Date > this[i].ContractMonth.Date))
					break;
			}
			// A duplicate month is dropped without notice, and the entry already in the list is
			// kept.
			if (i < Count && rollOver.ContractMonth.Date == this[i].ContractMonth.Date) return;
			
			List.Insert(i, rollOver);
		}
		
		/// <summary>
		/// Adds to the end with no ordering or duplicate check. Add's scan only compares against
		/// the first not-earlier entry, so Add places entries correctly only if appended items are
		/// already in ascending month order.
		/// </summary>
		internal void Append(RollOver rollOver)
		{
			List.Add(rollOver);
		}
		
		public object Clone()
		{
			RollOverCollection RollOverCollection = new RollOverCollection();
			// Going through Add re-sorts the copy and drops duplicate months, and each element is
			// itself cloned, so editing the copy leaves the source untouched.
			foreach(RollOver RollOverTemp in this) 
				RollOverCollection.Add((RollOver) RollOverTemp.Clone());
			return RollOverCollection;
		}

		public void CopyTo(RollOver[] array, int index)
		{
			List.CopyTo(array, index);
		}
		
		public void Remove(RollOver rollOver)
		{
			// RollOver does not override Equals, so this removes the first entry that is the same
			// instance.
			List.Remove(rollOver);
		}
		
		public RollOver this[int index]
		{
			get { return (RollOver)List[index]; }
		}
	}

	public class RollOverConverter : ExpandableObjectConverter 
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs) 
		{
			// Each base descriptor is wrapped in a DynamicPropertyDescriptor, keeping the base
			// order.
			PropertyDescriptorCollection orig = base.GetProperties(context, component, attrs);
			PropertyDescriptorCollection dest = new PropertyDescriptorCollection(null);		
						
			foreach (PropertyDescriptor p in orig) 
			{
				PropertyDescriptor dp = new DynamicPropertyDescriptor(p);
				dest.Add(dp);
			}

			return dest;
		}
	}
	
	internal class RollOverOffsetConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(double))
				return true;
			
			return base.CanConvertTo(context, destType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				if ( ((string)value).Length == 0) 
					return double.NaN;
			
				try { return Convert.ToDouble((string)value); }
				catch { return double.NaN; }	
			}
			
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string))
			{
				// NaN becomes empty text, which ConvertFrom maps back to NaN.
				if (double.IsNaN((double)value)) return string.Empty;
				
				return ((double)value).ToString();
			}
			
			return base.ConvertTo(context, culture, value, destType);
		}
	}
}
