/*
 * Expandable type converter that returns the component's properties as the base converter finds
 * them, with each descriptor wrapped in a DynamicPropertyDescriptor.
 */
#region Using declarations
using System;
using System.ComponentModel;
using VeltaLia.Gui.Design;
#endregion

// This namespace holds all Gui Controls in this project
namespace VeltaLia.Gui
{
	
	internal class PerformanceViewerControlConverter: ExpandableObjectConverter
	{
		#region Methods

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection propertyDescriptorCollection = new PropertyDescriptorCollection(null);
			// The base result's order and count are kept one to one, so an empty base collection
			// yields an empty list.
			foreach (PropertyDescriptor propertyDescriptor in base.GetProperties(context, component, attrs))
				propertyDescriptorCollection.Add(new DynamicPropertyDescriptor(propertyDescriptor));
			return propertyDescriptorCollection;
		}

		#endregion
	}
}
