using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.Chart
{
	///<summary>
	///<para>Draws an arrow line on a chart.</para>
	///<para>C# Example: </para>
	///<code language="C#">
	///// Draws a solid orange arrow line at 10:26:42 bar, that has a y-axis value of 7245.50.
	///// It ends on the 10:52:42 bar that has a y-axis value of 7247.75.
	///ChartArrowLine chartArrowLine =
		///	DrawArrowLine("myTag", true, DateTime.Parse("10/6/2005 10:26:42"), 7245.50, DateTime.Parse("10:52:42"), 7247.75, Color.Orange, DashStyle.Solid, 2);
	///</code>
	///<para>-or-</para>
	///<code language="C#">
	///int startBarsAgo = CurrentBar - 12;
	///int endBarsAgo = CurrentBar - 230;
	///ChartArrowLine chartArrowLine =
	///	DrawArrowLine("myTag", true, 190, 7245.50, 10, 7247.75, Color.Orange, DashStyle.Solid, 2);
	///</code>
	///<para>Visual Basic Example: </para>
	///<code language="VB">
	///' Draws a solid orange arrow line at 10:26:42 bar, that has a y-axis value of 7245.50.
	///' It ends on the 10:52:42 bar, that has a y-axis value of 7247.75.
	///Dim chartArrowLine As ChartArrowLine = DrawArrowLine("myTag", True, DateTime.Parse("10/6/2005 10:26:42"), 7245.50, DateTime.Parse("10:52:42"), 7247.75, Color.Orange, DashStyle.Solid, 2)
	///</code>
	///<para>-or-</para>
	///<code language="VB">
	///Dim endBarsAgo As Integer = CurrentBar - 10
	///Dim startBarsAgo As Integer = CurrentBar - 230
	///Dim chartArrowLine As ChartArrowLine = DrawArrowLine("myTag", True, 190, 7245.50, 10, 7247.75, Color.Orange, DashStyle.Solid, 2)
	///</code>
	///</summary>
	public class ChartArrowLine : ChartLine, IDrawObject, ILine, IArrowLine
	{
		/// <summary>
		/// Reused on every paint to avoid allocating; point 3 repeats point 0 so the polygon closes
		/// at the tip.
		/// </summary>
		Point[]			arrowHeadPoints			= new Point[4];
		SolidBrush		arrowHeadBrush			= new SolidBrush(Color.Blue);
		
		
		///<summary>
		///<para>Constructor for a default ChartArrowLine object.</para>
		///</summary>
		public ChartArrowLine()
		{
			// The default pen is replaced with blue, and the old one is disposed first so its GDI
			// handle is released.
			drawTypeInt		= DrawType.ArrowLine;
			Pen.Dispose();
			Pen				= new Pen(Color.FromKnownColor(KnownColor.Blue));
			
			type			= Type.ArrowLine;
		}

		///<summary>
		///<para>Constructor for an ChartArrowLine.</para>
		///<param name="panel">The index of the chart panel in which the chart line will be drawn.</param>
		///<param name="autoScale">Determines whether or not the chart line will impact the y-axis autoscale of the panel on which it is drawn.</param>
		///<param name="pen">The C# Pen object which determines the color, transparency, width, etc. of the chart line.</param>
		///<param name="startBar">The starting bar index of the chart line. In C# indexing starts at 0. In other words, if you want the value for the 6th bar on the chart, you would use a value of 5.</param>
		///<param name="startValue">The starting y-axis value of the chart line.</param>
		///<param name="endBar">The ending bar index of the chart line. In C# indexing starts at 0. In other words, if you want the value for the 6th bar on the chart, you would use a value of 5.</param>
		///<param name="endValue">The ending y-axis value of the chart line.</param>
		///</summary>
		public ChartArrowLine(int panel, bool autoScale, Pen pen, int startBar, double startValue, int endBar, double endValue)
			: base(panel, autoScale, pen, startBar, startValue, endBar, endValue)
		{
			drawTypeInt		= DrawType.ArrowLine;
			
			type			= Type.ArrowLine;
		}

		///<summary>
		///<para>Constructor for an ChartArrowLine.</para>
		///<param name="panel">The index of the chart panel in which the chart line will be drawn.</param>
		///<param name="autoScale">Determines whether or not the chart line will impact the y-axis autoscale of the panel on which it is drawn.</param>
		///<param name="pen">The C# Pen object which determines the color, transparency, width, etc. of the chart line.</param>
		///<param name="startTime">The starting time of the chart line. In other words, the time at which to start drawing the chart line. If a bar does not exist at the exact time specified, the chart line's position in time will be at the nearest bar.</param>
		///<param name="startValue">The starting y-axis value of the chart line.</param>
		///<param name="endTime">The ending time of the chart line. In other words, the time at which to stop drawing the chart line. If a bar does not exist at the exact time specified, the chart line's position in time will be at the nearest bar.</param>
		///<param name="endValue">The ending y-axis value of the chart line.</param>
		///</summary>
		public ChartArrowLine(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue, DateTime endTime, double endValue)
			: base(panel, autoScale, pen, startTime, startValue, endTime, endValue)
		{
			drawTypeInt		= DrawType.ArrowLine;
			
			type			= Type.ArrowLine;
		}
		
		public override object Clone()
		{
			// The initializer sets Pen.Color on the new clone again after construction.
			return new ChartArrowLine(Panel, AutoScale, (Pen) Pen.Clone(), Time, Y, EndTime, EndY) {Pen = {Color = Pen.Color}, AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag};
		}
		

		/// <summary>
		/// Only the brush is released here; base.Dispose is not called from this override.
		/// </summary>
		public override void Dispose()
		{
			arrowHeadBrush.Dispose();
		}


		internal override string Name {get {return "Arrow Line";}}
	
		/// <summary>
		/// The base class draws the shaft; this adds a filled arrow head at the end point.
		/// </summary>
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
			
			ChartPanel panel				= chartControl.Panels[Panel];
			
			int endX						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int endY						= panel.GetYByValue(EndY, ScaleJustification);

			int startX						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int startY						= panel.GetYByValue(Y, ScaleJustification);

			// With both ends on the same pixel there is no direction to point the head, so nothing
			// is added.
			if (startX == endX && startY == endY)
				return;
			
			SmoothingMode smoothingModeSave	= graphics.SmoothingMode;
			graphics.SmoothingMode			= SmoothingMode.AntiAlias;
			
			
			arrowHeadPoints[0].X	= endX;
			arrowHeadPoints[0].Y	= endY;
			
			// Vertical and horizontal lines are handled apart because the slope division below
			// would divide by zero.
			if (startX == endX)
			{
				// The head is 14 px long and 14 px wide, pointing in the direction of travel from
				// start to end.
				int sign				= endY > startY ? 1 : -1;
				arrowHeadPoints[1].X	= endX - sign * 7;
				arrowHeadPoints[1].Y	= endY - sign * 14;
				arrowHeadPoints[2].X	= endX + sign * 7;
				arrowHeadPoints[2].Y	= endY - sign * 14;
			}
			else
			if (startY == endY)
			{
				int sign				= endX > startX ? 1 : -1;
				arrowHeadPoints[1].X	= endX - sign * 14;
				arrowHeadPoints[1].Y	= endY - sign * 7;
				arrowHeadPoints[2].X	= endX - sign * 14;
				arrowHeadPoints[2].Y	= endY + sign * 7;
			}
			else
			{
				double x1				= startX;
				double y1				= startY;
				double x2				= endX;
				double y2				= endY;
				double xProp			= 1;
				double yProp			= 1;
				// For a non-axis line both slope and its inverse are finite; the smaller one in
				// magnitude is stepped so the loop grows the step along the shorter change.
				double slope			= (y1 - y2) / (x1 - x2);
				double invSlope			= (x1 - x2) / (y1 - y2);
				double hyp				= 1;
				
				// This process finds a segment that allows for a constant size arrow head despite the angle.
				if (Math.Abs(slope) < Math.Abs(invSlope))
				{	
					// Steps k by 0.5 until the offset vector reaches 15 px, so the head keeps
					// about the same size at any angle; for slope 1, k stops at 11 where the
					// length is about 15.6.
					for (double k = 1; hyp < 15; k += 0.5)
					{
						hyp				= Math.Sqrt(Math.Pow(k, 2) + Math.Pow(k * slope, 2));
						xProp			= k;
						yProp			= k * slope;
					}
				}
				else
				{
					for (double k = 1; hyp < 15; k += 0.5)
					{
						hyp				= Math.Sqrt(Math.Pow(k, 2) + Math.Pow(k * invSlope, 2));
						xProp			= k * invSlope;
						yProp			= k;
					}
				}
				
				// Chooses which way the offset points so the head's base lies behind the tip along
				// the line.
				int sign				= invSlope < 0 && slope < 0 && invSlope >= slope ? (x1 > x2 ? 1 : -1) : (x2 > x1 ? 1 : -1);
				
				// The two base corners are the offset back along the line plus and minus half its
				// perpendicular, giving a head as wide as half its length on each side.
				arrowHeadPoints[1].X	= (int) (x2 - sign * (xProp - yProp / 2));
				arrowHeadPoints[1].Y	= (int) (y2 - sign * (yProp + xProp / 2));
				arrowHeadPoints[2].X	= (int) (x2 - sign * (xProp + yProp / 2));
				arrowHeadPoints[2].Y	= (int) (y2 - sign * (yProp - xProp / 2));
			}
			
			arrowHeadPoints[3].X	= endX;
			arrowHeadPoints[3].Y	= endY;
			
			// The head uses the pen's current color so it matches the shaft even after the pen
			// color changes.
			arrowHeadBrush.Color	= Pen.Color;
			graphics.FillPolygon(arrowHeadBrush, arrowHeadPoints);
			
			graphics.SmoothingMode	= smoothingModeSave;
		}
	}
}
