/*
 * A three-anchor chart channel. The start anchor comes from the base object (Time/StartBar/Y); the
 * middle and end anchors are held here. Each anchor is kept as a bar position, as a time, or as
 * both. Setting one form puts the other back to its sentinel (-1 or Cbi.Globals.MinDate), and
 * UpdateBarTime and ResetBar later fill in the missing form from the bars. Every active level
 * draws a line parallel to the start→middle segment, shifted by the level value times the
 * start→end vector. Plot, the hit tests, the bounds and the cursor logic all turn anchors into
 * pixels: by bar position when the chart uses equidistant bars, otherwise by time. SetAnchorsInXml
 * and GetAnchorsFromXml carry anchors through XML for copy and paste.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// A chart trend channel, which draws stock or commodities support and resistance on a chart
	/// </summary>
	public class ChartTrendChannel : ChartObject, IDrawObject, ITrendChannel
	{
        #region Variables

        /// <summary>
        /// Copied as-is by Clone and not otherwise read in this class.
        /// </summary>
        internal string currentSettings = "Default";
        /// <summary>
        /// Middle and end bar positions use -1 to mean "not resolved yet". The matching time field
        /// uses Cbi.Globals.MinDate to mean the same, and the setters keep the two forms in step by
        /// clearing the other one.
        /// </summary>
        private double endBarIntern = -1;
		private double endY;
		private DateTime endTime = Cbi.Globals.MinDate;
		/// <summary>
		/// Read by Plot, IsOutlineVisible and both IsAnchorOnChart overloads to stretch each level
		/// line past its start-side or middle-side endpoint.
		/// </summary>
		private bool extendLeft;
		private bool extendRight;
		private double middleY;
		internal double orgEndY;
		internal double orgMiddleY;
		private double middleBarIntern = -1;
		/// <summary>
		/// When false, Plot draws only level 0 and stops before any other level.
		/// </summary>
		private bool middleDefined = true;
		private DateTime middleTime = Cbi.Globals.MinDate;
		internal double orgEndBarDouble = -1;
		internal DateTime orgEndTime = Cbi.Globals.MinDate;
		internal double orgMiddleBarDouble = -1;
		internal DateTime orgMiddleTime = Cbi.Globals.MinDate;
		/// <summary>
		/// Ten level slots. Value 0.0 is the line through the start and middle anchors. Value 1.0
		/// is shifted by the whole start→end vector, so it starts at the end anchor and runs to end
		/// + (middle − start). The remaining eight slots use the default FibonacciLevel
		/// constructor.
		/// </summary>
		internal FibonacciLevel[] levels = 
		{
			new FibonacciLevel(0.0, Color.FromKnownColor(KnownColor.Blue)),
			new FibonacciLevel(1.0, Color.FromKnownColor(KnownColor.Blue)),
			new FibonacciLevel(),
			new FibonacciLevel(),
			new FibonacciLevel(),
			new FibonacciLevel(),
			new FibonacciLevel(),
			new FibonacciLevel(),
			new FibonacciLevel(),
			new FibonacciLevel()
		};
		/// <summary>
		/// Set by UpdateMoveMode to the anchor under the pointer, or to All when no anchor is close
		/// enough.
		/// </summary>
		internal Move move = Move.All;
		#endregion

		#region Constructors & Overrides

		/// <summary>
		/// Default constructor
		/// </summary>
		public ChartTrendChannel()
		{
			drawTypeInt	= DrawType.TrendChannel;
		}

		/// <summary>
		/// ChartTrendChannel constructor
		/// </summary>
		public ChartTrendChannel(int panel, bool autoScale, int startBar, double startY, int middleBar, double middleY, int endBar, double endY)
		:
			base(panel, autoScale, startBar, startY)
		{
			// The middle bar is written straight into the field, since middleTime already holds
			// the MinDate sentinel. The end bar goes through endBarDouble, which clears endTime.
			// Both times stay unset until UpdateBarTime derives them from the bars.
			drawTypeInt		= DrawType.TrendChannel;
			middleBarIntern	= middleBar;
			MiddleY			= middleY;
			endBarDouble		= endBar;
			EndY			= endY;
		}

		/// <summary>
		/// ChartTrendChannel constructor
		/// </summary>
		public ChartTrendChannel(int panel, bool autoScale, DateTime startTime, double startY, DateTime middleTime, double middleY, DateTime endTime, double endY)
		:
			base(panel, autoScale, startTime, startY)
		{
			drawTypeInt = DrawType.TrendChannel;
			// Setting MiddleTime and EndTime through their setters puts both bar positions back to
			// -1, so UpdateBarTime must resolve them from the bars before bar-based drawing.
			MiddleTime	= middleTime;
			MiddleY		= middleY;
			EndTime		= endTime;
			EndY		= endY;
		}


		/// <summary>
		/// Clones the ChartTrendChannel object
		/// </summary>
		public override object Clone()
		{
			// The clone is built from the times, so its middle and end bar positions start at -1
			// through the time setters.
			ChartTrendChannel chartTrendChannel	= new ChartTrendChannel(Panel, AutoScale, Time, Y, MiddleTime, MiddleY, EndTime, EndY);
			chartTrendChannel.AttachedTo		= AttachedTo;
			chartTrendChannel.currentSettings	= currentSettings;
			chartTrendChannel.drawnByScript		= drawnByScript;
			chartTrendChannel.ExtendLeft		= ExtendLeft;
			chartTrendChannel.ExtendRight		= ExtendRight;
			chartTrendChannel.Locked			= Locked;
			chartTrendChannel.MiddleDefined		= MiddleDefined;
			// Array.Clone copies only references, so each slot is then replaced with its own Clone
			// result. Otherwise the two objects would share, and Dispose, the same level
			// instances.
			chartTrendChannel.Levels			= (FibonacciLevel[]) Levels.Clone();
			for (int i = 0; i < Levels.Length; i++)
				chartTrendChannel.Levels[i] = (FibonacciLevel) Levels[i].Clone();
			chartTrendChannel.Tag				= Tag;
            return chartTrendChannel;
		}

        /// <summary>
        /// The argument must be a ChartTrendChannel. The as-cast yields null for any other type,
        /// and the first property assignment then throws.
        /// </summary>
        public override void CopyGlobalPropertiesTo(ChartObject chartObject)
        {
            base.CopyGlobalPropertiesTo(chartObject);
            ChartTrendChannel t = chartObject as ChartTrendChannel;
            t.MiddleDefined = MiddleDefined;
            t.MiddleTime = MiddleTime;
            t.MiddleY = MiddleY;
            t.EndTime = EndTime;
            t.EndY = EndY;
            t.ExtendLeft = ExtendLeft;
            t.ExtendRight	= ExtendRight;
			// The levels are copied the same way as in Clone, with the array cloned first and then
			// each element cloned.
			t.Levels		= (FibonacciLevel[]) Levels.Clone();
			for (int i = 0; i < Levels.Length; i++)
				t.Levels[i] = (FibonacciLevel) Levels[i].Clone();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // Dispose FibonacciLevels
            foreach (FibonacciLevel l in Levels)
                l.Dispose();
        }
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the first anchor bar number counting back from most recent bar
		/// </summary>
		[XmlIgnore]
		public int Anchor1BarsAgo
		{
			// The count runs back from the newest bar. For example, CurrentBar 100 and StartBar 95
			// give 5.
			get { return CurrentBar - StartBar; }

			set
			{
				// Assigning the bars-ago value the anchor already has changes nothing.
				if (StartBar == CurrentBar - value)
					return;

				// The new value is applied only when drawnByScript is set and the object is
				// currently in the chart's collection. In every other case the assignment is
				// silently dropped.
				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this) == true)
						{
							// The control is held in a local before Remove, so the object is added
							// back to the same collection it was taken from. All three steps run
							// under the collection's lock.
							ChartControl tempChartControl = chartControl;

							chartControl.ChartObjects.Remove(this);
							StartBar = CurrentBar - value;
							tempChartControl.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the second anchor bar number counting back from most recent bar
		/// </summary>
		[XmlIgnore]
		public int Anchor2BarsAgo
		{
			// Same remove-change-re-add pattern as Anchor1BarsAgo, applied to MiddleBar.
			get { return CurrentBar - MiddleBar; }

			set
			{
				if (MiddleBar == CurrentBar - value)
					return;

				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this) == true)
						{
							ChartControl tempChartControl = chartControl;

							chartControl.ChartObjects.Remove(this);
							MiddleBar = CurrentBar - value;
							tempChartControl.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the third anchor bar number counting back from most recent bar
		/// </summary>
		[XmlIgnore]
		public int Anchor3BarsAgo
		{
			// Same pattern as Anchor1BarsAgo, applied to EndBar.
			get { return CurrentBar - EndBar; }

			set
			{
				if (EndBar == CurrentBar - value)
					return;

				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this) == true)
						{
							ChartControl tempChartControl = chartControl;

							chartControl.ChartObjects.Remove(this);
							EndBar = CurrentBar - value;
							tempChartControl.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the first anchor
		/// </summary>
		public double Anchor1Y
		{
			// The AnchorN properties are aliases. Anchor1 maps to the base Y/Time, Anchor2 to the
			// middle anchor and Anchor3 to the end anchor. The time aliases therefore also reset
			// the matching bar position.
			get { return Y; }
			set { Y = value; }
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the second anchor
		/// </summary>
		public double Anchor2Y
		{
			get { return MiddleY; }
			set { MiddleY = value; }
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the third anchor
		/// </summary>
		public double Anchor3Y
		{
			get { return EndY; }
			set { EndY = value; }
		}

		/// <summary>
		/// Gets or sets the time of the first anchor
		/// </summary>
		public DateTime Anchor1Time
		{
			get { return Time; }
			set { Time = value; }
		}

		/// <summary>
		/// Gets or sets the time of the second anchor
		/// </summary>
		public DateTime Anchor2Time
		{
			get { return MiddleTime; }
			set { MiddleTime = value; }
		}

		/// <summary>
		/// Gets or sets the time of the third anchor
		/// </summary>
		public DateTime Anchor3Time
		{
			get { return EndTime; }
			set { EndTime = value; }
		}

        /// <summary>
        /// Gets or sets the end bar array position number
        /// </summary>
        [XmlIgnore]
        public int EndBar
        {
            // The cast truncates a fractional position, so 12.7 reads as 12.
            get { return (int)endBarIntern; }
            set
            {
                // A changed bar puts endTime back to MinDate, so UpdateBarTime later recomputes
                // the time from the bar.
                if (endBarIntern != value)
                {
                    endBarIntern = value;
                    endTime = Cbi.Globals.MinDate;
                }
            }
        }

       	/// <summary>
       	/// Keeps the exact fractional position used in equidistant-bar mode. It compares the full
       	/// double, unlike EndBar, which accepts only whole bars.
       	/// </summary>
       	internal double endBarDouble
		{
			get { return endBarIntern; }
			set
			{
				if (endBarIntern != value)
				{
					endBarIntern	= value;
					endTime			= Cbi.Globals.MinDate;
				}
			}
		}

	   	/// <summary>
		/// Gets or sets the end bar number counting back from most recent bar
		/// </summary>
		[XmlIgnore]
		public int EndBarsAgo
		{
			// Reads and writes the same value as Anchor3BarsAgo.
			get { return CurrentBar - EndBar; }

			set
			{
				if (EndBar == CurrentBar - value)
					return;

				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this) == true)
						{
							ChartControl tempChartControl = chartControl;

							chartControl.ChartObjects.Remove(this);
							EndBar = CurrentBar - value;
							tempChartControl.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the end time of a chart object
		/// </summary>
		public DateTime EndTime
		{
			get { return endTime; }
			set
			{
				// The bar position is reset even when the same time is assigned again.
				endTime = value;
				endBarIntern = -1;
			}
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the end of the chart object
		/// </summary>
		public double EndY
		{
			get { return endY; }
			set { endY = value; }
		}

		/// <summary>
		/// Gets or sets whether to extend the left of the trend channel
		/// </summary>
		public bool ExtendLeft
		{
			get { return extendLeft; }
			set { extendLeft = value; }
		}

		/// <summary>
		/// Gets or sets whether to extend the right of the trend channel
		/// </summary>
		public bool ExtendRight
		{
			get { return extendRight; }
			set { extendRight = value; }
		}

		#region GetAnchorsFromXml

		/// <summary>
		/// Reads anchors from the Anchors element under the product-name root. The prices are
		/// parsed with the current culture, matching SetAnchorsInXml, which writes them with the
		/// current culture. Bar positions and times use the invariant culture on both sides.
		/// </summary>
		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Data.Bars newBaseBars)
		{
            Y       = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText);
			MiddleY = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["MiddleY"].InnerText);
			EndY    = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText);
            
            // Equidistant charts place the object by bar position, other charts by time. Only the
            // form in use is loaded.
            if (chartControl.EquidistantBars)
            {
                double startBarDouble_ = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
                double middleBarDouble_ = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText, CultureInfo.InvariantCulture);
                double endBarDouble_ = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, CultureInfo.InvariantCulture);

                // The spacing between anchors is kept. For example, start 100, middle 110 and end
                // 120, pasted where the stored Time maps to bar 40, give 40, 50 and 60.
                double barsRange = endBarDouble_ - startBarDouble_;
                double barsRange1 = middleBarDouble_ - startBarDouble_;
                // Without a non-empty target bar series, the stored bar positions are used
                // unchanged.
                if (newBaseBars != null
                    && newBaseBars.Count > 0)
                {
                    startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
                    middleBarDouble = startBarDouble + barsRange1;
                    endBarDouble = startBarDouble + barsRange;
                }
                else
                {
                    startBarDouble = startBarDouble_;
                    endBarDouble = endBarDouble_;
                    middleBarDouble = middleBarDouble_;
                }
            }
            else
            {
                Time = DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);
                MiddleTime = DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["MiddleTime"].InnerText, CultureInfo.InvariantCulture);
                EndTime = DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText, CultureInfo.InvariantCulture);
            }
        
            // Try to increment paste offset if desired and there's enough room so the object won't go off the chart, otherwise stay put
			if (chartControl.EquidistantBars)
			{
				// pasteOffsetCounter[0] is shared with the caller, so repeated pastes of the same
				// stored anchors shift further each time. With counter 2 and yOffset 0.5, each
				// anchor's bar + 2 must stay below maxBars and each price − 1.5 must stay above
				// yMin. If so, the counter becomes 3, the bars move +3 and the prices drop 1.5.
				if (incrementOffset && startBarDouble + pasteOffsetCounter[0] < maxBars && Y - (pasteOffsetCounter[0] + 1) * yOffset > yMin 
					&& middleBarDouble + pasteOffsetCounter[0] < maxBars && MiddleY - (pasteOffsetCounter[0] + 1) * yOffset > yMin
					&& endBarDouble + pasteOffsetCounter[0] < maxBars && EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin)
				{
					pasteOffsetCounter[0]++;
					startBarDouble		+= pasteOffsetCounter[0];
					Y			-= (pasteOffsetCounter[0] * yOffset);
					middleBarDouble		+= pasteOffsetCounter[0];
					MiddleY		-= (pasteOffsetCounter[0] * yOffset);
					endBarDouble		+= pasteOffsetCounter[0];
					EndY		-= (pasteOffsetCounter[0] * yOffset);
				}
			}
			else
			{
				// In time mode one offset step is estimatedFutureBarTimeDiff seconds. With a diff
				// of 60 and the counter moving from 2 to 3, each anchor time moves 180 seconds
				// later, provided each shifted time stays before maxTime and each price stays
				// above yMin.
				if (incrementOffset && Time.AddSeconds((double)(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime && Y - (pasteOffsetCounter[0] + 1) * yOffset > yMin 
					&& MiddleTime.AddSeconds((double)(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime && MiddleY - (pasteOffsetCounter[0] + 1) * yOffset > yMin
					&& EndTime.AddSeconds((double)(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime && EndY - (pasteOffsetCounter[0] + 1) * yOffset > yMin)
				{
					pasteOffsetCounter[0]++;
					this.Time	= Time.AddSeconds((double)(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
					Y	    -= (pasteOffsetCounter[0] * yOffset);
					// MiddleTime and EndTime go through their setters, so both bar positions drop
					// to -1 and need resolving again.
					MiddleTime	= MiddleTime.AddSeconds((double)(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
					MiddleY -= (pasteOffsetCounter[0] * yOffset);
					EndTime		= EndTime.AddSeconds((double)(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
					EndY	-= (pasteOffsetCounter[0] * yOffset);
				}
			}
		}
		#endregion
		
		#region SetAnchorsInXml

		/// <summary>
		/// Appends child elements to an existing Anchors element. Both the time form and the bar
		/// form are written, so GetAnchorsFromXml can use whichever the target chart needs.
		/// </summary>
		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText = Y.ToString();
			
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["MiddleY"].InnerText = MiddleY.ToString();
			
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndY"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndY"].InnerText = EndY.ToString();

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText = Time.ToString(CultureInfo.InvariantCulture);

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleTime"));
			doc[Cbi.Globals.ProductName]["Anchors"]["MiddleTime"].InnerText = MiddleTime.ToString(CultureInfo.InvariantCulture);
			
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndTime"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndTime"].InnerText = EndTime.ToString(CultureInfo.InvariantCulture);

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText = startBarDouble.ToString(CultureInfo.InvariantCulture);

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText = middleBarDouble.ToString(CultureInfo.InvariantCulture);

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText = endBarDouble.ToString(CultureInfo.InvariantCulture);
		}
		#endregion

		#region Utility

		/// <summary>
		/// Returns a rectangle for clipping
		/// </summary>
		internal virtual Rectangle GetBounds(ChartControl chartControl)
		{
			// Encloses the parallelogram of the three anchors plus a fourth corner, middle + end −
			// start. For example, start (0,0), middle (10,5) and end (0,20) give a fourth corner
			// of (10,25) and a 10×25 rectangle at (0,0). Level lines with values outside 0..1, or
			// extended lines, can reach beyond it.
			ChartPanel panel	= chartControl.Panels[Panel];
			int x				= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int middleX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int endX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int y				= panel.GetYByValue(Y, this.ScaleJustification);
			int boundY			= panel.GetYByValue(MiddleY, this.ScaleJustification);
			int endY			= panel.GetYByValue(EndY, this.ScaleJustification);
			
			int x2				= middleX - x + endX;
			int y2				= boundY - y + endY;

			int maxX	= Math.Max(x, Math.Max(middleX, Math.Max(endX, x2)));
			int minX	= Math.Min(x, Math.Min(middleX, Math.Min(endX, x2)));
			int maxY	= Math.Max(y, Math.Max(boundY, Math.Max(endY, y2)));
			int minY	= Math.Min(y, Math.Min(boundY,(Math.Min(endY, y2))));
			
			return new Rectangle(minX, minY, maxX - minX, maxY - minY);
		}

		internal override int GetMaxBar()
		{
			// Only the three anchors count here. The derived fourth corner is not included.
			return Math.Max(EndBar, Math.Max(this.StartBar, MiddleBar));
		}

		internal override DateTime GetMaxTime()
		{
			DateTime dt	= EndTime;
			// The latest of the three anchor times, compared by ticks.
			return new DateTime(Math.Max(dt.Ticks, Math.Max(this.Time.Ticks, MiddleTime.Ticks)));
		}

		/// <summary>
		/// Returns the appropriate resize/move cursor for a given mouse position
		/// </summary>
		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
		{
			// Without a panel there is no way to place the anchors, so the general move cursor is
			// returned.
			ChartPanel panel = chartControl.Panels[Panel];
			if (panel == null)
				return Cursors.SizeAll;
            
            
            int startX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
            int startY          = panel.GetYByValue(Y, this.ScaleJustification);

            int middleX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
            int middleY         = panel.GetYByValue(this.middleY, this.ScaleJustification);

			int endX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int endY            = panel.GetYByValue(EndY, this.ScaleJustification);

            Point p				= new Point(startX, startY);
			Point p1			= new Point(middleX, middleY);
            Point p2			= new Point(endX, endY);
            Point p3			= new Point(x, y);

            // The pointer must be within pointSensitivity of an anchor to get a resize cursor.
            // Anywhere else the object is moved as a whole.
            if (Distance(p3, p) >= pointSensitivity && Distance(p3, p1) >= pointSensitivity && Distance(p3, p2) >= pointSensitivity)
                return Cursors.SizeAll;

            // The centre of the parallelogram is found by averaging its four corners. A pointer
            // above-left or below-right of that centre gets the NW-SE cursor. For example, with
            // centre (50,50), a pointer at (40,30) gets NWSE and one at (60,30) gets NESW.
            Point p4			= new Point(p2.X + p1.X - p.X, p2.Y + p1.Y - p.Y);
            int minX			= (p.X + p1.X + p2.X + p4.X) / 4;
            int minY			= (p.Y + p1.Y + p2.Y + p4.Y) / 4;

			if (x < minX && y < minY || x > minX && y > minY)
				return Cursors.SizeNWSE;
			else
				return Cursors.SizeNESW;
		}

		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			DateTime minTime, maxTime, startXtime;
			// The fourth corner in time: EndTime plus the start→middle span.
			startXtime	= EndTime.Add(MiddleTime.Subtract(Time));
			minTime		= new DateTime(Math.Min(Time.Ticks, Math.Min(MiddleTime.Ticks, Math.Min(EndTime.Ticks, startXtime.Ticks))));
			maxTime		= new DateTime(Math.Max(Time.Ticks, Math.Max(MiddleTime.Ticks, Math.Max(EndTime.Ticks, startXtime.Ticks))));
			// make sure the lowest start time is <= lastTimeOnChart and the highest end time is >= firstTimeOnChart.

			if (firstTimeOnChart	<= Time			&& Time			<= lastTimeOnChart)					// Start Y Anchor is within chart bars
				return true;
			if (firstTimeOnChart	<= MiddleTime	&& MiddleTime	<= lastTimeOnChart)					// Middle Y Anchor is within chart bars
				return true;
			if (firstTimeOnChart	<= EndTime		&& EndTime		<= lastTimeOnChart)					// End Y Anchor is within chart bars
				return true;
			if (minTime				<= firstTimeOnChart && lastTimeOnChart <= maxTime)					// The chart object covers the whole visible range										
				return true;
			if (minTime < firstTimeOnChart && maxTime < lastTimeOnChart && ExtendRight)				// The right end is extended to the right
				return true;
			if (minTime > lastTimeOnChart && maxTime > lastTimeOnChart && ExtendLeft)				// The left end is extended to the left
				return true;
			return false;																	// This object is out of sight
		}

		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			// The fourth corner in bars. For example, start 10, middle 20 and end 15 give 25.
			int fourthBar	= (this.EndBar + (MiddleBar - StartBar));
			int minBar		= Math.Min(StartBar, Math.Min(MiddleBar, Math.Min(EndBar, fourthBar)));
			int maxBar		= Math.Max(StartBar, Math.Max(MiddleBar, Math.Max(EndBar, fourthBar)));

			// Same cases as the time overload, with an added direct check of the fourth corner.
			if (firstBarOnChart <= this.StartBar	&& this.StartBar   <= lastBarOnChart)	// Start Y Anchor is within chart bars
				return true;
			if (firstBarOnChart <= this.MiddleBar	&& this.MiddleBar  <= lastBarOnChart)	// Middle Y Anchor is within chart bars
				return true;
			if (firstBarOnChart <= this.EndBar		&& this.EndBar     <= lastBarOnChart)	// End Y Anchor is within chart bars
				return true;
			if (firstBarOnChart <= fourthBar		&& fourthBar       <= lastBarOnChart)	// Fourth corner is within chart bars
				return true;
			if (minBar <= firstBarOnChart && lastBarOnChart <= maxBar)						// The chart object covers the whole visible range
				return true;
			if (minBar < firstBarOnChart && maxBar < lastBarOnChart && ExtendRight)	// The right end is extended to the right
				return true;
			if (minBar > lastBarOnChart && maxBar > lastBarOnChart && ExtendLeft)	// The left end is extended to the left
				return true;
			return false;																	// This object is out of sight
		}

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel	= chartControl.Panels[Panel];
			// Lines get a 10-pixel tolerance. The anchors themselves are hit within 4 pixels.
			int sensitivity		= 10;

			int x1		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int y1		= panel.GetYByValue(Y, this.ScaleJustification);
			int x2		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int y2		= panel.GetYByValue(MiddleY, this.ScaleJustification);
			int x3		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int y3		= panel.GetYByValue(EndY, this.ScaleJustification);
            // dx1/dy1 is the start→end shift used to place each level. dx2/dy2 is the start→middle
            // direction that every level line runs along.
            double dx1	= x3 - x1, dx2	= x2 - x1;
            double dy1	= y3 - y1, dy2	= y2 - y1;
			double r1	= Math.Sqrt(Math.Pow(x - x1, 2) + Math.Pow(y - y1, 2));
			double r2	= Math.Sqrt(Math.Pow(x - x2, 2) + Math.Pow(y - y2, 2));
			double r3	= Math.Sqrt(Math.Pow(x - x3, 2) + Math.Pow(y - y3, 2));

			if (r1 <= 4 || r2 <= 4 || r3 <= 4) // mouse position near end points
				return true;

			for (int i = 0; i < Levels.Length; i++)
			{
				FibonacciLevel level = Levels[i];

				if (!level.Active)
					continue;
                    
				// Level endpoints are placed exactly as in Plot: the start and middle anchors,
				// each moved by the level value times the start→end shift.
				int x10	= x1 + (int)(dx1 * level.Value);
				int y10 = y1 + (int)(dy1 * level.Value);
				int x20	= x2 + (int)(dx1 * level.Value);
				int y20	= y2 + (int)(dy1 * level.Value);

				// The prices of the level's two endpoints, computed for the value-based extension
				// helper. On logarithmic scales the pixel-based helper is used instead.
				double newEndY1 = Y + (EndY - Y) * level.Value;
				double newEndY2 = MiddleY + (EndY - Y) * level.Value;
				Point pt1;
				if (ExtendLeft)
				{
					// ExtendLeft extends in the direction from the middle-side endpoint through
					// the start-side endpoint. The helper's result replaces the start-side end.
					if ((ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic
						|| (ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic)
						|| (ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)))
						pt1 = this.GetEndPointOutsidePanelNT65(chartControl, x20, y20, x10, y10);
					else
                        pt1 = this.GetEndPointOutsidePanelVal(chartControl, x20, newEndY2, x10, newEndY1);
				}
				else
					pt1 = new Point(x10, y10);

				Point pt2;
				if (ExtendRight)
				{
					// ExtendRight mirrors ExtendLeft, extending from the start-side endpoint
					// through the middle-side one to replace the middle-side end.
					if ((ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic
						|| (ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic)
						|| (ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)))
						pt2 = this.GetEndPointOutsidePanelNT65(chartControl, x10, y10, x20, y20);
					else
                        pt2 = this.GetEndPointOutsidePanelVal(chartControl, x10, newEndY1, x20, newEndY2);
				}
				else
					pt2 = new Point(x20, y20);

				// look for vertical line
				if (dx2 == 0)
				{
					// When start and middle share an x, every level is vertical. The pointer must
					// be within the tolerance in x and strictly between the line's ends in y.
					if (x > pt1.X - sensitivity && x < pt1.X + sensitivity
						&& Math.Min(pt1.Y, pt2.Y) < y && y < Math.Max(pt1.Y, pt2.Y))
						return true;
				}
				// look for horizontal line
				else if (dy2 == 0)
				{
					// When start and middle share a y, every level is horizontal, so the test
					// swaps axes.
					if (y > pt1.Y - sensitivity && y < pt1.Y + sensitivity
						&& Math.Min(pt1.X, pt2.X) < x && x < Math.Max(pt1.X, pt2.X))
						return true;
				}
				// look for slope
				else
				{
					// Distance is measured along the axis where the line changes less. For dx2 100
					// and dy2 20, the expected y at the pointer is pt1.Y + (x − pt1.X)·0.2, and a
					// hit needs a gap under 10 pixels with x strictly between the ends. Steep
					// lines measure along x instead.
					if (Math.Abs(dx2) > Math.Abs(dy2) 
						&& Math.Abs(y - (pt1.Y + (x - pt1.X) * (dy2 / dx2))) < sensitivity
						&& Math.Min(pt1.X, pt2.X) < x && x < Math.Max(pt1.X, pt2.X))
						return true;
					else if (Math.Abs(dx2) <= Math.Abs(dy2)
						&& Math.Abs(x - (pt1.X + (y - pt1.Y) * (dx2 / dy2))) < sensitivity
						&& Math.Min(pt1.Y, pt2.Y) < y && y < Math.Max(pt1.Y, pt2.Y))
						return true;
				}
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Gets or sets the channel levels
		/// </summary>
		public FibonacciLevel[] Levels
		{
			// Replaces the whole array reference. Clone and CopyGlobalPropertiesTo assign
			// per-object copies through it.
			get { return levels; }
			set { levels = value; }
		}

		/// <summary>
		/// Gets or sets the middle bar array position number
		/// </summary>
		[XmlIgnore]
		public int MiddleBar
		{
			// The setter compares the truncated value. Setting 12 while the stored value is 12.5
			// is a no-op and keeps 12.5 with its time.
			get { return (int) middleBarIntern; }

			set
			{
				if ((int) middleBarIntern == value)
					return;

				middleBarIntern	= value;
				// Clearing the time makes UpdateBarTime recompute it from the new bar.
				middleTime		= Cbi.Globals.MinDate;
			}
		}

       	internal double middleBarDouble
		{
			get { return middleBarIntern; }
			set
			{
				if (middleBarIntern != value)
				{
					middleBarIntern	= value;
					middleTime		= Cbi.Globals.MinDate;
				}
			}
		}
        
		/// <summary>
		/// Gets or sets the middle bar number counting back from most recent bar
		/// </summary>
		[XmlIgnore]
		public int MiddleBarAgo
		{
			// Same remove-change-re-add pattern as Anchor1BarsAgo.
			get { return this.CurrentBar - MiddleBar; }

			set
			{
				if (MiddleBar == this.CurrentBar - value)
					return;

				if (drawnByScript != null)
				{
					lock(chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this) == true)
						{
							ChartControl tempChartControl = chartControl;

							chartControl.ChartObjects.Remove(this);
							MiddleBar = CurrentBar - value;
							tempChartControl.ChartObjects.Add(this);
						}
					}
				}
			}

		}

		internal bool MiddleDefined
		{
			get { return middleDefined; }
			set { middleDefined = value; }
		}

        /// <summary>
        /// Gets or sets the middle time of a chart object
        /// </summary>
        public DateTime MiddleTime
        {
            get { return middleTime; }
            set
            {
                middleTime = value;
                // The bar position is reset to -1 on every assignment, so UpdateBarTime resolves
                // it from the new time.
                middleBarIntern = -1;
            }
        }

		/// <summary>
		/// Gets or sets the Y coordinate of the middle of the chart object
		/// </summary>
		public double MiddleY
		{
			get { return middleY; }
			set { middleY = value; }
		}

		#endregion

		#region Drawing

		internal override string Name
		{
			// Also used as the Name field of ToString.
			get { return "Trend Channel"; }
		}

		/// <summary>
		/// Draws one line per active level. For example, with start (100,200), middle (200,150) and
		/// end (100,300) in pixels, level 0.5 gives dx1 0 and dy1 100, so its line runs from
		/// (100,250) to (200,200).
		/// </summary>
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			SmoothingMode oldSmoothingMode	= graphics.SmoothingMode;
			ChartPanel panel				= chartControl.Panels[Panel];
			int x1							= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int x2							= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int x3							= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			int y1							= panel.GetYByValue(Y, this.ScaleJustification);
			int y2							= panel.GetYByValue(MiddleY, this.ScaleJustification);
			int y3							= panel.GetYByValue(EndY, this.ScaleJustification);
            double dx1						= x3 - x1;
            double dy1						= y3 - y1;

			for (int i = 0; i < Levels.Length; i++)
			{
				// Returning here also ends the outline drawing for later levels. The smoothing
				// mode is already restored after each line.
				if (!MiddleDefined && i > 0)
					return;

				if (!Levels[i].Active)
					continue;

				FibonacciLevel level = Levels[i];

				int x10	= x1 + (int)(dx1 * level.Value);
				int y10 = y1 + (int)(dy1 * level.Value);
				int x20	= x2 + (int)(dx1 * level.Value);
				int y20	= y2 + (int)(dy1 * level.Value);
				int startX = x10;
				int startY = y10;
				int endX = x20;
				int endY = y20;

				if (ExtendLeft)
				{
					// The linear-scale branch passes the same segment in reversed direction, in
					// prices. newEndY1 is the middle-side price, and adding Y − MiddleY gives the
					// start-side price. x20 + deltaX1 equals x10.
					int deltaX1			= x10 - x20;
					int deltaY1			= y10 - y20;
					double deltaY2		= Y - MiddleY;
					double newEndY1		= MiddleY + (EndY - Y) * level.Value;
					Point pt;

					if ((ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic
						|| (ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic)
						|| (ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)))
					{
						// On logarithmic scales the segment is passed in pixel coordinates
						// instead, from the middle-side endpoint toward the start-side one.
						pt = this.GetEndPointOutsidePanelNT65(chartControl, x20, y20, x20 + deltaX1, y20 + deltaY1);
						startX = pt.X; startY = pt.Y;
					}
					else
					{
						pt = this.GetEndPointOutsidePanelVal(chartControl, x20, newEndY1, x20 + deltaX1, newEndY1 + deltaY2);
						startX = pt.X; startY = pt.Y;
					}
				}

				if (ExtendRight)
				{
					// Mirror of the left case, from the start-side endpoint toward the middle-side
					// one. newEndY1 here is the start-side price.
					int deltaX1			= x20 - x10;
					int deltaY1			= y20 - y10;
					double deltaY2		= MiddleY - Y;
					double newEndY1 = Y + (EndY - Y) * level.Value;
					Point pt;
					if ((ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic
						|| (ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic)
						|| (ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)))
					{
						pt = this.GetEndPointOutsidePanelNT65(chartControl, x10, y10, x10 + deltaX1, y10 + deltaY1);
						endX = pt.X; endY = pt.Y;
					}
					else
					{
						pt = this.GetEndPointOutsidePanelVal(chartControl, x10, newEndY1, x10 + deltaX1, newEndY1 + deltaY2);
						endX = pt.X; endY = pt.Y;
					}
				}

				// Antialiasing is switched on only for the line and then restored, so the anchor
				// squares are filled with the caller's mode.
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawLine(level.Pen, startX, startY, endX, endY);
				graphics.SmoothingMode = oldSmoothingMode;

				// Handle sizes mark what each point is. Level 0 shows 8-pixel squares at the start
				// and middle anchors. Level 1 shows an 8-pixel square at the end anchor and a
				// 6-pixel one at the derived corner. Other levels use 6-pixel squares.
				if (outline)
				{
					// Drawing the anchors
					if (i == 0)
					{
						graphics.FillRectangle(chartControl.axisBrush, x10 - 4, y10 - 4, 8, 8);
						graphics.FillRectangle(chartControl.axisBrush, x20 - 4, y20 - 4, 8, 8);
					}
					else if (i == 1)
					{
						graphics.FillRectangle(chartControl.axisBrush, x10 - 4, y10 - 4, 8, 8);
						graphics.FillRectangle(chartControl.axisBrush, x20 - 3, y20 - 3, 6, 6);
					}
					else
					{
						graphics.FillRectangle(chartControl.axisBrush, x10 - 3, y10 - 3, 6, 6);
						graphics.FillRectangle(chartControl.axisBrush, x20 - 3, y20 - 3, 6, 6);
					}
                	
					// A 4-pixel square marks each drawn level's unextended midpoint.
					graphics.FillRectangle(chartControl.axisBrush, ((x10 + x20) / 2) - 2, ((y10 + y20) / 2) - 2, 4, 4);
				}
			}
		}
		#endregion

		#region Misc

		/// <summary>
		/// Where a time is known, the bar position is discarded so the next time-to-bar conversion
		/// recomputes it, for example against a changed bar series.
		/// </summary>
		internal override void ResetBar()
		{
			base.ResetBar();

			if (middleTime != Cbi.Globals.MinDate)
				middleBarIntern = -1;	// must be set to -1 to invoke recalc on time2bar conversion

            if (endTime != Cbi.Globals.MinDate)
                endBarIntern = -1;
		}

		/// <summary>
		/// Prices are shown with two decimals in the current culture.
		/// </summary>
		public override string ToString()
		{
			return string.Format(
				"Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}' MiddleTime='{4}' MiddleBar='{5}' MiddleY='{6:F2}' EndTime='{7}' EndBar='{8}' EndY='{9:F2}'",
				Name, Time, this.StartBar, Y, MiddleTime, MiddleBar, this.MiddleY, EndTime, EndBar, this.EndY);
		}

        /// <summary>
        /// Fills whichever form of each anchor is missing. A known time with no bar gives a bar
        /// from the time. A known bar with no time gives a time from the bar. When both forms or
        /// neither are present, nothing changes. The middle anchor runs through the same four cases
        /// as the end anchor, in shorter form.
        /// </summary>
        internal override void UpdateBarTime(ChartControl chartControl, Data.Bars bars)
        {
            base.UpdateBarTime(chartControl, bars);

			if (MiddleBar < 0 && MiddleTime != Cbi.Globals.MinDate)							// if the alternate time property is set
				middleBarIntern = bars.GetBarIdxDoubleByTime(chartControl, MiddleTime);
			else if (MiddleBar >= 0 && MiddleTime == Cbi.Globals.MinDate)					// if the main property was set originally
				middleTime = bars.GetTimeByBarIdxDouble(chartControl, middleBarDouble);
			
			if (EndBar >= 0 && EndTime != Cbi.Globals.MinDate)								// if both are set
				return;
			else if (EndBar < 0 && EndTime == Cbi.Globals.MinDate)							// if neither property is set
				return;
			else if (EndBar < 0 && EndTime != Cbi.Globals.MinDate)							// if the alternate time property is set
				endBarIntern = bars.GetBarIdxDoubleByTime(chartControl, EndTime);
			else																	// if the main property was set originally
				endTime		= bars.GetTimeByBarIdxDouble(chartControl, endBarDouble);
        }
		#endregion

		#region Move
		/// <summary>
		/// Which anchor a drag targets. All moves the whole object.
		/// </summary>
		internal enum Move
		{
			Start,
			Middle,
			End,
			All
		}
        
		/// <summary>
		/// Converts the anchors to pixels the same way Plot does, then picks the anchor under the
		/// pointer.
		/// </summary>
		internal void UpdateMoveMode(ChartControl chartControl, int x, int y)
		{
			ChartPanel panel	= chartControl.Panels[Panel];
			int startX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int middleX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int endX			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
            Point p				= new Point(startX, panel.GetYByValue(Y, this.ScaleJustification));
            Point p1			= new Point(middleX, panel.GetYByValue(middleY, this.ScaleJustification));
            Point p2			= new Point(endX, panel.GetYByValue(EndY, this.ScaleJustification));
            Point p3			= new Point(x, y);

            // The end anchor is checked first, then start, then middle. When two anchors lie
            // within pointSensitivity of the pointer, the earlier one in that order wins. For
            // example, overlapping start and end anchors resolve to End.
            if (Distance(p3, p2) < pointSensitivity)
                move = Move.End;
            else if (Distance(p3, p) < pointSensitivity)
                move = Move.Start;
            else if (Distance(p3, p1) < pointSensitivity)
                move = Move.Middle;
            else
                move = Move.All;
        }
		#endregion
	}
}
