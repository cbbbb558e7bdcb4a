using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;

namespace VeltaLia.MarketAnalyzer
{
	/// <summary>
	/// Market analyzer column that shows one series of an indicator run on the row's bars.
	/// </summary>
	[TypeConverter(typeof(ColumnBaseConverter))]
	public class IndicatorColumn : ColumnBase
	{
		private int				barsBack		= 50;
		private DataSeries		dataSeries;
		private string			dataSeriesName	= string.Empty;
		private IndicatorBase	indicator;

		/// <summary>
		/// Number of bars loaded for the indicator.
		/// </summary>
		[Description("Number of bars loaded for the indicator.")]
		[Category("Data series")]
		[DisplayName("# of bars to look back")]
		public int BarsBack
		{
			get { return barsBack; }
			set { barsBack = Math.Max(0, value); }
		}

		/// <summary>
		/// Name of the indicator series the column shows: one of its plot series, or the indicator's
		/// type name for its first value series.
		/// </summary>
		[Description("Indicator series shown in the column.")]
		[Category("General")]
		[DisplayName("Data series")]
		[TypeConverter(typeof(IndicatorSeriesConverter))]
		public string DataSeriesName
		{
			get { return dataSeriesName; }
			set
			{
				dataSeriesName = value == null ? string.Empty : value;
				dataSeries = null;
				if (indicator == null)
					return;

				PropertyInfo property = indicator.GetType().GetProperty(dataSeriesName);
				if (property != null && property.PropertyType == typeof(DataSeries))
					dataSeries = (DataSeries) property.GetValue(indicator, null);
				else if (indicator.Values.Length > 0)
					dataSeries = indicator.Values[0];
			}
		}

		/// <summary>
		/// The indicator the column runs.
		/// </summary>
		[Browsable(true)]
		[XmlIgnore]
		public IndicatorBase Indicator
		{
			get { return indicator; }
			set
			{
				indicator = value;
				DataSeriesName = dataSeriesName;
			}
		}

		/// <summary>
		/// Type of the indicator, by its display name.
		/// </summary>
		[Description("Type of the indicator.")]
		[Category("General")]
		[DisplayName("Indicator type")]
		[TypeConverter(typeof(IndicatorTypeConverter))]
		[XmlIgnore]
		public string IndicatorType
		{
			get
			{
				if (indicator == null)
					return string.Empty;
				object[] attributes = indicator.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), false);
				return attributes.Length > 0 ? ((DisplayNameAttribute) attributes[0]).Name : indicator.GetType().Name;
			}
			set
			{
				foreach (Type type in Globals.Assemblies.GetTypes(typeof(IndicatorBase)))
				{
					object[] attributes = type.GetCustomAttributes(typeof(DisplayNameAttribute), false);
					if ((attributes.Length > 0 ? ((DisplayNameAttribute) attributes[0]).Name : type.Name) != value)
						continue;
					if (indicator != null && indicator.GetType() == type)
						return;

					IndicatorBase newIndicator = (IndicatorBase) type.Assembly.CreateInstance(type.FullName);
					// A label that was the old indicator's name follows the new indicator.
					bool defaultName = indicator == null || Name == indicator.ToString();
					if (indicator != null)
						newIndicator.SetBarsPeriodInstrument(indicator.BarsPeriods[0], indicator.Instruments[0]);
					dataSeriesName = string.Empty;
					Indicator = newIndicator;
					if (defaultName)
						Name = newIndicator.ToString();
					return;
				}
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public override IndicatorBase LeadIndicator
		{
			get { return indicator; }
		}

		protected override void Initialize()
		{
			if (indicator != null)
			{
				indicator.CalculateOnBarClose	= CalculateOnBarClose;
				indicator.MaximumBarsLookBack	= MaximumBarsLookBack;
			}
		}

		protected override void OnBarUpdate()
		{
			if (dataSeries == null)
				DataSeriesName = dataSeriesName;
			if (dataSeries != null && dataSeries.ContainsValue(0))
				Value = dataSeries[0];
		}
	}
}
