#region Using references

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

using VeltaLia.Gui.Design;

#endregion

namespace VeltaLia.MarketAnalyzer.UI
{
	/// <summary>
	/// Exposes the market analyzer control properties to the property grid
	/// </summary>
	internal class MarketAnalyzerControlConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Returns properties supported
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			// Starts empty and editable, so descriptors can be added.
			PropertyDescriptorCollection	filteredProps	= new PropertyDescriptorCollection(null);
			PropertyDescriptorCollection	props			= base.GetProperties(context, component, attrs);

			foreach (PropertyDescriptor pd in props)
			{
				// While settings load every property passes; afterwards only those with the
				// VeltaLia DisplayNameAttribute stay, not the System.ComponentModel one.
				if(Properties.marketAnalyzerPropertiesLoaded && pd.Attributes[typeof(VeltaLia.Gui.Design.DisplayNameAttribute)] == null)
					continue;

				// Each kept property is wrapped so the grid can change it at run time.
				filteredProps.Add(new DynamicPropertyDescriptor(pd));
			}

			return filteredProps;
		}
	}
}
