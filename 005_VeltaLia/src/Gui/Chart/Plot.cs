/*
 * Plot and Line each pair a display name and a Pen with one drawing setting (a PlotStyle for Plot,
 * a fixed double value for Line), and each owns its pen: Clone gives the copy its own cloned pen
 * and Dispose releases the pen. XmlIgnore keeps the Pen out of XML serialization, which goes
 * through PenSerializable instead, converting to and from SerializablePen on every get and set.
 * ToString returns the name, so property grids and lists show it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Xml.Serialization;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// How one value series of an indicator is drawn: its name, pen and plot style.
	/// </summary>
	[TypeConverter(typeof(PlotConverter))]
	[Editor(typeof(PlotEditor), typeof(UITypeEditor))]
	public class Plot : ICloneable, IDisposable
	{
		private string		name		= string.Empty;
		private Pen			pen			= new Pen(Color.Blue, 1);
		private PlotStyle	plotStyle	= PlotStyle.Line;

		public Plot() {}
		public Plot(Color color, string name) : this(new Pen(color, 1), PlotStyle.Line, name) {}
		public Plot(Color color, PlotStyle plotStyle, string name) : this(new Pen(color, 1), plotStyle, name) {}
		public Plot(Pen pen, string name) : this(pen, PlotStyle.Line, name) {}
		/// <summary>
		/// Keeps the given pen itself, not a copy; the Plot then owns it and Dispose releases it,
		/// so the caller must not dispose that pen while the plot is in use.
		/// </summary>
		public Plot(Pen pen, PlotStyle plotStyle, string name)
		{
			this.pen		= pen;
			this.plotStyle	= plotStyle;
			this.name		= name;
		}

		[Browsable(false)]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlIgnore]
		public Pen Pen
		{
			get { return pen; }
			set { pen = value; }
		}

		[Browsable(false)]
		public SerializablePen PenSerializable
		{
			get { return SerializablePen.FromPen(pen); }
			// Replaces the pen reference with whatever ToPen returns, so a Pen read from the Pen
			// property before this set is no longer this plot's pen.
			set { pen = SerializablePen.ToPen(value); }
		}

		public PlotStyle PlotStyle
		{
			get { return plotStyle; }
			set { plotStyle = value; }
		}

		public object Clone()
		{
			// The pen is cloned so the original and the copy can each be disposed without breaking
			// the other; name is an immutable string, so both can share it.
			return new Plot((Pen) pen.Clone(), plotStyle, name);
		}

		public void Dispose()
		{
			pen.Dispose();
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// A horizontal line an indicator draws across its panel at a fixed value.
	/// </summary>
	[TypeConverter(typeof(LineConverter))]
	[Editor(typeof(LineEditor), typeof(UITypeEditor))]
	public class Line : ICloneable, IDisposable
	{
		private string		name		= string.Empty;
		private Pen			pen			= new Pen(Color.Gray, 1);
		/// <summary>
		/// Defaults to 0, so a Line made with the parameterless constructor sits at value 0 until
		/// Value is set.
		/// </summary>
		private double		val;

		public Line() {}
		public Line(Color color, double value, string name) : this(new Pen(color, 1), value, name) {}
		public Line(Pen pen, double value, string name)
		{
			this.pen	= pen;
			this.val	= value;
			this.name	= name;
		}

		[Browsable(false)]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlIgnore]
		public Pen Pen
		{
			get { return pen; }
			set { pen = value; }
		}

		[Browsable(false)]
		public SerializablePen PenSerializable
		{
			get { return SerializablePen.FromPen(pen); }
			set { pen = SerializablePen.ToPen(value); }
		}

		public double Value
		{
			get { return val; }
			set { val = value; }
		}

		public object Clone()
		{
			return new Line((Pen) pen.Clone(), val, name);
		}

		public void Dispose()
		{
			pen.Dispose();
		}

		public override string ToString()
		{
			return name;
		}
	}
}
