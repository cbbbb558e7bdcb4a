#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;
#endregion

namespace VeltaLia.Strategy
{
	// converter for optimization methods
	class OptimizationMethodConverter : TypeConverter
	{
		// Overrides the CanConvertFrom method of TypeConverter.
		// The ITypeDescriptorContext interface provides the context for the
		// conversion. Typically, this interface is used at design time to 
		// provide information about the design-time container.
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Strings are display names, or class names for types without a DisplayNameAttribute.
			if (sourceType == typeof(string))
				return true;

			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType.IsSubclassOf(typeof(OptimizationMethod)))
				return true;
			
			return base.CanConvertTo(context, destType);
		}

		// Overrides the ConvertFrom method of TypeConverter.
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,object value)
		{
			if (value is string)
			{
				// to not save full assembly name, do lookup for class first
				foreach (Type type in Cbi.Globals.Assemblies.GetTypes(typeof(OptimizationMethod)))
				{
					if (type.GetCustomAttributes(typeof(DisplayNameAttribute), false).Length > 0)
					{
						DisplayNameAttribute dNameAttr = type.GetCustomAttributes(typeof(DisplayNameAttribute), false)[0] as DisplayNameAttribute;
						if (dNameAttr.Name != (string)value)
     						continue;
						return type.Assembly.CreateInstance(type.FullName);
					}
					else
					{
						if (type.Name == (string) value)
							return type.Assembly.CreateInstance(type.FullName);
					}
				}
			}
			return base.ConvertFrom(context, culture, value);
		}

		// For the ConvertTo method, the ITypeDescriptorContext interface is 
		// used to provide extra context.
		// The value parameter is the optimization method to be converted and the destType 
		// parameter is what it is to be converted to.
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			
			// Produces the name that ConvertFrom accepts, so saved values read back to the same
			// type.
			if (value.GetType().IsSubclassOf(typeof(OptimizationMethod)))
			{
				if (value.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), false).Length > 0)
				{
					DisplayNameAttribute dNameAttr = value.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), false)[0] as DisplayNameAttribute;
					return dNameAttr.Name;
				}
				else
					return value.GetType().Name;
			}
			return base.ConvertTo(context, culture, value, destType);
		}
		
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// to be safe
			if(context == null)
				return null;
			
			ArrayList arl = new ArrayList();
			
			foreach (Type type in Cbi.Globals.Assemblies.GetTypes(typeof(OptimizationMethod)))
			{
				if (type.GetCustomAttributes(typeof(DisplayNameAttribute), false).Length > 0)
				{
					DisplayNameAttribute dNameAttr = type.GetCustomAttributes(typeof(DisplayNameAttribute), false)[0] as DisplayNameAttribute;
					arl.Add (dNameAttr.Name);
				}
				else
				{
					arl.Add (type.Name);
				}
			}
			
			// Sorted names are shown as a fixed list; GetStandardValuesExclusive returns true, so
			// only these names can be picked.
			arl.Sort();
			return new TypeConverter.StandardValuesCollection(arl);
		}
			
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		// Will return true, as this converter does support a standard set of values 
		// that can be picked from a list.
		// In this case this list is determined by the GetStandardValues method.
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
}
