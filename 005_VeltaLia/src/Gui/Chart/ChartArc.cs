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
	///<para>Draws an arc on a chart</para>
	///<para>C# Example: </para>
	///<code language="C#">
	///// Draws a small arc with no fill color at the 10:10:00 bar that has a y-axis value of 200.
	///ChartArc chartArc = 
	///	DrawArc("myTag", false, 10, DateTime.Parse("10:10:00"), 200, 50, 300, Color.Lime, Color.Transparent, 100);
	///</code>
	///<para>-or-</para>
	///<code language="C#">
	///ChartArc chartArc = 
	///	DrawArc("myTag", false, 10, 200, 50, 300, Color.Lime, Color.Transparent, 100);
	///</code>
	///<para>Visual Basic Example: </para>
	///<code language="VB">
	///' Draws a small arc with no fill color at the 10:10:00 bar that has a y-axis value of 200.
	///Dim chartArc As ChartArc = DrawArc("myTag", False, 10, DateTime.Parse("10:10:00"), 200, 50, 300, Color.Lime, Color.Transparent, 100)
	///</code>
	///<para>-or-</para>
	///<code language="VB">
	///Dim chartArc As ChartArc = DrawArc("myTag", False, 10, 200, 50, 300, Color.Lime, Color.Transparent, 100)
	///</code>
	///</summary>
	public class ChartArc : ChartLine, IDrawObject, ILine, IArc
	{
		#region Constructor

		///<summary>
		///<para>Constructor for a default ChartArc object.</para>
		///</summary>
		public ChartArc()
		{
			drawTypeInt	= DrawType.Arc;
		}

		///<summary>
		///<para>Constructor for an ChartArc.</para>
		///<param name="panel">The index of the chart panel in which the arc will be drawn.</param>
		///<param name="autoScale">Determines whether or not the arc will impact the y-axis autoscale of the panel on which it is drawn.</param>
		///<param name="pen">The C# Pen object which determines the color, transparency, width, etc. of the arc's outline.</param>
		///<param name="startBar">The starting bar index of the arc. In C# indexing starts at 0. In other words, if you want the value for the 6th bar on the chart, you would use a value of 5.</param>
		///<param name="startValue">The starting y-axis value of the arc.</param>
		///<param name="endBar">The ending bar index of the arc. In C# indexing starts at 0. In other words, if you want the value for the 6th bar on the chart, you would use a value of 5.</param>
		///<param name="endValue">The ending y-axis value of the arc.</param>
		///</summary>
		public ChartArc(int panel, bool autoScale, Pen pen, int startBar, double startValue, int endBar, double endValue)
			: base(panel, autoScale, pen, startBar, startValue, endBar, endValue)
		{
			drawTypeInt = DrawType.Arc;
		}

		///<summary>
		///<para>Constructor for an ChartArc.</para>
		///<param name="panel">The index of the chart panel in which the arc will be drawn.</param>
		///<param name="autoScale">Determines whether or not the arc will impact the y-axis autoscale of the panel on which it is drawn.</param>
		///<param name="pen">The C# Pen object which determines the color, transparency, width, etc. of the arc's outline.</param>
		///<param name="startTime">The starting time of the arc. In other words, the time at which to start drawing the arc. If a bar does not exist at the exact time specified, the arc's position in time will be at the nearest bar.</param>
		///<param name="startValue">The starting y-axis value of the arc.</param>
		///<param name="endTime">The ending time of the arc. In other words, the time at which to stop drawing the arc. If a bar does not exist at the exact time specified, the arc's position in time will be at the nearest bar.</param>
		///<param name="endValue">The ending y-axis value of the arc.</param>
		///</summary>
		public ChartArc(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue, DateTime endTime, double endValue)
			: base(panel, autoScale, pen, startTime, startValue, endTime, endValue)
		{
			drawTypeInt = DrawType.Arc;
		}
		#endregion

		/// <summary>
		/// Builds the copy from the time anchors, so a copy made while only bar indexes are set
		/// carries the times last synced from them; the pen is cloned so the copy never shares the
		/// original's Pen.
		/// </summary>
		public override object Clone()
		{
			return new ChartArc(Panel, AutoScale, Globals.Clone(Pen), Time, Y, EndTime, EndY) {AttachedTo	= AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag};
		}
		
		
		
		
		/// <summary>
		/// A click counts when it hits the base line's outline or any pixel the arc paints into the
		/// shared hit-test bitmap.
		/// </summary>
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			if (base.IsOutlineVisible(chartControl, x, y))
				return true;
			
			chartControl.InitHitTestBitmap();
			
			Graphics g	= Graphics.FromImage(chartControl.seriesHitTestBitmap);
			// Clears to fully transparent so any pixel left from an earlier test does not register
			// as a hit.
			g.Clear(Color.Empty);
			
			float penWidth = 0;
			try
			{
				// The pen is widened to 10 only for this offscreen draw, so the arc is easier to
				// click than its visible width suggests; the finally block restores the width even
				// when Plot throws.
				penWidth 	= Pen.Width;
				Pen.Width	= 10;
				
				Plot(chartControl, g, false);
			}
			catch {}
			finally
			{
				Pen.Width = penWidth;
				g.Dispose();
			}

			// Points outside the bitmap would make GetPixel throw, so they are treated as a miss.
			if (x >= 0 && x < chartControl.seriesHitTestBitmap.Width && y >= 0 && y < chartControl.seriesHitTestBitmap.Height)
			{
	            Color c	= chartControl.seriesHitTestBitmap.GetPixel(x, y);
				// Any non-transparent channel means the arc was drawn there; the background is all
				// zero after the clear above.
				if (c.A > 0 || c.B > 0 || c.G > 0 || c.R > 0)
					return true;
			}
			
			return false;
		}
		
		internal override string Name {get {return "Arc";}}
		
		
		
		
		/// <summary>
		/// The arc is a quarter of an ellipse whose bounding box is twice the horizontal and
		/// vertical distance between the anchors, so the start and end points lie on the ellipse
		/// with the dashed chord joining them.
		/// </summary>
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			SmoothingMode smoothingModeSave	= graphics.SmoothingMode;
			
			ChartPanel panel				= chartControl.Panels[Panel];
			
			int endX						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int endY						= panel.GetYByValue(EndY, ScaleJustification);
			int startX						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int startY						= panel.GetYByValue(Y, ScaleJustification);
			
			// Picks the bounding box's left edge so the quarter chosen by startAngle passes
			// through both anchors; for example start (100,50) and end (160,80) give left 100 and
			// top 20.
			int upLeftX;
			if (startX < endX && startY < endY)
				upLeftX						= startX;
			else if (startX < endX && startY > endY)
				upLeftX						= startX - (endX - startX);
			else if (startX > endX && startY > endY)
				upLeftX						= endX - (startX - endX);
			else if ((startX < endX) && (startY == endY))
				upLeftX						= startX;
			else
				upLeftX						= endX;
			
			int upLeftY;
			if (startX < endX && startY < endY)
				upLeftY						= startY - (endY - startY);
			else if (startX < endX && startY > endY)
				upLeftY						= endY - (startY - endY);
			else if (startX > endX && startY > endY)
				upLeftY						= endY;
			else if (startX == endX && startY > endY)
				upLeftY						= endY;
			else
				upLeftY						= startY;
			
			// Angles follow GDI+ clockwise degrees from the positive x axis, and each case draws
			// 90 degrees from here.
			int startAngle;
			if (startX < endX && startY < endY)
				startAngle					= 90;
			else if (startX < endX && startY > endY)
				startAngle					= 0;
			else if (startX > endX && startY > endY)
				startAngle					= 270;
			else
				startAngle					= 180;
			
			graphics.SmoothingMode			= SmoothingMode.AntiAlias;
			// A zero width or height would make the ellipse degenerate, so when the anchors share
			// an x or y only the dashed chord is drawn.
			if (startX != endX && startY != endY)
			graphics.DrawArc(Pen, upLeftX, upLeftY, 2 * Math.Abs(startX - endX), 2 * Math.Abs(startY - endY), startAngle, 90);
			// Dash style and width are changed on the shared Pen for the chord and put back right
			// after, since the same Pen draws the arc on the next paint.
			DashStyle dashStyleSave			= Pen.DashStyle;
			float penWidthSave				= Pen.Width;
			Pen.DashStyle					= DashStyle.Dash;
			Pen.Width						= 1;
			graphics.DrawLine(Pen, startX, startY, endX, endY);
			Pen.DashStyle					= dashStyleSave;
			Pen.Width						= penWidthSave;
			graphics.SmoothingMode			= smoothingModeSave;
			
			// The 6x6 squares mark the anchors as grab handles when the object is selected.
			if (outline)
			{
				graphics.FillRectangle(chartControl.axisBrush, startX - 3, startY - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, endX - 3, endY - 3, 6, 6);
			}
		}
				
	}
}
