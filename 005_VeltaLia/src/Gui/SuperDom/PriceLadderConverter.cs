using System;
using System.ComponentModel;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// While the properties dialog is open, the price ladder shows only the properties that
	/// carry a display name.
	/// </summary>
	internal class PriceLadderConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

			foreach (PropertyDescriptor pd in base.GetProperties(context, component, attrs))
				if (!Properties.propertiesLoaded || pd.Attributes[typeof(VeltaLia.Gui.Design.DisplayNameAttribute)] != null)
					pdc.Add(new DynamicPropertyDescriptor(pd));
			return pdc;
		}
	}
}
