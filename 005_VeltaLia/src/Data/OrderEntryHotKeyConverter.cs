using System;
using System.ComponentModel;

using VeltaLia.Cbi;
using VeltaLia.Gui.Design;

namespace VeltaLia.Data
{
	/// <summary>
	/// Class that adds the custom order hot keys and makes order entry hot keys read only where the license requires it.
	/// </summary>
	internal class OrderEntryHotKeyConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Assumes the component is an OrderEntryHotKeys, and throws an invalid cast otherwise.
		/// </summary>
		internal object GetCustomOrders(object component)
		{
			return ((OrderEntryHotKeys)component).CustomOrders;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attributes)
		{
			PropertyDescriptorCollection returnCollection = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor pd in base.GetProperties(context, component, attributes))
			{
				DynamicPropertyDescriptor dpd = new DynamicPropertyDescriptor(pd);
				// Unlike HotKeyConverter, every order entry property is locked under a
				// License.IsDirect license without IsDirectLegacy, not just the "Orders" category.
				dpd.SetReadOnly(VeltaLia.Cbi.License.IsDirect && !VeltaLia.Cbi.License.IsDirectLegacy);
				returnCollection.Add(dpd);
			}

			// here, we go through all the custom order entry hot keys and add them
			for (int i = 0; i < ((OrderEntryHotKeys)component).CustomOrders.Length ; i++)
			{
				CustomOrdersPropertyDescriptor cpd = new CustomOrdersPropertyDescriptor(component as OrderEntryHotKeys, i);
				cpd.SetReadOnly(VeltaLia.Cbi.License.IsDirect && !VeltaLia.Cbi.License.IsDirectLegacy);
				returnCollection.Add(cpd);
			}
	
			return returnCollection;		
		}
	}
}
