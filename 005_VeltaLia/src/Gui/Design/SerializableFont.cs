/*
 * Carries a font's family, size, style and unit in settable properties for XML serialization and
 * turns them into a Font. The static helpers give the Font converter's culture-invariant text form
 * and read it back.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// A font as XML serialization keeps it (family, size, style, unit), and the text form
	/// ("Arial, 8.25pt, style=Bold") that UI.xml and workspaces keep.
	/// </summary>
	public class SerializableFont
	{
		/// <summary>
		/// One shared Font converter, looked up once.
		/// </summary>
		private static TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));

		/// <summary>
		/// These defaults remain when FromFont gets null: Arial, 8.25, regular, in points.
		/// </summary>
		private string			fontFamily	= "Arial";
		private float			size		= 8.25f;
		private FontStyle		style		= FontStyle.Regular;
		private GraphicsUnit	unit		= GraphicsUnit.Point;

		public SerializableFont()
		{
		}

		public string FontFamily
		{
			get { return fontFamily; }
			set { fontFamily = value; }
		}

		public float Size
		{
			get { return size; }
			set { size = value; }
		}

		public FontStyle Style
		{
			get { return style; }
			set { style = value; }
		}

		public GraphicsUnit Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		public static SerializableFont FromFont(Font font)
		{
			SerializableFont ret = new SerializableFont();
			if (font != null)
			{
				ret.fontFamily	= font.FontFamily.Name;
				ret.size		= font.Size;
				ret.style		= font.Style;
				ret.unit		= font.Unit;
			}
			return ret;
		}

		public static Font FromString(string value)
		{
			// The invariant culture keeps the decimal point in sizes such as 8.25pt whatever the
			// user's culture, so text written by ToString reads back.
			return (Font) converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
		}

		public static Font ToFont(SerializableFont font)
		{
			// Builds a new Font that the caller must dispose; font must not be null.
			return new Font(font.fontFamily, font.size, font.style, font.unit);
		}

		public static string ToString(Font font)
		{
			return converter.ConvertToString(null, CultureInfo.InvariantCulture, font);
		}
	}
}
