/*
 * Draws vertical lines at fractions of the horizontal distance between two anchor points: each
 * active level's Value, times the start-to-end span and added to the start, gives that line's x.
 * Anchor times, bars, prices, the Levels array and the text flag come from the
 * FibonacciRetracements base. Two of the constructors also turn off the base's inside, extend and
 * extreme flags, and each constructor replaces the default level set. GetBounds, IsAnchorOnChart
 * and Plot get pixel x from the fractional bar index when the chart spaces bars equally, and from
 * time otherwise.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using Point=System.Drawing.Point;
using Rectangle=System.Drawing.Rectangle;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Fibonacci time extensions draw object.
	/// </summary>	
	public class FibonacciTimeExtensions : FibonacciRetracements, IDrawObject, IFibonacciTimeExtensions
	{	
		#region Clone
		public override object Clone()
		{
			// The anchors are copied through the time constructor. Levels is then cloned as an
			// array, and each entry is replaced by its own clone, so the copy and the original
			// never hold the same FibonacciLevel instances.
			FibonacciTimeExtensions clone	= new FibonacciTimeExtensions(Panel, AutoScale, Time, Y, EndTime, EndY);
			clone.AnchorPen					= AnchorPen;
			clone.AttachedTo				= AttachedTo;
			clone.drawnByScript				= drawnByScript;
			clone.Levels					= (FibonacciLevel[]) Levels.Clone();
			for (int i = 0 ; i < Levels.Length; i++)
				clone.Levels[i]				= (FibonacciLevel) Levels[i].Clone();
			clone.Locked					= Locked;
			clone.ShowText					= ShowText;
			clone.Tag						= Tag;
			return clone;
		}
		#endregion
		
		#region Dispose
		/// <summary>
		/// Disposes every entry in Levels, including the trailing default levels.
		/// </summary>
		public override void Dispose()
		{
			foreach (FibonacciLevel fl in Levels)
				fl.Dispose();
		}
		#endregion
		
		#region Constructors
		public FibonacciTimeExtensions()
		{
			AnchorPen.DashStyle		= DashStyle.Dash;
			InsideLeft				= false;
			InsideRight				= false;
			ExtendLeft				= false;
			ExtendRight				= false;
			ExtremeLeft				= false;
			ExtremeRight			= false;
			
			drawTypeInt				= DrawType.FibonacciTimeExtensions;
			
			// Seven levels get a fixed ratio and color. The last three come from FibonacciLevel's
			// parameterless constructor, leaving free slots the user can fill in.
			Levels					= new FibonacciLevel[]
			{
				new FibonacciLevel(0,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(1,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(0.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(0.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(1.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(1.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(2,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(),
				new FibonacciLevel(),
				new FibonacciLevel(),
			};
		}
		
		/// <summary>
		/// The base stores the time-based anchors first, then the same style, flags and level set
		/// as the default constructor are applied.
		/// </summary>
		public FibonacciTimeExtensions(int panel, bool autoScale, DateTime time, double startValue, DateTime endTime, double endValue)
			: base(panel, autoScale, time, startValue, endTime, endValue)
		{
			AnchorPen.DashStyle		= DashStyle.Dash;
			drawTypeInt				= DrawType.FibonacciTimeExtensions;
			InsideLeft				= false;
			InsideRight				= false;
			ExtendLeft				= false;
			ExtendRight				= false;
			ExtremeLeft				= false;
			ExtremeRight			= false;
			
			Levels					= new FibonacciLevel[]
			{
				new FibonacciLevel(0,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(1,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(0.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(0.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(1.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(1.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(2,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(),
				new FibonacciLevel(),
				new FibonacciLevel(),
			};
		}
		
		/// <summary>
		/// Unlike the other two constructors, this bar-based one leaves the inside, extend and
		/// extreme flags as the base set them.
		/// </summary>
		public FibonacciTimeExtensions(int panel, bool autoScale, int startBar, double startValue, int endBar, double endValue)
			: base(panel, autoScale, startBar, startValue, endBar, endValue)
		{
			AnchorPen.DashStyle		= DashStyle.Dash;
			drawTypeInt				= DrawType.FibonacciTimeExtensions;
			
			Levels					= new FibonacciLevel[]
			{
				new FibonacciLevel(0,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(1,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(0.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(0.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(1.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(1.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(2,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(),
				new FibonacciLevel(),
				new FibonacciLevel(),
			};
		}
		#endregion

		#region Name
		/// <summary>
		/// The fixed display name is kept out of the property grid and out of XML serialization.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		internal override string Name
		{
			get { return "Fibonacci Time Extensions"; }
		}
		#endregion

		#region GetBounds
		/// <summary>
		/// The box runs from the left anchor to the right anchor and covers the anchors' vertical
		/// range, raised by two text heights. For example, y=200, yEnd=120 and textHeight=10 give
		/// top 100, bottom 200 and height 100.
		/// </summary>
		internal override Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel panel	= chartControl.Panels[Panel];
			int x				= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int xEnd			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int y				= panel.GetYByValue(Y, ScaleJustification);
			int yEnd			= panel.GetYByValue(EndY, ScaleJustification);
			
			int bottom			= Math.Max(y, yEnd);
			int top				= Math.Min(y, yEnd);
			
			top -= 2 * chartControl.textHeight;
			return new Rectangle(Math.Min(x, xEnd), top, Math.Abs(x - xEnd), bottom - top);
		}
		#endregion
		
		#region IsAnchorOnChart
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			// maxLevel starts at 0, so negative level values never lower it. With no active level,
			// the extended point equals the start.
			double maxLevel = 0;
			foreach (FibonacciLevel level in levels)
			{
				if (level.Active)
				{
					maxLevel = Math.Max(maxLevel, level.Value);
				}
			}
			// Example: Time 10:00 and EndTime 10:10 give a 600 s span. A largest level of 2 gives
			// 1200 s, so extendedTime is 10:20, rounded to whole seconds.
			DateTime extendedTime = Time.AddSeconds(Math.Round(maxLevel * EndTime.Subtract(Time).TotalSeconds));
				
			// The first three tests catch the start, extended or end point falling inside the
			// visible range. The last four catch a span that covers the whole visible range,
			// running in either direction.
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart)
				return true;
			if (firstTimeOnChart <= extendedTime && extendedTime <= lastTimeOnChart)
				return true;
			if (firstTimeOnChart <= EndTime && EndTime <= lastTimeOnChart)
				return true;
			if (Time < firstTimeOnChart && lastTimeOnChart < extendedTime)
				return true;
			if (extendedTime < firstTimeOnChart && lastTimeOnChart < Time)
				return true;
			if (Time < firstTimeOnChart && lastTimeOnChart < EndTime)
				return true;
			if (EndTime < firstTimeOnChart && lastTimeOnChart < Time)
				return true;
			return false;
		}
		
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			double maxLevel = 0;
			foreach (FibonacciLevel level in levels)
			{
				if (level.Active)
				{
					maxLevel = Math.Max(maxLevel, level.Value);
				}
			}
			// Example: StartBar 100, EndBar 110 and a largest level of 1.618 give round(16.18) =
			// 16, so extendedBar is 116.
			int extendedBar = StartBar + (int)Math.Round(maxLevel * (EndBar - StartBar));
				
			if (firstBarOnChart <= StartBar && StartBar <= lastBarOnChart)
				return true;
			if (firstBarOnChart <= EndBar && EndBar <= lastBarOnChart)
				return true;
			if (firstBarOnChart <= extendedBar && extendedBar <= lastBarOnChart)
				return true;
			if (StartBar < firstBarOnChart && lastBarOnChart < extendedBar)
				return true;
			if (extendedBar < firstBarOnChart && lastBarOnChart < StartBar)
				return true;
			if (StartBar < firstBarOnChart && lastBarOnChart < EndBar)
				return true;
			if (EndBar < firstBarOnChart && lastBarOnChart < StartBar)
				return true;
			return false;
		}
		#endregion
		
		#region Plot
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			// Without any bars there is nothing to map x positions from, so nothing is drawn.
			if (chartControl.BarsArray.Length == 0)
				return;

			ChartPanel panel	= chartControl.Panels[Panel];
			int x				= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int xEnd			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int y				= panel.GetYByValue(Y, ScaleJustification);
			int yEnd			= panel.GetYByValue(EndY, ScaleJustification);
			
			// One brush serves every label: it is recolored to each level's pen color and disposed
			// once after the loop.
			SolidBrush b	= new SolidBrush(Color.Empty);
			
			foreach (FibonacciLevel fibonacciLevel in Levels)
			{
				if (!fibonacciLevel.Active)
					continue;
				
				// Example: x=100, xEnd=300 and Value 0.618 give 223.6, and the cast truncates this
				// to 223. Each line spans the full panel height.
				int levelX = (int) (x + fibonacciLevel.Value * (xEnd - x));
				graphics.DrawLine(fibonacciLevel.Pen, levelX, panel.bounds.Top, levelX, panel.bounds.Bottom);
				
				if (showText)
				{
					// A Value of 0.618 becomes the label "61.80% ".
					string priceString = (fibonacciLevel.Value*100).ToString("0.00") + "% ";
					
					b.Color	= fibonacciLevel.Pen.Color;
					// Rotating by -90 makes text run upward. In rotated coordinates, the point
					// (-bottom, levelX - textHeight) maps to the panel's bottom edge, just left of
					// the line. The +90 rotation after the draw restores the transform for the
					// lines and anchor drawn next.
					graphics.RotateTransform(-90);
					graphics.DrawString(priceString, chartControl.Font, b, -panel.bounds.Bottom, levelX - chartControl.textHeight);
					graphics.RotateTransform(90);
				}
			}
			
			b.Dispose();

			// draw anchor after levels
			graphics.DrawLine(AnchorPen, x, y, xEnd, yEnd);

			// When outlined, 6x6 squares centered on the start, the end and the point from
			// GetMiddlePoint mark the anchors.
			if (outline)
			{
				int priceX		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				int priceXEnd	= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
				graphics.FillRectangle(chartControl.axisBrush, x - 3, y - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, xEnd - 3, yEnd - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, GetMiddlePoint(chartControl, priceX, Y, priceXEnd, EndY).X - 3,
					GetMiddlePoint(chartControl, priceX, Y, priceXEnd, EndY).Y - 3, 6, 6);
			}
		}
		#endregion
		
		#region ToString
		public override string ToString()
		{
			return string.Format("Name='{0}' Time='{1}' StartBar='{2}' EndBar='{3}'",
				Name, Time, StartBar, EndBar);
		}
		#endregion
	}
}
