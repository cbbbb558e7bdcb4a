namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using VeltaLia.Cbi;
    using VeltaLia.Gui.Design;
    #endregion
    
    /// <summary>
	/// This class provides methods to convert a filter condition object to a string.  This class is used
	/// by the .NET framework.
	/// </summary>
	internal class FilterConditionConverter : ExpandableObjectConverter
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
			System.Globalization.CultureInfo culture, object value, Type destType) 
		{
			// Uses FilterCondition.ToString so that the collapsed property row shows the condition
			// as a readable sentence.
			if ((destType == typeof(string)) && (value is FilterCondition))
			{
				return value.ToString();
			}
			return base.ConvertTo(context, culture, value, destType);
		}

        /// <summary>
        /// Gets a collection of properties for this filter condition.  This method is called
        /// by the .NET framework.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <param name="component">The value of this property.</param>
        /// <param name="attrs">An array of values that define filters for this property.</param>
        /// <returns>A PropertyDescriptorCollection with the properties that result from applying
        /// the filter described in attributes to the set of all properties for this component.</returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
			object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

			// Wraps every property in a DynamicPropertyDescriptor, without filtering, so that
			// Condition and Value can be edited in the property grid like the column settings.
			foreach (PropertyDescriptor pd in base.GetProperties(context, component, attrs))
			{
				pdc.Add(new DynamicPropertyDescriptor(pd));
			}
			return pdc;
		}
	}
}
