/*
 * Keeps a three-anchor chart drawing (start, middle, end) on top of the two-anchor retracement
 * base, adding a middle anchor that is held either as a fractional bar index or as a time. Setting
 * one form of the middle anchor resets the other, and UpdateBarTime later fills in whichever is
 * missing from the bars. Bounds, hit testing, move mode and plotting all turn the anchors into
 * pixels, from bar index when bars are equidistant and from time otherwise. Plot draws dashed
 * lines start→middle→end and hands PlotFibonacciGrid a span at the end anchor's x. XML save and
 * load carry Y, time and bar index for all anchors, shifting them for repeated pastes.
 * FibonacciLevel holds one level's value, active flag and pen.
 */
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

namespace VeltaLia.Gui.Chart
{
	using Globals = VeltaLia.Cbi.Globals;

	public class FibonacciExtensions : FibonacciRetracements, IDrawObject, IFibonacciExtensions
	{
		/// <summary>
		/// Middle anchor as a fractional bar index, with -1 meaning not yet resolved. While it is
		/// -1 the anchor lives in middleTime, and while middleTime is MinDate it lives here.
		/// </summary>
		private double middleBarIntern = -1;
		/// <summary>
		/// When false, only the start→middle line is drawn and hit-tested, and the grid and
		/// middle→end line are left out.
		/// </summary>
		private bool middleDefined = true;
		private DateTime middleTime = Globals.MinDate;
		private double middleY;
		internal double orgMiddleBarDouble = -1;
		internal DateTime orgMiddleTime = Globals.MinDate;
		internal double orgMiddleY;

		/// <summary>
		/// The part a drag acts on, chosen by UpdateMoveMode from the mouse position.
		/// </summary>
		internal Move move = Move.All;

		#region Constructors

		public FibonacciExtensions()
		{
			this.AnchorPen.DashStyle = DashStyle.Dash;
			drawTypeInt = DrawType.FibonacciExtensions;
		}

		/// <summary>
		/// The base constructor stores start and end. Assigning MiddleBar clears middleTime, so the
		/// middle time is resolved later by UpdateBarTime.
		/// </summary>
		public FibonacciExtensions(int panel, bool autoScale, int startBar, double startY, int middleBar, double middleY, int endBar, double endY)
			: base(panel, autoScale, startBar, startY, endBar, endY)
		{
			this.AnchorPen.DashStyle = DashStyle.Dash;
			drawTypeInt = DrawType.FibonacciExtensions;
			MiddleBar = middleBar;
			MiddleY = middleY;
		}

		/// <summary>
		/// Assigning MiddleTime sets the middle bar index to -1, so the index is resolved later
		/// from the bars.
		/// </summary>
		public FibonacciExtensions(int panel, bool autoScale, DateTime startTime, double startY, DateTime middleTime, double middleY, DateTime endTime, double endY)
			: base(panel, autoScale, startTime, startY, endTime, endY)
		{
			this.AnchorPen.DashStyle = DashStyle.Dash;
			drawTypeInt = DrawType.FibonacciExtensions;
			MiddleTime = middleTime;
			MiddleY = middleY;
		}

		#endregion

		#region Properties

		[XmlIgnore]
		public int Anchor1BarsAgo
		{
			get		{ return StartBarsAgo; }
			set		{ StartBarsAgo = value; }
		}

		/// <summary>
		/// The numbering follows the order of the clicks, not the order of the points: Anchor2 maps
		/// to the end point and Anchor3 to the middle one.
		/// </summary>
		[XmlIgnore]
		public int Anchor2BarsAgo
		{
			get		{ return EndBarsAgo; }
			set		{ EndBarsAgo = value; }
		}

		[XmlIgnore]
		public int Anchor3BarsAgo
		{
			get		{ return MiddleBarAgo; }
			set		{ MiddleBarAgo = value; }
		}

		public DateTime Anchor1Time	
		{
			get		{ return StartTime; }
			set		{ StartTime = value; }
		}

		public DateTime Anchor2Time	
		{
			get		{ return EndTime; }
			set		{ EndTime = value; }
		}

		public DateTime Anchor3Time
		{
			get		{ return MiddleTime;	 }
			set		{ MiddleTime = value;	 }
		}

		public double Anchor1Y		
		{ 
			get		{ return Y; }		
			set		{ Y = value; }
		}

		public double Anchor2Y
		{ 
			get		{ return EndY; }		
			set		{ EndY = value; }
		}

		public double Anchor3Y		
		{ 
			get		{ return MiddleY; }	
			set		{ MiddleY = value; }
		}

		[XmlIgnore]
		public int MiddleBar
		{
			// The fractional index is truncated, and -1 means unresolved.
			get { return (int) middleBarIntern; }
			set
			{
				// The equality check keeps an already resolved middleTime when the same index is
				// assigned again.
				if (middleBarIntern == value) return;
				
				middleBarIntern = value;
				middleTime = Globals.MinDate;
			}
		}

		internal double middleBarDouble
		{
			get { return middleBarIntern; }
			set
			{
				if (middleBarIntern == value) return;
				
				middleBarIntern = value;
				middleTime = Globals.MinDate;
			}
		}

		[XmlIgnore]
		public int MiddleBarAgo
		{
			// Counted back from CurrentBar: with CurrentBar 100 and MiddleBar 95, this gives 5.
			get { return CurrentBar - MiddleBar; }
			set
			{
				// The new index is applied only for script-drawn objects found in ChartObjects.
				// The object is removed and re-added under the list's lock around the change, so
				// the list never holds it in a half-updated state.
				if (middleBarIntern == CurrentBar - value) return;
				
				// we are drawn on script level. We have to update the script's corresponding drawing entry
				if (drawnByScript != null)
				{
					ChartControl chart;
					lock (chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this))
						{
							chart = chartControl;
							chartControl.ChartObjects.Remove(this);
							middleBarDouble = CurrentBar - value;

							chart.ChartObjects.Add(this);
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

		public DateTime MiddleTime
		{
			get { return middleTime; }
			// There is no equality check here, so every assignment forces the bar index to be
			// resolved again from the time.
			set
			{
				middleTime = value;
				middleBarIntern = -1;
			}
		}

		public double MiddleY
		{
			get { return middleY; }
			set { middleY = value; }
		}

		internal override string Name { get { return "Fibonacci Extensions"; } }

		#endregion

		#region Methods

		/// <summary>
		/// Built through the time-based constructor, so the copy's anchors are carried by time
		/// rather than by bar index.
		/// </summary>
		public override object Clone()
		{
			FibonacciExtensions ret = new FibonacciExtensions(
				Panel, AutoScale, Time, Y, MiddleTime, MiddleY, EndTime, EndY);

			ret.AnchorPen = VeltaLia.Gui.Globals.Clone(this.AnchorPen);
			ret.AttachedTo = AttachedTo;
			ret.currentSettings = currentSettings;
			ret.drawnByScript = drawnByScript;
			ret.ExtendLeft = ExtendLeft;
			ret.ExtendRight = ExtendRight;
			ret.ExtremeLeft = ExtremeLeft;
			ret.ExtremeRight = ExtremeRight;
			ret.InsideLeft = InsideLeft;
			ret.InsideRight = InsideRight;
			// Cloning the array copies only the references, so each level is cloned as well to
			// keep the copy from sharing FibonacciLevel objects or their pens.
			ret.Levels = (FibonacciLevel[]) Levels.Clone();
			for (int i = 0; i < Levels.Length; i++)
				ret.Levels[i] = (FibonacciLevel) Levels[i].Clone();
			ret.Locked = Locked;
			ret.MiddleDefined = MiddleDefined;
			ret.ShowText = ShowText;
			ret.Tag = Tag;
			
			// MiddleBar is assigned first and MiddleTime after it. The MiddleTime setter sets the
			// index back to -1, so the copy keeps the time and resolves its middle bar again.
			ret.MiddleBar = MiddleBar;
			ret.MiddleDefined = MiddleDefined;
			ret.MiddleTime = MiddleTime;
			ret.MiddleY = MiddleY;

			return ret;
		}
		
		public override void CopyGlobalPropertiesTo(ChartObject chartObject)
		{
			base.CopyGlobalPropertiesTo(chartObject);
			// chartObject is expected to be a FibonacciExtensions, and the cast yields null for
			// any other type.
			FibonacciExtensions fe = chartObject as FibonacciExtensions;
			
			fe.MiddleDefined = MiddleDefined;
			fe.MiddleTime = MiddleTime;
			fe.MiddleY = MiddleY;
		}

		internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
		{
			// The Y values are parsed in the current culture, which matches SetAnchorsInXml
			// writing them with a plain ToString(). Bar indices and times use the invariant
			// culture on both sides.
			Y = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartY"].InnerText);
			MiddleY = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["MiddleY"].InnerText);
			EndY = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["EndY"].InnerText);

			// consider the respective bar offsets when equidistant bars are used
			if (chartControl.EquidistantBars)
			{
				double startStartBarDouble = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double middleStartBarDouble = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText, CultureInfo.InvariantCulture);
				double endStartBarDouble = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, CultureInfo.InvariantCulture);
				
				// Despite its name, this holds end minus start, and the next line holds middle
				// minus start. For example, stored start 10, middle 14 and end 20 become 50, 54
				// and 60 when the start resolves to 50.
				double startMiddleStartBarsDistance = endStartBarDouble - startStartBarDouble;
				double startMiddle2BarsDistance = middleStartBarDouble - startStartBarDouble;
				if (newBaseBars != null && newBaseBars.Count > 0)
				{
					// The start is placed again by its stored time in the new bars, and middle and
					// end keep their bar distances from it.
					startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
					middleBarDouble = startBarDouble + startMiddle2BarsDistance;
					endBarDouble = startBarDouble + startMiddleStartBarsDistance;
				}
				else
				{
					startBarDouble = startStartBarDouble;
					endBarDouble = endStartBarDouble;
					middleBarDouble = middleStartBarDouble;
				}
			}
			else
			{
				Time = DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);
				MiddleTime = DateTime.Parse(doc[Globals.ProductName]["Anchors"]["MiddleTime"].InnerText, CultureInfo.InvariantCulture);
				EndTime = DateTime.Parse(doc[Globals.ProductName]["Anchors"]["EndTime"].InnerText, CultureInfo.InvariantCulture);
			}

			// respect the currently considered bar space and offsets when pasting these drawing objects
			if (chartControl.EquidistantBars && incrementOffset
				&& startBarDouble + pasteOffsetCounter[0] < maxBars	&& Y - (pasteOffsetCounter[0]+1)*yOffset > yMin
				&& middleBarDouble + pasteOffsetCounter[0] < maxBars	&& MiddleY - (pasteOffsetCounter[0]+1)*yOffset > yMin
				&& endBarDouble + pasteOffsetCounter[0] < maxBars	&& EndY - (pasteOffsetCounter[0]+1)*yOffset > yMin)
			{
				pasteOffsetCounter[0]++;
				startBarDouble += pasteOffsetCounter[0];
				Y -= pasteOffsetCounter[0]*yOffset;
				middleBarDouble += pasteOffsetCounter[0];
				MiddleY -= pasteOffsetCounter[0]*yOffset;
				endBarDouble += pasteOffsetCounter[0];
				EndY -= pasteOffsetCounter[0]*yOffset;
			}
			else
				if (!chartControl.EquidistantBars && incrementOffset
					&& Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && Y - (pasteOffsetCounter[0]+1)*yOffset > yMin
					&& MiddleTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && MiddleY - (pasteOffsetCounter[0]+1)*yOffset > yMin
					&& EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && EndY - (pasteOffsetCounter[0]+1)*yOffset > yMin)
				{
					pasteOffsetCounter[0]++;
					Time = Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					Y -= pasteOffsetCounter[0]*yOffset;
					MiddleTime = MiddleTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					MiddleY -= pasteOffsetCounter[0]*yOffset;
					EndTime = EndTime.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
					EndY -= pasteOffsetCounter[0]*yOffset;
				}
		}

		internal override Rectangle GetBounds(ChartControl chartControl)
		{
			ChartPanel chartPanel = chartControl.Panels[Panel];

			int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);

			int startY = chartPanel.GetYByValue(Y, ScaleJustification);
			int middleY = chartPanel.GetYByValue(MiddleY, ScaleJustification);
			int endY = chartPanel.GetYByValue(EndY, ScaleJustification);
			// The pixel row of EndY+(MiddleY-Y), which is the far end of the grid span. For
			// example, Y 100, MiddleY 110 and EndY 105 give the value 115.
			int lowerEndY = chartPanel.GetYByValue(EndY + (MiddleY - Y), ScaleJustification);
			
			int left = Math.Min(startX, Math.Min(middleX, endX));
			int right = Math.Max(startX, Math.Max(middleX, endX));
			int top = Math.Min(startY, Math.Min(middleY, Math.Min(endY, lowerEndY)));
			int bottom = Math.Max(startY, Math.Max(middleY, Math.Max(endY, lowerEndY)));
			
			foreach(FibonacciLevel fibLevel in levels)
			{
				if(fibLevel.Active)
				{
					// Each active level lies at fraction (1-Value) of the way from start to middle
					// in pixels, so for example level 1.618 lands beyond the start. The box is
					// grown to include it.
					bottom = Math.Max(bottom, (int)(startY + (1.0 - fibLevel.Value) * (middleY - startY)));
					top = Math.Min(top, (int)(startY + (1.0 - fibLevel.Value) * (middleY - startY)));
				}
			}
			
			return new Rectangle(left, top, right - left, bottom - top);
		}

		internal override int GetMaxBar()
		{
			// An unresolved middle anchor (-1) never raises the maximum.
			return Math.Max(base.GetMaxBar(), MiddleBar);
		}

		internal override DateTime GetMaxTime()
		{
			DateTime maxTime = base.GetMaxTime();
			return new DateTime(Math.Max(maxTime.Ticks, MiddleTime.Ticks));
		}

		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
		{
			// The hover probe runs UpdateMoveMode and then restores move in the finally block, so
			// moving the mouse over the object does not change the current drag mode.
			Move orgMove = move;

			try 
			{
				UpdateMoveMode(chartControl, x, y);
				if (move == Move.All)
					return Cursors.SizeAll;
				else 
					return Cursors.SizeNESW;
			}
			finally { move = orgMove; }
		}

		/// <summary>
		/// The object counts as on the chart if any anchor time is in view, or if a start–middle or
		/// middle–end span covers the whole view in either direction. It also counts if ExtendLeft
		/// is set and the latest anchor lies past the right edge, or if ExtendRight is set and the
		/// earliest anchor lies before the left edge.
		/// </summary>
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart) return true;
			if (firstTimeOnChart <= MiddleTime && MiddleTime <= lastTimeOnChart) return true;
			if (firstTimeOnChart <= EndTime && EndTime <= lastTimeOnChart) return true;
			if (Time < firstTimeOnChart && lastTimeOnChart < MiddleTime) return true;
			if (MiddleTime < firstTimeOnChart && lastTimeOnChart < Time) return true;
			if (MiddleTime < firstTimeOnChart && lastTimeOnChart < EndTime) return true;
			if (EndTime < firstTimeOnChart && lastTimeOnChart < MiddleTime) return true;
			if (new DateTime(Math.Max(Time.Ticks, Math.Max(MiddleTime.Ticks, EndTime.Ticks))) > lastTimeOnChart && ExtendLeft) return true;
			if (new DateTime(Math.Min(Time.Ticks, Math.Min(MiddleTime.Ticks, EndTime.Ticks))) < firstTimeOnChart && ExtendRight) return true;
			return false;
		}

		/// <summary>
		/// Uses the same rules as the time overload, applied to integer bar indices.
		/// </summary>
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			if (firstBarOnChart <= StartBar && StartBar <= lastBarOnChart) return true;
			if (firstBarOnChart <= MiddleBar && MiddleBar <= lastBarOnChart) return true;
			if (firstBarOnChart <= EndBar && EndBar <= lastBarOnChart) return true;
			if (StartBar < firstBarOnChart && lastBarOnChart < MiddleBar) return true;
			if (MiddleBar < firstBarOnChart && lastBarOnChart < StartBar) return true;
			if (MiddleBar < firstBarOnChart && lastBarOnChart < EndBar) return true;
			if (EndBar < firstBarOnChart && lastBarOnChart < MiddleBar) return true;
			if (Math.Max(StartBar, Math.Max(MiddleBar, EndBar)) > lastBarOnChart && ExtendLeft) return true;
			if (Math.Min(StartBar, Math.Min(MiddleBar, EndBar)) < firstBarOnChart && ExtendRight) return true;
			return false;
		}

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel chartPanel = chartControl.Panels[Panel];

			// Rejects the hit early when all three values are below or above the panel scale. In
			// time mode it also rejects when all three times fall before the painted window or
			// after the last painted bar.
			if ((Y < chartPanel.GetMin(ScaleJustification) && MiddleY < chartPanel.GetMin(ScaleJustification) && EndY < chartPanel.GetMin(ScaleJustification))
				|| (Y > chartPanel.GetMax(ScaleJustification) && MiddleY > chartPanel.GetMax(ScaleJustification) && EndY > chartPanel.GetMax(ScaleJustification))
				|| (!chartControl.EquidistantBars && Time < chartControl.LastBarTimePainted.Subtract(chartControl.TimePainted) && MiddleTime < chartControl.LastBarTimePainted.Subtract(chartControl.TimePainted) && EndTime < chartControl.LastBarTimePainted.Subtract(chartControl.TimePainted))
				|| (!chartControl.EquidistantBars && Time > chartControl.LastBarTimePainted && MiddleTime > chartControl.LastBarTimePainted && EndTime > chartControl.LastBarTimePainted))
				return false;

			using (GraphicsPath gp = new GraphicsPath())
			{
				int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
				int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);

				int startY = chartPanel.GetYByValue(Y, ScaleJustification);
				int middleY = chartPanel.GetYByValue(MiddleY, ScaleJustification);
				int endY = chartPanel.GetYByValue(EndY, ScaleJustification);

				// Here the grid end is found by adding the start-to-middle pixel difference,
				// whereas GetBounds converts the value EndY+(MiddleY-Y).
				int lowerEndY = endY + (middleY - startY);
				gp.AddLine(startX, startY, middleX, middleY);
				if (MiddleDefined)
				{
					gp.AddLine(middleX, middleY, endX, endY);
					gp.AddLine(endX, endY, endX, lowerEndY);
				}

				// The 10-pixel pen makes a click within about 5 pixels of any segment count as a
				// hit.
				using (Pen tmpPen = new Pen(Color.Black, 10)) 
					return gp.IsOutlineVisible(x, y, tmpPen);
			}
		}

		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			if (chartControl.BarsArray.Length == 0) return;

			if (MiddleDefined)
			{
				// The grid sits at the end anchor's x and spans from EndY+(MiddleY-Y) to EndY, so
				// its height equals the start-to-middle rise. With Y 100, MiddleY 110 and EndY
				// 105, it spans from 115 down to 105.
				int gridX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
				PlotFibonacciGrid(chartControl, graphics, outline, gridX, EndY + (MiddleY - Y), gridX, EndY);	
			}

			ChartPanel chartPanel = chartControl.Panels[Panel];

			int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);

			int startY = chartPanel.GetYByValue(Y, ScaleJustification);
			int middleY = chartPanel.GetYByValue(MiddleY, ScaleJustification);
			int endY = chartPanel.GetYByValue(EndY, ScaleJustification);

			graphics.DrawLine(AnchorPen, startX, startY, middleX, middleY);
			if (MiddleDefined)
				graphics.DrawLine(AnchorPen, middleX, middleY, endX, endY);

			if (outline) 
			{
				// Handles are drawn only at the start and middle anchors, each as a 6×6 square
				// centred on the point.
				graphics.FillRectangle(chartControl.axisBrush, startX - 3, startY - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, middleX - 3, middleY - 3, 6, 6);
			}
		}

		internal override void ResetBar()
		{
			base.ResetBar();
			// The middle bar index is dropped only when a time exists to resolve it again. An
			// anchor known only by bar index keeps that index.
			if (middleTime != Globals.MinDate) middleBarIntern = -1;
		}

		internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			// All three forms of each anchor are written, so loading can pick bar indices in
			// equidistant mode or times otherwise.
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			doc[Globals.ProductName]["Anchors"]["StartY"].InnerText = this.Y.ToString();
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleY"));
			doc[Globals.ProductName]["Anchors"]["MiddleY"].InnerText = this.MiddleY.ToString();
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndY"));
			doc[Globals.ProductName]["Anchors"]["EndY"].InnerText = this.EndY.ToString();

			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			doc[Globals.ProductName]["Anchors"]["Time"].InnerText = this.Time.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleTime"));
			doc[Globals.ProductName]["Anchors"]["MiddleTime"].InnerText = this.MiddleTime.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndTime"));
			doc[Globals.ProductName]["Anchors"]["EndTime"].InnerText = this.EndTime.ToString(CultureInfo.InvariantCulture);

			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText = this.startBarDouble.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("MiddleBarDouble"));
			doc[Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText = this.middleBarDouble.ToString(CultureInfo.InvariantCulture);
			doc[Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("EndBarDouble"));
			doc[Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText = this.endBarDouble.ToString(CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			return string.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}' MiddleTime='{4}' MiddleBar='{5}' MiddleY='{6:F2}' EndTime='{7}' EndBar='{8}' EndY='{9:F2}'",
				this.Name,	base.Time, base.StartBar, base.Y, this.MiddleTime, this.MiddleBar, this.MiddleY, base.EndTime, base.EndBar, base.EndY);
		}

		internal override void UpdateBarTime(ChartControl chartControl, Bars bars)
		{
			base.UpdateBarTime(chartControl, bars);

			// Fills in the missing form: the bar index from the time when the index is unresolved,
			// or the time from the index when the time is unset. When both are already set,
			// nothing changes.
			if (MiddleBar < 0 && MiddleTime != Globals.MinDate)
				middleBarIntern = bars.GetBarIdxDoubleByTime(chartControl, MiddleTime);
			else if (MiddleBar >= 0 && MiddleTime == Globals.MinDate)
				middleTime = bars.GetTimeByBarIdxDouble(chartControl, middleBarDouble);
		}

		internal override void UpdateMoveMode(ChartControl chartControl, int x, int y)
		{
			ChartPanel chartPanel = chartControl.Panels[Panel];

			int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int middleX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(middleBarDouble) : chartControl.GetXByTime(MiddleTime);
			int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);

			Point pnt1 = new Point(startX, chartPanel.GetYByValue(Y, ScaleJustification));
			Point pnt2 = new Point(middleX, chartPanel.GetYByValue(MiddleY, ScaleJustification));
			Point pnt3 = new Point(endX, chartPanel.GetYByValue(EndY, ScaleJustification));
			Point pntM = new Point(x, y);

			// All distances are in pixels between the screen anchors and the mouse.
			double pnt1_pnt2Dist = Distance(pnt1, pnt2);
			double pnt2_pnt3Dist = Distance(pnt2, pnt3);
			double m_pnt1Dist = Distance(pntM, pnt1);
			double pnt2_mDist = Distance(pntM, pnt2);
			double pnt3_mDist = Distance(pntM, pnt3);

			// When the start–middle segment is longer than three sensitivities, the mouse must be
			// within one sensitivity of the start. For a shorter segment, it must be within a
			// third of the segment's length, so with a 12-pixel segment a mouse 3 pixels away
			// (0.25) qualifies. The start anchor is tested first, so it wins where zones overlap.
			if ( (pnt1_pnt2Dist  > 3 * pointSensitivity && m_pnt1Dist < pointSensitivity)
				|| (pnt1_pnt2Dist <= 3 * pointSensitivity && m_pnt1Dist/pnt1_pnt2Dist < 1.0/3) )
				move = Move.StartAnchor;
			else if ( (pnt2_pnt3Dist  > 3 * pointSensitivity && pnt3_mDist < pointSensitivity)
				|| (pnt2_pnt3Dist <= 3 * pointSensitivity && pnt3_mDist/pnt2_pnt3Dist < 1.0/3) )
				move = Move.Grid;
			else if ( ( ( (pnt1_pnt2Dist  > 3 * pointSensitivity && pnt2_mDist < pointSensitivity)
					|| (pnt1_pnt2Dist <= 3 * pointSensitivity && pnt2_mDist/pnt1_pnt2Dist < 1.0/3) )
				&& (pnt2_pnt3Dist  > 3 * pointSensitivity && pnt2_mDist < pointSensitivity) )
				|| (pnt2_pnt3Dist <= 3 * pointSensitivity && pnt2_mDist/pnt2_pnt3Dist < 1.0/3) )
				move = Move.MiddleAnchor;
			else
				move = Move.All;
		}
		#endregion

		/// <summary>
		/// Drag modes: the whole object, the start anchor, the middle anchor, or Grid for the end
		/// anchor.
		/// </summary>
		internal enum Move
		{
			All,
			StartAnchor,
			MiddleAnchor,
			Grid
		}
	}

	#region FibonacciLevel
	/// <summary>
	/// One Fibonacci level: its ratio, whether it is drawn, and its pen. The parameterless
	/// constructor leaves it inactive at value 0 with a 1-pixel blue pen.
	/// </summary>
	public class FibonacciLevel : ICloneable
	{
		private bool active;
		private double val;
		private Pen pen = new Pen(Color.FromKnownColor(KnownColor.Blue), 1);

		public FibonacciLevel() {}
		public FibonacciLevel(double value, Color color)
		{
			active = true;
			pen.Color = color;
			val = value;
		}

		[XmlIgnore]
		public Pen Pen				
		{ 
			get { return pen; }		
			// A clone of the given pen is stored, so the caller's pen is not shared.
			set { pen = VeltaLia.Gui.Globals.Clone(value); }
		}

		/// <summary>
		/// This serializable form stands in for Pen in XML, since Pen itself is XmlIgnore.
		/// </summary>
		public SerializablePen PenSerializable
		{
			get { return SerializablePen.FromPen(Pen); }
			set { Pen = SerializablePen.ToPen(value); }
		}

		public bool Active
		{ 
			get { return active; }		
			set { active = value; }
		}

		public double Value
		{ 
			get { return val; }		
			set { val = value; }
		}

		public object Clone()
		{
			FibonacciLevel fibonacciLevel = new FibonacciLevel();
			fibonacciLevel.Active = Active;
			// The setter clones again, so the copy ends up with its own pen.
			fibonacciLevel.Pen = (Pen) Pen.Clone();
			fibonacciLevel.Pen.Color = Pen.Color;
			fibonacciLevel.Value = Value;
			return fibonacciLevel;
		}

		public void Dispose()
		{
			pen.Dispose();
		}	
	}
	#endregion
}
