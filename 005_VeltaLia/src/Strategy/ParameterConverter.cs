/*
 * Lets a property grid show a Parameter as one "Min;Max;Increment" text line and expand it into
 * those three fields. When text is parsed back, Name and ParameterType come from the strategy
 * behind the grid row: either the indexed entry of its Parameters list or its BarsPeriodParameter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Security.Permissions;
using VeltaLia.Gui.Design;
using VeltaLia.Data;

namespace VeltaLia.Strategy
{
	public class ParameterConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
		{
			if (sourceType == typeof(string))
				return true; 
			
			return base.CanConvertFrom(context, sourceType);			
		}
		
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) 
		{
			// Only types derived from Parameter are accepted here; every other target type is left
			// to the base converter.
			if (destType.IsSubclassOf(typeof(Parameter)))
				return true; 
			
			return base.CanConvertTo(context, destType);
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				string sourceString = (string) value;
				string [] tempStrings = sourceString.Split(';');	
				
				// Exactly three parts are needed, so "1;10;2" gives Min 1, Max 10 and Increment 2.
				// Input such as "1;10", or any exception from parsing or casting (swallowed by the
				// empty catch), goes on to base.ConvertFrom.
				if (tempStrings.Length == 3)
				{
					try
					{
						Parameter my = new Parameter();
						my.Min = Convert.ToDouble(tempStrings[0]);
						my.Max = Convert.ToDouble(tempStrings[1]);
						my.Increment = Convert.ToDouble(tempStrings[2]);
						
						// StrategyBaseConverter builds CollectionItemPropertyDescriptor rows for
						// int and double parameters, and their Index points into Parameters. Any
						// other row is treated as the bars period range.
						if (context.PropertyDescriptor is CollectionItemPropertyDescriptor)
						{
							my.Name = ((StrategyBase) context.Instance).Parameters[((CollectionItemPropertyDescriptor) context.PropertyDescriptor).Index].Name; 
							my.ParameterType = ((StrategyBase) context.Instance).Parameters[((CollectionItemPropertyDescriptor) context.PropertyDescriptor).Index].ParameterType; 
						}
						else
						{
							my.Name = ((StrategyBase) context.Instance).BarsPeriodParameter.Name;
							my.ParameterType = ((StrategyBase) context.Instance).BarsPeriodParameter.ParameterType;
						}
						
						return my; 
					}
					catch {}
				}
			}
			return base.ConvertFrom(context, culture, value);
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) 
		{
			// This builds the same three-part text that ConvertFrom reads back.
			if (value is Parameter) 
				return ((Parameter) value).Min.ToString() + ";" + ((Parameter) value).Max + ";" + ((Parameter) value).Increment;  
			
			return base.ConvertTo(context, culture, value, destType);
		}
		
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection propCollection = new PropertyDescriptorCollection(null);

			foreach (PropertyDescriptor propDesc in base.GetProperties(context, component, attrs))
			{
				if (propDesc.Name == "Name") continue; 
				if (propDesc.Name == "Value") continue; 
				
				propCollection.Add(new	DynamicPropertyDescriptor(propDesc)); 
			}
				
			// Name and Value are left out, and Sort lists Min, Max and Increment first, in that
			// order.
			return propCollection.Sort(new string [3]{"Min", "Max", "Increment"});
		}
	}
}
