/*
 * Builds the property list shown when a Level2 control is expanded in a property grid, wrapping
 * each base property in a DynamicPropertyDescriptor.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.Level2
{
	///
	/// Level2Control Object Model Converter
	/// 
	internal class Level2ControlConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
	
			foreach (PropertyDescriptor l2 in base.GetProperties(context, component, attrs)) 
			{
				// Before the properties are loaded, every property passes. Afterwards, only those
				// carrying the product's DisplayNameAttribute are kept.
				if (!Properties.propertiesLoaded || l2.Attributes[typeof(VeltaLia.Gui.Design.DisplayNameAttribute)] != null) 
					pdc.Add(new DynamicPropertyDescriptor(l2));
			}
			return pdc;
		}
	}
}
