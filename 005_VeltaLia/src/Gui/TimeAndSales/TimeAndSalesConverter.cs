/*
 * Builds the property list shown when this object is expanded in a property grid, wrapping each
 * kept base descriptor in a DynamicPropertyDescriptor.
 */
using System;
using System.ComponentModel;

namespace VeltaLia.Gui.TimeAndSales
{
    internal class TimeAndSalesConverter : ExpandableObjectConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
        {
            PropertyDescriptorCollection descriptorCollection = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor descriptor in base.GetProperties(context, component, attrs))
            {
                // Until Properties.propertiesLoaded is true every property passes; afterwards only
                // those marked with the VeltaLia DisplayNameAttribute are kept.
                if (!Properties.propertiesLoaded || (descriptor.Attributes[typeof(VeltaLia.Gui.Design.DisplayNameAttribute)] != null))
                {
                    descriptorCollection.Add(new Design.DynamicPropertyDescriptor(descriptor));
                }
            }
            return descriptorCollection;
        }
    }
}
