/*
 * Holds a pen's color text, width and dash style for XML serialization and converts them from and
 * to Pen. It also packs the same values into one XML string with a shared serializer.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// A pen as XML serialization keeps it: color, width and dash style. ToXml/FromXml give the
	/// same as one text.
	/// </summary>
	public class SerializablePen
	{
		/// <summary>
		/// Built once for the type, since constructing an XmlSerializer is costly.
		/// </summary>
		private static XmlSerializer serializer = new XmlSerializer(typeof(SerializablePen));

		private string		color		= "Black";
		private DashStyle	dashStyle	= DashStyle.Solid;
		private float		width		= 1;

		public SerializablePen()
		{
		}

		/// <summary>
		/// The color in SerializableColor's text form.
		/// </summary>
		public string Color
		{
			get { return color; }
			set { color = value; }
		}

		public DashStyle DashStyle
		{
			get { return dashStyle; }
			set { dashStyle = value; }
		}

		public float Width
		{
			get { return width; }
			set { width = value; }
		}

		public static SerializablePen FromPen(Pen pen)
		{
			// A null pen gives the defaults: black, width 1, solid.
			SerializablePen ret = new SerializablePen();
			if (pen != null)
			{
				ret.color		= SerializableColor.ToString(pen.Color);
				ret.dashStyle	= pen.DashStyle;
				ret.width		= pen.Width;
			}
			return ret;
		}

		public static Pen FromXml(string xml)
		{
			using (StringReader reader = new StringReader(xml))
				return ToPen((SerializablePen) serializer.Deserialize(reader));
		}

		public static Pen ToPen(SerializablePen pen)
		{
			// Returns a new Pen that the caller owns and disposes; the color text goes through
			// SerializableColor, so it must be in that form.
			Pen ret			= new Pen(SerializableColor.FromString(pen.color), pen.width);
			ret.DashStyle	= pen.dashStyle;
			return ret;
		}

		public static string ToXml(Pen pen)
		{
			// FromXml reads this text back into a pen with the same color, width and dash style.
			using (StringWriter writer = new StringWriter())
			{
				serializer.Serialize(writer, FromPen(pen));
				return writer.ToString();
			}
		}
	}
}
