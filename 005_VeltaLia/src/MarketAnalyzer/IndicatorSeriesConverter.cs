namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Reflection;
    using VeltaLia.Cbi;
    using VeltaLia.Data;
    using VeltaLia.Indicator;
    #endregion    

    /// <summary>
	/// This class provides methods to convert an indicator object to a string.  This class is used
	/// by the .NET framework.
	/// </summary>
    internal class IndicatorSeriesConverter : StringConverter
    {
        /// <summary>
        /// Gets the list of available series for this indicator.
        /// </summary>
        /// <param name="indicator">The indicator for which to get  the series list.</param>
        /// <returns>The list of series names.</returns>
        public static IList GetSeriesNames(IndicatorBase indicator)
        {
            // Go through all properties to get the series of the indicator.
            bool add = false;
            // Collects the names of public DataSeries properties other than Value. If none of them
            // is Values[0], the indicator's type name is added to stand for the first plot.
            ArrayList indicatorIndexList = new ArrayList();
            foreach (PropertyInfo prop in indicator.GetType().GetProperties())
            {
                if ((prop.Name != "Value") && (prop.PropertyType == typeof(DataSeries)))
                {
                    indicatorIndexList.Add(prop.Name);

                    try
                    {
                        // Compares by reference. A getter or Values access that throws is logged
                        // and flags the indicator, but the property name is still kept in the
                        // list.
                        if (indicator.Values[0] == (DataSeries)prop.GetValue(indicator, null))
                            add = true;
                    }
                    catch (Exception ex)
                    {
                        indicator.hadException = true;
                        LogEventArgs.ProcessEventArgs(new LogEventArgs(
                            "Error on accessing plot series '" + prop.Name +
                            "' for indicator '" + indicator.GetType().Name +
                            "': " + ex.Message, LogLevel.Error));
                    }
                }
            }
            if (!add)
                indicatorIndexList.Add(indicator.GetType().Name);

            // The sort is by name, so list order is unrelated to plot order.
            indicatorIndexList.Sort();

            return (IList)indicatorIndexList;
        }

        /// <summary>
        /// Gets a collection of standard values for the data type this value converter is designed for when 
        /// provided with a context. This method is called by the .NET framework. 
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <returns>A standard value collection that represents the available series for the current indicator..</returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Returns null when the context is missing or the instance is not an IndicatorColumn.
            // In that case no pick list is offered.
            if ((context != null) && (context.Instance is IndicatorColumn))
            {
                return new StandardValuesCollection(GetSeriesNames(((IndicatorColumn)(context.Instance)).Indicator));
            }
            return null;
        }

        /// <summary>
        /// Returns whether or not the list of standard values returned from GetStandardValues()
        /// is an exhaustive list. This method is called by the .NET framework.
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <returns>False if other values are possible, true if the list is comprehensive.</returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true; // yes: you must choose from the list (cannot free-form)
        }

        /// <summary>
        /// Gets a value indicating whether this converter supports a standard set of values that can be
        /// provided by the type. 
        /// This method is called by the .NET framework.
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <returns>true if this converter supports a standard set of values; otherwise, false.</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true; // this is to be a list of available .NET types (use GetStandardValues)
        }
    }
}
