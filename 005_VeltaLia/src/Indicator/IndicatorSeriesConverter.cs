namespace VeltaLia.Indicator
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Globalization;

	/// <summary>
	/// Shows an indicator's SelectedSeries (a plot index) as the plot's name and lets the grid pick
	/// one of that indicator's plots.
	/// </summary>
	class IndicatorSeriesConverter : TypeConverter
	{
		private IndicatorBase indicator;

		public IndicatorSeriesConverter(IndicatorBase indicator)
		{
			this.indicator = indicator;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// A plot name gives its index; any other text is read as a number.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (!(value is string))
				return base.ConvertFrom(context, culture, value);
			for (int i = 0; i < indicator.Plots.Length; i++)
				if (indicator.Plots[i].Name == (string) value)
					return i;
			return Convert.ToInt32((string) value, CultureInfo.InvariantCulture);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is int && (int) value >= 0 && (int) value < indicator.Plots.Length)
				return indicator.Plots[(int) value].Name;
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			ArrayList indexes = new ArrayList();
			for (int i = 0; i < indicator.Plots.Length; i++)
				indexes.Add(i);
			return new StandardValuesCollection(indexes);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
}
