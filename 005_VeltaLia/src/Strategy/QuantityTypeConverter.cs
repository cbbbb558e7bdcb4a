/*
 * Maps QuantityType values to and from the three phrases shown in a property grid, and offers
 * those three values as a fixed drop-down list.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Security.Permissions;
using System.Collections;

namespace VeltaLia.Strategy
{
	internal class QuantityTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
		{
			if (sourceType == typeof(string))
				return true; 
			
			return base.CanConvertFrom(context, sourceType);			
		}
		
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) 
		{
			if (destType == typeof(QuantityType))
				return true; 
			
			return base.CanConvertTo(context, destType);
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
				switch ((string) value)
				{
					// The match is exact and case-sensitive, so the text must be identical to the
					// phrases returned by ConvertTo.
					case "by account size":
						return QuantityType.AccountSize; 
					case "by default quantity":
						return QuantityType.DefaultQuantity; 
					case "by strategy":
						return QuantityType.Strategy; 
					default:
						// Any text that is not recognised becomes DefaultQuantity instead of
						// raising an error.
						return QuantityType.DefaultQuantity;
				}
			return base.ConvertFrom(context, culture, value);
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) 
		{
			if (value is QuantityType)
				switch ((QuantityType) value)
				{
					case QuantityType.AccountSize:
						return "by account size"; 
					case QuantityType.DefaultQuantity:
						return "by default quantity";
					case QuantityType.Strategy:
						return "by strategy";
					default: 
						// Values outside the three named members are shown as the default-quantity
						// phrase, which matches how ConvertFrom treats unknown text.
						return "by default quantity";
				}
			return base.ConvertTo(context, culture, value, destType);
		}
		
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
		{	
			// When there is no context, no list is offered. Otherwise the order of this array is
			// the order of the drop-down.
			if (context == null) 
				return null; 

			return new StandardValuesCollection(new ArrayList(new object[3]{QuantityType.AccountSize, QuantityType.DefaultQuantity, QuantityType.Strategy}) ); 
		}
		
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{
			// Exclusive means the grid accepts only one of the listed values and no free text.
			return true; 
		}
		
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			return true; 
		}
	}
}
