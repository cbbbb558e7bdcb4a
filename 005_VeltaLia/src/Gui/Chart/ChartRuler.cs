/*
 * Draws and edits a three-anchor ruler on a chart panel. It draws a line from the start anchor to
 * the middle anchor and, when the middle is defined, a second line to the end anchor, with a text
 * box there giving the bar count, elapsed time and Y difference between start and middle. The
 * middle and end anchors are each held either as a fractional bar index or as a time; setting one
 * form clears the other to a sentinel (-1 or Cbi.Globals.MinDate), and UpdateBarTime and ResetBar
 * later rebuild the missing form from the bars. Plot computes the text box geometry that GetBounds
 * and IsOutlineVisible then reuse, so hit testing reflects the last paint. UpdateMoveMode decides
 * which anchor a mouse point grabs, and SetAnchorsInXml and GetAnchorsFromXml write and read every
 * anchor in both forms, shifting pasted copies.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using Point = System.Drawing.Point;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Start anchor state (Time, Y, StartBar, startBarDouble) comes from ChartObject; this class
	/// adds the middle and end anchors, which the public anchor properties call Anchor3 and Anchor2
	/// respectively.
	/// </summary>
	public class ChartRuler : ChartObject, IDrawObject, IRuler
	{

		#region ChartRuler
		/// <summary>
		/// Initializes a ChartRuler that can be called from a particular indicator.  
		/// AttachedTo, drawOnPricePanel, StartBar, StartY, MiddleBar, MiddleY, EndBar, and EndY property of the ChartRuler object should then be set to values from the desired indicators.
		/// </summary>
		public ChartRuler()
			: base()
		{
			// This constructor leaves the pen's dash style solid, while the other two constructors
			// switch it to dashed.
			drawTypeInt = DrawType.Ruler;
			// Text rows are drawn from the left edge of the box, with value columns offset by
			// yValX.
			stringFormat.Alignment = StringAlignment.Near;
		}

		/// <summary>
		/// Constructs a Ruler object from bar indexes and prices.
		/// </summary>
		public ChartRuler(int panel, bool autoScale, int startBar, double startY, int middleBar, double middleY , int endBar, double endY)
			: base(panel, autoScale, startBar, startY)
		{
			drawTypeInt = DrawType.Ruler;
			// Each bar setter also resets the matching time to MinDate, so UpdateBarTime rebuilds
			// that time from the bar index.
			EndBar = endBar;
			EndY = endY;
			MiddleBar = middleBar;
			MiddleY = middleY;
			stringFormat.Alignment = StringAlignment.Near;
			Pen.DashStyle = DashStyle.Dash;
		}
		
		/// <summary>
		/// Used with the NinjaScript Drawing object set of methods to construct a new Ruler.
		/// </summary>
		public ChartRuler(int panel, bool autoScale, DateTime startTime, double startY, DateTime middleTime , double middleY, DateTime endTime, double endY)
			: base(panel, autoScale, startTime, startY)
		{
			drawTypeInt	= DrawType.Ruler;
			// Anchor2 is the end anchor and Anchor3 the middle one; each time setter marks the
			// matching bar index -1 so UpdateBarTime rebuilds it from the time.
			Anchor2Time		= endTime;
			EndY		= endY;
			Anchor3Time		= middleTime;
			MiddleY		= middleY;
			stringFormat.Alignment = StringAlignment.Near;
			Pen.DashStyle = DashStyle.Dash;
		}
		#endregion

		#region Anchor1
		[XmlIgnore()]
		public int Anchor1BarsAgo
		{
			// Counts bars back from CurrentBar; for example CurrentBar 200 and StartBar 195 give
			// 5.
			get { return CurrentBar - StartBar; }
			set {
				// Writing the value already in effect returns at once.
				if (StartBar == CurrentBar - value) return;
				// Only a script-drawn object already held in the chart's collection is moved; in
				// every other case the setter changes nothing.
				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if(chartControl.ChartObjects.Contains(this))
						{
							// The control is copied before Remove, so the Add afterward goes
							// through that copy; the object is out of the collection while
							// StartBar changes, all under the collection lock.
							ChartControl localChartControl = chartControl;
							chartControl.ChartObjects.Remove(this);
							StartBar = CurrentBar - value;
							localChartControl.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Anchor1 maps straight onto the base class start anchor properties.
		/// </summary>
		public DateTime Anchor1Time
		{
			get { return Time; }
			set { Time = value; }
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

		public double Anchor3Y
		{
			get { return MiddleY; }
			set { MiddleY = value; }
		}
		#endregion
		
		#region Clone
		
		/// <summary>
		/// Returns a clone of this Ruler object.
		/// </summary>
		public override object Clone()
		{
			// clone all relevant variables
			ChartRuler ruler = new ChartRuler(Panel, AutoScale, Time, Y, Anchor3Time, MiddleY, Anchor2Time, EndY);

			// The clone is built through the time-based constructor, so its middle and end bar
			// indexes start at -1 until UpdateBarTime fills them in.
			ruler.AttachedTo = AttachedTo;
			ruler.drawnByScript = drawnByScript;
			ruler.Locked = Locked;
			ruler.Pen = VeltaLia.Gui.Globals.Clone(Pen);
			ruler.TextColor = TextColor;
			ruler.Tag = Tag;

			return ruler;
		}
		#endregion
		
		#region Dispose
		/// <summary>
		/// Releases the text format and brush held by this ruler before the base releases its own
		/// resources.
		/// </summary>
		public override void Dispose()
		{
			stringFormat.Dispose();
			textBrush.Dispose();
			base.Dispose ();
		}
		#endregion
		
		#region EndBar

		/// <summary>
		/// Gets or sets the bar the Ruler ends on
		/// </summary>
		/// <remarks>Returns -1 if EndBar is undefined (based on the end time), the bar index otherwise.</remarks>
		[XmlIgnore()]
		public int EndBar
		{
			// The stored value is a fractional bar index; the cast truncates toward zero, so 12.7
			// reads as 12 and the -1 sentinel stays -1.
			get { return (int)endBarIntern; }
			set
			{
				// Setting the same index is a no-op and keeps endTime; a new index sets endTime to
				// MinDate so it is recomputed.
				if (endBarIntern == value)
					return;

				endBarIntern = value;
				endTime      = Cbi.Globals.MinDate;
			}
		}
		/// <summary>
		/// Fractional form of EndBar, used for X positions when bars are equidistant; it shares the
		/// same storage and clears endTime the same way.
		/// </summary>
		internal double endBarDouble
		{
			get { return endBarIntern; }
			set
			{
				if (endBarIntern == value)
					return;

				endBarIntern = value;
				endTime      = Cbi.Globals.MinDate;
			}
		}
		/// <summary>
		/// Works like Anchor1BarsAgo. It sets EndBar, which also resets endTime so it is
		/// recomputed.
		/// </summary>
		[XmlIgnore()]
		public int Anchor2BarsAgo
		{
			// Same move-through-the-collection pattern as Anchor1BarsAgo, applied to the end
			// anchor.
			get { return CurrentBar - EndBar; }
			set {
				if (EndBar == CurrentBar - value) return;
				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if(chartControl.ChartObjects.Contains(this))
						{
							ChartControl localChartControl = chartControl;
							chartControl.ChartObjects.Remove(this);
							EndBar = CurrentBar - value;
							localChartControl.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		#endregion

		#region EndTime

		/// <summary>
		/// Gets or sets the end time for the Ruler
		/// </summary>
		public DateTime Anchor2Time
		{
			get { return endTime; }
			set
			{
				// Setting a time, even the same one, marks the end bar undefined (-1) until
				// UpdateBarTime derives it from this time.
				endTime    = value;
				endBarIntern = -1;
			}
		}
		#endregion

		#region EndY

		/// <summary>
		/// Gets or sets the end Y price for the Ruler
		/// </summary>
		public double EndY
		{
			get { return endY; }
			set { endY = value; }
		}
		#endregion
		
		#region GetAnchorsFromXml
		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
		{
			// Y values are parsed with the current culture, matching how SetAnchorsInXml writes
			// them, while bar indexes and times use the invariant culture.
			Y = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText);
			MiddleY = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["MiddleY"].InnerText);
			EndY = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText);

			// With equidistant bars the anchors are restored from stored bar indexes; otherwise
			// from stored times.
			if (chartControl.EquidistantBars)
			{
				double StartBarDouble = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double MiddleBarDouble = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double EndBarDouble = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, CultureInfo.InvariantCulture);
				// Middle and end are kept as offsets from start so the ruler's shape survives
				// re-anchoring; for example stored bars 100, 105 and 110 with the start time found
				// at 40 in newBaseBars give 40, 45 and 50.
				double EndOffset = EndBarDouble - StartBarDouble;
				double MiddleOffset = MiddleBarDouble - StartBarDouble;
				if (newBaseBars != null && newBaseBars.Count > 0)
				{
					startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
					middleBarDouble = startBarDouble + MiddleOffset;
					endBarDouble = startBarDouble + EndOffset;
				}
				else
				{
					// Without a target series the stored indexes are used unchanged.
					startBarDouble = StartBarDouble;
					endBarDouble = EndBarDouble;
					middleBarDouble = MiddleBarDouble;
				}
			}
			else
			{
				// The middle and end time setters mark their bar indexes -1, so those indexes are
				// rebuilt later from these times.
				Time = DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);
				Anchor3Time = DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["MiddleTime"].InnerText, CultureInfo.InvariantCulture);
				Anchor2Time = DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText, CultureInfo.InvariantCulture);
			}

			// When incrementOffset is set, every anchor is shifted right and down by the shared
			// counter, but only if all shifted anchors stay before maxBars (or maxTime) and above
			// yMin; otherwise the pasted copy lands on the stored positions.
			if (chartControl.EquidistantBars)
			{
				if (incrementOffset)
				{
					// pasteOffsetCounter is a one-element array, so the increment below is seen by
					// the caller across successive pastes.
					if (startBarDouble + pasteOffsetCounter[0] < maxBars
						&& Y - (pasteOffsetCounter[0] + 1) * yOffset > yMin
						&& middleBarDouble + pasteOffsetCounter[0] < maxBars
						&& MiddleY - (pasteOffsetCounter[0] + 1) * yOffset > yMin
						&& endBarDouble + pasteOffsetCounter[0] < maxBars
						&& EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin)
					{
						// Example: counter 0 becomes 1, so each bar index rises by 1 and each Y
						// falls by yOffset; the next paste, with counter 1 becoming 2, moves by 2
						// bars and 2 * yOffset.
						pasteOffsetCounter[0]++;
						startBarDouble += pasteOffsetCounter[0];
						Y -= pasteOffsetCounter[0] * yOffset;
						middleBarDouble += pasteOffsetCounter[0];
						MiddleY -= pasteOffsetCounter[0] * yOffset;
						endBarDouble += pasteOffsetCounter[0];
						EndY -= pasteOffsetCounter[0] * yOffset;
					}
				}
			}
			else
			{
				if (incrementOffset)
				{
					// In time mode the step is estimatedFutureBarTimeDiff seconds times the
					// counter, standing in for one bar per paste.
					if (Time.AddSeconds((chartControl.estimatedFutureBarTimeDiff*pasteOffsetCounter[0])) < maxTime
						&& Y - (pasteOffsetCounter[0] + 1) * yOffset > yMin
						&& Anchor3Time.AddSeconds((chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime
						&& MiddleY - (pasteOffsetCounter[0] + 1) * yOffset > yMin
						&& Anchor2Time.AddSeconds((chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime
						&& EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin)
					{
						pasteOffsetCounter[0]++;
						Time = Time.AddSeconds((chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
						Y -= pasteOffsetCounter[0] * yOffset;
						Anchor3Time = Anchor3Time.AddSeconds((chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
						MiddleY -= pasteOffsetCounter[0] * yOffset;
						Anchor2Time = Anchor2Time.AddSeconds((chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
						EndY -= pasteOffsetCounter[0] * yOffset;
					}
				}
			}
		}
		#endregion

		#region GetBounds
		/// <summary>
		/// Returns the pixel rectangle spanning the three anchors in the current view.
		/// </summary>
		internal Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel panel = chartControl.Panels[Panel];

			int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(Anchor3Time);
			int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(Anchor2Time);
			int startY = panel.GetYByValue(Y, ScaleJustification);
			int middleY = panel.GetYByValue(MiddleY, ScaleJustification);
			int endY = panel.GetYByValue(EndY, ScaleJustification);
			// Raising the end Y by the text box height from the last Plot pulls the box's top edge
			// into the rectangle; before any plot with a defined middle the height is 0.
			endY -= textRectHeight;
			
			// Taking min and max over the three points gives the corners whatever order the
			// anchors are in.
			int left = Math.Min(startX, Math.Min(middleX, endX));
			int right = Math.Max(startX, Math.Max(middleX, endX));
			int top = Math.Min(startY, Math.Min(middleY, endY));
			int bottom = Math.Max(startY, Math.Max(middleY, endY));

			return new Rectangle(left, top, right - left, bottom - top);
		}
		#endregion
		
		#region GetMaxBar
		internal override int GetMaxBar()
		{
			// An undefined middle or end bar is -1, so it never lifts the maximum above the base
			// result.
			return Math.Max(base.GetMaxBar(), Math.Max(MiddleBar, EndBar));
		}
		#endregion

		#region GetMaxTime
		internal override DateTime GetMaxTime()
		{
			// Latest of the three anchor times, compared by ticks.
			return new DateTime(Math.Max(base.GetMaxTime().Ticks, Math.Max(middleTime.Ticks, endTime.Ticks)));
		}
		#endregion

		#region GetResizeMoveCursor
		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
		{
			// UpdateMoveMode writes move as a side effect; saving it here and restoring it in
			// finally lets a hover query pick a cursor without changing the drag mode.
			Move tempMove = move;
			
			try
			{
				UpdateMoveMode(chartControl, x, y);
				switch (move)
				{
					// Grabbing the body shows the four-way cursor; grabbing any single anchor
					// shows the diagonal resize cursor.
					case Move.All:
						return Cursors.SizeAll;
				}

				return Cursors.SizeNESW;
			}
			finally
			{
				move = tempMove;
			}
		}
		#endregion

		#region GetSeriesText
		internal string GetSeriesText(string timeText)
		{
			// Computed once: while seriesText is empty, the name is taken from the attached bars
			// or indicator, or else from the drawing indicator or strategy, and the box widths are
			// measured; later calls return the cached name and keep those widths even if timeText
			// differs.
			if (seriesText == string.Empty && chartControl != null)
			{
				Graphics g = Graphics.FromImage(new Bitmap(1, 1));
				if (AttachedTo is Bars)					seriesText = (AttachedTo as Bars).barsData.ToString();
				else if (AttachedTo is Indicator.IndicatorBase)		seriesText = (AttachedTo as Indicator.IndicatorBase).ToString();
				else if (drawnByScript is Indicator.IndicatorBase)	seriesText = (drawnByScript as Indicator.IndicatorBase).ToString();
				else if (drawnByScript is Strategy.StrategyBase)	seriesText = (drawnByScript as Strategy.StrategyBase).ToString();
				// maxTextWidth becomes the wider of the series name and the "Y value: " label plus
				// timeText; yValX, the label width, is the column where every value starts. If no
				// source matches, seriesText stays empty and this block runs again on the next
				// call.
				maxTextWidth = (int)g.MeasureString(seriesText, chartControl.Font).Width;
				yValX = (int)g.MeasureString(yValStr, chartControl.Font).Width;
				maxTextWidth = Math.Max(maxTextWidth, yValX + (int)g.MeasureString(timeText, chartControl.Font).Width);
			}
			return seriesText;
		}
		#endregion
		
		#region IsAnchorOnChart
		// Determines if the object is at least partially within the visual aread
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			// if any of the anchors are in the chart view, return true
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart)
				return true;
			if (firstTimeOnChart <= Anchor3Time && Anchor3Time <= lastTimeOnChart)
				return true;
			if (firstTimeOnChart <= Anchor2Time && Anchor2Time <= lastTimeOnChart)
				return true;
			
			// or, if neighboring anchors are on either side of the visual area
			if (Time < firstTimeOnChart && lastTimeOnChart < Anchor3Time)
				return true;
			// The paired checks catch a line that crosses the whole view with neither end inside
			// it, in either direction, such as start before firstTimeOnChart and middle after
			// lastTimeOnChart. Start and end are not paired, as no line joins them.
			if (Anchor3Time < firstTimeOnChart && lastTimeOnChart < Time)
				return true;
			if (Anchor3Time < firstTimeOnChart && lastTimeOnChart < Anchor2Time)
				return true;
			if (Anchor2Time < firstTimeOnChart && lastTimeOnChart < Anchor3Time)
				return true;

			return false;
		}

		// Determines if the object is at least partially within the visual aread
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			// Same test on bar indexes; an undefined middle or end of -1 lies below a first bar of
			// 0 or more, so it fails the inclusion checks.
			if (firstBarOnChart <= StartBar && StartBar <= lastBarOnChart)
				return true;
			if (firstBarOnChart <= MiddleBar && MiddleBar <= lastBarOnChart)
				return true;
			if (firstBarOnChart <= EndBar && EndBar <= lastBarOnChart)
				return true;
			
			if (StartBar < firstBarOnChart && lastBarOnChart < MiddleBar)
				return true;
			if (MiddleBar < firstBarOnChart && lastBarOnChart < StartBar)
				return true;
			if (MiddleBar < firstBarOnChart && lastBarOnChart < EndBar)
				return true;
			if (EndBar < firstBarOnChart && lastBarOnChart < MiddleBar)
				return true;

			return false;
		}
		#endregion

		#region IsOutlineVisible
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel = chartControl.Panels[Panel];

			// if all anchor points are on the same side outside of the visible area, return false
			// otherwise check if we are clicking on one of the lines or on the text box

			if (chartControl.EquidistantBars)
			{
				// With equidistant bars the quick reject compares prices with the panel's value
				// range: when every relevant anchor is below the minimum, or every one above the
				// maximum, nothing can be hit. With MiddleDefined false the end anchor is left out
				// of the test.
				if (Y < panel.GetMin(ScaleJustification) && MiddleY < panel.GetMin(ScaleJustification) && (!MiddleDefined || EndY < panel.GetMin(ScaleJustification)))
					return false;
				if (Y > panel.GetMax(ScaleJustification) && MiddleY > panel.GetMax(ScaleJustification) && (!MiddleDefined || EndY > panel.GetMax(ScaleJustification)))
					return false;
			}
			else
			{
				// In time mode the quick reject compares anchor times with the painted time range
				// instead.
				if (Time < chartControl.FirstBarTimePainted && Anchor3Time < chartControl.FirstBarTimePainted && (!MiddleDefined || Anchor2Time < chartControl.FirstBarTimePainted))
					return false;
				if (Time > chartControl.LastBarTimePainted && Anchor3Time > chartControl.LastBarTimePainted && (!MiddleDefined || Anchor2Time > chartControl.LastBarTimePainted))
					return false;
			}

			// The path holds the drawn lines and, when the middle is defined, the text box at the
			// position from the last Plot.
			using (GraphicsPath gp = new GraphicsPath())
			{
				int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(Anchor3Time);
				int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(Anchor2Time);
				int startY = panel.GetYByValue(Y, ScaleJustification);
				int middleY = panel.GetYByValue(MiddleY, ScaleJustification);
				int endY = panel.GetYByValue(EndY, ScaleJustification);
				gp.AddLine(startX, startY, middleX, middleY);
				if (MiddleDefined)
				{
					gp.AddLine(middleX, middleY, endX, endY);
					gp.AddRectangle(new Rectangle(textRectX,textRectY,textRectWidth,textRectHeight));
				}
				// A 10-pixel pen widens the outline test, so a point within about 5 pixels of a
				// line or the box edge counts as a hit.
				using (Pen p = new Pen(Color.Black, 10))
				{
					return gp.IsOutlineVisible(x, y, p);
				}
			}
		}
		#endregion
		
		#region MiddleBar
		/// <summary>
		/// Gets or sets the bar number the middle of the line is located
		/// </summary>
		[XmlIgnore()]
		public int MiddleBar
		{
			// Truncates the fractional middle index; -1 means the middle is known only by time.
			get { return (int)middleBarIntern; }
			set
			{
				if (middleBarIntern == value)
					return;
				
				middleBarIntern  = value;
				middleTime       = Cbi.Globals.MinDate;
			}
		}
		/// <summary>
		/// Fractional middle index used for X placement in equidistant mode; writes clear
		/// middleTime just as MiddleBar does.
		/// </summary>
		internal double middleBarDouble
		{
			get { return middleBarIntern; }
			set
			{
				if (middleBarIntern == value)
					return;

				middleBarIntern  = value;
				middleTime           = Cbi.Globals.MinDate;
			}
		}
		[XmlIgnore()]
		public int Anchor3BarsAgo
		{
			// Same pattern as Anchor1BarsAgo, applied to the middle anchor.
			get { return CurrentBar - MiddleBar; }
			set {
				if (MiddleBar == CurrentBar - value) return;
				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if(chartControl.ChartObjects.Contains(this))
						{
							ChartControl localChartControl = chartControl;
							chartControl.ChartObjects.Remove(this);
							MiddleBar = CurrentBar - value;
							localChartControl.ChartObjects.Add(this);
						}
					}
				}
			}
		}
		#endregion

		#region MiddleTimeDefined
		/// <summary>
		/// When false, only the start-to-middle line is drawn and hit-tested, with no second line,
		/// text box or end handle.
		/// </summary>
		internal bool MiddleDefined
		{
			get { return middleDefined; }
			set { middleDefined = value; }
		}
		#endregion

		#region MiddleTime
		/// <summary>
		/// Gets or sets the middle time for the line
		/// </summary>
		public DateTime Anchor3Time
		{
			get { return middleTime; }
			set
			{
				// Any write marks the middle bar undefined (-1) until UpdateBarTime rebuilds it.
				middleTime    = value;
				middleBarIntern = -1;
			}
		}
		#endregion

		#region MiddleY
		/// <summary>
		/// Gets or sets the Y price for the Ruler middle anchor
		/// </summary>
		public double MiddleY
		{
			get { return middleY; }
			set { middleY = value; }
		}
		#endregion
		
		#region Name
		internal override string Name { get { return "Ruler"; } }
		#endregion

		#region Pen

		/// <summary>
		/// Gets or sets the pen that the Ruler will be drawn
		/// </summary>
		[XmlIgnore()]
		public Pen Pen
		{
			get { return pen; }
			set { pen = value; }
		}
		/// <summary>
		/// Pen itself is excluded from XML; this property carries it through SerializablePen
		/// instead.
		/// </summary>
		public SerializablePen PenSerializable
		{
			get { return VeltaLia.Gui.Design.SerializablePen.FromPen(Pen); }
			set { Pen = VeltaLia.Gui.Design.SerializablePen.ToPen(value); }
		}
		#endregion
		
		#region Plot
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			ChartPanel panel = chartControl.Panels[Panel];
			// X comes from the fractional bar index with equidistant bars and from the anchor time
			// otherwise; Y comes from the panel scale.
			int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(Anchor3Time);
			int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(Anchor2Time);
			int startY = panel.GetYByValue(Y, ScaleJustification);
			int middleY = panel.GetYByValue(MiddleY, ScaleJustification);
			int endY = panel.GetYByValue(EndY, ScaleJustification);
			// The first line always joins start and middle.
			graphics.DrawLine(pen, startX, startY, middleX, middleY);
			if (MiddleDefined)
			{
				graphics.DrawLine(pen, middleX, middleY, endX, endY);
				Bars bars = null;
				// The bars used for counting come from the attached bars or indicator, or else
				// from the script that drew the ruler; with none, no text box is drawn and the
				// stored box position is left as it was.
				if (AttachedTo is Bars)					bars = AttachedTo as Bars;
				else if (AttachedTo is Indicator.IndicatorBase)		bars = (AttachedTo as Indicator.IndicatorBase).BarsArray[0];
				else if (drawnByScript is Indicator.IndicatorBase)	bars = (drawnByScript as Indicator.IndicatorBase).BarsArray[0];
				else if (drawnByScript is Strategy.StrategyBase)	bars = (drawnByScript as Strategy.StrategyBase).BarsArray[0];
				if (bars != null)
				{
						// All figures compare start with middle; the end anchor only positions the
						// box.
						TimeSpan diff = Anchor3Time.Subtract(Time);
						// Rebuilding the span from days, hours, minutes and seconds drops the
						// fraction of a second.
						diff = new TimeSpan(diff.Days, diff.Hours, diff.Minutes, diff.Seconds);
						// Spans of 24 hours or more, in either direction, add a row that shows the
						// days separately.
						bool withDays = Math.Abs(diff.TotalHours) >= 24;
						// With days, timeStr holds only the remaining hours, minutes and seconds,
						// and Duration makes it positive. Example: a middle 1 day 2:03:04 before
						// start gives "1 days" and "02:03:04".
						string timeStr = withDays ? diff.Subtract(new TimeSpan(diff.Days, 0, 0, 0)).Duration().ToString() : diff.Duration().ToString();
						// The Y value is middle minus start, formatted with the instrument of the
						// panel's first bars when there is one.
						double yVal = MiddleY - Y;
						string yValText = chartControl.Panels[Panel].barsArray.Length > 0 ? chartControl.Panels[Panel].barsArray[0].Instrument.MasterInstrument.FormatPrice(yVal) : ChartControl.FormatYValue(yVal);
						// In equidistant mode the count is the floored index gap, so 12.0 to 17.6
						// gives 5; otherwise it is the difference of the bar numbers found for the
						// two times.
						string barsText = String.Format("{0}", bars == null ? 0 : (chartControl.EquidistantBars ? (int)Math.Floor(middleBarDouble - startBarDouble) : bars.GetBar(Anchor3Time) - bars.GetBar(Time)));
						string seriesText = GetSeriesText(timeStr);
						// The box is four text rows high, or five with days, and sits with its
						// bottom-right corner on the end anchor; these values are kept for
						// GetBounds and IsOutlineVisible.
						textRectHeight = withDays ? 5 * chartControl.textHeight : 4 * chartControl.textHeight;
						textRectWidth = maxTextWidth;
						textRectX = endX - textRectWidth;
						textRectY = endY - textRectHeight;

						// The background is filled first so lines under the box don't show through
						// the text.
						graphics.FillRectangle(chartControl.backBrush, textRectX, textRectY, maxTextWidth, textRectHeight);
						graphics.DrawRectangle(pen, textRectX, textRectY, textRectWidth, textRectHeight);
						
						// Rows from the top: series name, bar count, time, then the remaining time
						// when days are split out, and the Y value last; values start at yValX.
						graphics.DrawString(seriesText,     chartControl.Font, textBrush, textRectX, textRectY, stringFormat);
						graphics.DrawString("# bars: ",     chartControl.Font, textBrush, textRectX, textRectY +     chartControl.textHeight, stringFormat);
						graphics.DrawString(barsText,       chartControl.Font, textBrush, textRectX + yValX, textRectY +     chartControl.textHeight, stringFormat);
						graphics.DrawString("Time: ",       chartControl.Font, textBrush, textRectX, textRectY + 2 * chartControl.textHeight, stringFormat);
						if (withDays)
						{
							graphics.DrawString(Math.Abs(diff.Days).ToString() + " days", chartControl.Font, textBrush, textRectX + yValX, textRectY + 2 * chartControl.textHeight, stringFormat);
							graphics.DrawString(timeStr,        chartControl.Font, textBrush, textRectX + yValX, textRectY + 3 * chartControl.textHeight, stringFormat);
							graphics.DrawString(yValStr,        chartControl.Font, textBrush, textRectX, textRectY + 4 * chartControl.textHeight, stringFormat);
							graphics.DrawString(yValText,       chartControl.Font, textBrush, textRectX + yValX, textRectY + 4 * chartControl.textHeight, stringFormat);
						}
						else
						{
							graphics.DrawString(timeStr,        chartControl.Font, textBrush, textRectX + yValX, textRectY + 2 * chartControl.textHeight, stringFormat);
							graphics.DrawString("Y value: ",    chartControl.Font, textBrush, textRectX, textRectY + 3 * chartControl.textHeight, stringFormat);
							graphics.DrawString(yValText,       chartControl.Font, textBrush, textRectX + yValX, textRectY + 3 * chartControl.textHeight, stringFormat);
						}
				}
			}

			// Selection handles are 6 by 6 squares centred on each shown anchor.
			if (outline)
			{
				graphics.FillRectangle(chartControl.axisBrush, startX - 3, startY - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, middleX - 3, middleY - 3, 6, 6);
				if (MiddleDefined)
					graphics.FillRectangle(chartControl.axisBrush, endX - 3, endY - 3, 6, 6);
			}
		}
		#endregion

		#region ResetBar
		internal override void ResetBar()
		{
			base.ResetBar();
			// For anchors that have a time, the bar index is dropped to -1 so UpdateBarTime
			// recomputes it from that time against the current bars; anchors known only by bar
			// index keep it.
			if (middleTime != Cbi.Globals.MinDate) middleBarIntern = -1;
			if (endTime != Cbi.Globals.MinDate)	endBarIntern = -1;
		}
		#endregion
		
		#region SetAnchorsInXml
		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			// Both the times and the fractional bar indexes are written for all three anchors, so
			// GetAnchorsFromXml can restore from whichever form the target chart's mode needs.
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText = Y.ToString();
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["MiddleY"].InnerText = MiddleY.ToString();
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText = EndY.ToString();
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText = Time.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleTime"));
			doc[Cbi.Globals.ProductName]["Anchors"]["MiddleTime"].InnerText = Anchor3Time.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndTime"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText = Anchor2Time.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText = startBarDouble.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText = middleBarDouble.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText = endBarDouble.ToString(CultureInfo.InvariantCulture);
		}
		#endregion

		#region TextColor

		/// <summary>
		/// Gets or sets the text color that the Ruler text will be drawn with
		/// </summary>
		[XmlIgnore()]
		public Color TextColor
		{
			// The color is kept only inside textBrush.
			get { return textBrush.Color; }
			set
			{
				// The old brush is disposed before being replaced, so a reference to textBrush
				// held elsewhere goes stale on a color change.
				textBrush.Dispose();
				textBrush = new SolidBrush(value);
			}
		}
		public string TextColorSerialize
		{
			get { return SerializableColor.ToString(TextColor); }
			set
			{
				// Named or known colors are applied directly.
				if (SerializableColor.FromString(value).IsKnownColor)
				{
					TextColor = SerializableColor.FromString(value);
					return;
				}

				try
				{
					// no serializable version of what was stored so attempt conversion from int
					Color color = Color.FromArgb(Convert.ToInt32(value));
					// Otherwise the text is read as an ARGB integer and matched against KnownColor
					// values counting up from 1 until the first value that is not a known color,
					// so the color is kept under a name. If nothing matches or the text isn't an
					// integer, TextColor stays as it was and the catch swallows the conversion
					// failure.
					for (int i = 1; i < 1000; i++)
						// find the color we are trying to convert from in the list of colors so the serialized name of the color is stored
					{
						Color test = Color.FromKnownColor((KnownColor)i);
						if (!test.IsKnownColor)
							break;
						if (test.A == color.A && test.R == color.R && test.G == color.G && test.B == color.B)
						{
							TextColor = test;
							return;
						}
					}
				}
				catch
				{
				}
			}
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			// Prices print with two decimals, so a Y of 1234.567 shows as 1234.57.
			return String.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}' MiddleTime='{4}' MiddleBar='{5}' MiddleY='{6:F2}' EndTime='{7}' EndBar='{8}' EndY='{9:F2}'",
				Name, Time, StartBar, Y, Anchor3Time, MiddleBar, MiddleY, Anchor2Time, EndBar, EndY);
		}
		#endregion

		#region UpdateBarTime
		internal override void UpdateBarTime(ChartControl chartControl, Bars bars)
		{
			// The base call handles the start anchor. For end and middle below, a bar index of -1
			// with a known time gets the index for that time, and a known index with a MinDate
			// time gets the time for that index; when both forms or neither are known nothing
			// changes.
			base.UpdateBarTime(chartControl, bars);

			// Refresh endTime and endBar
			if (EndBar < 0 && Anchor2Time != Cbi.Globals.MinDate)
				endBarIntern = bars.GetBarIdxDoubleByTime(chartControl, Anchor2Time);
			else if (EndBar >= 0 && Anchor2Time == Cbi.Globals.MinDate)
				endTime = bars.GetTimeByBarIdxDouble(chartControl, endBarDouble);

			// Refresh middleTime and middleBar
			if (MiddleBar < 0 && Anchor3Time != Cbi.Globals.MinDate)
				middleBarIntern = bars.GetBarIdxDoubleByTime(chartControl, Anchor3Time);
			else if (MiddleBar >= 0 && Anchor3Time == Cbi.Globals.MinDate)
				middleTime = bars.GetTimeByBarIdxDouble(chartControl, middleBarDouble);
		}
		#endregion

		#region UpdateMoveMode
		/// <summary>
		/// Sets move to the part of the ruler a pixel point would grab. Start is tested first, then
		/// end, then middle, so overlapping zones resolve in that order; any other point grabs the
		/// whole ruler.
		/// </summary>
		internal void UpdateMoveMode(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel = chartControl.Panels[Panel];
			int startX = chartControl.EquidistantBars	? chartControl.GetXByBarIdxDouble(startBarDouble)	: chartControl.GetXByTime(Time);
			int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(Anchor3Time);
			int endX = chartControl.EquidistantBars	? chartControl.GetXByBarIdxDouble(endBarDouble)		: chartControl.GetXByTime(Anchor2Time);
			Point start  = new Point(startX,	panel.GetYByValue(Y, ScaleJustification));
			Point middle = new Point(middleX,	panel.GetYByValue(MiddleY, ScaleJustification));
			Point end    = new Point(endX,		panel.GetYByValue(EndY, ScaleJustification));
			Point target = new Point(x, y);

			// Distances are in pixels between the anchors' screen positions.
			double distanceFromStartToMiddle		= Distance(start, middle);
			double distanceFromMiddleToEnd			= Distance(middle, end);
			double distanceFromTargetToStart		= Distance(target, start);
			double distanceFromTargetToMiddle		= Distance(target, middle);
			double distanceFromTargetToEnd			= Distance(target, end);

			// if the distance between the anchors is greater than the selection cursor area
			// and the cursor is within the selection area to the anchor, then move that anchor
			if ((distanceFromStartToMiddle		> 3 * pointSensitivity && distanceFromTargetToStart	< pointSensitivity) ||
			    (distanceFromStartToMiddle		<= 3 * pointSensitivity && distanceFromTargetToStart / distanceFromStartToMiddle	< 1d / 3))
			{
				// With anchors more than 3 * pointSensitivity apart, a point must lie within
				// pointSensitivity of the anchor; closer anchors use a third of their spacing
				// instead. Example: sensitivity 5 and a start-to-middle gap of 12 make a point 3
				// pixels from start a hit, as 3 / 12 = 0.25 < 1/3. If two anchors coincide the
				// ratio is infinite or NaN and never passes.
				move = Move.Start;
				return;
			}
			else if ((distanceFromMiddleToEnd		> 3 * pointSensitivity && distanceFromTargetToEnd		< pointSensitivity) ||
					(distanceFromMiddleToEnd		<= 3 * pointSensitivity && distanceFromTargetToEnd / distanceFromMiddleToEnd		< 1d / 3))
			{
				// End applies the same test using the middle-to-end spacing.
				move = Move.End;
				return;
			}
			else if ((((distanceFromStartToMiddle		> 3 * pointSensitivity && distanceFromTargetToMiddle	< pointSensitivity) ||
				(distanceFromStartToMiddle			<= 3 * pointSensitivity && distanceFromTargetToMiddle / distanceFromStartToMiddle	< 1d / 3)) &&
				(distanceFromMiddleToEnd				> 3 * pointSensitivity && distanceFromTargetToMiddle	< pointSensitivity)) ||
				(distanceFromMiddleToEnd				<= 3 * pointSensitivity && distanceFromTargetToMiddle / distanceFromMiddleToEnd		< 1d / 3))
			{
				// As grouped, middle is chosen when the point is near it relative to the start
				// spacing and within pointSensitivity with a wide middle-to-end gap, or else when
				// the middle-to-end gap is narrow and the point lies within a third of it.
				move = Move.Middle;
				return;
			}

			move = Move.All;
		}
		#endregion
		
		/// <summary>
		/// Start, Middle and End move one anchor; All moves the whole ruler.
		/// </summary>
		internal enum Move { Start, Middle, End, All };

		/// <summary>
		/// -1 marks the end as known only by time; MinDate marks it as known only by bar.
		/// </summary>
		private double      endBarIntern      = -1;
		private DateTime    endTime           = Cbi.Globals.MinDate;

		private double      middleBarIntern      = -1;
		/// <summary>
		/// Defaults to true, so a new ruler draws both lines and the text box.
		/// </summary>
		private bool		middleDefined     = true;
		private DateTime    middleTime        = Cbi.Globals.MinDate;

		private double      endY;
		/// <summary>
		/// Widest text row in pixels, set by GetSeriesText and used as the box width.
		/// </summary>
		internal int        maxTextWidth;
		/// <summary>
		/// Current grab mode, written by UpdateMoveMode and restored around cursor queries.
		/// </summary>
		internal Move      move              = Move.All;
		private double      middleY;
		private Pen         pen               = new Pen(Color.FromKnownColor(KnownColor.Gray), 1);
		private string      seriesText        = "";
		internal StringFormat stringFormat   = new StringFormat();
		internal SolidBrush textBrush        = new SolidBrush(Color.Black);
		/// <summary>
		/// Label whose measured width sets the value column yValX.
		/// </summary>
		private string      yValStr           = "Y value: ";
		private int         yValX;
		
		internal double orgEndY;
		internal double orgMiddleY;
		internal double orgEndBarDouble = -1;
		internal DateTime orgEndTime = Cbi.Globals.MinDate;
		internal double orgMiddleBarDouble = -1;
		internal DateTime orgMiddleTime = Cbi.Globals.MinDate;

		/// <summary>
		/// Text box position and size from the last Plot, reused by GetBounds and IsOutlineVisible.
		/// </summary>
		private int textRectX;
		private int textRectY;
		private int textRectWidth;
		private int textRectHeight;
		
	}
}
