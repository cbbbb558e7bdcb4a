namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Reflection;
    using VeltaLia.Cbi;
	using VeltaLia.Indicator;
	#endregion
    
    /// <summary>
	/// This class provides methods to convert an indicator type object to a string.  This class is used
	/// by the .NET framework.
	/// </summary>
	internal class IndicatorTypeConverter : StringConverter
	{
        /// <summary>
        /// Gets a collection of standard values for the data type this value converter is designed for when 
        /// provided with a context. This method is called by the .NET framework. 
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <returns>A standard value collection that represents the available indicator types.</returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Without a context no list is built.
            if (context == null)
                return null;

            ArrayList indTypeList = new ArrayList();
            // Takes every indicator type that Globals.Assemblies finds, and uses the DisplayName
            // attribute, when one is present, in place of the class name. Two types with the same
            // name both appear in the list.
            foreach (Type type in Globals.Assemblies.GetTypes(typeof(IndicatorBase)))
            {
                string name = type.Name;

                if (type.GetCustomAttributes(typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false).Length > 0)
                    name = (((VeltaLia.Gui.Design.DisplayNameAttribute)(type.GetCustomAttributes(typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false)[0])).Name);

                indTypeList.Add(name);
            }
            indTypeList.Sort();

            return new StandardValuesCollection(indTypeList);
        }

        /// <summary>
        /// Returns whether or not the list of standard values returned from GetStandardValues()
        /// is an exhaustive list. This method is called by the .NET framework.
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <returns>false if other values are possible, true if the list is comprehensive.</returns>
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
