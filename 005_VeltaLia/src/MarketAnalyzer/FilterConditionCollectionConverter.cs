namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Globalization;
    using VeltaLia.Cbi;
    using VeltaLia.Gui.Design;
    #endregion
    
    /// <summary>
	/// This class provides methods to convert a filter condition collection object to a string.  This class is used
	/// by the .NET framework.
	/// </summary>
	internal class FilterConditionCollectionConverter : TypeConverter
	{
        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// This method is called by the .NET framework. 
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <param name="culture">The culture to which to convert.</param>
        /// <param name="value">The object to convert.</param>
        /// <param name="destType">The type to convert the object to.</param>
        /// <returns>The converted object.</returns>
        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destType)
        {
            if ((destType == typeof(string)) && (value is FilterConditionCollection))
            {
                // Picks singular or plural wording, for example 0 gives "No filter conditions
                // defined", 1 gives "1 filter condition defined", and 3 gives "3 filter conditions
                // defined".
                if (((FilterConditionCollection)(value)).Count == 0)
                    return "No filter conditions defined";
                else if (((FilterConditionCollection)(value)).Count == 1)
                    return "1 filter condition defined";
                else
                    return ((FilterConditionCollection)(value)).Count.ToString() + " filter conditions defined";
            }
            return base.ConvertTo(context, culture, value, destType);
        }
    }
}
