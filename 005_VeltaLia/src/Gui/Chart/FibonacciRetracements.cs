/*
 * Draws a two-anchor Fibonacci retracement on a chart panel. Each active level is a horizontal
 * line at price anchorY1 + (1 - ratio) * (anchorY2 - anchorY1), optionally labelled with its
 * percent and price. The end anchor is held both as a bar index (endBarIntern) and as a time
 * (endTime). Each setter clears the other form, and UpdateBarTime rebuilds the missing one from
 * the bars. Plot hands off to PlotFibonacciGrid for drawing, while IsOutlineVisible,
 * UpdateMoveMode and GetResizeMoveCursor handle hit testing and dragging. SetAnchorsInXml and
 * GetAnchorsFromXml copy and paste the anchors, and several branches change behaviour when the
 * object is a FibonacciExtensions.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Gui.Chart
{
	public class FibonacciRetracements : ChartObject, IDrawObject, IFibonacciRetracements
	{
#region Enum
		/// <summary>
		/// Says which anchor a drag changes. Start or End moves one point, and Both moves the whole
		/// drawing. The value is chosen by UpdateMoveMode.
		/// </summary>
		internal enum Move { Both, End, Start }
#endregion
		private CalculationMethod	calculationMethod;
		private double				endY;

		/// <summary>
		/// Extend flags stretch the level lines to the chart margin or canvas edge. Extreme flags
		/// push the labels toward the panel edge along that stretched line.
		/// </summary>
		private bool				extendLeft,
									extendRight,
									extremeLeft,
									extremeRight;

		/// <summary>
		/// Label placement is tried in a fixed order in PlotFibonacciGrid, and insideLeft, which
		/// starts true, wins over this flag.
		/// </summary>
		private bool insideRight;

		/// <summary>
		/// Holds the last classification made by UpdateMoveMode. GetResizeMoveCursor puts it back
		/// after probing, so hovering never changes it.
		/// </summary>
		internal Move move;
		/// <summary>
		/// Ratio 0 lands on EndY and ratio 1 on Y. With Y=100 and EndY=200, 0.382 gives 100 + 0.618
		/// * 100 = 161.8. Only levels whose Active is true are drawn or counted in GetBounds. The
		/// last three entries are built with the parameterless constructor.
		/// </summary>
		internal FibonacciLevel[]		levels = new FibonacciLevel[] {
											new FibonacciLevel(0, Color.Gray),
											new FibonacciLevel(1, Color.Gray),
											new FibonacciLevel(0.236, Color.LightSteelBlue),
											new FibonacciLevel(0.382, Color.MediumTurquoise),
											new FibonacciLevel(0.5, Color.LightGray),
											new FibonacciLevel(0.618, Color.DarkCyan),
											new FibonacciLevel(0.764, Color.Navy),
											new FibonacciLevel(),
											new FibonacciLevel(),
											new FibonacciLevel() };
		internal double					orgEndY;

		/// <summary>
		/// One brush is shared by every label; its colour is reset to each level's pen colour
		/// before drawing, and it is disposed in Dispose.
		/// </summary>
		private SolidBrush				brush									= new SolidBrush(Color.Empty);

		internal string					currentSettings							= "Default";
		
		/// <summary>
		/// Draws the line joining the two anchors. Every constructor sets it to dashed.
		/// </summary>
		private Pen						defaultPen								= new Pen(Color.Gray, 1);
		/// <summary>
		/// -1 means no bar index is known. The value is a double so equidistant charts can hold
		/// fractional bar positions.
		/// </summary>
		private double					endBarIntern							= -1;
		/// <summary>
		/// MinDate marks the end time as unknown, so UpdateBarTime treats the bar index as the
		/// source.
		/// </summary>
		private DateTime				endTime									= Cbi.Globals.MinDate;

		private GannFanDirection		gannFanDirection						= GannFanDirection.UpRight;

		private bool					insideLeft								= true;

		internal double					orgEndBarDouble							= -1;
		internal DateTime				orgEndTime								= Cbi.Globals.MinDate;

		internal double					pointsPerBar							= .05;

		internal bool					showText								= true;

		/// <summary>
		/// The bar-based constructor leaves endTime at MinDate, and the time-based one leaves
		/// endBarIntern at -1. UpdateBarTime later fills in whichever is missing.
		/// </summary>
		public FibonacciRetracements()
		{
			defaultPen.DashStyle = DashStyle.Dash;
			drawTypeInt = DrawType.FibonacciRetracements;
		}

		public FibonacciRetracements(int panel, bool autoScale, int startBar, double startValue, int endBar, double endValue) : base(panel, autoScale, startBar, startValue)
		{
			defaultPen.DashStyle = DashStyle.Dash;
			drawTypeInt	= DrawType.FibonacciRetracements;
			endBarIntern	= endBar;
			endY		= endValue;
		}

		public FibonacciRetracements(int panel, bool autoScale, DateTime startTime, double startValue, DateTime endTime, double endValue) : base(panel, autoScale, startTime, startValue)
		{
			defaultPen.DashStyle = DashStyle.Dash;
			drawTypeInt	= DrawType.FibonacciRetracements;
			this.endTime	= endTime;
			endY		= endValue;
		}

		#region Properties
		[XmlIgnore]
		public Pen AnchorPen
		{
			get { return defaultPen; }	
			// Stores the result of Gui.Globals.Clone instead of the pen passed in.
			set { defaultPen = VeltaLia.Gui.Globals.Clone(value); }
		}

		/// <summary>
		/// AnchorPen is excluded from XML, so the pen is saved and restored through this
		/// SerializablePen form.
		/// </summary>
		public SerializablePen AnchorPenSerializable
		{
			get { return SerializablePen.FromPen(AnchorPen); }
			set { AnchorPen = SerializablePen.ToPen(value); }
		}
		
		public CalculationMethod CalculationMethod
		{
			get { return calculationMethod; }
			set { calculationMethod = value; }
		}

		/// <summary>
		/// Builds the copy from Time and EndTime, not from bar indices. The level array is cloned
		/// and then each element is replaced with its own Clone result, so the copy and the
		/// original do not share the array.
		/// </summary>
		public override object Clone()
		{
			FibonacciRetracements clone = new FibonacciRetracements(Panel, AutoScale, Time, Y, EndTime, EndY);
			clone.AnchorPen			= AnchorPen;
			clone.AttachedTo		= AttachedTo;
			clone.currentSettings	= currentSettings;
			clone.drawnByScript		= drawnByScript;
			clone.ExtendLeft		= ExtendLeft;
			clone.ExtendRight		= ExtendRight;
			clone.ExtremeLeft		= ExtremeLeft;
			clone.ExtremeRight		= ExtremeRight;
			clone.InsideLeft		= InsideLeft;
			clone.InsideRight		= InsideRight;
			clone.Levels			= (FibonacciLevel[]) Levels.Clone();
			for (int i = 0; i < Levels.Length; i++)
				clone.Levels[i] = (FibonacciLevel) Levels[i].Clone();
			clone.Locked			= Locked;
			clone.InsideLeft		= InsideLeft;
			clone.InsideRight		= InsideRight;
			clone.ShowText			= ShowText;
			clone.Tag				= Tag;
			return clone;
		}

		/// <summary>
		/// The argument must be a FibonacciRetracements or derived type. The cast uses 'as', so any
		/// other type yields null and the first assignment throws.
		/// </summary>
		public override void CopyGlobalPropertiesTo(ChartObject chartObject)
		{
			base.CopyGlobalPropertiesTo(chartObject);

			FibonacciRetracements clone = chartObject as FibonacciRetracements;
			clone.AnchorPen				= AnchorPen;
			clone.CalculationMethod		= CalculationMethod;
			clone.EndTime				= EndTime;
			clone.EndY					= EndY;
			clone.ExtendLeft			= ExtendLeft;
			clone.ExtendRight			= ExtendRight;
			clone.ExtendRight			= ExtendRight;
			clone.GannFanDirection		= GannFanDirection;
			clone.PointsPerBar			= PointsPerBar;
			clone.ShowText				= ShowText;
			clone.Levels				= (FibonacciLevel[]) Levels.Clone();
			for (int i = 0; i < Levels.Length; i++)
				clone.Levels[i] = (FibonacciLevel) Levels[i].Clone();
		}
		
		/// <summary>
		/// Disposes the shared label brush and every level in the current Levels array.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose ();
			brush.Dispose();
			foreach (FibonacciLevel l in Levels)
				l.Dispose();
		}

		// use EndBar() for easier reference
		[XmlIgnore]
		public int EndBar
		{
			// The cast truncates the fractional index toward zero, so 12.7 reads as 12.
			get
			{
				return (int) endBarIntern;		
			}
			set 
			{
				// The time is cleared only when the index really changes, so UpdateBarTime
				// recomputes the time from the new bar.
				if (endBarIntern != value)
				{
					endBarIntern	= value;
					endTime			= Cbi.Globals.MinDate;
				}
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
				if (endBarIntern != value)
				{
					endBarIntern	= value;
					endTime			= Cbi.Globals.MinDate;
				}
			}
		}

		// use EndBar() for easier reference
		[XmlIgnore]
		public int EndBarsAgo
		{
			// Counts back from the current bar, so with CurrentBar 100 and EndBar 95 this returns
			// 5. The setter only acts when drawnByScript is set and the object is in its chart's
			// collection. It then takes the object out, changes the end bar, and adds it back, all
			// under the collection's lock.
			get { return (CurrentBar - EndBar); }
			set
			{
				if (EndBar != CurrentBar - value)
				{
					if (drawnByScript != null)
					{
						ChartControl currentChartControl;
						lock (chartControl.ChartObjects)
						{
							if (chartControl.ChartObjects.Contains(this))
							{
								currentChartControl = chartControl;
								chartControl.ChartObjects.Remove(this);
								EndBar = CurrentBar - value;
								currentChartControl.ChartObjects.Add(this);
							}
						}
					}
				}
			}
		}

		public DateTime EndTime
		{
			get { return endTime; }
			// Setting a time drops the bar index to -1 so UpdateBarTime derives it again from this
			// time.
			set 
			{ 
				endTime = value; 
				endBarIntern = -1;			// we reset endBar intern value
			}	
		}

		public double EndY
		{
			get { return endY; }
			set { endY = value; }
		}

		public bool ExtendLeft
		{
			get { return extendLeft; }
			set { extendLeft = value; }
		}

		public bool ExtremeLeft
		{
			get { return extremeLeft; }
			set { extremeLeft = value; }
		}

		public bool ExtendRight
		{
			get { return extendRight; }
			set { extendRight = value; }
		}

		public bool ExtremeRight
		{
			get { return extremeRight; }
			set { extremeRight = value; }
		}

		public GannFanDirection GannFanDirection
		{
			get { return gannFanDirection; }
			set { gannFanDirection = value; }
		}
		#endregion

		/// <summary>
		/// StartY and EndY are parsed in the current culture, matching how SetAnchorsInXml writes
		/// them, while times and bar doubles use the invariant culture.
		/// </summary>
		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
		{
			this.Y		= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText);
			this.EndY	= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText);

			if (chartControl.EquidistantBars)
			{
				double startBarDouble	= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);  
				double endBarDouble		= Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double barSpan			= endBarDouble - startBarDouble;
				
				// When new base bars are given, the start is moved to the bar matching the stored
				// time and the end keeps the stored span. For example, start 10 and end 25 give a
				// span of 15, so a new start of 40 puts the end at 55.
				if (newBaseBars != null && newBaseBars.Count > 0)
				{
					// get new startBarDouble
					this.startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
					this.endBarDouble = this.startBarDouble + barSpan;
				}
				else
				{
					this.startBarDouble = startBarDouble;
					this.endBarDouble = endBarDouble;
				}
			}
			else
			{
				this.Time		= DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);  
				this.EndTime	= DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText, CultureInfo.InvariantCulture);
			}

			// pasteOffsetCounter is shared through a one-element array, so each paste lands one
			// step further right and lower. The shift is applied only if both anchors stay before
			// maxBars and above yMin. With a counter of 0 and yOffset 2, the counter becomes 1,
			// both bars move +1 and both prices move -2.
			if (chartControl.EquidistantBars)
			{
				if (incrementOffset && this.startBarDouble + pasteOffsetCounter[0] < maxBars && this.Y - (pasteOffsetCounter[0] + 1 ) * yOffset > yMin && this.endBarDouble + pasteOffsetCounter[0] < maxBars && this.EndY - (pasteOffsetCounter[0] + 1 ) * yOffset > yMin)
				{
					pasteOffsetCounter[0]++;
					this.startBarDouble	+= pasteOffsetCounter[0];
					this.Y			-= pasteOffsetCounter[0] * yOffset;
					this.endBarDouble		+= pasteOffsetCounter[0];
					this.EndY		-= pasteOffsetCounter[0] * yOffset;
				}
			}
			else
			{
				// don't paste outside of data series and panel
				if (incrementOffset && this.Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && this.Y - (pasteOffsetCounter[0] + 1 ) * yOffset > yMin && this.EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && this.EndY - (pasteOffsetCounter[0] + 1 ) * yOffset > yMin)
				{
					// In time mode one step is estimatedFutureBarTimeDiff seconds times the
					// counter, applied to both times and checked against maxTime.
					pasteOffsetCounter[0]++;
					this.Time			= this.Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					this.Y				-= pasteOffsetCounter[0] * yOffset;
					this.EndTime		= this.EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					this.EndY			-= pasteOffsetCounter[0] * yOffset;
				}
			}
		}

		/// <summary>
		/// The vertical range covers both anchors and every active level in pixels. The top is
		/// raised by two text heights so labels drawn above the lines fall inside the box. The
		/// horizontal range spans only the two anchors, even when lines are extended.
		/// </summary>
		internal virtual Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel panel = chartControl.Panels[Panel];	
	
			int x0 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int x1 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int anchorY1 = panel.GetYByValue(Y, ScaleJustification);
			int anchorY2 = panel.GetYByValue(EndY, ScaleJustification);

			int maxY = Math.Max(anchorY1, anchorY2);
			int minY = Math.Min(anchorY1, anchorY2);

			foreach (FibonacciLevel l in levels)
				if (l.Active)
				{
					maxY = Math.Max(maxY, (int) (anchorY1 + (1-l.Value) * (anchorY2 - anchorY1)));
					minY = Math.Min(minY, (int) (anchorY1 + (1-l.Value) * (anchorY2 - anchorY1)));
				}

			minY -= 2 * chartControl.textHeight;

			return new Rectangle(Math.Min(x0, x1), minY, Math.Abs(x1-x0), maxY - minY); 
		}

		/// <summary>
		/// Walks in 1000 equal steps from the start toward the end point and returns the last point
		/// before the text would leave the panel. The limits are the top edge, the right edge less
		/// the text width, the bottom edge less the text height, and the left edge. The start x is
		/// first clamped into the panel in the direction of travel. If start and end are the same,
		/// the end is returned unchanged.
		/// </summary>
		protected Point GetMarginPointForText(ChartControl chartControl, int startX, int startY, int endX, int endY, Size textSize)
		{
			if (endX == startX && endY == startY)
				return new Point(endX, endY);

			ChartPanel panel = chartControl.Panels[Panel];
			
			if (startX < endX)
				startX = startX < panel.bounds.Left ? panel.bounds.Left : startX;
			else
				startX = panel.bounds.Right - textSize.Width < startX ? panel.bounds.Right - textSize.Width : startX;
	
			double oldX = startX;
			double oldY = startY;
			
			double newX = startX;
			double newY = startY;
	
			int ite = 1000;

			// With startX 100 and endX 1100 each step is 1 pixel. The loop stops at i = 999, so
			// the exact end point is never reached.
			double dX = ((double)endX - (double)startX) / (float)ite;
			double dY = ((double)endY - (double)startY) / (float)ite;

			for (int i = 0; i < ite; i++)
			{
				newX = startX + i * dX;
				newY = startY + i * dY;
						
				if ((endY < startY && startY < panel.bounds.Top) || (endY < startY && startY >= panel.bounds.Top && newY <= panel.bounds.Top) || 
				    (endX > startX  && startX > panel.bounds.Right - textSize.Width) || (endX > startX && startX <= panel.bounds.Right - textSize.Width && newX > panel.bounds.Right - textSize.Width) || 
				    (endY > startY && startY > panel.bounds.Bottom  - textSize.Height) || (endY > startY && startY <= panel.bounds.Bottom - textSize.Height && newY > panel.bounds.Bottom - textSize.Height) || 
				    (endX < startX && startX < panel.bounds.Left) || (endX < startX && startX >= panel.bounds.Left && newX < panel.bounds.Left))
					break;
				
				oldX = newX;
				oldY = newY;
			}

			return new Point((int) oldX, (int) oldY);
		}

		internal override int GetMaxBar()
		{
			// Includes the end anchor so the drawing counts as reaching the later of its two bars.
			return Math.Max(base.GetMaxBar(), EndBar);
		}

		internal override DateTime GetMaxTime()
		{
			DateTime baseTime = base.GetMaxTime();
			return new DateTime(Math.Max(baseTime.Ticks, EndTime.Ticks));
		}
		
		/// <summary>
		/// Converts both prices to pixels and averages the coordinates with integer division.
		/// </summary>
		internal Point GetMiddlePoint(ChartControl chartControl, int startX, double anchorY1, int endX, double anchorY2)
		{
			ChartPanel panel = chartControl.Panels[Panel];
			int startY = panel.GetYByValue(anchorY1, ScaleJustification);
			int endY = panel.GetYByValue(anchorY2, ScaleJustification);

			return new Point((endX + startX) / 2, (endY + startY) / 2);
		}
		
		/// <summary>
		/// Classifies the cursor with UpdateMoveMode and restores the previous mode in finally, so
		/// only the cursor shape depends on the probe. SizeAll is returned for a whole-object move
		/// and SizeNESW for a single anchor.
		/// </summary>
		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
		{
			Move mode = move;
			try
			{
				UpdateMoveMode(chartControl, x, y);
				if (move == Move.Both)
					return Cursors.SizeAll;
				else
					return Cursors.SizeNESW;
			}
			finally
			{
				move = mode;
			}
		}
		
		/// <summary>
		/// True when either anchor time is visible or the two anchors lie on opposite sides of the
		/// visible range. Otherwise the Extend flags are checked against the later and earlier
		/// anchor as coded below.
		/// </summary>
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			// everything that is completely within the chart
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart)
				return true;
			if (firstTimeOnChart <= EndTime && EndTime <= lastTimeOnChart)
				return true;
			
			// everyting that only cuts the panel
			if (Time < firstTimeOnChart && lastTimeOnChart < EndTime)
				return true;
			if (EndTime < firstTimeOnChart && lastTimeOnChart < Time)
				return true;

			// everything that is partially outside the chart, and settings allow us to consider them as on chart
			if (new DateTime(Math.Max(Time.Ticks, EndTime.Ticks)) > lastTimeOnChart && ExtendLeft)
				return true;
			if (new DateTime(Math.Min(Time.Ticks, EndTime.Ticks)) < firstTimeOnChart && ExtendRight)
				return true;

			return false;
		}

		/// <summary>
		/// Uses the same rules as the time overload, applied to bar indices.
		/// </summary>
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			// everything that is on the chart
			if (firstBarOnChart <= StartBar && StartBar <= lastBarOnChart)
				return true;
			if (firstBarOnChart <= EndBar && EndBar <= lastBarOnChart)
				return true;

			// everything that only cuts the panel
			if (StartBar < firstBarOnChart && lastBarOnChart < EndBar)
				return true;
			if (EndBar < firstBarOnChart && lastBarOnChart < StartBar)
				return true;

			// everything that is partially outside the chart, and settings allow us to consider them as on chart
			if (Math.Max(StartBar, EndBar) > lastBarOnChart && ExtendLeft)
				return true;
			if (Math.Min(StartBar, EndBar) < firstBarOnChart && ExtendRight)
				return true;

			return false;
		}

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel = chartControl.Panels[Panel];

			// Gives a quick miss when both prices lie above or below the panel's range. It also
			// misses when both anchors fall before the first painted bar or time, or after the
			// last one plus the right margin.
			if ((Y < panel.GetMin(ScaleJustification) && EndY < panel.GetMin(ScaleJustification)) || (Y > panel.GetMax(ScaleJustification) && EndY > panel.GetMax(ScaleJustification)) || 
			    (chartControl.EquidistantBars && StartBar < chartControl.FirstBarPainted && EndBar < chartControl.FirstBarPainted) || 
			    (chartControl.EquidistantBars && StartBar > chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars() && EndBar > chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) || 
			    (!chartControl.EquidistantBars && Time < chartControl.FirstBarTimePainted && EndTime < chartControl.FirstBarTimePainted) || 
			    (!chartControl.EquidistantBars && Time > chartControl.LastBarTimePainted + chartControl.GetRightMarginVirtTime() && EndTime > chartControl.LastBarTimePainted + chartControl.GetRightMarginVirtTime()))
				return false;
					
			using (GraphicsPath path = new GraphicsPath())
			{	
				int x0 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				int x1 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
				int anchorY1 = panel.GetYByValue(Y, ScaleJustification);
				int anchorY2 = panel.GetYByValue(EndY, ScaleJustification);
			
				// The exact type test keeps derived drawings, such as FibonacciExtensions, to the
				// diagonal alone. The plain retracement also gets horizontal segments at both
				// anchor prices.
				if (GetType() == typeof(FibonacciRetracements))
					path.AddLine(x1, anchorY1, x0, anchorY1);
			
				path.AddLine(x0, anchorY1, x1, anchorY2);
				
				if (GetType() == typeof(FibonacciRetracements))
					path.AddLine(x1, anchorY2, x0, anchorY2);
			
				// The 10-pixel pen lets a click within about 5 pixels of any segment count as a
				// hit.
				using (Pen pen = new Pen(Color.Black, 10))
					return path.IsOutlineVisible(x, y, pen);
			}
		}
		
		#region Properties
		public FibonacciLevel[]	Levels
		{
			get { return levels; }
			set { levels = value; }
		}
		#endregion

		/// <summary>
		/// ToString uses this fixed display name.
		/// </summary>
		internal override string Name
		{
			get { return "Fibonacci Retracements"; }
		}

		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			// With no bar series loaded nothing is drawn, because the label text needs the base
			// bars' tick size.
			if(chartControl.BarsArray.Length == 0)
			    return;
			
			int x0 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int x1 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);		

			PlotFibonacciGrid(chartControl, graphics, outline, x0, Y, x1, EndY);
		}
		
		/// <summary>
		/// Lines span the two anchors, or reach the left margin and canvas right when extended. For
		/// a FibonacciExtensions without ExtendRight, the right end is pushed further by the pixel
		/// distance from its StartBar to its MiddleBar.
		/// </summary>
		protected void PlotFibonacciGrid(ChartControl chartControl, Graphics graphics, bool outline, int x0, double anchorY1, int x1, double anchorY2)
		{		
			ChartPanel panel = chartControl.Panels[Panel];
			int anchorYValue1 = panel.GetYByValue(anchorY1, ScaleJustification);
			int anchorYValue2 = panel.GetYByValue(anchorY2, ScaleJustification);

			int minX = Math.Min(x0, x1);
			int maxX = Math.Max(x0, x1);

			if (ExtendLeft)
				minX = Math.Min(minX, chartControl.MarginLeft);
			if (ExtendRight)
				maxX = Math.Max(maxX, chartControl.CanvasRight);
			else
			{
				if (this is FibonacciExtensions)
					maxX = maxX + chartControl.GetXByBarIdxEquidistant((this as FibonacciExtensions).MiddleBar) - chartControl.GetXByBarIdxEquidistant((this as FibonacciExtensions).StartBar);
			}

			foreach (FibonacciLevel l in levels)
				if (l.Active && chartControl.BarsArray.Length != 0)
				{
					// Ratio 0.618 with anchors 100 and 200 gives 100 + 0.382 * 100 = 138.2.
					double value = anchorY1 + (1-l.Value) * (anchorY2-anchorY1);
					int y = panel.GetYByValue(value, ScaleJustification);

					graphics.DrawLine(l.Pen, minX, y, maxX, y);
				
					if (showText)
					{
						// The label is the ratio as a percent with two decimals, such as 61.80%,
						// followed by the price formatted to the instrument's tick size in
						// parentheses.
						string text = (l.Value * 100).ToString("0.00") + "% (" + value.ToString(Gui.Globals.GetTickFormatString(GetBaseBars(chartControl).Instrument.MasterInstrument.TickSize), Cbi.Globals.CurrentCulture) + ")";
						// Labels sit 1.1 text heights above their line so the text does not
						// overlap it.
						float ypos = (float) (y-1.1 * chartControl.textHeight);
						// Labels default to the left anchor. The branches below apply in priority
						// order: InsideLeft, InsideRight, ExtremeLeft, ExtremeRight, ExtendRight,
						// then ExtendLeft.
						float xpos = Math.Min(x0, x1);
						
						if (InsideLeft) // takes priority over InsideRight
						{
						}
						else if (InsideRight)
						{
							// Right-aligns the text so it ends at the right anchor, or at the
							// Extensions' shifted right end.
							if (this is FibonacciExtensions)
								xpos = Math.Min(x0, x1) + (chartControl.GetXByBarIdxEquidistant((this as FibonacciExtensions).MiddleBar) - chartControl.GetXByBarIdxEquidistant((this as FibonacciExtensions).StartBar)) - graphics.MeasureString(text, chartControl.Font).ToSize().Width;
							else
								xpos = Math.Max(x0, x1) - graphics.MeasureString(text, chartControl.Font).ToSize().Width;
						}
						else if (ExtremeLeft)
						{
							if (ExtendLeft)
							{
								// The point 5 pixels to the left only sets a direction.
								// GetEndPointOutsidePanelVal extends it past the panel, and the
								// label slides that way until it would leave the panel.
								Point endPoint		= GetEndPointOutsidePanelVal(chartControl, (int) xpos, value, (int) (xpos - 5), value);
								xpos = GetMarginPointForText(chartControl, (int) xpos, (int) ypos, endPoint.X, (int) ypos, graphics.MeasureString(text, chartControl.Font).ToSize()).X;
							}
							// else default to the left as if ExtremeLeft was not set
						}
						else if (ExtremeRight)
						{
							if (ExtendRight)		// w/o point, the text would be cut right away
							{
								// Works like the left case but toward the right edge, stopping
								// where the full text width still fits inside the panel.
								Point endPoint		= GetEndPointOutsidePanelVal(chartControl, (int) xpos, value, (int) (xpos + 5), value);
								xpos				= GetMarginPointForText(chartControl, (int) xpos, (int) ypos, endPoint.X, (int) ypos, graphics.MeasureString(text, chartControl.Font).ToSize()).X;
							}
							else
							{
								// fallback to InsideRight
								if (this is FibonacciExtensions)
									xpos = Math.Min(x0, x1) + (chartControl.GetXByBarIdxEquidistant((this as FibonacciExtensions).MiddleBar) - chartControl.GetXByBarIdxEquidistant((this as FibonacciExtensions).StartBar)) - graphics.MeasureString(text, chartControl.Font).ToSize().Width;
								else
									xpos = Math.Max(x0, x1) - graphics.MeasureString(text, chartControl.Font).ToSize().Width;
							}
						}
						else if (ExtendRight)
						{
							Point endPoint		= GetEndPointOutsidePanelVal(chartControl, (int) xpos, value, (int) (xpos + 5), value);
							xpos				= GetMarginPointForText(chartControl, (int) xpos, (int) ypos, endPoint.X, (int) ypos, graphics.MeasureString(text, chartControl.Font).ToSize()).X;
						}
						else if (ExtendLeft)
						{
							Point endPoint		= GetEndPointOutsidePanelVal(chartControl, (int) xpos, value, (int) (xpos - 5), value);
							xpos				= GetMarginPointForText(chartControl, (int) xpos, (int) ypos, endPoint.X, (int) ypos, graphics.MeasureString(text, chartControl.Font).ToSize()).X;
						}
						
						// Each label takes its level's pen colour so text and line match.
						brush.Color = l.Pen.Color;
						graphics.DrawString(text, chartControl.Font, brush, xpos, ypos);					
					}
				}

			// The anchor line is drawn after the levels, so it is painted over them.
			graphics.DrawLine(defaultPen, x0, anchorYValue1, x1, anchorYValue2);

			// Draws 6-by-6 handles centred on each anchor plus a middle handle, all in pixels.
			if (outline)
			{
				graphics.FillRectangle(chartControl.axisBrush, x0 - 3, anchorYValue1 - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x1 - 3, anchorYValue2 - 3, 6, 6);

				
				// For a FibonacciExtensions the middle handle sits at the end anchor's x, halfway
				// in pixels between EndY and EndY + (MiddleY - Y). With Y=100, MiddleY=150 and
				// EndY=120, that is between 120 and 170.
				if (GetType() == typeof(FibonacciExtensions))
				{
					int startX	= (chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime));
					Point middle = GetMiddlePoint(chartControl, startX, EndY, startX, EndY + (this as FibonacciExtensions).MiddleY - Y);
					
					graphics.FillRectangle(chartControl.axisBrush, middle.X - 3, middle.Y - 3, 6, 6);
				}
				else
				{
					int startX	= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
					int endX	= (chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime));
					Point middle = GetMiddlePoint(chartControl, startX, Y, endX, EndY);
					
					graphics.FillRectangle(chartControl.axisBrush, middle.X - 3, middle.Y - 3, 6, 6);
				}
			}
		}

		public double PointsPerBar
		{
			get { return pointsPerBar; }
			set { pointsPerBar = value; }
		}

		public bool InsideLeft
		{
			get { return insideLeft; }
			set { insideLeft = value; }
		}

		public bool InsideRight
		{
			get { return insideRight; }
			set { insideRight = value; }
		}

		/// <summary>
		/// When an end time is known, the bar index is dropped so UpdateBarTime rebuilds it from
		/// that time against the current bars.
		/// </summary>
		internal override void ResetBar()
		{
			base.ResetBar();
			if (endTime != Cbi.Globals.MinDate)
				endBarIntern = -1;				
		}

		/// <summary>
		/// Writes both the time form and the bar form of each anchor, so GetAnchorsFromXml can
		/// restore either chart mode. The Anchors element under the product-name root must already
		/// exist.
		/// </summary>
		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText		= this.Y.ToString();
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText		= this.EndY.ToString();
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText		= Time.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndTime"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText		= EndTime.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText	= this.startBarDouble.ToString(CultureInfo.InvariantCulture);
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText		= this.endBarDouble.ToString(CultureInfo.InvariantCulture);
		}

		public bool ShowText
		{
			get { return showText; }
			set { showText = value;	}		
		}
		
		// use StartTime() for easier reference
		public DateTime StartTime
		{
			get { return Time; }
			set { Time = value; }
		}

		/// <summary>
		/// There are four cases. If both end forms are known, or neither is, nothing changes. If
		/// only the time is known, the bar index is derived. If only the bar is known, the time is
		/// derived from the fractional index.
		/// </summary>
		internal override void UpdateBarTime(ChartControl chartControl, Bars bars)
		{
			base.UpdateBarTime(chartControl, bars);

			if (EndBar >= 0 && EndTime != Cbi.Globals.MinDate)
				return;
			
			if (EndBar < 0 && EndTime == Cbi.Globals.MinDate)
				return;
			
			if (EndBar < 0 && EndTime != Cbi.Globals.MinDate)
				endBarIntern = bars.GetBarIdxDoubleByTime(chartControl, EndTime);
			else
				endTime = bars.GetTimeByBarIdxDouble(chartControl, endBarDouble);
		}
		
		/// <summary>
		/// When the anchors are more than 3 * pointSensitivity apart, an anchor is picked only if
		/// the cursor is within pointSensitivity of it. When they are closer, it is picked if the
		/// cursor is nearer than one third of their separation. End is tested first and wins ties.
		/// If the anchors coincide, the ratios divide by zero and give NaN or infinity, both of
		/// which fail, so the result is always Both.
		/// </summary>
		internal virtual void UpdateMoveMode(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel = chartControl.Panels[Panel];

			int x0 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int x1 = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			Point point0 = new Point(x0, panel.GetYByValue(Y, ScaleJustification));
			Point point1 = new Point(x1, panel.GetYByValue(EndY, ScaleJustification));
			
			Point cursor = new Point(x, y);
			double d0 = Distance(cursor, point0);
			double d1 = Distance(cursor, point1);
			double d01 = Distance(point0, point1);
			
			if (((d01 > 3 * pointSensitivity) && (d1 < pointSensitivity)) || (d01 <= 3 * pointSensitivity && d1 / d01 < 1.0 / 3.0))
				move = Move.End;
			else if (((d01 > 3 * pointSensitivity) && (d0 < pointSensitivity)) || (d01 <= 3 * pointSensitivity && d0 / d01 < 1.0 / 3.0))
				move = Move.Start;
			else
				move = Move.Both; 
		}
		
		// use StartBar() for easier reference
		[XmlIgnore()]   
		public int StartBarsAgo
		{
			get { return (CurrentBar - StartBar); }
			set
			{
				if (StartBar != CurrentBar - value)
				{
					if (drawnByScript != null)
					{
						ChartControl currentChartControl;
						lock (chartControl.ChartObjects)
						{
							if (chartControl.ChartObjects.Contains(this))
							{
								currentChartControl = chartControl;
								chartControl.ChartObjects.Remove(this);
								StartBar = CurrentBar - value;
								currentChartControl.ChartObjects.Add(this);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// StartY and StartTime are aliases for the base Y and Time anchor.
		/// </summary>
		public double StartY
		{
			get { return Y; }
			set { Y = value; }
		}
		
		/// <summary>
		/// Prices are shown with two decimals; both anchors are listed in time, bar and price form.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}' EndTime='{4}' EndBar='{5}' EndY='{6:F2}'", 
				Name, Time, StartBar, Y, EndTime, EndBar, EndY);
		}
	}
}
