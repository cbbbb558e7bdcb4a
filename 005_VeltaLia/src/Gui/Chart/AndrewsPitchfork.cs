#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Color			= System.Drawing.Color;
using KeyEventArgs	= System.Windows.Forms.KeyEventArgs;
using PrintDocument = System.Drawing.Printing.PrintDocument;
using PrintPageEventArgs = System.Drawing.Printing.PrintPageEventArgs;
using Point			= System.Drawing.Point;
using Rectangle		= System.Drawing.Rectangle;
#endregion

// This namespace holds all chart objects in this class library
namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Displays an Andrew's pitchfork defined by three anchor points
	/// </summary>
	public class AndrewsPitchfork : FibonacciRetracements, IDrawObject, IAndrewsPitchfork
	{
		#region Move enum
		internal enum Move
		{
			All, StartAnchor, MiddleAnchor, EndAnchor
		}
		#endregion
		
		#region Variables
		private bool		middleAnchorDefined	= true;
		private SolidBrush	brush				= new SolidBrush(Color.Empty);
		private double		middleBarIntern		= -1;
		private double		middleY;
		private DateTime	middleTime			= Globals.MinDate;
		internal Move		move;
		internal double		orgMiddleBarDouble	= -1;
		internal double		OrgEndY;
		internal double		OrgMiddleY;
		internal double		OrgStartY;
		internal DateTime	orgMiddleTime		= Globals.MinDate;
		private Pen			pen					= new Pen(Color.FromKnownColor(KnownColor.Blue), 1);
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a ChartObject
		/// </summary>
		public AndrewsPitchfork() 
		{
			drawTypeInt = DrawType.AndrewsPitchfork;
		}

		/// <summary>
		/// Initializes a ChartObject
		/// </summary>
		/// <param name="panel">Panel of the line</param>
		/// <param name="autoScale">True if the object is considered in auto scaling the panel</param>
		/// <param name="startTime">Time of the first anchor point</param>
		/// <param name="startY">Y-Coordinate of the first anchor point</param>
		/// <param name="middleTime">Time of the middle anchor point</param>
		/// <param name="middleY">Y-Coordinate of the middle anchor point</param>
		/// <param name="endTime">Time of the second anchor point</param>
		/// <param name="endY">Y-Coordinate of the second anchor point</param>
		public AndrewsPitchfork(int panel, bool autoScale, DateTime startTime, double startY, DateTime middleTime, double middleY, DateTime endTime, double endY)
			: base(panel, autoScale, startTime, startY, endTime, endY)
		{
			drawTypeInt = DrawType.AndrewsPitchfork;
			
			this.middleTime	= middleTime;
			this.middleY	= middleY;
			
			// The first five levels have fixed roles in Plot. Index 0 is the handle, 1 is the
			// base, and 2 is the median at 0.5. Index 3 is the tine through the middle anchor, and
			// index 4 is the tine through the end anchor. The last five are extra default levels.
			Levels = new FibonacciLevel[]
			{
				new FibonacciLevel(0f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(0f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(0.5f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(1f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(0f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(), new FibonacciLevel(), new FibonacciLevel(), new FibonacciLevel(), new FibonacciLevel()
			};
		}

		/// <summary>
		/// Initializes a ChartObject
		/// </summary>
		/// <param name="panel">Panel of the line</param>
		/// <param name="autoScale">True if the object is considered in auto scaling the panel</param>
		/// <param name="startBar">Bar index of the first anchor point</param>
		/// <param name="startY">Y-Coordinate of the first anchor point</param>
		/// <param name="middleBar">Bar index of the middle anchor point</param>
		/// <param name="middleY">Y-Coordinate of the middle anchor point</param>
		/// <param name="endBar">Bar index of the second anchor point</param>
		/// <param name="endY">Y-Coordinate of the second anchor point</param>
		public AndrewsPitchfork(int panel, bool autoScale, int startBar, double startY, int middleBar, double middleY, int endBar, double endY)
			: base(panel, autoScale, startBar, startY, endBar, endY)
		{
			drawTypeInt		= DrawType.AndrewsPitchfork;
			
			middleBarIntern	= middleBar;
			this.middleY = middleY;
			
			Levels = new FibonacciLevel[]
			{
				new FibonacciLevel(0f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(0f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(0.5f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(1f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(0f, Color.FromKnownColor(KnownColor.Blue)),
				new FibonacciLevel(), new FibonacciLevel(), new FibonacciLevel(), new FibonacciLevel(), new FibonacciLevel()
			};
		}
		#endregion

		#region Anchors
		/// <summary>
		/// Determines the bar relative to current bar of the first anchor point of the tool
		/// </summary>
		[XmlIgnore]
		public int Anchor1BarsAgo
		{
			// The setter only moves the anchor for script-drawn objects that are currently in the
			// chart list. In every other case the assignment is silently dropped.
			get { return CurrentBar - StartBar; }
			set {
				if (StartBar == CurrentBar - value)
					return;
				
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					{
						// The object is removed and re-added around the change so that
						// ChartObjects can reposition it. This happens under the list lock so no
						// other thread sees it half-updated.
						if (chartControl.ChartObjects.Contains(this))
						{
							// The control is captured first because Remove may clear this object's
							// chartControl reference.
							ChartControl c = chartControl;
							chartControl.ChartObjects.Remove(this);
							StartBar = CurrentBar - value;
							c.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines the bar relative to current bar of the second anchor point of the tool
		/// </summary>
		[XmlIgnore]
		public int Anchor2BarsAgo
		{
			get { return EndBarsAgo; }
			set { EndBarsAgo = value; }
		}

		/// <summary>
		/// Determines the bar relative to current bar of the middle anchor point of the tool
		/// </summary>
		[XmlIgnore]
		public int Anchor3BarsAgo
		{
			get { return MiddleBarAgo; }
			set { MiddleBarAgo = value; }
		}

		/// <summary>
		/// Determines the time of the first anchor point of the tool
		/// </summary>
		public DateTime Anchor1Time
		{
			get { return StartTime; }
			set { StartTime = value; }
		}

		/// <summary>
		/// Determines the time of the second anchor point of the tool
		/// </summary>
		public DateTime Anchor2Time
		{
			get { return EndTime; }
			set { EndTime = value; }
		}

		/// <summary>
		/// Determines the time of the middle anchor point of the tool
		/// </summary>
		public DateTime Anchor3Time
		{
			get { return MiddleTime; }
			set { MiddleTime = value; }
		}

		/// <summary>
		/// Determines the Y-Value of the first anchor point of the tool
		/// </summary>
		public double Anchor1Y
		{
			get { return Y; }
			set { Y = value; }
		}

		/// <summary>
		/// Determines the Y-Value of the second anchor point of the tool
		/// </summary>
		public double Anchor2Y
		{
			get { return EndY; }
			set { EndY = value; }
		}

		/// <summary>
		/// Determines the Y-Value of the middle anchor point of the tool
		/// </summary>
		public double Anchor3Y
		{
			get { return MiddleY; }
			set { MiddleY = value; }
		}
		#endregion

		#region Clone
		/// <summary>
		/// Creates a duplicate of this ChartObject that can be completely removed from all global references.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			// Construction copies the time-based anchors. The bar-based middle index is rebuilt
			// later from MiddleTime through UpdateBarTime.
			AndrewsPitchfork aPitchfork = new AndrewsPitchfork(Panel, AutoScale, Time, Y, MiddleTime, MiddleY, EndTime, EndY);

			aPitchfork.AnchorPen				= AnchorPen;
			aPitchfork.MiddleAnchorDefined	= MiddleAnchorDefined;
			aPitchfork.AttachedTo				= AttachedTo;
			aPitchfork.drawnByScript			= drawnByScript;
			aPitchfork.CalculationMethod		= CalculationMethod;
			// Array.Clone is shallow, so each level is cloned in turn. Without that, the copy
			// would share pens with the original.
			aPitchfork.Levels					= (FibonacciLevel[]) Levels.Clone();
			for (int i = 0; i < Levels.Length; i++)
			{
				aPitchfork.Levels[i] = (FibonacciLevel) Levels[i].Clone();
			}
			aPitchfork.Locked					= Locked;
			aPitchfork.ShowText					= ShowText;
			aPitchfork.Tag						= Tag;
			
			aPitchfork.MiddleTime	= MiddleTime;
			aPitchfork.MiddleY		= middleY;
			
			return aPitchfork;
		}
		#endregion
		
		/// <summary>
		/// Common properties of several drawtools are set to this instance.
		/// </summary>
		/// <param name="chartObject">The instance of the chartObject</param>
		public override void CopyGlobalPropertiesTo(ChartObject chartObject)
		{
			base.CopyGlobalPropertiesTo(chartObject);
			
			// The caller must pass an AndrewsPitchfork. Any other type makes the cast yield null
			// and the first assignment throw.
			AndrewsPitchfork pitchfork		= chartObject as AndrewsPitchfork;
			
			pitchfork.MiddleAnchorDefined = MiddleAnchorDefined;
			pitchfork.MiddleTime = MiddleTime;
			pitchfork.MiddleY = MiddleY;
			// Only the color is copied. The target keeps its own Pen instance and its other pen
			// settings.
			pitchfork.Pen.Color = Pen.Color;
		}

		/// <summary>
		/// Release ressources of this ChartObjects
		/// </summary>
		public override void Dispose()
		{
			brush.Dispose();
			pen.Dispose();
			foreach (FibonacciLevel level in Levels)
				level.Dispose();
		}
		
		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
		{
			// The Y values are parsed with the current culture, matching SetAnchorsInXml, which
			// writes them without a culture. Changing only one side breaks round-tripping between
			// cultures that use different decimal separators.
			Y			= Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartY"].InnerText);
			MiddleY		= Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["MiddleY"].InnerText);
			EndY		= Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["EndY"].InnerText);
		
			if (chartControl.EquidistantBars)
			{
				double startBarDoubleTemp	= Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double middleBarDoubleTemp	= Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double endBarDoubleTemp		= Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, CultureInfo.InvariantCulture);

				double diffEndStart		= endBarDoubleTemp - startBarDoubleTemp;
				double diffMiddleStart	= middleBarDoubleTemp - startBarDoubleTemp;

				// When pasting onto other bars, the start is re-found by its time. The middle and
				// end keep their bar distances from the start.
				if (newBaseBars != null && newBaseBars.Count > 0)
				{
					startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
						
					middleBarDouble	= startBarDouble + diffMiddleStart;
					endBarDouble	= startBarDouble + diffEndStart;
				}
				else
				{
					// take original position
					startBarDouble	= startBarDoubleTemp;
					endBarDouble	= endBarDoubleTemp;
					middleBarDouble		= middleBarDoubleTemp;
				}
			}
			else
			{
				Time			= DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);
				MiddleTime	= DateTime.Parse(doc[Globals.ProductName]["Anchors"]["MiddleTime"].InnerText, CultureInfo.InvariantCulture);
				EndTime		= DateTime.Parse(doc[Globals.ProductName]["Anchors"]["EndTime"].InnerText, CultureInfo.InvariantCulture);
			}

			if (chartControl.EquidistantBars)
			{
				// Each paste shifts every anchor one more bar to the right and one more yOffset
				// down. The shift only happens if all three anchors would stay left of maxBars and
				// above yMin. Otherwise the copy lands exactly on the source.
				if (incrementOffset
					&& startBarDouble + pasteOffsetCounter[0] < maxBars
					&& StartY - (pasteOffsetCounter[0] + 1) * yOffset > yMin
					&& middleBarDouble + pasteOffsetCounter[0] < maxBars
					&& MiddleY - (pasteOffsetCounter[0] + 1) * yOffset > yMin
					&& endBarDouble + pasteOffsetCounter[0] < maxBars
					&& EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin)
				{
					// The counter is shared through the array so that consecutive pastes keep
					// stepping further. For example, the third paste moves the anchors by 3 bars
					// and 3 × yOffset.
					pasteOffsetCounter[0]++;
					startBarDouble	+= pasteOffsetCounter[0];
					StartY			-= pasteOffsetCounter[0] * yOffset;
					middleBarDouble	+= pasteOffsetCounter[0];
					MiddleY			-= pasteOffsetCounter[0] * yOffset;
					endBarDouble	+= pasteOffsetCounter[0];
					EndY			-= pasteOffsetCounter[0] * yOffset;
				}
			}
			else
			{
				if (incrementOffset
					&& Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime
					&& Y - (pasteOffsetCounter[0] + 1) * yOffset > yMin
					&& MiddleTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime
					&& MiddleY - (pasteOffsetCounter[0] + 1) * yOffset > yMin
					&& EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime
					&& EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin)
				{
					pasteOffsetCounter[0]++;
					Time				= Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					Y				-= pasteOffsetCounter[0] * yOffset;
					MiddleTime				= MiddleTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					MiddleY				-= pasteOffsetCounter[0] * yOffset;
					EndTime				= EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					EndY				-= pasteOffsetCounter[0] * yOffset;
				}
			}
		}
		
		internal override Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel p	= chartControl.Panels[Panel];	// faster because no list search within each call
			
			int x			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble)  : chartControl.GetXByTime(Time);
			int mx			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int ex			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			
			int y			= p.GetYByValue(Y, ScaleJustification);
			int my			= p.GetYByValue(MiddleY, ScaleJustification);
			int ey			= p.GetYByValue(EndY, ScaleJustification);
			
			int right		= Math.Max(x, Math.Max(mx, ex));
			int left		= Math.Min(x, Math.Min(mx, ex));
			int lower		= Math.Max(y, Math.Max(my, ey));
			int higher		= Math.Min(y, Math.Min(my, ey));
			
			// Room is added above the topmost anchor for the level labels, which are drawn above
			// their lines.
			higher -= 2 * chartControl.textHeight;
			
			return new Rectangle(left, higher, right - left, lower - higher);
		}
		
		internal override int GetMaxBar() {
			return Math.Max(base.GetMaxBar(), Math.Max(EndBar, Math.Max(StartBar, MiddleBar)));
		}
		
		internal override DateTime GetMaxTime() {
			DateTime baseMax	= base.GetMaxTime();
			return new DateTime(Math.Max(baseMax.Ticks, Math.Max(EndTime.Ticks, Math.Max(Time.Ticks, MiddleTime.Ticks))));
		}

		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y) {
			// Hit-testing for the cursor reuses UpdateMoveMode. The current move mode is restored
			// afterwards so that hovering never changes an ongoing drag.
			Move saveMove = move;
			
			try {
				UpdateMoveMode(chartControl, x, y);
				if (move == Move.All) return Cursors.SizeAll;
				else return Cursors.SizeNESW;
			} finally { move = saveMove; }
		}

		internal bool MiddleAnchorDefined
		{
			get { return middleAnchorDefined; }
			set {
				middleAnchorDefined = value;
			}
		}
		
		/// <summary>
		/// Determines the bar index of the middle anchor point of the tool
		/// </summary>
		[XmlIgnore]
		public int MiddleBar
		{
			get { return (int) middleBarIntern; }
			set {
				// Setting a bar index clears middleTime to MinDate. This marks the bar as the
				// source of truth until UpdateBarTime recomputes the time.
				if (middleBarIntern == value)
					return;
				
				middleBarIntern		= value;
				middleTime			= Globals.MinDate;
			}
		}
		
		internal double middleBarDouble
		{
			get { return middleBarIntern; }
			set {
				if (middleBarIntern == value)
					return;
				
				middleBarIntern		= value;
				middleTime			= Globals.MinDate;
			}
		}
		
		/// <summary>
		/// Determines the bar relative to current bar of the middle anchor point of the tool
		/// </summary>
		[XmlIgnore]
		public int MiddleBarAgo
		{
			get { return CurrentBar - MiddleBar; }
			set {
				if (MiddleBar == CurrentBar - value)
					return;
				
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this))
						{
							ChartControl c = chartControl;
							chartControl.ChartObjects.Remove(this);
							MiddleBar			= CurrentBar - value;
							c.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines the time of the middle anchor point of the tool
		/// </summary>
		public DateTime MiddleTime
		{
			get { return middleTime; }
			set {
				middleTime = value;
				// Setting a time resets the bar to -1 for the same reason, so UpdateBarTime
				// re-derives the bar from this time.
				middleBarIntern = -1;
			}
		}
		
		/// <summary>
		/// Determines the Y-Value of the middle anchor point of the tool
		/// </summary>
		public double MiddleY
		{
			get { return middleY; }
			set { middleY = value; }
		}

		/// <summary>
		/// Name of the class for detailed formatting of NinjaScript drawing tools using IDrawObject.Name
		/// </summary>
		internal override string Name { get { return "Andrew's Pitchfork"; } }
		
		/// <summary>
		/// Checks if one of the anchor points is inside of bounds
		/// </summary>
		/// <param name="firstTimeOnChart"></param>
		/// <param name="lastTimeOnChart"></param>
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart)
				return true;

			if (firstTimeOnChart <= MiddleTime && MiddleTime <= lastTimeOnChart)
				return true;
			
			if (firstTimeOnChart <= EndTime && EndTime <= lastTimeOnChart)
				return true;
			
			// Make sure that at least one Anchor is on the chart
			if (Time <= firstTimeOnChart && lastTimeOnChart <= MiddleTime)
				return true;
			if (MiddleTime <= firstTimeOnChart && lastTimeOnChart <= Time)
				return true;
			
			if (MiddleTime <= firstTimeOnChart && lastTimeOnChart <= EndTime)
				return true;
			if (EndTime <= firstTimeOnChart && lastTimeOnChart <= MiddleTime)
				return true;
			
			// to catch middle-anchored items and 1-anchor items. middle-anchored items are treated as a fib retracement
			if (Time < MiddleTime.AddSeconds(EndTime.Subtract(MiddleTime).TotalSeconds/2) && firstTimeOnChart > Time)
				return true;
			if (Time > MiddleTime.AddSeconds(EndTime.Subtract(MiddleTime).TotalSeconds/2) && firstTimeOnChart < Time)
				return true;
			
			return false;
		}

		/// <summary>
		/// Checks if one of the anchor points is inside of bounds
		/// </summary>
		/// <param name="firstBarOnChart"></param>
		/// <param name="lastBarOnChart"></param>
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			if (firstBarOnChart <= StartBar && StartBar <= lastBarOnChart)
				return true;

			if (firstBarOnChart <= MiddleBar && MiddleBar <= lastBarOnChart)
				return true;
			
			if (firstBarOnChart <= EndBar && EndBar <= lastBarOnChart)
				return true;
			
			// Make sure that at least one Anchor is on the chart
			if (StartBar <= firstBarOnChart && lastBarOnChart <= MiddleBar)
				return true;
			if (MiddleBar <= firstBarOnChart && lastBarOnChart <= StartBar)
				return true;
			
			if (MiddleBar <= firstBarOnChart && lastBarOnChart <= EndBar)
				return true;
			if (EndBar <= firstBarOnChart && lastBarOnChart <= MiddleBar)
				return true;
			
			// to catch middle-anchored items and 1-anchor items. middle-anchored items are treated as a fib retracement
			if (StartBar < ((MiddleBar+EndBar)/2) && firstBarOnChart > StartBar)
				return true;
			if (StartBar > ((MiddleBar+EndBar)/2) && firstBarOnChart < StartBar)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Checks if this ChartObject should be drawn or not. Used to exclude ChartObjects from being drawn in certain cases.
		/// </summary>
		/// <param name="chartControl"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel p = chartControl.Panels[Panel];	// faster because no list search within each call
			
			// If all three anchors are above the panel, below it, or outside the painted time
			// range, the object cannot be hit, so the path is skipped.
			if ((Y < p.GetMin(ScaleJustification) && MiddleY < p.GetMin(ScaleJustification) && EndY < p.GetMin(ScaleJustification))
				|| (Y > p.GetMax(ScaleJustification) && MiddleY > p.GetMax(ScaleJustification) && EndY > p.GetMax(ScaleJustification))
				|| !chartControl.EquidistantBars && Time < chartControl.LastBarTimePainted.Subtract(chartControl.TimePainted) && MiddleTime < chartControl.LastBarTimePainted.Subtract(chartControl.TimePainted) && EndTime < chartControl.LastBarTimePainted.Subtract(chartControl.TimePainted)
				|| !chartControl.EquidistantBars && Time > chartControl.LastBarTimePainted && MiddleTime > chartControl.LastBarTimePainted && EndTime > chartControl.LastBarTimePainted)
				return false;
			
			using (GraphicsPath path = new GraphicsPath())
			{
				int x1					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble)  : chartControl.GetXByTime(Time);
				int mx1					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
				int ex					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
				
				int y1 					= p.GetYByValue(Y, ScaleJustification);
				int my1 				= p.GetYByValue(MiddleY, ScaleJustification);
				int ey					= p.GetYByValue(EndY, ScaleJustification);

				path.AddLine(x1, y1, mx1, my1);
				
				if (MiddleAnchorDefined)
					path.AddLine(mx1, my1, ex, ey);
				
				// A 10-pixel pen gives the thin anchor lines a 5-pixel grab margin on each side.
				using (Pen pen = new Pen(Color.Black, 10))
					return path.IsOutlineVisible(x, y, pen);
			}
		}

		/// <summary>
		/// Pen to be used to draw the anchor lines
		/// </summary>
		[XmlIgnore]
		public Pen Pen
		{
			get { return pen; }
			// The pen is stored as a clone, so later changes to the caller's pen do not affect
			// this tool.
			set { pen = Globals.Clone(value); }
		}
		
		/// <summary>
		/// Resets the current bar
		/// </summary>
		internal override void ResetBar()
		{
			base.ResetBar();
			// Only time-anchored middle points lose their bar index here. A middle point defined
			// by bar alone keeps its index, because otherwise it would have no source to rebuild
			// from.
			if (middleTime != Globals.MinDate)
				middleBarIntern = -1;
		}
		
		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			doc[Globals.ProductName]["Anchors"]["StartY"].InnerText		= Y.ToString();
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleY"));
			doc[Globals.ProductName]["Anchors"]["MiddleY"].InnerText		= MiddleY.ToString();
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndY"));
			doc[Globals.ProductName]["Anchors"]["EndY"].InnerText			= EndY.ToString();
			
			// time is needed in all circumstances
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			doc[Globals.ProductName]["Anchors"]["Time"].InnerText			= Time.ToString(CultureInfo.InvariantCulture);
			
			// needed for flexible equidistant setting
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleTime"));
			doc[Globals.ProductName]["Anchors"]["MiddleTime"].InnerText		= MiddleTime.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndTime"));
			doc[Globals.ProductName]["Anchors"]["EndTime"].InnerText		= EndTime.ToString(CultureInfo.InvariantCulture);

			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText = startBarDouble.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleBarDouble"));
			doc[Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText			= middleBarDouble.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndBarDouble"));
			doc[Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText		= endBarDouble.ToString(CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// Returns Information about this ChartObject formatted for Debug.Print(String)
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}' " +
				"MiddleTime='{4}' MiddleBar='{5}' MiddleY='{6:F2}' " +
				"EndTime='{7}' EndBar='{8}' EndY='{9:F2}'", Name,  Time, StartBar, Y, MiddleTime, MiddleBar, MiddleY, EndTime, EndBar, EndY);
		}

		internal override void UpdateBarTime(ChartControl chartControl, Bars bars)
		{
			base.UpdateBarTime(chartControl, bars);
			
			// Whichever of bar or time is still valid fills in the other one. If both are unset,
			// the middle anchor stays unresolved.
			if (MiddleBar < 0 && MiddleTime != Globals.MinDate)
				middleBarIntern = bars.GetBarIdxDoubleByTime(chartControl, MiddleTime);
			else if (MiddleBar >= 0 && MiddleTime == Globals.MinDate)
				middleTime = bars.GetTimeByBarIdxDouble(chartControl, middleBarDouble);
		}

		internal override void UpdateMoveMode(ChartControl chartControl, int x, int y) {
			ChartPanel p	= chartControl.Panels[Panel];	// faster because no list search within each call
			
			Point pt1		= new Point(chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble)  : chartControl.GetXByTime(Time), p.GetYByValue(Y, ScaleJustification));
			Point pt2		= new Point(chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime), p.GetYByValue(MiddleY, ScaleJustification));
			Point pt3		= new Point(chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime), p.GetYByValue(EndY, ScaleJustification));
			Point cursor	= new Point(x, y);

			double dist		= Distance(pt1, pt2);
			double dist2	= Distance(pt2, pt3);
			double dist3	= Distance(cursor, pt1);
			double dist4	= Distance(cursor, pt2);
			double dist5	= Distance(cursor, pt3);

			// If the anchors are more than three sensitivities apart, a hit means being within
			// pointSensitivity pixels. When they are closer, a hit means being within a third of
			// their distance, so that nearby anchors stay separately grabbable. The start anchor
			// is checked first and wins ties.
			if ((dist > 3 * pointSensitivity && dist3 < pointSensitivity)
				|| (dist <= 3 * pointSensitivity && dist3 / dist < 1.0 / 3)) {
				move = Move.StartAnchor;
			} else if ((dist2 > 3 * pointSensitivity && dist5 < pointSensitivity) || (dist2 <= 3 * pointSensitivity && dist5 / dist2 < 1.0 / 3)) {
				move = Move.EndAnchor;
			} else if ((((dist > 3 * pointSensitivity && dist4 < pointSensitivity) || (dist <= 3 * pointSensitivity && dist4 / dist < 1.0 / 3))
					   && (dist2 > 3 * pointSensitivity && dist4 < pointSensitivity)) || (dist2 <= 3 * pointSensitivity && dist4 / dist2 < 1.0 / 3)) {
				move = Move.MiddleAnchor;
			} else {
				// Plot draws the middle and end anchors in the reverse roles: point 1 is the
				// middle anchor and point 2 is the end anchor. The start-to-middle segment is the
				// handle, and the middle-to-end segment is the base of the fork.
				move = Move.All;
			}
		}
		
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			if (chartControl.BarsArray.Length == 0)
				return;

			ChartPanel p = chartControl.Panels[Panel];	// faster because no list search within each call
			
			int x0		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble)  : chartControl.GetXByTime(Time);
			int x1		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int x2		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			
			int y0		= p.GetYByValue(Y, ScaleJustification);
			int y1		= p.GetYByValue(MiddleY, ScaleJustification);
			int y2		= p.GetYByValue(EndY, ScaleJustification);
			
			// The median line aims at the midpoint of the middle and end anchors. For example,
			// with x1 = 100 and x2 = 200, xSpan is 150.
			int xSpan	= (x1 + x2) / 2;
			int ySpan	= (y1 + y2) / 2;
			double ySpanValue = ((MiddleY + EndY) / 2);
			
			int sx0, sy0, sx, sy;
			double sySpanValue;
			
			// ModifiedSchiff moves the origin of the median to the midpoint of the start and
			// middle anchors. Schiff keeps the start x and only averages y. Standard starts at the
			// start anchor itself.
			if (CalculationMethod == CalculationMethod.ModifiedSchiff)
			{
				sx0 = (x0 + x1) / 2;
				sy0 = (y0 + y1) / 2;
				sySpanValue = (Y + MiddleY) / 2;
			}
			else if (CalculationMethod == CalculationMethod.Schiff)
			{
				sx0 = x0;
				sy0 = (y0 + y1) / 2;
				sySpanValue = (Y + MiddleY) / 2;
			}
			else
			{
				sx0 = x0;
				sy0 = y0;
				sySpanValue = Y;
			}
			// (sx, sy) is the direction vector of the median line. Every tine is drawn parallel to
			// it from its own base point.
			sx	= xSpan - sx0;
			sy	= ySpan - sy0;
			// sValue is the same direction expressed in price units. It lets the non-log branch
			// extend lines in value space instead of pixel space.
			double sValue = ySpanValue - sySpanValue;
			int sx1x2 = x1 - x2;
			int sy1y2 = y1 - y2;

			SmoothingMode oldSmooth = graphics.SmoothingMode;
			
			// only draw in case a middle anchor is not needed to stop drawing
			if (MiddleAnchorDefined)
			{
				// get the size of a 6 letter string plus room for the % sign
				Size textSize = graphics.MeasureString("XXX.XX%", chartControl.Font).ToSize();
				
				// display the levels
				for (int i = 0; i < Levels.Length; i++)
				{
					FibonacciLevel fibLevel = Levels[i];
					if (fibLevel.Active)
					{
						int deltaX, deltaY;
						double deltaValue;
						Point endPoint;
						
						brush.Color = fibLevel.Pen.Color;
						if (i == 0)
						{
							// first line is always a dash without a percent marking
							fibLevel.Pen.DashStyle = DashStyle.Dash;
							graphics.SmoothingMode = oldSmooth;
							graphics.DrawLine(AnchorPen, x0, y0, x1, y1);
						}
						else if (i == 1)
						{
							// second line connects the middle and end anchors without a percent marking
							graphics.SmoothingMode = SmoothingMode.AntiAlias;
							graphics.DrawLine(fibLevel.Pen, x1, y1, x2, y2); // draw only part of line
							graphics.SmoothingMode = oldSmooth;
						}
						else
						{
							// A level's value places its base point along the end-to-middle
							// segment. 0 is the end anchor, 1 is the middle anchor, and 0.5 is the
							// midpoint. For example, with x2 = 200, x1 = 100 and value 0.5, deltaX
							// is 150.
							deltaX = x2 + (int) (fibLevel.Value * sx1x2);
							deltaY = y2 + (int) (fibLevel.Value * sy1y2);
							
							deltaValue = EndY + (fibLevel.Value * (MiddleY - EndY));
							
							// if using log scaling, need to calculate end point on edge of panel like that
							if ((ScaleJustification == ScaleJustification.Right && p.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic)
								|| (ScaleJustification == ScaleJustification.Left && p.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic)
								|| (ScaleJustification == ScaleJustification.Overlay && p.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic))
							{
								endPoint = GetEndPointOutsidePanelNT65(chartControl, deltaX, deltaY, deltaX + sx, deltaY + sy);
							}
							else
							{
								endPoint = GetEndPointOutsidePanelVal(chartControl, deltaX, deltaValue, deltaX + sx, deltaValue + sValue);
							}
							
							graphics.SmoothingMode = SmoothingMode.AntiAlias;
							// Level 2 is the median. It is drawn from the Schiff-adjusted origin
							// rather than from its base point, so the handle and median join.
							if (i == 2)
								graphics.DrawLine(fibLevel.Pen, sx0, sy0, endPoint.X, endPoint.Y); // draw only part of line
							else
								graphics.DrawLine(fibLevel.Pen, deltaX, deltaY, endPoint.X, endPoint.Y);
							graphics.SmoothingMode = oldSmooth;

							// display the percentage as a label on the pitchfork lines
							if (showText)
							{
								Point percentPoint = GetMarginPointForText(chartControl, deltaX, deltaY, endPoint.X, endPoint.Y, textSize);

								string percentValue = (fibLevel.Value*100).ToString("0.00") + "% ";
								graphics.DrawString(percentValue, chartControl.Font, brush, percentPoint.X, percentPoint.Y);							
							}
						}
					}
				}
			}
			else
			{
				graphics.DrawLine(AnchorPen, x0, y0, x1, y1);
			}
			
			graphics.SmoothingMode = oldSmooth;
			
			if (outline)
			{
				// Handles are 6×6 squares centered on each anchor. The end handle is hidden until
				// the middle anchor has been placed.
				graphics.FillRectangle(chartControl.axisBrush, x0 - 3, y0 - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x1 - 3, y1 - 3, 6, 6);
				if (MiddleAnchorDefined)
					graphics.FillRectangle(chartControl.axisBrush, x2 - 3, y2 - 3, 6, 6);
			}
		}
	}
}
