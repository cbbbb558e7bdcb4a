/*
 * Converts contract expiries between DateTime and two-digit month-year text, leaving every other
 * source or target type to DateTimeConverter.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Globalization;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Shows a contract expiry as month and year ("03-24") and reads that form back.
	/// </summary>
	public class ExpiryConverter : DateTimeConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Parsing gives the first of the month at midnight, e.g. " 03-24" trims and becomes
			// March 1, 2024; any other shape of text throws FormatException.
			if (value is string)
				return DateTime.ParseExact(((string) value).Trim(), "MM-yy", CultureInfo.InvariantCulture);
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// The day and time are dropped, so a mid-month date reads back as the first.
			if (destinationType == typeof(string) && value is DateTime)
				return ((DateTime) value).ToString("MM-yy", CultureInfo.InvariantCulture);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
