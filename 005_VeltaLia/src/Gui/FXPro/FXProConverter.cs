/*
 * Decides which properties of an FXPro object the property grid shows, wrapping each one it keeps
 * in a DynamicPropertyDescriptor.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using Provider = VeltaLia.Cbi.Provider;
#endregion

namespace VeltaLia.Gui.FXPro
{
	#region FXProConverter
	/// <summary>
	/// Implements custom grid control references.
	/// </summary>
	class FXProConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection hiddenProps = new PropertyDescriptorCollection(null);
			PropertyDescriptorCollection original = base.GetProperties(context, component, attrs);

			foreach (PropertyDescriptor d in original)
			{
				// Once fxProPropertiesLoaded is set, only properties that carry VeltaLia's
				// DisplayNameAttribute are kept.
				if (Properties.fxProPropertiesLoaded && d.Attributes[typeof(VeltaLia.Gui.Design.DisplayNameAttribute)] == null)
				{
					// don't display this property if already in XML file
					continue;
				}
				
				// Level2Font is hidden when the account's connection uses one of the four listed
				// providers. With no account it stays visible.
				if (d.Name == "Level2Font" && (component as FXPro).Account != null && (
					(component as FXPro).Account.Connection.Options.Provider == Provider.Gain ||
					(component as FXPro).Account.Connection.Options.Provider == Provider.Provider6 ||
					(component as FXPro).Account.Connection.Options.Provider == Provider.Provider10 ||
					(component as FXPro).Account.Connection.Options.Provider == Provider.Provider21))
				{
					// don't display this property in properties page for these providers
					continue;
				}
				
				hiddenProps.Add(new DynamicPropertyDescriptor(d));
			}

			return hiddenProps;
		}
	}
	#endregion
}
