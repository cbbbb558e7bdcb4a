#region Using declarations
using System;
using System.ComponentModel;
using System.Globalization;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Shows a DateTime as its time of day in the short time form of the program's culture
	/// ("9:30 AM") and reads a time of day back (on today's date).
	/// </summary>
	public class ShortTimeConverter : DateTimeConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
				return DateTime.Parse(((string) value).Trim(), Cbi.Globals.CurrentCulture, DateTimeStyles.NoCurrentDateDefault);
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is DateTime)
				return ((DateTime) value).ToString("t", Cbi.Globals.CurrentCulture);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
