#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Writes a color to the text that workspaces, templates and UI.xml keep ("Red",
	/// "255, 128, 0" or with alpha "64, 255, 128, 0") and reads it back.
	/// </summary>
	public class SerializableColor
	{
		private static TypeConverter converter = TypeDescriptor.GetConverter(typeof(Color));

		public static Color FromString(string value)
		{
			if (value == null || value.Trim().Length == 0)
				return Color.Empty;
			return (Color) converter.ConvertFromInvariantString(value.Trim());
		}

		public static string ToString(Color color)
		{
			return converter.ConvertToInvariantString(color);
		}
	}
}
