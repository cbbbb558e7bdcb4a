/*
 * Lists a hot-key object's properties for the property grid, wrapping each in a
 * DynamicPropertyDescriptor so its read-only flag can be set per property. A property is locked
 * only when the component is GlobalHotKeys, its category is "Orders", License.IsDirect is true and
 * License.IsDirectLegacy is false.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Drawing.Design;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Gui.Level2;
using VeltaLia.Gui.Design;
using VeltaLia.Strategy;
using VeltaLia.MarketAnalyzer;

namespace VeltaLia.Data
{
	/// <summary>
	/// Makes global order hot keys read only where the license does not allow them
	/// </summary>
	internal class HotKeyConverter : ExpandableObjectConverter
	{
		#region Methods
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attributes)
		{
			PropertyDescriptorCollection returnCollection = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor pd in base.GetProperties(context, component, attributes))
			{
				CategoryAttribute categoryAttribute = ((CategoryAttribute)pd.Attributes[typeof(CategoryAttribute)]);
				DynamicPropertyDescriptor dpd = new DynamicPropertyDescriptor(pd);
				
				// A property without a CategoryAttribute yields null here and stays editable;
				// wrappers keep the base converter's order.
				dpd.SetReadOnly(component is VeltaLia.Data.GlobalHotKeys && categoryAttribute != null && categoryAttribute.Category == "Orders" 
					&& VeltaLia.Cbi.License.IsDirect && !VeltaLia.Cbi.License.IsDirectLegacy);
				
				returnCollection.Add(dpd);
			}
			
			return returnCollection;
		}
		#endregion
	}
}
