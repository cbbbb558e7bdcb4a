/*
 * Turns an indicator's input into the text a property grid shows for it. When the input is another
 * indicator, the text is that indicator's own text plus the selected plot name if it has several
 * plots. When the input is a price series, the text is built from the price type and the
 * instrument and period of the indicator being edited. That indicator is found through the grid
 * row.
 */
namespace VeltaLia.Indicator
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using VeltaLia.Data;
	using VeltaLia.MarketAnalyzer;

	class InputConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is DataSeriesHelper)
			{
        if ((value as DataSeriesHelper).DataSeries is IndicatorBase)
        {	
          IndicatorBase indicator = (value as DataSeriesHelper).DataSeries as IndicatorBase;
          string returnStr = indicator.ToString();
          // The plot suffix needs more than one plot and an index in range; e.g. three plots and
          // SelectedSeries 1 give the indicator text, a dot and the second plot's name.
          if (indicator.Plots.Length > 1 && indicator.SelectedSeries < indicator.Plots.Length)
            returnStr += "." + indicator.Plots[indicator.SelectedSeries].Name;
          return returnStr;
        }
        else
        {
          // For a price input the label comes from the host indicator, found the same way as in
          // the input editor; other row types leave it null.
          IndicatorBase indicatorBase = null;
          if (context.Instance is IndicatorSelectorItem)
            indicatorBase = (context.Instance as IndicatorSelectorItem).Indicator;
          else if (context.Instance is IndicatorBase)
            indicatorBase = context.Instance as IndicatorBase;
          #region IndicatorColumn
          else if (context.Instance is IndicatorColumn)
            indicatorBase = (context.Instance as IndicatorColumn).Indicator;
          #endregion
          string instrumentName = string.Empty;
				  // An instrument with a non-empty master name and a period gives "full name
				  // (period)"; a period without such an instrument gives "Data series"; no period
				  // leaves the label empty.
				  if (indicatorBase.Instruments[0] != null && indicatorBase.Instruments[0].MasterInstrument.Name.Length > 0 && indicatorBase.BarsPeriods[0] != null)
					  instrumentName += indicatorBase.Instruments[0].FullName + " (" + indicatorBase.BarsPeriods[0].ToString() + ")";
				  else if (indicatorBase.BarsPeriods[0] != null)
					  instrumentName +=  "Data series";
					
				  switch ((value as DataSeriesHelper).PriceType)
				  {
					  // Unknown and Close show the bare label, or "Data series" when the label is
					  // empty.
					  case PriceType.Unknown:
					  case PriceType.Close:
              if (instrumentName.Length > 0)
  						  return instrumentName;
              else
                return "Data series";
  
					  // Other price types show their own name and add " of " plus the label only
					  // when a label exists, e.g. "High of " followed by the instrument and
					  // period.
					  case PriceType.High:
						  return "High" + (instrumentName.Length == 0 ? string.Empty : " of " + instrumentName);
					  case PriceType.Low:
						  return "Low" + (instrumentName.Length == 0 ? string.Empty : " of " + instrumentName);
					  case PriceType.Median:
						  return "Median" + (instrumentName.Length == 0 ? string.Empty : " of " + instrumentName);
					  case PriceType.Open:
						  return "Open" + (instrumentName.Length == 0 ? string.Empty : " of " + instrumentName);
					  case PriceType.Typical:
						  return "Typical" + (instrumentName.Length == 0 ? string.Empty : " of " + instrumentName);
					  case PriceType.Weighted:
						  return "Weighted" + (instrumentName.Length == 0 ? string.Empty : " of " + instrumentName);
					  default:  
						  // A price type not listed here trips the assertion and returns null
						  // text.
						  Trace.Assert(false, "Indicator.InputConverter.ConvertTo: Unexpected price type " + (value as DataSeriesHelper).PriceType);
						  return null;
				  }
        }
			}
			
			// Other target types and other values fall back to the standard conversion.
			return base.ConvertTo(context, culture, value, destType);
		}
	}
}
