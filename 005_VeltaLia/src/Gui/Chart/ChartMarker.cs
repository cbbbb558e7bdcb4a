/*
 * Draws fixed-shape chart markers (up and down arrows, diamonds, dots, squares and triangles),
 * each anchored at one value and either a bar index or a time. ChartMarker holds all geometry, hit
 * testing, painting and XML anchor handling, and branches on its type field. Each subclass only
 * fixes that field, a draw type and a default color, and adds a BarsAgo property. Pixel positions
 * come from the chart control: x from startBarDouble when bars are equidistant, else from Time,
 * and y from the panel's value scale. Plot fills the shape with the instance brush and outlines it
 * with one static pen shared by every marker.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using System.Xml;
using System.Globalization;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Chart;
using VeltaLia.Cbi;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Base of all marker shapes. The type field set by a subclass constructor selects every
	/// shape-specific branch below, and the parameterless constructor leaves the brush color Empty
	/// until a subclass or the Color setter assigns one.
	/// </summary>
	public class ChartMarker : ChartObject
	{
		/// <summary>
		/// Shape selector tested by GetWidth, GetBounds, IsOutlineVisible and Plot. Arrows take
		/// their extent from the fixed size field; the other shapes take it from GetWidth.
		/// </summary>
		internal enum Type
		{
			ArrowDown,
			ArrowUp,
			Diamond,
			Dot,
			Square,
			TriangleDown,
			TriangleUp
		};

		internal ChartMarker.Type type;
		/// <summary>
		/// Up-arrow template in pixels relative to the anchor: tip at (0,0), a head 10 wide
		/// reaching y=5, then a shaft 4 wide down to y=20, closing back at the tip. Plot shifts
		/// these points in place and shifts them back afterwards.
		/// </summary>
		private Point[] arrowUp 		= new Point[] {
			new Point(0, 0),
			new Point(5, 5),
			new Point(2, 5),
			new Point(2, 20),
			new Point(-2, 20),
			new Point(-2, 5),
			new Point(-5, 5),
			new Point(0, 0)
		};

		/// <summary>
		/// Down-arrow template: a shaft from y=0 to 15, then a head 10 wide with its tip at (0,20).
		/// Plot draws it with its top 21 pixels above the anchor, so the tip ends just above the
		/// anchor value.
		/// </summary>
		private Point[] arrowDown 		= new Point[] {
			new Point(-2, 0),
			new Point(2, 0),
			new Point(2, 15),
			new Point(5, 15),
			new Point(0, 20),
			new Point(-5, 15),
			new Point(-2, 15),
			new Point(-2, 0)
		};
		
		/// <summary>
		/// Fill brush owned by this marker; Color reads and writes it directly and Dispose releases
		/// it.
		/// </summary>
		private SolidBrush brush		= new SolidBrush(Color.Empty);
		/// <summary>
		/// Vertex buffers reused on each Plot; the outline handles read the vertices that Plot
		/// wrote earlier in the same call.
		/// </summary>
		private Point[] diamond			= new Point[4];
		/// <summary>
		/// Lower bound on the side of dots, squares and arrows in GetWidth; triangleMinWidth is the
		/// bound for diamonds and triangles.
		/// </summary>
		private int dotMinWidth			= 4;
		/// <summary>
		/// Box of the arrow shapes, 11 by 21 pixels, used for bounds, hit testing and handle
		/// placement. Arrows do not scale with bar width.
		/// </summary>
		private Size size				= new Size(11, 21);
		private Point[] triangle		= new Point[3];
		private int triangleMinWidth	= 8;
		
		public ChartMarker()
		{
		}
		
		/// <summary>
		/// Both positioned constructors pass the anchor to ChartObject and set the fill color; they
		/// differ only in whether x is given as a bar or as a time.
		/// </summary>
		public ChartMarker(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, bar, value)
		{
			this.Color		= color;
		}
		
		public ChartMarker(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, time, value)
		{
			this.Color		= color;
		}
		
		public override object Clone()
		{ return new ChartArrowDown(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }
		
		[XmlIgnore]
		public Color Color
		{
			get { return brush.Color; }
			set { brush.Color = value; }
		}

		/// <summary>
		/// String form of the fill color for XML serialization, since Color itself is marked
		/// XmlIgnore; SerializableColor converts in both directions.
		/// </summary>
		public string ColorSerialize
		{
			get { return SerializableColor.ToString(Color); }
			set { Color = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// Releases the base object's resources, then the fill brush. The static pen is left alone
		/// because every marker shares it.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			
			brush.Dispose();
		}

		/// <summary>
		/// Restores the anchor from a pasted or loaded XML fragment and staggers repeated pastes.
		/// pasteOffsetCounter is a one-element array, so the increment made here is seen by the
		/// caller and by later objects in the same paste.
		/// </summary>
		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
		{
			Y		= Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartY"].InnerText);

			// With equidistant bars the x anchor is a fractional bar index. When target bars exist
			// it is recomputed from the stored time, so the marker lands on the same moment in
			// another series; otherwise the stored index is used as is.
			if (chartControl.EquidistantBars)
			{
				if (newBaseBars != null && newBaseBars.Count > 0)
					startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
				else
					startBarDouble = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
			}
			else
				Time	= DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);

			// Shifts the copy right and down by the updated counter, but only if it stays left of
			// maxBars and above yMin. Example: counter 0, yOffset 2 and Y 100 give counter 1,
			// startBarDouble plus 1 and Y 98. The next paste rereads Y 100 and gives counter 2,
			// plus 2 bars and Y 96.
			if (chartControl.EquidistantBars)
			{
				// do not place outside of the chart control to the right, and not out of valueAxis
				if (incrementOffset && (startBarDouble + pasteOffsetCounter[0]) < maxBars && (Y - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin)
				{
					pasteOffsetCounter[0]++;
					startBarDouble	+= pasteOffsetCounter[0];
					Y				-= (pasteOffsetCounter[0] * yOffset);
				}
			}
			else
			{
				// do not place outside of the chart control to the right, and not out of valueAxis
				if (incrementOffset && (Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime) && (Y - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin)
				{
					// In time mode each counter unit is estimatedFutureBarTimeDiff seconds, so the
					// second copy moves two estimated bar intervals later.
					pasteOffsetCounter[0]++;
					Time			= Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					Y				-= (pasteOffsetCounter[0] * yOffset);
				}
			}
		}

		/// <summary>
		/// Screen rectangle of the marker. A down arrow's box ends at the anchor's y and an up
		/// arrow's starts there; other shapes get a square of GetWidth side centered on the anchor.
		/// Example: with the 11 by 21 arrow box, x starts at the anchor minus 5 and the box is 11
		/// wide.
		/// </summary>
		internal Rectangle GetBounds(ChartControl chartControl)
		{
			int x					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);

			if (type == Type.ArrowDown)
				return new Rectangle(x - size.Width / 2, chartControl.Panels[Panel].GetYByValue(Y, ScaleJustification) - size.Height, size.Width, size.Height);
			else if (type == Type.ArrowUp)
				return new Rectangle(x - size.Width / 2, chartControl.Panels[Panel].GetYByValue(Y, ScaleJustification), size.Width, size.Height);
			else
				return new Rectangle(x - GetWidth(chartControl) / 2, chartControl.Panels[Panel].GetYByValue(Y, ScaleJustification) - GetWidth(chartControl) / 2, GetWidth(chartControl), GetWidth(chartControl));
		}
		
		/// <summary>
		/// Bars that size the shape: the attached object when it is a Bars, else the first series
		/// of the chart control this object is on, else null, which makes GetWidth fall back to 10
		/// pixels.
		/// </summary>
		Bars GetBaseBars()
		{
			if (AttachedTo is Bars)
				return AttachedTo as Bars;
			else if (chartControl != null && chartControl.BarsArray.Length > 0)
				return chartControl.BarsArray[0];
			else
				return null;						
		}
		
		/// <summary>
		/// Anchor point in pixels, without the per-shape offsets that Plot and IsOutlineVisible
		/// apply.
		/// </summary>
		internal Point GetMiddlePoint(ChartControl chartControl)
		{
			ChartPanel panel		= chartControl.Panels[Panel];
			int x					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			
			return new Point(x, panel.GetYByValue(Y, ScaleJustification));
		}
		
		/// <summary>
		/// Side length for non-arrow shapes: twice the bar width, at least the shape's minimum,
		/// plus the pen width on each side. Example: BarWidthUI 3 and a 1-pixel pen give max(8, 6)
		/// + 2 = 10 for a diamond and max(4, 6) + 2 = 8 for a dot.
		/// </summary>
		private int GetWidth(ChartControl chartControl)
		{
			Bars parentBars	= GetBaseBars();
			if (parentBars == null)
				return 10;
			
			if (type == Type.Diamond || type == Type.TriangleDown || type == Type.TriangleUp)
				return Math.Max(triangleMinWidth, 2 * parentBars.BarsData.ChartStyle.BarWidthUI) + 2 * (int) pen.Width;
			else
				return Math.Max(dotMinWidth, 2 * parentBars.BarsData.ChartStyle.BarWidthUI) + 2 * (int) pen.Width;
		}
		
		/// <summary>
		/// Inclusive at both ends, so a marker exactly at the first or last visible time counts as
		/// on the chart.
		/// </summary>
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			return firstTimeOnChart <= this.Time
			    && this.Time <= lastTimeOnChart;
		}
		
		/// <summary>
		/// Bar-index form of the same inclusive test, using StartBar.
		/// </summary>
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			return firstBarOnChart <= this.StartBar && this.StartBar <= lastBarOnChart;						
		}
		
		/// <summary>
		/// Hit test for mouse selection. y0 moves to the arrow's middle: 21 / 2 = 10 pixels above
		/// the anchor for a down arrow, -21 / 2 = -10 (10 below) for an up arrow, and unchanged for
		/// the other shapes.
		/// </summary>
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel		= chartControl.Panels[Panel];
			int x0					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int y0					= chartControl.Panels[Panel].GetYByValue(Y, ScaleJustification) - ((type == Type.Diamond || type == Type.Dot || type == Type.Square || type == Type.TriangleDown || type == Type.TriangleUp ? 0 : (type == Type.ArrowDown ? 1 : -1) * size.Height / 2));			
			// Doubles the hit radius, so the accepted area is twice the drawn size. For arrows
			// radiusX = ceil(11 / 2 * 2) = 11 and radiusY = 21 pixels.
			double thresholdFactor	= 2d;
			
			if (type == Type.ArrowDown || type == Type.ArrowUp)
			{
				int radiusX			= (int) System.Math.Ceiling(Convert.ToDouble(size.Width) / 2d * thresholdFactor);
				int radiusY			= (int) System.Math.Ceiling(Convert.ToDouble(size.Height) / 2d * thresholdFactor);
				
				return x0 - radiusX <= x && x <= x0 + radiusX && y0 - radiusY <= y && y <= y0 + radiusY;
			}
			else
			{
				// Triangles accept only the half of the square where Plot draws them: above the
				// anchor for a down triangle, below it for an up triangle. Diamonds, dots and
				// squares accept the full square.
				int radius			= (int) System.Math.Ceiling(Convert.ToDouble(GetWidth(chartControl)) / 2d * thresholdFactor);
				
				if (type == Type.TriangleDown)
					return x0 - radius <= x && x <= x0 + radius && y0 - radius <= y && y <= y0;
				else if (type == Type.TriangleUp)
					return x0 - radius <= x && x <= x0 + radius && y0 <= y && y <= y0 + radius;
				else
					return x0 - radius <= x && x <= x0 + radius && y0 - radius <= y && y <= y0 + radius;
			}
		}		

		/// <summary>
		/// Paints the marker, then selection handles when outline is set. Nothing is drawn while
		/// the chart has no bar series.
		/// </summary>
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			if (chartControl.BarsArray.Length == 0) return;
			
			ChartPanel panel		= chartControl.Panels[Panel];
			int x0					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			// A down arrow is drawn from 21 pixels above the anchor so its tip comes down to the
			// value; every other shape uses the anchor itself.
			int y0					= chartControl.Panels[Panel].GetYByValue(Y, ScaleJustification) - (type == Type.ArrowDown ? size.Height : 0);
			// The outline pen is static and shared, so each call sets its color from the chart's
			// axis pen before drawing.
			ChartMarker.pen.Color	= chartControl.axisPen.Color;
			
			// Diamond vertices in the order left, top, right, bottom, each half a width from the
			// anchor.
			if (type == Type.Diamond)
			{
				diamond[0].X		= x0 - GetWidth(chartControl) / 2;
				diamond[0].Y		= y0;
				diamond[1].X		= x0;
				diamond[1].Y		= y0 - GetWidth(chartControl) / 2;
				diamond[2].X		= x0 + GetWidth(chartControl) / 2;
				diamond[2].Y		= y0;
				diamond[3].X		= x0;
				diamond[3].Y		= y0 + GetWidth(chartControl) / 2;
				
				graphics.FillPolygon(brush, diamond);
				
				// Antialiasing is switched on only for the polygon outline, and the caller's mode
				// is restored afterwards, so other drawing on this Graphics keeps its setting.
				SmoothingMode smoothingMode	= graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawPolygon(ChartMarker.pen, diamond);
				graphics.SmoothingMode = smoothingMode;
			}
			else if (type == Type.Dot)
			{
				// Dot and square use a GetWidth square centered on the anchor and leave the
				// smoothing mode unchanged.
				graphics.FillEllipse(brush, x0 - GetWidth(chartControl) / 2, y0 - GetWidth(chartControl) / 2, GetWidth(chartControl), GetWidth(chartControl));
				graphics.DrawEllipse(ChartMarker.pen, x0 - GetWidth(chartControl) / 2, y0 - GetWidth(chartControl) / 2, GetWidth(chartControl), GetWidth(chartControl));
			}
			else if (type == Type.Square)
			{
				graphics.FillRectangle(brush, x0 - GetWidth(chartControl) / 2, y0 - GetWidth(chartControl) / 2, GetWidth(chartControl), GetWidth(chartControl));
				graphics.DrawRectangle(ChartMarker.pen, x0 - GetWidth(chartControl) / 2, y0 - GetWidth(chartControl) / 2, GetWidth(chartControl), GetWidth(chartControl));
			}
			else if (type == Type.TriangleDown)
			{
				// Down triangle: apex at the anchor and base half a width above it, so it points
				// down at the value.
				triangle[0].X		= x0;
				triangle[0].Y		= y0;
				triangle[1].X		= x0 - GetWidth(chartControl) / 2;
				triangle[1].Y		= y0 - GetWidth(chartControl) / 2;
				triangle[2].X		= x0 + GetWidth(chartControl) / 2;
				triangle[2].Y		= y0 - GetWidth(chartControl) / 2;
				
				graphics.FillPolygon(brush, triangle);
				
				SmoothingMode smoothingMode	= graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawPolygon(ChartMarker.pen, triangle);
				graphics.SmoothingMode = smoothingMode;
			}
			else if (type == Type.TriangleUp)
			{
				// Up triangle: apex at the anchor and base half a width below it.
				triangle[0].X		= x0;
				triangle[0].Y		= y0;
				triangle[1].X		= x0 - GetWidth(chartControl) / 2;
				triangle[1].Y		= y0 + GetWidth(chartControl) / 2;
				triangle[2].X		= x0 + GetWidth(chartControl) / 2;
				triangle[2].Y		= y0 + GetWidth(chartControl) / 2;
				
				graphics.FillPolygon(brush, triangle);
				
				SmoothingMode smoothingMode	= graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawPolygon(ChartMarker.pen, triangle);
				graphics.SmoothingMode = smoothingMode;
			}
			else
			{							
				// Arrows move the shared template into screen space in place, draw it, then move
				// it back. Without the reverse offset, each paint would push the template further
				// from its origin.
				Point[] points	= type == Type.ArrowDown ? this.arrowDown : this.arrowUp;
				for (int i = 0; i < points.Length; i++)
					points[i].Offset(x0, y0);
				
				graphics.FillPolygon(brush, points);
				
				SmoothingMode smoothingMode	= graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawPolygon(ChartMarker.pen, points);
				graphics.SmoothingMode = smoothingMode;
				
				for (int i = 0; i < points.Length; i++)
					points[i].Offset(-x0, -y0);
			}
			
			// Handles are 6 by 6 squares centered on key points, painted with the axis brush.
			if (outline)
			{
				if (type == Type.ArrowDown || type == Type.ArrowUp)
				{
					// For both arrows these are the top and bottom of the 21-pixel box, since y0
					// is already the top edge.
					graphics.FillRectangle(chartControl.axisBrush, x0 - 3, y0 - 3, 6, 6);
					graphics.FillRectangle(chartControl.axisBrush, x0 - 3, y0 + size.Height - 3, 6, 6);
				}
				else if (type == Type.Diamond)
				{
					// Uses the vertices written earlier in this call.
					foreach (Point point in diamond)
						graphics.FillRectangle(chartControl.axisBrush, point.X - 3, point.Y - 3, 6, 6);
				}
				else if (type == Type.TriangleDown || type == Type.TriangleUp)
				{
					foreach (Point point in triangle)
						graphics.FillRectangle(chartControl.axisBrush, point.X - 3, point.Y - 3, 6, 6);
				}
				else
				{
					// Dots and squares get a handle at each of the four corners of their square.
					graphics.FillRectangle(chartControl.axisBrush, x0 - GetWidth(chartControl) / 2 - 3, y0 - GetWidth(chartControl) / 2 - 3, 6, 6);
					graphics.FillRectangle(chartControl.axisBrush, x0 - GetWidth(chartControl) / 2 - 3, y0 + GetWidth(chartControl) / 2 - 3, 6, 6);
					graphics.FillRectangle(chartControl.axisBrush, x0 + GetWidth(chartControl) / 2 - 3, y0 - GetWidth(chartControl) / 2 - 3, 6, 6);
					graphics.FillRectangle(chartControl.axisBrush, x0 + GetWidth(chartControl) / 2 - 3, y0 + GetWidth(chartControl) / 2 - 3, 6, 6);
				}
			}
		}

		/// <summary>
		/// Writes all three anchors whatever the bar mode, so GetAnchorsFromXml can read either the
		/// time or the bar index. Time and StartBarDouble use the invariant culture.
		/// </summary>
		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			doc[Globals.ProductName]["Anchors"]["StartY"].InnerText				= Y.ToString();
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			doc[Globals.ProductName]["Anchors"]["Time"].InnerText				= Time.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText		= startBarDouble.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Summary text; Name comes from the subclass.
		/// </summary>
		public override string ToString()
		{ return string.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}'", Name, Time, StartBar, Y); }

		#region static
		/// <summary>
		/// One pen shared by every marker: Plot recolors it on each call, and GetWidth adds its
		/// width to both sides.
		/// </summary>
		private static Pen pen			= new Pen(Color.Black);
		#endregion
	}
	
	/// <summary>
	/// Down arrow drawn above its anchor; red by default.
	/// </summary>
	public class ChartArrowDown : ChartMarker, IDrawObject, IMarker, IArrowDown
	{
		[XmlIgnore]
		public int BarsAgo
		{
			get { return CurrentBar - StartBar; }
			set
			{
				if (StartBar == CurrentBar - value) return;
				
				// WORKAROUND: Remove object so it gets refreshed in screen, otherwise dirty bounds will not be added correctly and object leaves a trail behind
				if (drawnByScript != null)
				{
					// The list is locked so removal, the move and re-adding happen as one step.
					// The control is captured before removal so the marker returns to that same
					// control's list.
					lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(this))
					{
						ChartControl tmpChartControl	= chartControl;
						chartControl.ChartObjects.Remove(this);									
						StartBar	= CurrentBar - value;
						tmpChartControl.ChartObjects.Add(this);
					}
				}
			}
		}
		
		/// <summary>
		/// Only the parameterless constructor sets a default color; the positioned ones take it
		/// from the caller.
		/// </summary>
		public ChartArrowDown()
		{
			this.drawTypeInt	= DrawType.ArrowDown;
			this.Color			= Color.FromKnownColor(KnownColor.Red);
			this.type			= ChartMarker.Type.ArrowDown;
		}

		public ChartArrowDown(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, color, bar, value)
		{
			this.drawTypeInt	= DrawType.ArrowDown;
			this.type			= ChartMarker.Type.ArrowDown;
		}
		
		public ChartArrowDown(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, color, time, value)
		{
			this.drawTypeInt	= DrawType.ArrowDown;
			this.type			= ChartMarker.Type.ArrowDown;
		}
		
		/// <summary>
		/// The copy is anchored by Time and keeps the attachment, script owner, lock state and tag.
		/// </summary>
		public override object Clone()
		{ return new ChartArrowDown(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }

		/// <summary>
		/// Hit testing and drawing are passed unchanged to ChartMarker, which branches on type.
		/// </summary>
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}

		internal override string Name
		{ get { return "Arrow Down"; } }

		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
		}
	}
	
	/// <summary>
	/// Up arrow drawn below its anchor with its tip on the value; lime by default.
	/// </summary>
	public class ChartArrowUp : ChartMarker, IDrawObject, IMarker, IArrowUp
	{
		[XmlIgnore]
		public int BarsAgo
		{
			get { return CurrentBar - StartBar; }
			// Same move-by-reinsertion rule as the down arrow; returns at once when the target bar
			// already equals StartBar.
			set
			{
				if (StartBar == CurrentBar - value) return;
				
				// WORKAROUND: Remove object so it gets refreshed in screen, otherwise dirty bounds will not be added correctly and object leaves a trail behind
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(this))
					{
						ChartControl tmpChartControl	= chartControl;
						chartControl.ChartObjects.Remove(this);									
						StartBar	= CurrentBar - value;
						tmpChartControl.ChartObjects.Add(this);
					}
				}
			}
		}
		
		public ChartArrowUp()
		{
			this.drawTypeInt	= DrawType.ArrowUp;
			this.Color			= Color.FromKnownColor(KnownColor.Lime);
			this.type			= ChartMarker.Type.ArrowUp;
		}

		public ChartArrowUp(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, color, bar, value)
		{
			this.drawTypeInt	= DrawType.ArrowUp;
			this.type			= ChartMarker.Type.ArrowUp;
		}

		public ChartArrowUp(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, color, time, value)
		{
			this.drawTypeInt	= DrawType.ArrowUp;
			this.type			= ChartMarker.Type.ArrowUp;
		}
		
		/// <summary>
		/// Clones as an up arrow at the same anchor time.
		/// </summary>
		public override object Clone()
		{ return new ChartArrowUp(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }
		

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}
		
		/// <summary>
		/// Display name, also used by ToString.
		/// </summary>
		internal override string Name
		{ get { return "Arrow Up"; } }

		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
		}
	}
	
	/// <summary>
	/// Diamond centered on the anchor and sized from the bar width; red by default.
	/// </summary>
	public class ChartDiamond : ChartMarker, IDrawObject, IMarker, IDiamond
	{
		[XmlIgnore]
		public int BarsAgo
		{
			get { return CurrentBar - StartBar; }
			set
			{
				// Skips all work when the requested offset maps to the current StartBar.
				if (StartBar == CurrentBar - value) return;
				
				// WORKAROUND: Remove object so it gets refreshed in screen, otherwise dirty bounds will not be added correctly and object leaves a trail behind
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(this))
					{
						ChartControl tmpChartControl	= chartControl;
						chartControl.ChartObjects.Remove(this);									
						StartBar	= CurrentBar - value;
						tmpChartControl.ChartObjects.Add(this);
					}
				}
			}
		}
		
		public ChartDiamond()
		{
			this.drawTypeInt	= DrawType.Diamond;
			this.Color			= Color.FromKnownColor(KnownColor.Red);
			this.type			= ChartMarker.Type.Diamond;
		}

		public ChartDiamond(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, color, bar, value)
		{
			this.drawTypeInt	= DrawType.Diamond;
			this.type			= ChartMarker.Type.Diamond;
		}
		
		public ChartDiamond(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, color, time, value)
		{
			this.drawTypeInt	= DrawType.Diamond;
			this.type			= ChartMarker.Type.Diamond;
		}
		
		/// <summary>
		/// Clones as a diamond at the same anchor time.
		/// </summary>
		public override object Clone()
		{ return new ChartDiamond(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}

		internal override string Name
		{ get { return "Diamond"; } }

		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
		}
	}
	
	/// <summary>
	/// Dot: a filled circle centered on the anchor and sized from the bar width; blue by default.
	/// </summary>
	public class ChartDot : ChartMarker, IDrawObject, IMarker, IDot
	{
		[XmlIgnore]
		public int BarsAgo
		{
			get { return CurrentBar - StartBar; }
			set
			{
				// The anchor changes only through the remove, move and add sequence below.
				if (StartBar == CurrentBar - value) return;
				
				// WORKAROUND: Remove object so it gets refreshed in screen, otherwise dirty bounds will not be added correctly and object leaves a trail behind
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(this))
					{
						ChartControl tmpChartControl	= chartControl;
						chartControl.ChartObjects.Remove(this);									
						StartBar	= CurrentBar - value;
						tmpChartControl.ChartObjects.Add(this);
					}
				}
			}
		}
		
		public ChartDot()
		{
			this.drawTypeInt	= DrawType.Dot;
			this.Color			= Color.FromKnownColor(KnownColor.Blue);
			this.type			= ChartMarker.Type.Dot;
		}

		public ChartDot(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, color, bar, value)
		{
			this.drawTypeInt	= DrawType.Dot;
			this.type			= ChartMarker.Type.Dot;
		}
		
		public ChartDot(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, color, time, value)
		{
			this.drawTypeInt	= DrawType.Dot;
			this.type			= ChartMarker.Type.Dot;
		}
		
		/// <summary>
		/// Clones as a dot at the same anchor time.
		/// </summary>
		public override object Clone()
		{ return new ChartDot(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}

		internal override string Name
		{ get { return "Dot"; } }
		
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
		}
	}
	
	/// <summary>
	/// Square centered on the anchor, drawn like the dot but with rectangles; red by default.
	/// </summary>
	public class ChartSquare : ChartMarker, IDrawObject, IMarker, ISquare
	{
		[XmlIgnore]
		public int BarsAgo
		{
			get { return CurrentBar - StartBar; }
			set
			{
				// Uses the same BarsAgo rule as the other markers.
				if (StartBar == CurrentBar - value) return;
				
				// WORKAROUND: Remove object so it gets refreshed in screen, otherwise dirty bounds will not be added correctly and object leaves a trail behind
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(this))
					{
						ChartControl tmpChartControl	= chartControl;
						chartControl.ChartObjects.Remove(this);									
						StartBar	= CurrentBar - value;
						tmpChartControl.ChartObjects.Add(this);
					}
				}
			}
		}
		
		public ChartSquare()
		{
			this.drawTypeInt	= DrawType.Square;
			this.Color			= Color.FromKnownColor(KnownColor.Red);
			this.type			= ChartMarker.Type.Square;
		}

		public ChartSquare(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, color, bar, value)
		{
			this.drawTypeInt	= DrawType.Square;
			this.type			= ChartMarker.Type.Square;
		}

		public ChartSquare(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, color, time, value)
		{
			this.drawTypeInt	= DrawType.Square;
			this.type			= ChartMarker.Type.Square;
		}
		
		/// <summary>
		/// Clones as a square at the same anchor time.
		/// </summary>
		public override object Clone()
		{ return new ChartSquare(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}
		
		internal override string Name
		{ get { return "Square"; } }
		
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
		}
	}
	
	/// <summary>
	/// Downward triangle whose apex touches the anchor; hit testing accepts only the area above it.
	/// Red by default.
	/// </summary>
	public class ChartTriangleDown : ChartMarker, IDrawObject, IMarker, ITriangleDown
	{
		[XmlIgnore]
		public int BarsAgo
		{
			get { return CurrentBar - StartBar; }
			set
			{
				// Uses the same BarsAgo rule as the other markers.
				if (StartBar == CurrentBar - value) return;
				
				// WORKAROUND: Remove object so it gets refreshed in screen, otherwise dirty bounds will not be added correctly and object leaves a trail behind
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(this))
					{
						ChartControl tmpChartControl	= chartControl;
						chartControl.ChartObjects.Remove(this);									
						StartBar	= CurrentBar - value;
						tmpChartControl.ChartObjects.Add(this);
					}
				}
			}
		}
		
		public ChartTriangleDown()
		{
			this.drawTypeInt	= DrawType.TriangleDown;
			this.Color			= Color.FromKnownColor(KnownColor.Red);
			this.type			= ChartMarker.Type.TriangleDown;
		}

		public ChartTriangleDown(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, color, bar, value)
		{
			this.drawTypeInt	= DrawType.TriangleDown;
			this.type			= ChartMarker.Type.TriangleDown;
		}
		
		public ChartTriangleDown(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, color, time, value)
		{
			this.drawTypeInt	= DrawType.TriangleDown;
			this.type			= ChartMarker.Type.TriangleDown;
		}
		
		/// <summary>
		/// Clones as a down triangle at the same anchor time.
		/// </summary>
		public override object Clone()
		{ return new ChartTriangleDown(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}

		internal override string Name
		{ get { return "Triangle Down"; } }
		
		/// <summary>
		/// ChartMarker.Plot draws the triangle from the type set in the constructor.
		/// </summary>
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
		}
	}
}
