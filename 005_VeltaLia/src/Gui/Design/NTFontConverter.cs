#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Font converter of the program's property grids: a font expands to its name, size and
	/// style flags only (unit and GDI settings are left as they are).
	/// </summary>
	public class NTFontConverter : FontConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection ret = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor descriptor in base.GetProperties(context, value, attributes))
				if (descriptor.Name != "Unit" && descriptor.Name != "GdiCharSet" && descriptor.Name != "GdiVerticalFont")
					ret.Add(descriptor);
			return ret;
		}
	}
}
