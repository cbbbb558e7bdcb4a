/*
 * Models a straight chart drawing between a start anchor, which it inherits, and its own end
 * anchor, and handles its drawing, hit-testing, resize cursors and XML copy and paste. The end
 * position is held either as a fractional bar index or as a time, and each setter clears the
 * other. UpdateBarTime later rebuilds whichever one is missing from a Bars series, while ResetBar
 * drops the bar index so it is rebuilt from the time. The type field decides whether Plot and
 * IsOutlineVisible stop at the anchors or extend the line across the panel. UpdateMoveMode records
 * in move which anchor a drag would change.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Gui.Chart
{
	#region ChartLine
	/// <summary>
	/// A line object that carries a pen, an end anchor and a type; the start anchor (Time, Y,
	/// StartBar, startBarDouble) comes from ChartObject.
	/// </summary>
	public class ChartLine : ChartObject, IDrawObject, ILine
	{
		#region Enums
		/// <summary>
		/// Line and ArrowLine are clipped to both anchors; Ray keeps the start anchor and extends
		/// past the end; every other value extends both ways. Plot also rewrites the anchors of
		/// HorizontalLine and VerticalLine on each paint.
		/// </summary>
		internal enum Type { ArrowLine, ExtendedLine, HorizontalLine, Line, Ray, VerticalLine }
		/// <summary>
		/// Which anchor a drag changes: End or Start for one anchor, Both to move the whole line.
		/// </summary>
		internal enum Move { Both, End, Start }
		#endregion

		/// <summary>
		/// Set by UpdateMoveMode. GetResizeMoveCursor restores it after its own probe, so only
		/// other callers of UpdateMoveMode leave a new value here.
		/// </summary>
		internal Move move;
		internal Type type = Type.Line;
		internal bool isWinningTradeLine;
		internal DateTime orgEndTime = Cbi.Globals.MinDate;

		/// <summary>
		/// Fractional end bar index; -1 means it is not resolved yet and must come from endTime.
		/// </summary>
		internal double endBarIntern = -1;
		/// <summary>
		/// End time; Cbi.Globals.MinDate means it is not resolved yet and must come from the bar
		/// index.
		/// </summary>
		private DateTime endTime = Cbi.Globals.MinDate;

		internal double endBarDouble
		{
		    set
		    {
		        // An unchanged value returns early so that a valid endTime is not thrown away.
		        if (endBarIntern == value)
		            return;

		        endBarIntern = value;

		        // The old time no longer matches the new bar index, so it is marked unresolved for
		        // UpdateBarTime to recompute.
		        endTime = Cbi.Globals.MinDate;
		    }
		    get
		    {
                return endBarIntern;
		    }
		}

		internal double orgEndBarDouble			= -1;
		internal double orgEndValue;
		private double endY;

		/// <summary>
		/// Default pen, blue and 1 pixel wide. The parameterized constructors replace it without
		/// disposing it.
		/// </summary>
		private Pen	pen = new Pen(Color.FromKnownColor(KnownColor.Blue), 1);

		/// <summary>
		/// Safe constructor
		/// </summary>
		public ChartLine() 
		{
			drawTypeInt = DrawType.Line;
			// Disposes the pen that the field initializer made before a new one replaces it.
			this.Pen.Dispose();
			this.Pen = new Pen(Color.FromKnownColor(KnownColor.Blue));
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ChartLine(int panel, bool autoScale, Pen pen, int startBar, double startValue, int endBar, double endValue) : base(panel, autoScale, startBar, startValue) 
		{
			this.drawTypeInt	= DrawType.Line;
			this.endBarIntern		= endBar;
			this.endY			= endValue;
			this.pen			= pen;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ChartLine(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue, DateTime endTime, double endValue) : base(panel, autoScale, startTime, startValue) 
		{
			this.drawTypeInt	= DrawType.Line;
			this.endTime		= endTime;
			this.endY			= endValue;
			this.pen			= pen;
		}

		/// <summary>
		/// Creates a copy of the object
		/// </summary>
		/// <returns>Copy of object</returns>
		public override object Clone()
		{
			// The copy gets its end anchor as a time, so its end bar index stays -1 until
			// UpdateBarTime resolves it. The pen is cloned so that disposing one line leaves the
			// other's pen usable.
			return new ChartLine(Panel, AutoScale, Globals.Clone(Pen), Time, Y, EndTime, EndY) {Tag = Tag, AttachedTo = AttachedTo, drawnByScript = this.drawnByScript, Locked = this.Locked};
		}

		/// <summary>
		/// Copies all global properties from this.
		/// Used in ChartObject.Clone to transfer all instance data to copy.
		/// </summary>
		/// <param name="chartObject">destination line</param>
		public override void CopyGlobalPropertiesTo(ChartObject chartObject) 
		{
			base.CopyGlobalPropertiesTo(chartObject);

			// The destination must be a ChartLine; any other type makes cline null and the next
			// line throws.
			ChartLine cline = chartObject as ChartLine;
			cline.EndTime = this.EndTime;
			cline.EndY	  = this.EndY;
			cline.Pen	  = Globals.Clone(this.Pen);
		}

		/// <summary>
		/// Called when an object is removed from the chart
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			pen.Dispose();
		}

		/// <summary>
		/// Gets bar / sets the line's end bar
		/// </summary>
		[XmlIgnore]
		public int EndBar
		{
			// Truncates the fractional index toward zero, e.g. 12.7 gives 12; an unresolved -1
			// stays -1.
			get { return (int)endBarIntern; }
			set 
			{ 
			    if (endBarIntern == value)
			        return;

			    endBarIntern = value; 

			    // Same rule as endBarDouble: a new bar index makes the stored time unresolved.
			    endTime = Cbi.Globals.MinDate; 
			}
		}

		[XmlIgnore]
		public int EndBarsAgo
		{
			// Example: CurrentBar 100 and EndBar 95 give 5. Setting 5 gives EndBar = 100 - 5 = 95.
			get { return CurrentBar - this.EndBar; }
			set 
			{ 
				if (this.EndBar == CurrentBar - value)
					return;
				
				// The new value is applied only for a line that has drawnByScript set and is still
				// in its chart's collection; otherwise the assignment changes nothing.
				if (this.drawnByScript != null)
				{
					lock (this.chartControl.ChartObjects) // the object must be removed from the collection otherwise the sorting is wrong
					{
						if (this.chartControl.ChartObjects.Contains(this))
						{
							// Holds the control in a local so the re-add goes to the same
							// collection the line was removed from.
							ChartControl cc2 = this.chartControl;
							this.chartControl.ChartObjects.Remove(this);

							this.EndBar = CurrentBar - value;

							cc2.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets/sets the end time of the line
		/// </summary>
		public DateTime EndTime
		{
			get	{ return endTime; }
			set
			{ 
				endTime = value;
		        // A new time makes the bar index unresolved; UpdateBarTime rebuilds it from this
		        // time.
		        endBarIntern = -1; 
			}
		}

		/// <summary>
		/// Y value of the line's end bar
		/// </summary>
		public double EndY
		{
			get	{ return endY; }
			set	{ endY = value; }
		}
		
		/// <summary>
		/// Fetches the item's anchors from the matching XML field
		/// </summary> 
		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Data.Bars newBaseBars)
		{
			// The Y values are parsed with the current culture, which is the same culture
			// SetAnchorsInXml uses to write them. Bar indexes and times use the invariant culture.
			this.Y	     = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText);
			this.EndY	 = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText);

			// With equidistant bars the position comes from bar indexes; otherwise it comes from
			// the saved times.
			if (chartControl.EquidistantBars)
			{
				double xmlStartBarDouble	= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double xmlEndBarDouble		= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, CultureInfo.InvariantCulture);
				// Keeps the line's width in bars. Example: saved start 10.0 and end 25.0 give an
				// offset of 15; if the saved Time maps to bar 40 in the new series, the end
				// becomes 55.
				double barOffset			= xmlEndBarDouble - xmlStartBarDouble;

				// When there are new base bars, the start is found again by time so the line lands
				// at the same moment in the other series.
				if (newBaseBars != null && newBaseBars.Count > 0)
				{
					this.startBarDouble	= newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, System.Globalization.CultureInfo.InvariantCulture));
					this.endBarDouble	= this.startBarDouble + barOffset;
				}
				else
				{
					this.startBarDouble = xmlStartBarDouble;
					this.endBarDouble	= xmlEndBarDouble;
				}
			}
			else
			{
				this.Time		= DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
				this.EndTime	= DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}

			if (chartControl.EquidistantBars)
			{
				// pasteOffsetCounter is a one-element array so that the count carries across
				// repeated pastes. The shift happens only if both anchors stay before maxBars and
				// both Y values stay above yMin. Example: counter 0, yOffset 2 and Y 100 give
				// counter 1, both bars +1, Y 98 and EndY lowered by 2.
				if (incrementOffset && (this.startBarDouble + pasteOffsetCounter[0] < maxBars) && ((this.Y - ((pasteOffsetCounter[0] + 1) * yOffset)  > yMin)) && (this.endBarDouble + pasteOffsetCounter[0] < maxBars) && ((this.EndY - ((pasteOffsetCounter[0] + 1) * yOffset) > yMin)))
				{	
					// Incremented before it is applied, so the first accepted paste moves the line
					// by one step and not zero.
					pasteOffsetCounter[0]++;
					this.startBarDouble	+= pasteOffsetCounter[0];
					this.Y -= pasteOffsetCounter[0] * yOffset;
					this.endBarDouble += pasteOffsetCounter[0];
					this.EndY -= pasteOffsetCounter[0] * yOffset;
				}
			}
			else
			{
				// In time mode each step is estimatedFutureBarTimeDiff seconds. Both anchors must
				// pass the time and yMin checks before anything is shifted.
				if (incrementOffset && this.Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && ((this.Y - ((pasteOffsetCounter[0] + 1) * yOffset)  > yMin)))
				{
					if (this.EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && ((this.EndY - ((pasteOffsetCounter[0] + 1) * yOffset) > yMin)))
					{	
						pasteOffsetCounter[0]++;
						this.Time	= this.Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
						this.Y -= pasteOffsetCounter[0] * yOffset;
						this.EndTime	= this.EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
						this.EndY -= pasteOffsetCounter[0] * yOffset;
					}
				}
			}
		}

		/// <summary>
		/// Returns the pixel rectangle around the line. For a sloped line it first clips the
		/// anchors to the painted range and widens the panel's min and max for the scale so the
		/// clipped ends fit.
		/// </summary>
		internal virtual Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel panel = chartControl.Panels[Panel];

			int endX2, startX, startY2, startY, endY;

			// A line whose end bar equals its start bar skips the clipping branch, which also
			// keeps the slope division below from dividing by zero.
			if (!(this is ChartHorizontalLine) && EndBar != StartBar)
			{
                DateTime t		= Time;
                DateTime t2		= EndTime;

                int startBarIndex;
                int endBarIndex;

                // Clamps both bar indexes into the painted range. Example: painted 15..60 and
                // StartBar 10 give startBarIndex 15.
                if (chartControl.EquidistantBars)
                {
                    // Make sure we are not above or below the chart
                    startBarIndex	= Math.Min(chartControl.LastBarPainted, Math.Max(chartControl.FirstBarPainted, this.StartBar));
                    endBarIndex		= Math.Min(chartControl.LastBarPainted, Math.Max(chartControl.FirstBarPainted, this.EndBar));
                }
                else
                {
                    // In time mode the painted range is first turned into bar indexes of the base
                    // series. The x pixels below still use the anchor times, not the clamped
                    // indexes.
                    Data.Bars baseBars = GetBaseBars(chartControl);
                    int firstBarIndex     = baseBars.GetBarIdxByTime(chartControl, chartControl.FirstBarTimePainted);
                    int lastBarIndex      = baseBars.GetBarIdxByTime(chartControl, chartControl.LastBarTimePainted);
                    // Make sure we are not above or below the chart
                    startBarIndex	   = Math.Min(lastBarIndex, Math.Max(firstBarIndex, this.StartBar));
                    endBarIndex	   = Math.Min(lastBarIndex, Math.Max(firstBarIndex, this.EndBar));
                }

                startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarIndex) : chartControl.GetXByTime(t);
                endX2 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarIndex) : chartControl.GetXByTime(t2);

                // Value change per bar. Example: StartBar 10 with Y 100 and EndBar 20 with EndY
                // 120 give slope 2; a start clamped to bar 15 gives startOffset 110.
                double slope		= (EndY-Y) / (EndBar-StartBar);
                double startOffset  = Y + (slope * (startBarIndex - StartBar));
                // Side effect: the panel's range for this scale grows to include the clamped
                // value, so GetYByValue maps it inside the range.
                panel.SetMin(ScaleJustification, Math.Min(panel.GetMin(ScaleJustification), startOffset));
                panel.SetMax(ScaleJustification, Math.Max(panel.GetMax(ScaleJustification), startOffset));
                startY = panel.GetYByValue(startOffset, ScaleJustification);

                double endOffset   = Y + (slope * (endBarIndex - StartBar));
                panel.SetMin(ScaleJustification, Math.Min(panel.GetMin(ScaleJustification), endOffset));
                panel.SetMax(ScaleJustification, Math.Max(panel.GetMax(ScaleJustification), endOffset));
                endY = panel.GetYByValue(endOffset, ScaleJustification);
			}
			else
			{
                startX  = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
                endX2   = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);

                startY  = panel.GetYByValue(this.Y, ScaleJustification);
                endY    = panel.GetYByValue(this.EndY, ScaleJustification);
			}

			// Y pixels grow downward, so the top edge is the smaller of the two values. Width and
			// height are absolute, so either anchor order gives a non-negative rectangle.
			int maxY = Math.Max(startY, endY);
			int minY = Math.Min(startY, endY);

			return new Rectangle(Math.Min(startX, endX2), minY, Math.Abs(startX - endX2), maxY - minY);
		}
		
		/// <summary>
		/// Gets the cursor matching the decided mode
		/// </summary>
		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
		{
			// UpdateMoveMode is called only to classify the mouse position; the saved mode is
			// restored in finally so hovering does not change an active drag mode.
			Move tmpMove = move;

			try
			{
				UpdateMoveMode(chartControl, x, y);
				
				// An end-anchor drag on a vertical line gets an up-down cursor, and one on a flat
				// line gets a left-right cursor. On sloped lines the diagonal follows the slope in
				// value space, so a line rising to the right gets the NE-SW cursor.
				if (StartBar == EndBar && move != Move.Both)
					return Cursors.SizeNS;
				else if (Y == EndY && move != Move.Both)
					return Cursors.SizeWE;
				else if (StartBar < EndBar && (Y < EndY) || StartBar > EndBar && Y > EndY)
				{
					if (move != Move.Both) 
						return Cursors.SizeNESW;
				}
				else if (StartBar > EndBar && Y < EndY || StartBar < EndBar && Y > EndY)
				{
					if (move != Move.Both)
						return Cursors.SizeNWSE;
				}

				// Reached for Move.Both and for any case not covered above.
				return Cursors.SizeAll;
			}
			finally
			{
				move = tmpMove;
			}
		}

		/// <summary>
		/// Returns true if the object is at least partialy visible on the chart
		/// </summary> 
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			// Either bar on chart
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart) return true;
			else if (firstTimeOnChart <= EndTime && EndTime <= lastTimeOnChart) return true;
			
			// Or crosses the visible boundaries
			if (Time < firstTimeOnChart && lastTimeOnChart < EndTime) return true;
			else if (EndTime < firstTimeOnChart && lastTimeOnChart < Time) return true;
			
			// Both anchors lie on the same side of the visible range, so no part of the segment
			// between them can be visible.
			return false;
		}
		
		/// <summary>
		/// Returns true if the object is at least partialy visible on the chart
		/// </summary>
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			// Either bar on chart
			if (firstBarOnChart <= StartBar && StartBar <= lastBarOnChart) return true;
			else if (firstBarOnChart <= EndBar && EndBar <= lastBarOnChart) return true;
			
			// Or crosses the visible boundaries
			if (StartBar < firstBarOnChart && lastBarOnChart < EndBar) return true;
			else if (EndBar < firstBarOnChart && lastBarOnChart < StartBar) return true;
			
			// Same test as the time overload, done with bar indexes.
			return false;
		}
		
		/// <summary>
		/// Checks if the point specified is on top of a part of the object's outline.
		/// This is used to determine if a mouse-over has occurred.
		/// </summary>
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			// Computes the same visible endpoints as Plot, then checks whether (x, y) lies within
			// the tolerance of the resulting segment.
			ChartPanel panel		= chartControl.Panels[this.Panel];

			// Hit tolerance in pixels on each side of the line.
			int pointSensitivityInt = 10;

		    int tmpStartX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
		    int tmpStartY = panel.GetYByValue(this.Y, ScaleJustification);
		    int tmpEndX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);
		    int tmpEndY = panel.GetYByValue(this.EndY, ScaleJustification);

		    // The pixel and value deltas from start to end give the direction in which the
		    // extension methods continue the line.
		    int diffX = tmpEndX - tmpStartX;
			int diffY = tmpEndY - tmpStartY;
			double diffValue = EndY - Y;

			Point startPoint;

			// keep the start anchor unless the line is extended backwards
			if (this.type == Type.Line || this.type == Type.ArrowLine || this.type == Type.Ray)
			{
				// These types start drawing at the start anchor; any other type is extended
				// backward from the end anchor by the opposite delta.
				startPoint = new Point(tmpStartX, tmpStartY);
			}
			else 
			{
				// A logarithmic axis for the active scale passes pixel y coordinates to
				// GetEndPointOutsidePanelNT65; linear axes pass values to
				// GetEndPointOutsidePanelVal.
				if (ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic || 
					ScaleJustification == ScaleJustification.Left &&  panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic ||
					ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)
					startPoint = GetEndPointOutsidePanelNT65(chartControl, tmpEndX, tmpEndY, tmpEndX - diffX, tmpEndY - diffY);
				else
					startPoint = GetEndPointOutsidePanelVal(chartControl, tmpEndX, EndY, tmpEndX - diffX, EndY - diffValue);
			}
			
			Point endPoint;

			// keep the end anchor unless the line is extended forwards
			if (this.type == Type.Line || this.type == Type.ArrowLine)
			{
				// Only Line and ArrowLine stop at the end anchor; Ray and the extended types
				// continue from the start anchor past it.
				endPoint = new Point(tmpEndX, tmpEndY);
			}
			else if (ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic || 
				ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic ||
				ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)
				endPoint = GetEndPointOutsidePanelNT65(chartControl, tmpStartX, tmpStartY, tmpStartX + diffX, tmpStartY + diffY);
			else
				endPoint = GetEndPointOutsidePanelVal(chartControl, tmpStartX, Y, tmpStartX + diffX, Y + diffValue);

			// After the vertical and horizontal cases, the distance is measured along the axis in
			// which the segment is shorter. A flat segment compares y with the line's y at x, and
			// a steep one compares x with the line's x at y, which avoids dividing by a small
			// delta.
			double diffPointX	= endPoint.X - startPoint.X;
			double diffPointY	= endPoint.Y - startPoint.Y;
			
			// Check for vertical line
			if (diffPointX == 0)
			{
				// The bounds are strict, so a click exactly on an endpoint's row or column does
				// not count.
				if (x > (startPoint.X - pointSensitivityInt) && x < (startPoint.X + pointSensitivityInt) &&
					y > Math.Min(startPoint.Y, endPoint.Y) && y < Math.Max(startPoint.Y, endPoint.Y))
					return true;
				else
					return false;
			}
			
			// Check for horizontal line
			if (diffPointY == 0)
			{
				if (y > (startPoint.Y - pointSensitivityInt) && y < (startPoint.Y + pointSensitivityInt) &&
					x > Math.Min(startPoint.X, endPoint.X) && x < Math.Max(startPoint.X, endPoint.X))
					return true;
				else
					return false;
			}

			// Check in x-direction
			if (Math.Abs(diffPointX) > Math.Abs(diffPointY) && Math.Abs(y - (startPoint.Y + (x - startPoint.X) * diffPointY / (diffPointX))) < pointSensitivityInt &&
				x > Math.Min(startPoint.X, endPoint.X) && x < Math.Max(startPoint.X, endPoint.X))
				return true;

			// Check in y-direction
			if (Math.Abs(diffPointX) <= Math.Abs(diffPointY) && Math.Abs(x - (startPoint.X + (y - startPoint.Y) * diffPointX / (diffPointY))) < pointSensitivityInt &&
				y > Math.Min(startPoint.Y, endPoint.Y) && y < Math.Max(startPoint.Y, endPoint.Y))
				return true;

			return false;
		}

		/// <summary>
		/// Returns the bar index of the latest anchor point
		/// </summary>
		internal override int GetMaxBar()
		{
			// Used for the latest anchor. An unresolved end bar of -1 leaves the base value in
			// place.
			return Math.Max(base.GetMaxBar(), EndBar);
		}

		/// <summary>
		/// Returns the time of the latest anchor point
		/// </summary>
		internal override DateTime GetMaxTime()
		{
			DateTime maxTime = base.GetMaxTime();
			// Compares ticks so that an unresolved MinDate end time never wins.
			return new DateTime(Math.Max(maxTime.Ticks, EndTime.Ticks));
		}
		
		/// <summary>
		/// Calculate the center for the hightlighting points
		/// </summary>
		internal Point GetMiddlePoint(ChartControl chartControl)
		{
			// Returns the pixel midpoint between the anchors, used for the middle drag handle.
			ChartPanel panel	= chartControl.Panels[Panel];

			int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int endY = panel.GetYByValue(EndY, ScaleJustification);	
			int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int startY = panel.GetYByValue(Y,ScaleJustification);

			// Uses integer division. Example: (100, 50) and (201, 80) give (150, 65).
			return new Point((endX + startX) / 2, (endY + startY) / 2);
		}

		/// <summary>
		/// Gets the readable name of the object
		/// </summary>
		internal override string Name
		{
			get { return "Line"; }
		}

		/// <summary>
		/// Gets/sets the pen
		/// </summary>
		[XmlIgnore]
		public Pen Pen
		{
			// The setter does not dispose the previous pen; the caller keeps ownership of it.
			get { return pen; }
			set { pen = value; }
		}

		/// <summary>
		/// XmlSerializable Pen
		/// </summary>
		public VeltaLia.Gui.Design.SerializablePen PenSerializable
		{
			// Pen is excluded from XML, so the pen is saved and loaded through this property.
			get	{ return Gui.Design.SerializablePen.FromPen(Pen); }
			set { Pen = Gui.Design.SerializablePen.ToPen(value); }
		}
		
		/// <summary>
		/// Paints the object onto the graphics
		/// </summary>
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			// Saved so the anti-aliasing set below does not leak into later drawing on the same
			// Graphics.
			SmoothingMode oldMode = graphics.SmoothingMode;

			ChartPanel panel = chartControl.Panels[Panel];

			if (type == Type.HorizontalLine)
			{
				// A horizontal line is stretched to the first and last painted bar or time on
				// every paint. The stored anchors therefore follow the view, and the end is
				// flattened to Y.
				if (chartControl.EquidistantBars)
				{
					this.startBarDouble = chartControl.FirstBarPainted;
				    this.endBarDouble = chartControl.LastBarPainted;
				}
				else
				{
                    Time = chartControl.FirstBarTimePainted;
				    EndTime = chartControl.LastBarTimePainted;
				}
				
				EndY = Y;
			}
			else if (type == Type.VerticalLine)
			{
				// A vertical line puts its end at the start's x and spans the panel's range, inset
				// by 1/20 at each edge. Example: min 0 and max 200 give EndY 10 and Y 190.
				if (chartControl.EquidistantBars)
					endBarDouble = startBarDouble;
				else
					EndTime = Time;

				EndY = panel.GetMin(ScaleJustification) + (panel.GetMax(ScaleJustification) - panel.GetMin(ScaleJustification)) / 20;
				Y = panel.GetMax(ScaleJustification) - (panel.GetMax(ScaleJustification) - panel.GetMin(ScaleJustification)) / 20;
			}

            // Pixel anchors come from bar indexes with equidistant bars and from times otherwise,
            // as in every other position calculation here.
            int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
            int startY = panel.GetYByValue(this.Y, ScaleJustification);
            int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);
            int endY = panel.GetYByValue(this.EndY, ScaleJustification);

		    int diffX = endX - startX;
			int diffY = endY - startY;
			double diffValue = EndY - Y;
			
			Point startPoint;
			
			// The choice of endpoints matches IsOutlineVisible, so what is drawn and what can be
			// hit stay the same.
			if (this.type == Type.Line || this.type == Type.ArrowLine || this.type == Type.Ray)
			{
				startPoint = new Point(startX, startY);
			}
            else
            {
                if (ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic ||
                    ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic ||
                    ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)
                    startPoint = GetEndPointOutsidePanelNT65(chartControl, endX, endY, endX - diffX, endY - diffY);
                else
                    startPoint = GetEndPointOutsidePanelVal(chartControl, endX, EndY, endX - diffX, EndY - diffValue);
            }

			Point endPoint;

			if (this.type == Type.Line || this.type == Type.ArrowLine)
			{
				endPoint = new Point(endX, endY);
			}
			else if (ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic ||
                ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic ||
                ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)
                endPoint = GetEndPointOutsidePanelNT65(chartControl, startX, startY, startX + diffX, startY + diffY);
			else
				endPoint = GetEndPointOutsidePanelVal(chartControl, startX, Y, startX + diffX, Y + diffValue);

			// Anti-aliasing is turned on only for this one DrawLine call.
			graphics.SmoothingMode = SmoothingMode.AntiAlias; 
			graphics.DrawLine(Pen, startPoint.X, startPoint.Y,endPoint.X,endPoint.Y);
			// Reset original smoothing mode
			graphics.SmoothingMode = oldMode;

			if (outline)
			{
				// The 6-pixel handles sit on the anchors and the midpoint, not on the extended
				// ends, so they line up with the points UpdateMoveMode measures against.
				graphics.FillRectangle(chartControl.axisBrush, startX - 3, startY - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, endX - 3, endY - 3, 6, 6);
				
				graphics.FillRectangle(chartControl.axisBrush, GetMiddlePoint(chartControl).X - 3, GetMiddlePoint(chartControl).Y - 3, 6, 6);
			}
		}

		/// <summary>
		/// Resets the object if new bars are identified
		/// </summary>
		internal override void ResetBar()
		{
			base.ResetBar();

			// If a time is known, the bar index is dropped so UpdateBarTime rebuilds it from the
			// time against the new bars.
			if (endTime != Cbi.Globals.MinDate)
			{
				endBarIntern = -1;
			}
		}

		/// <summary>
		/// Sets anchors in a XML file
		/// </summary>
		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			// The "Anchors" element must already exist under the product node. Each value is
			// appended as its own child element.
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			// Y and EndY use the current culture, which is what GetAnchorsFromXml reads them with.
			doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText = Y.ToString();

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText = EndY.ToString();

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			// Both the times and the bar indexes are written, so the reader can use either one
			// depending on whether bars are equidistant.
			doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText = Time.ToString(CultureInfo.InvariantCulture);
			
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndTime"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText = EndTime.ToString(CultureInfo.InvariantCulture);
				
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText = this.startBarDouble.ToString(CultureInfo.InvariantCulture);
				
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText = this.endBarDouble.ToString(CultureInfo.InvariantCulture);
		}
	
		[XmlIgnore]
		public int StartBarsAgo
		{
			// Example: CurrentBar 100 and StartBar 90 give 10. The setter follows the same remove,
			// set and add steps as EndBarsAgo.
			get	{return (CurrentBar - StartBar);	}
			set {
				if (StartBar == CurrentBar - value)
					return;
				
				if (drawnByScript != null)
				{
					lock (this.chartControl.ChartObjects) // the object must be removed from the collection otherwise the sorting is wrong
					{
						if (this.chartControl.ChartObjects.Contains(this))
						{
							// The line is taken out of the collection before StartBar changes and
							// added back afterwards.
							ChartControl cc2 = this.chartControl;
							this.chartControl.ChartObjects.Remove(this);
			
							StartBar = CurrentBar - value;
			
							cc2.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets/sets the start time of the line
		/// </summary>
		public DateTime StartTime
		{
			// Just another name for the inherited Time.
			get	{ return Time; }
			set { Time = value; }
		}

		/// <summary>
		/// Y value of the line's start bar
		/// </summary>
		public double StartY
		{
			// Just another name for the inherited Y.
			get { return Y; }
			set { Y = value; }
		}


		/// <summary>
		/// Updates the internal time fields if Bars object changes
		/// </summary>
		internal override void UpdateBarTime(ChartControl chartControl, Data.Bars bars)
		{
		    // Fills in whichever end value is missing. If both or neither are set, nothing
		    // changes.
		    base.UpdateBarTime(chartControl, bars);
                
            if (EndBar >= 0 && EndTime != Cbi.Globals.MinDate)
                return; // no update needed
            
            if (EndBar < 0 && EndTime == Cbi.Globals.MinDate)
                return; // no update needed

            // Only the time is known, so the fractional bar index is looked up by time. Otherwise
            // only the bar index is known, and the time is looked up from it.
            if (EndBar < 0 && EndTime != Cbi.Globals.MinDate)
                endBarIntern = bars.GetBarIdxDoubleByTime(chartControl, EndTime);
			else
                endTime = bars.GetTimeByBarIdxDouble(chartControl, endBarDouble);
		}
		
		/// <summary>
		/// Checks which points on the line is set in moving mode
		/// </summary>
		internal void UpdateMoveMode(ChartControl chartControl, int x, int y)
		{
			// Picks the drag mode from pixel distances between the mouse, the two anchors and the
			// line's length.
			ChartPanel panel = chartControl.Panels[Panel];
            int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
		    int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);
            Point startPoint = new Point(startX, panel.GetYByValue(this.Y, ScaleJustification));
            Point endPoint = new Point(endX, panel.GetYByValue(this.EndY, ScaleJustification));
            Point mouse = new Point(x, y);

			// Distance comes from ChartObject and is used here as the straight-line pixel
			// distance.
			double diffStart	= Distance(mouse, startPoint);
			double diffEnd		= Distance(mouse, endPoint);
			double diffLine		= Distance(startPoint, endPoint);

			// Horizontal and vertical lines always move as a whole because Plot rewrites their
			// anchors anyway.
			if (type != Type.HorizontalLine && type != Type.VerticalLine)
			{
				// near the end point?
				if ((diffLine > 3 * pointSensitivity && diffEnd < pointSensitivity) || 
					((diffLine <= 3 * pointSensitivity) && (diffEnd / diffLine < 1d / 3)))
				{
					// The end is tested first, so when both anchors qualify, End wins. A line
					// longer than three times pointSensitivity needs the mouse within
					// pointSensitivity of the end. A shorter one needs the mouse within a third of
					// the line's length.
					move = Move.End;
					return;
				}
				// near the start point?
				if ((diffLine > 3 * pointSensitivity && diffStart < pointSensitivity) || 
					((diffLine <= 3 * pointSensitivity) && (diffStart / diffLine < 1d / 3)))
				{
					move = Move.Start;
					return;
				}
			}

			// Anywhere else on the line, the whole line is dragged.
			move = Move.Both;
		}
		
		/// <summary>
		/// Returns a texual representation of the line
		/// </summary>
		public override string ToString()
		{
			// Bar values show the truncated EndBar, so an unresolved end shows -1.
			return string.Format("Name='{0}' Time='{1}', StartBar='{2}' StartY='{3:F2}' EndTime='{4}' EndBar='{5}' EndY='{6:F2}'", this.Name, this.Time, this.StartBar, this.Y, this.EndTime, this.EndBar, this.EndY);
		}
	}
	#endregion
}
