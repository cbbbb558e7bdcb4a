/*
 * Draws Fibonacci circles centred on the start anchor. Each active level's radius is its value
 * times the on-screen distance between the two anchors. GetBounds and IsResizedObjectOutOfChart
 * size the outermost circle by the largest active level, with a minimum of 1. GetBounds also
 * records which values that circle's top and bottom reach, in valueMax and valueMin. Every
 * constructor runs Init after the base class, so Init's dashed anchor pen, disabled extensions and
 * ten level slots replace whatever the base set.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Point=System.Drawing.Point;
using Rectangle=System.Drawing.Rectangle;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Fibonacci circles draw object: circles around the start anchor whose radii are the
	/// levels' ratios of the distance to the end anchor.
	/// </summary>
	public class FibonacciCircle : FibonacciRetracements, IDrawObject, IFibonacciCircle
	{
		/// <summary>
		/// This starts false and is carried over by Clone.
		/// </summary>
		private bool		divideTimePrice;
		/// <summary>The values the outermost circle reaches, kept by GetBounds for auto scaling.</summary>
		internal double		valueMax		= double.MinValue;
		/// <summary>
		/// These hold the extreme values until GetBounds runs, so a min-max comparison made before
		/// then sees no range.
		/// </summary>
		internal double		valueMin		= double.MaxValue;

		#region Clone
		public override object Clone()
		{
			FibonacciCircle clone		= new FibonacciCircle(Panel, AutoScale, Time, Y, EndTime, EndY);
			clone.AnchorPen				= AnchorPen;
			clone.AttachedTo			= AttachedTo;
			clone.divideTimePrice		= divideTimePrice;
			clone.drawnByScript			= drawnByScript;
			// Array Clone copies only the references. The loop replaces each slot with that
			// level's own Clone, so the copy does not share level objects through the array.
			clone.Levels				= (FibonacciLevel[]) Levels.Clone();
			for (int i = 0 ; i < Levels.Length; i++)
				clone.Levels[i]			= (FibonacciLevel) Levels[i].Clone();
			clone.Locked				= Locked;
			clone.ShowText				= ShowText;
			clone.Tag					= Tag;
			return clone;
		}
		#endregion

		#region Constructors
		public FibonacciCircle()
		{
			Init();
		}

		public FibonacciCircle(int panel, bool autoScale, DateTime time, double startValue, DateTime endTime, double endValue)
			: base(panel, autoScale, time, startValue, endTime, endValue)
		{
			Init();
		}

		public FibonacciCircle(int panel, bool autoScale, int startBar, double startValue, int endBar, double endValue)
			: base(panel, autoScale, startBar, startValue, endBar, endValue)
		{
			Init();
		}

		private void Init()
		{
			AnchorPen.DashStyle		= DashStyle.Dash;
			drawTypeInt				= DrawType.FibonacciCircle;
			// Turning off both extensions keeps the object to its anchors. The circles are not
			// stretched sideways.
			ExtendLeft				= false;
			ExtendRight				= false;
			// There are six preset ratios. Four default-constructed levels fill the array to ten
			// slots.
			Levels					= new FibonacciLevel[]
			{
				new FibonacciLevel(0.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(0.5,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(0.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(1,		Color.FromKnownColor(KnownColor.Gray)),
				new FibonacciLevel(1.382,	Color.FromKnownColor(KnownColor.MediumTurquoise)),
				new FibonacciLevel(1.618,	Color.FromKnownColor(KnownColor.DarkCyan)),
				new FibonacciLevel(),
				new FibonacciLevel(),
				new FibonacciLevel(),
				new FibonacciLevel(),
			};
		}
		#endregion

		#region Properties
		/// <summary>
		/// Draws the time and price axes through the centre, dividing the circles into quarters.
		/// </summary>
		public bool DivideTimePrice
		{
			get { return divideTimePrice; }
			set { divideTimePrice = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		internal override string Name
		{
			get { return "Fibonacci Circle"; }
		}
		#endregion

		#region Geometry
		/// <summary>
		/// Inactive levels are ignored. Because the result starts at 0, it stays 0 when no level is
		/// active or every active value is negative. With the preset levels, the result is 1.618.
		/// </summary>
		private double GetMaxLevel()
		{
			double maxLevel = 0;
			foreach (FibonacciLevel level in Levels)
				if (level.Active)
					maxLevel = Math.Max(maxLevel, level.Value);
			return maxLevel;
		}

		/// <summary>
		/// The square around the outermost circle; sets valueMax and valueMin to the values its
		/// top and bottom stand for.
		/// </summary>
		internal override Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel panel	= chartControl.Panels[Panel];
			// With equidistant bars, the anchors are placed by fractional bar index. Otherwise
			// they are placed by time.
			int x				= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int xEnd			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int y				= panel.GetYByValue(Y, ScaleJustification);
			int yEnd			= panel.GetYByValue(EndY, ScaleJustification);

			// The radius is rounded up so the square fully contains the widest circle, which Plot
			// truncates. It is at least the anchor distance, even when every level is below 1. For
			// example, a distance of 100 px with max level 1.618 gives ceiling(161.8) = 162, so
			// the square is 324 px wide.
			int radius			= (int) Math.Ceiling(Math.Max(1, GetMaxLevel()) * Distance(x, y, xEnd, yEnd));
			// y - radius is the top edge on screen and y + radius the bottom. Those edges are
			// converted back to panel values for auto scaling.
			valueMax			= panel.GetValueByY(y - radius, ScaleJustification);
			valueMin			= panel.GetValueByY(y + radius, ScaleJustification);
			return new Rectangle(x - radius, y - radius, 2 * radius, 2 * radius);
		}

		private static double Distance(int x0, int y0, int x1, int y1)
		{
			// The cast makes each product a double multiplication, so large pixel differences do
			// not overflow int.
			return Math.Sqrt((double) (x1 - x0) * (x1 - x0) + (double) (y1 - y0) * (y1 - y0));
		}

		/// <summary>
		/// Whether the circle with the given anchors would reach beyond the panel's canvas.
		/// </summary>
		internal bool IsResizedObjectOutOfChart(ChartPanel panel, DateTime startTime, double startY, DateTime endTime, double endY)
		{
			ChartControl chartControl = panel.chartControl;
			// Unlike GetBounds, this always places the anchors by time, even with equidistant
			// bars.
			int x		= chartControl.GetXByTime(startTime);
			int xEnd	= chartControl.GetXByTime(endTime);
			int y		= panel.GetYByValue(startY, ScaleJustification);
			int yEnd	= panel.GetYByValue(endY, ScaleJustification);
			int radius	= (int) Math.Ceiling(Math.Max(1, GetMaxLevel()) * Distance(x, y, xEnd, yEnd));
			// Only the vertical extent is compared with the panel. A circle that runs past the
			// left or right edge still returns false.
			return y - radius < panel.Y || y + radius > panel.Y + panel.Height;
		}
		#endregion

		#region Plot
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			// With no bars series, nothing is drawn, not even the anchor line.
			if (chartControl.BarsArray.Length == 0)
				return;

			ChartPanel panel	= chartControl.Panels[Panel];
			int x				= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int xEnd			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int y				= panel.GetYByValue(Y, ScaleJustification);
			int yEnd			= panel.GetYByValue(EndY, ScaleJustification);
			double distance		= Distance(x, y, xEnd, yEnd);

			// The previous smoothing mode is saved here and restored after the circles, so the
			// divide lines and handles are drawn with the caller's mode.
			SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			using (SolidBrush brush = new SolidBrush(Color.Empty))
				foreach (FibonacciLevel fibonacciLevel in Levels)
				{
					if (!fibonacciLevel.Active)
						continue;

					// The radius is truncated. For example, 0.382 times a distance of 100 gives
					// 38.
					int radius = (int) (fibonacciLevel.Value * distance);
					graphics.DrawEllipse(fibonacciLevel.Pen, x - radius, y - radius, 2 * radius, 2 * radius);

					if (ShowText)
					{
						brush.Color = fibonacciLevel.Pen.Color;
						// A level of 0.382 is labelled "38.20%". The label sits 2 px right of the
						// centre and one text height above the circle's top.
						graphics.DrawString((fibonacciLevel.Value * 100).ToString("0.00") + "%", chartControl.Font, brush, x + 2, y - radius - chartControl.textHeight);
					}
				}
			graphics.SmoothingMode = oldSmoothingMode;

			if (divideTimePrice)
			{
				// The divide lines use the largest active level without the minimum of 1. So they
				// span exactly the outermost circle, and they have zero length when no level is
				// active.
				int radius = (int) (GetMaxLevel() * distance);
				graphics.DrawLine(AnchorPen, x - radius, y, x + radius, y);
				graphics.DrawLine(AnchorPen, x, y - radius, x, y + radius);
			}

			// draw anchor after levels
			graphics.DrawLine(AnchorPen, x, y, xEnd, yEnd);

			// The handles are 6x6 squares centred on the start, the end and the middle point.
			// GetMiddlePoint receives the anchors' x pixels but their values, not their y pixels.
			if (outline)
			{
				graphics.FillRectangle(chartControl.axisBrush, x - 3, y - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, xEnd - 3, yEnd - 3, 6, 6);
				Point middle = GetMiddlePoint(chartControl, x, Y, xEnd, EndY);
				graphics.FillRectangle(chartControl.axisBrush, middle.X - 3, middle.Y - 3, 6, 6);
			}
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			// This is used for diagnostics. It reports the bar indices, not the end time.
			return string.Format("Name='{0}' Time='{1}' StartBar='{2}' EndBar='{3}'", Name, Time, StartBar, EndBar);
		}
		#endregion
	}
}
