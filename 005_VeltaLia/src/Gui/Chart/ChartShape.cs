using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms.Design;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.Chart
{
		/// <summary>
		/// Base for two-anchor marks; a shape holds either an end bar index or an end time, and the
		/// other is cleared when one is set.
		/// </summary>
		public class ChartShape : ChartObject
		{
		int							alpha				= 255;
		Color						backColor			= Color.Empty;
		internal SolidBrush			brush				= new SolidBrush(Color.Empty);
		/// <summary>
		/// -1 means no end bar index is known, and MinDate means no end time is known;
		/// UpdateBarTime derives whichever is missing.
		/// </summary>
		double						endBarIntern		= -1;
		double						endY;
		internal Move				move;
		DateTime					endTime				= Cbi.Globals.MinDate;
		internal double				orgEndBarDouble		= -1;
		internal double				orgEndY;
		internal DateTime			orgEndTime			= Cbi.Globals.MinDate;
		Pen							pen					= new Pen(Color.FromKnownColor(KnownColor.Blue), 1);
		internal Type				type;

		public ChartShape()
		{
		}

		///<summary>
		///<para>Constructor for an ChartShape.</para>
		///<param name="panel">The index of the chart panel in which the shape will be drawn.</param>
		///<param name="autoScale">Determines whether or not the shape will impact the y-axis autoscale of the panel on which it is drawn.</param>
		///<param name="pen">The C# Pen object that determines the color, transparency, width, etc. of the shape's outline.</param>
		///<param name="startBar">The starting bar index of the shape. In C# indexing starts at 0. In other words, if you want the value for the 6th bar on the chart, you would use a value of 5.</param>
		///<param name="startValue">The starting y-axis value of the shape.</param>
		///<param name="endBar">The ending bar index of the rectangle. In C# indexing starts at 0. In other words, if you want the value for the 6th bar on the chart, you would use a value of 5.</param>
		///<param name="endValue">The ending y-axis value of the shape.</param>
		///<param name="backColor">The shape's fill/background color.</param>
		///<param name="alpha">The shape's fill/background color transparency.</param>
		///</summary>
		public ChartShape(int panel, bool autoScale, Pen pen, int startBar, double startValue,
						  int endBar, double endValue, Color backColor, int alpha)
			: base(panel, autoScale, startBar, startValue)
		{
			this.alpha				= alpha;
			AreaColor				= backColor;
			endBarIntern			= endBar;
			endY					= endValue;
			this.pen				= pen;
		}

		///<summary>
		///<para>Constructor for an ChartShape.</para>
		///<param name="panel">The index of the chart panel in which the shape will be drawn.</param>
		///<param name="autoScale">Determines whether or not the shape will impact the y-axis autoscale of the panel on which it is drawn.</param>
		///<param name="pen">The C# Pen object which determines the color, transparency, width, etc. of the shape's outline.</param>
		///<param name="startTime">The starting time of the shape. In other words, the time at which to start drawing the shape. If a bar does not exist at the exact time specified, the shape's position in time will be at the nearest bar.</param>
		///<param name="startValue">The starting y-axis value of the shape.</param>
		///<param name="endTime">The ending time of the shape. In other words, the time at which to stop drawing the shape. If a bar does not exist at the exact time specified, the shape's position in time will be at the nearest bar.</param>
		///<param name="endValue">The ending y-axis value of the shape.</param>
		///<param name="backColor">The shape's fill/background color.</param>
		///<param name="alpha">The shape's fill/background color transparency.</param>
		///</summary>
		public ChartShape(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue,
						  DateTime endTime, double endValue, Color backColor, int alpha)
			: base(panel, autoScale, startTime, startValue)
		{
			this.alpha				= alpha;
			AreaColor				= backColor;
			this.endTime			= endTime;
			endY					= endValue;
			this.pen				= pen;
		}
		
		///<summary>
		///<para>The shape's fill/background color.</para>
		///</summary>
		[XmlIgnore]
		public Color AreaColor
		{
			get
			{
				return backColor;
			}
			set
			{
				// The fill brush combines the stored opacity with the color's RGB, so the color's
				// own alpha is replaced.
				brush.Color		= Color.FromArgb(AreaOpacity, backColor = value);
			}
		}
		
		///<summary>
		///<para>The shape's fill/background color transparency.</para>
		///</summary>
		public int AreaOpacity
		{
			get
			{
				return alpha;
			}
			set
			{
				alpha			= value;
				// Reassigning the color rebuilds the brush so a new opacity takes effect at once.
				AreaColor		= AreaColor;
			}
		}
		
		public string BackColorSerialize
		{
			get
			{
				return SerializableColor.ToString(AreaColor);
			}
			set
			{
				AreaColor		= SerializableColor.FromString(value);
			}
		}
		
		public override object Clone()
		{
			// Always returns a ChartRectangle, so types derived from this that do not override
			// Clone become rectangles when copied.
			return new ChartRectangle(Panel, AutoScale, Globals.Clone(Pen), Time, Y, EndTime, EndY, AreaColor, AreaOpacity) {AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag};
		}
		
		public override void CopyGlobalPropertiesTo(ChartObject chartObject)
		{
			base.CopyGlobalPropertiesTo(chartObject);
			
			// The cast gives null when the target is not a ChartShape, and the next line would
			// then throw.
			ChartShape shape		= chartObject as ChartShape;
			
			shape.AreaColor			= AreaColor;
			shape.AreaOpacity		= AreaOpacity;
			shape.EndTime			= EndTime;
			shape.EndY				= EndY;
			// The pen is cloned so the two objects never share one Pen and one's Dispose cannot
			// break the other.
			shape.Pen				= (Pen) Pen.Clone();
			shape.Pen.Color			= Pen.Color;
		}
		
		public override void Dispose()
		{
			base.Dispose();
			
			brush.Dispose();
			pen.Dispose();
		}
		
		[XmlIgnore]
		public int EndBar
		{
			get
			{
				// Truncates a fractional bar position toward zero.
				return (int) endBarIntern;
			}
			set
			{
				// Setting an index clears the end time so UpdateBarTime derives the time from the
				// new index.
				if (endBarIntern == value)
					return;

				endBarIntern	= value;
				endTime			= Cbi.Globals.MinDate;
			}
		}
		
		internal double endBarDouble
		{
			get
			{
				return endBarIntern;
			}
			set
			{
				if (endBarIntern == value)
					return;

				endBarIntern	= value;
				endTime			= Cbi.Globals.MinDate;
			}
		}
		
		[XmlIgnore]
		public int EndBarsAgo
		{
			get
			{
				// Measured from CurrentBar; for CurrentBar 500 and EndBar 490 this is 10.
				return CurrentBar - EndBar;
			}
			set
			{
				if (EndBar == CurrentBar - value) return;
				// Only script-drawn objects are moved, and they are removed and re-added under the
				// list lock so the collection sees the changed end bar.
				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this))
						{
							ChartControl cc = chartControl;
							chartControl.ChartObjects.Remove(this);
							endBarDouble	= CurrentBar - value;
							cc.ChartObjects.Add(this);
						}
					}
				}
			}
		}
		
		public DateTime EndTime
		{
			get
			{
				return endTime;
			}
			set
			{
				endTime			= value;
				// Setting a time clears the index so UpdateBarTime recomputes it from the time.
				endBarIntern	= -1;
			}
		}
		
		public double EndY
		{
			get
			{
				return endY;
			}
			set
			{
				endY		= value;
			}
		}
		
		/// <summary>
		/// Restores anchors for a paste; each repeated paste shifts the copy one more step right
		/// and down by yOffset while it still fits on the chart.
		/// </summary>
		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Data.Bars newBaseBars)
		{
			Y								= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText);
			EndY							= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText);

			if (chartControl.EquidistantBars)
			{
				// Bar positions are read with the invariant culture because SetAnchorsInXml writes
				// them that way.
				double saveStartBarDouble	= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
				double saveEndBarDouble		= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
				double diff					= saveEndBarDouble - saveStartBarDouble;
				// When pasting onto different bars the start is re-found by time and the end keeps
				// its saved distance in bars from it.
				if (newBaseBars != null && newBaseBars.Count > 0)
				{
					startBarDouble			= newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, System.Globalization.CultureInfo.InvariantCulture));
					endBarDouble			= startBarDouble + diff;
				}
				else
				{
					startBarDouble			= saveStartBarDouble;
					endBarDouble			= saveEndBarDouble;
				}
			}
			else
			{
				Time						= DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
				EndTime						= DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}
			
			if (chartControl.EquidistantBars)
			{
				// The offset is applied only when both anchors stay left of maxBars and above yMin
				// after the shift, so a paste never leaves the visible range.
				if (incrementOffset && startBarDouble + pasteOffsetCounter[0] < maxBars && (Y - (pasteOffsetCounter[0] + 1) * yOffset > yMin) && (endBarDouble + pasteOffsetCounter[0] < maxBars && EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin))
				{
					// The shared counter grows with each paste, so the first paste shifts by one
					// step, the second by two.
					pasteOffsetCounter[0]++;
					startBarDouble += pasteOffsetCounter[0];
					Y -= pasteOffsetCounter[0] * yOffset;
					endBarDouble += pasteOffsetCounter[0];
					EndY -= pasteOffsetCounter[0] * yOffset;
				}
			}
			else
			{
				if (incrementOffset)
				{				
					// Time mode estimates one bar of shift as estimatedFutureBarTimeDiff seconds.
					if (Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && (Y - (pasteOffsetCounter[0] + 1) * yOffset > yMin))
					{
						if (EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime &&(EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin))
						{
							pasteOffsetCounter[0]++;
							Time		= Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
							Y			-= pasteOffsetCounter[0] * yOffset;
							EndTime		= EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
							EndY		-= pasteOffsetCounter[0] * yOffset;
						}
					}
				}
			}
		}

		internal virtual System.Drawing.Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel panel				= chartControl.Panels[Panel];
			
			int startX						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int endX 						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			
			int startY						= panel.GetYByValue(Y, ScaleJustification);
			int endY						= panel.GetYByValue(EndY, ScaleJustification);
			
			int yBottom						= Math.Max(startY, endY);
			int yTop						= Math.Min(startY, endY);

			// Normalises the anchors so the rectangle has a non-negative width and height whatever
			// their order.
			return new Rectangle(Math.Min(startX, endX), yTop, Math.Abs(startX - endX), yBottom - yTop);
		}

		internal override int GetMaxBar()
		{
			return Math.Max(base.GetMaxBar(), EndBar);
		}
		
		internal override DateTime GetMaxTime()
		{
			DateTime dt			= base.GetMaxTime();
			// Compared in ticks because DateTime has no Max helper.
			return new DateTime(Math.Max(dt.Ticks, EndTime.Ticks));
		}
		
		internal Point GetMiddlePoint(ChartControl chartControl)
		{
			ChartPanel panel				= chartControl.Panels[Panel];
			
			int startX						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int endX 						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			
			int startY						= panel.GetYByValue(Y, ScaleJustification);
			int endY						= panel.GetYByValue(EndY, ScaleJustification);

			return new Point((startX + endX) / 2, (startY + endY) / 2);
		}
		
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart)
				return true;

			if (firstTimeOnChart <= EndTime && EndTime <= lastTimeOnChart)
				return true;
			
			// A shape spanning the whole visible range counts as on the chart although neither
			// anchor is, in either anchor order.
			if (Time < firstTimeOnChart && lastTimeOnChart < EndTime)
				return true;
			
			if (EndTime < firstTimeOnChart && lastTimeOnChart < Time)
				return true;
			
			return false;
		}

		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			if (firstBarOnChart <= StartBar && StartBar <= lastBarOnChart)
				return true;

			if (firstBarOnChart <= EndBar && EndBar <= lastBarOnChart)
				return true;
			
			if (StartBar < firstBarOnChart && lastBarOnChart < EndBar)
				return true;
			
			if (EndBar < firstBarOnChart && lastBarOnChart < StartBar)
				return true;
			
			return false;
		}
		
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel				= chartControl.Panels[Panel];
			
			// Shapes wholly above, below, left or right of the painted area cannot be clicked, so
			// the path is not built for them.
			if (Y < panel.GetMin(ScaleJustification) && EndY < panel.GetMin(ScaleJustification) || Y > panel.GetMax(ScaleJustification) && EndY > panel.GetMax(ScaleJustification) || (chartControl.EquidistantBars && StartBar < chartControl.FirstBarPainted && EndBar < chartControl.FirstBarPainted) || (chartControl.EquidistantBars && StartBar > chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars() && EndBar > chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) || !chartControl.EquidistantBars && Time < chartControl.FirstBarTimePainted && EndTime < chartControl.FirstBarTimePainted || !chartControl.EquidistantBars && Time > chartControl.LastBarTimePainted + chartControl.GetRightMarginVirtTime() && EndTime > chartControl.LastBarTimePainted + chartControl.GetRightMarginVirtTime())
				return false;
			
			using (GraphicsPath path	= new GraphicsPath())
			{			
				int startX					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				int endX 					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
				
				int startY					= panel.GetYByValue(Y, ScaleJustification);
				int endY					= panel.GetYByValue(EndY, ScaleJustification);

				if (type == Type.Rectangle)
					path.AddRectangle(new RectangleF(Math.Min(startX, endX), Math.Min(startY, endY), Math.Abs(startX - endX), Math.Abs(startY - endY)));
				else
					path.AddEllipse(Math.Min(startX, endX), Math.Min(startY, endY), Math.Abs(startX - endX), Math.Abs(startY - endY));

				// Adds a 6x6 handle at the centre so a click on the middle hits even with no fill.
				path.AddRectangle(new RectangleF(Math.Min(startX, endX) + Math.Abs(startX - endX) / 2 - 3, Math.Min(startY, endY) + Math.Abs(startY - endY) / 2 - 3, 6, 6));
				// Testing with at least a 10 px pen makes thin outlines easier to click.
				using (Pen borderPen		= new Pen(Color.Black, Math.Max(Pen.Width, 10)))
					return path.IsOutlineVisible(x, y, borderPen);
			}
		}

		[XmlIgnore]
		public System.Drawing.Pen Pen
		{
			get
			{
				return pen;
			}
			set
			{
				pen = value;
			}
		}
		
		public SerializablePen PenSerializable
		{
			get
			{
				return SerializablePen.FromPen(Pen);
			}
			set
			{
				Pen = SerializablePen.ToPen(value);
			}
		} 
		
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{	
			// With no bars loaded the anchors cannot be mapped to screen positions.
			if (chartControl.BarsArray.Length == 0)
				return;
				
			ChartPanel panel				= chartControl.Panels[Panel];
			
			int startX						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int endX 						= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			
			int upLeftX						= Math.Min(startX, endX);
			int startY						= panel.GetYByValue(Y, ScaleJustification);
			int endY						= panel.GetYByValue(EndY, ScaleJustification);
			
			int upLeftY						= Math.Min(startY, endY);
			int height						= Math.Abs(startY - endY);
			int width						= Math.Abs(startX - endX);

			if (type == Type.Rectangle)
			{
				// Skips the fill when the brush is fully transparent, as it is with the default
				// empty color.
				if (brush.Color.A > 0)
					graphics.FillRectangle(brush, upLeftX, upLeftY, width, height);
				
				graphics.DrawRectangle(Pen, upLeftX, upLeftY, width, height);
			}
			else
			{
				SmoothingMode smoothingModeSave	= graphics.SmoothingMode;
				graphics.SmoothingMode			= SmoothingMode.AntiAlias;
			
				if (brush.Color.A > 0)
					graphics.FillEllipse(brush, upLeftX, upLeftY, width, height);
			
				graphics.DrawEllipse(Pen, upLeftX, upLeftY, width, height);
				
				graphics.SmoothingMode			= smoothingModeSave;
			}
		}

		internal override void ResetBar()
		{
			base.ResetBar();
			
			// A known end time makes the bar index stale, so it is cleared for UpdateBarTime to
			// recompute.
			if (EndTime != Cbi.Globals.MinDate)
				endBarIntern		= -1;
		}

		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			doc[Cbi.Globals.ProductName]["Anchors"]		.AppendChild(doc.CreateElement("StartY"));
			// StartY and EndY are written with the current culture, while GetAnchorsFromXml reads
			// them back with the current culture too.
			doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText			= Y.ToString();
			doc[Cbi.Globals.ProductName]["Anchors"]		.AppendChild(doc.CreateElement("EndY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText			= EndY.ToString();
			
			doc[Cbi.Globals.ProductName]["Anchors"]		.AppendChild(doc.CreateElement("Time"));
			doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText			= Time.ToString(System.Globalization.CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"]		.AppendChild(doc.CreateElement("EndTime"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText		= EndTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
			
			doc[Cbi.Globals.ProductName]["Anchors"]		.AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText	= startBarDouble.ToString(System.Globalization.CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"]		.AppendChild(doc.CreateElement("EndBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText	= endBarDouble.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		
		///<summary>
		///<para>The time at which the region will start.</para>
		///</summary>
		public DateTime StartTime
		{
			get {return Time;}
			set {Time = value;}
		}

		///<summary>
		///<para>The y-axis value at which the region will start.</para>
		///</summary>
		public double StartY
		{
			get {return Y;}
			set {Y = value;}
		}
		
		public override string ToString()
		{
			return string.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}' EndTime='{4}' EndBar='{5}' EndY='{6:F2}'", Name, Time, StartBar, Y, EndTime, EndBar, EndY);
		}
		
		internal override void UpdateBarTime(ChartControl chartControl, Data.Bars bars)
		{
			base.UpdateBarTime(chartControl, bars);

			// Nothing is done when both anchors forms are already known or neither is.
			if (EndBar >= 0 && EndTime != Cbi.Globals.MinDate)	return;
			if (EndBar < 0 && EndTime == Cbi.Globals.MinDate)		return;
			
			if (EndBar < 0 && EndTime != Cbi.Globals.MinDate)
			{
				// Only the time is known, so the index is looked up from it; otherwise the time is
				// derived from the index.
				endBarIntern		= bars.GetBarIdxDoubleByTime(chartControl, EndTime);
				return;
			}
			
			endTime					= bars.GetTimeByBarIdxDouble(chartControl, endBarDouble);
		}
		internal virtual void UpdateMoveMode(ChartControl chartControl, int xPos, int yPos)
		{
		}

		// Move enum modes
		internal enum Move
		{
			All,
			EndBar,
			EndValue,
			StartBar,
			StartValue,
			StartBarStartValue,
			StartBarEndValue,
			EndBarStartValue,
			EndBarEndValue
		}

		/// <summary>
		/// Types of ChartShape
		/// </summary>
		internal enum Type
		{
			Ellipse,
			Rectangle,
			Triangle
		}
	}
	
}
