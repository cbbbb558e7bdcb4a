/*
 * Adds a ray variant of ChartLine. Its two anchors appear as Anchor1 and Anchor2 properties that
 * read and write the inherited start and end bar, time and value. The XmlIgnore attributes keep
 * both bars-ago views and Anchor2Time out of XML serialization, while Anchor1Time, Anchor1Y and
 * Anchor2Y stay in it.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents a ChartRay object.
	/// </summary>
	public class ChartRay : ChartLine, IRay
	{
		[XmlIgnore]
		public int Anchor1BarsAgo
		{
			get { return StartBarsAgo; }
			set { StartBarsAgo = value; }
		}

		[XmlIgnore]
		public int Anchor2BarsAgo
		{
			get { return EndBarsAgo; }
			set { EndBarsAgo = value; }
		}

		public DateTime Anchor1Time
		{
			get { return StartTime; }
			set { StartTime = value; }
		}

		[XmlIgnore]
		public DateTime Anchor2Time
		{
			get { return EndTime; }
			set { EndTime = value; }
		}

		public double Anchor1Y
		{
			get { return Y; }
			set { Y = value; }
		}

		public double Anchor2Y
		{
			get { return EndY; }
			set { EndY = value; }
		}

		public ChartRay()
		{
			drawTypeInt = DrawType.Ray;
			
			// The pen set up by the base constructor is disposed before the blue default replaces
			// it.
			Pen.Dispose();
			Pen		= new Pen(Color.FromKnownColor(KnownColor.Blue));
			type	= Type.Ray;
		}

		public ChartRay(int panel, bool autoScale, Pen pen, int startBar, double startValue, int endBar, double endValue)
			: base(panel, autoScale, pen, startBar, startValue, endBar, endValue)
		{
			drawTypeInt = DrawType.Ray;
			type = Type.Ray;
		}

		public ChartRay(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue, DateTime endTime, double endValue)
			: base(panel, autoScale, pen, startTime, startValue, endTime, endValue)
		{
			drawTypeInt = DrawType.Ray;
			type = Type.Ray;
		}
		
		public override object Clone()
		{
			// The copy is rebuilt from the time anchors with a pen cloned through Globals.Clone.
			return new ChartRay(Panel, AutoScale, Globals.Clone(Pen), Time, Y, EndTime, EndY)
			{
				AttachedTo		= AttachedTo,
				drawnByScript	= drawnByScript,
				Locked			= Locked,
				Tag				= Tag
			};
		}

		internal override string Name
		{
			get { return "Ray"; }
		}
	}
}
