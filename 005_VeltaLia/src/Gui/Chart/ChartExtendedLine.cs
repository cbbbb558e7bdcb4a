/*
 * Adds an extended-line variant of ChartLine. It sets its draw type, type tag, a blue default pen
 * and its display name, and adds no drawing code of its own.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents a ChartExtendedLine object.
	/// </summary>
	public class ChartExtendedLine : ChartLine, IExtendedLine
	{
		public ChartExtendedLine()
		{
			drawTypeInt = DrawType.ExtendedLine;
		
			// The pen set up by the base constructor is disposed before it is replaced, releasing
			// its GDI handle.
			Pen.Dispose();
			Pen		= new Pen(Color.FromKnownColor(KnownColor.Blue));
			type	= Type.ExtendedLine;
		}

		public ChartExtendedLine(int panel, bool autoScale, Pen pen, int startBar, double startValue, int endBar, double endValue)
			: base(panel, autoScale, pen, startBar, startValue, endBar, endValue)
		{
			drawTypeInt = DrawType.ExtendedLine;
			type = Type.ExtendedLine;
		}

		public ChartExtendedLine(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue, DateTime endTime, double endValue)
			: base(panel, autoScale, pen, startTime, startValue, endTime, endValue)
		{
			drawTypeInt = DrawType.ExtendedLine;
			type = Type.ExtendedLine;
		}
		
		public override object Clone()
		{
			// The copy is rebuilt from the time anchors with a cloned pen; the pen colour is then
			// assigned again, and the remaining properties are copied by plain assignment.
			ChartExtendedLine clone = new ChartExtendedLine(Panel, AutoScale, (Pen) Pen.Clone(), Time, Y, EndTime, EndY);
			clone.AttachedTo		= AttachedTo;
			clone.drawnByScript		= drawnByScript;
			clone.Locked			= Locked;
			clone.Tag				= Tag;
			clone.Pen.Color			= Pen.Color;
			return clone;
		}

		internal override string Name
		{
			get { return "Extended Line"; }
		}
	}
}
