/*
 * Draws a linear regression channel between two anchors on a price chart: a fitted middle line
 * with an upper and a lower line offset from it. Each anchor is kept either as a bar index or as a
 * time, and UpdateBarTime fills in whichever one is missing. Plot fits the line over the anchored
 * bars, rewrites the anchor prices from the fit, and stores the on-screen end points of all three
 * lines. GetBounds reuses the band offsets from that pass, and IsOutlineVisible reuses the stored
 * points, so both reflect the most recent Plot. UpdateMoveMode and GetResizeMoveCursor decide
 * whether a drag moves one end or the whole object.
 */
#region Using declarations
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Chart;
#endregion
#pragma warning disable 1591

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Chart object whose start anchor (Time, StartBar, Y) comes from the base class and whose end
	/// anchor (EndTime, EndBar, EndY) is kept here.
	/// </summary>
	public class RegressionChannel : ChartObject, IDrawObject, IRegressionChannel
	{
		/// <summary>
		/// Price distances of the upper and lower lines from the middle line. Plot sets them;
		/// GetBounds reads them, so they stay zero until the first Plot.
		/// </summary>
		private double				diffUpper;
		private double				diffLower;
		private double				endY;
		private bool				extendLeft;
		private bool				extendRight;
		/// <summary>
		/// Which part a drag acts on. UpdateMoveMode sets it.
		/// </summary>
		internal Move				move;
		internal double				orgEndValue;
		private PriceType			priceType;

		/// <summary>
		/// Fits a least-squares line to the anchored bars and sets Y and EndY from it without
		/// drawing. Example with closes 10, 11, 12: slope is -1 and intercept is 12. That gives Y =
		/// 10 and EndY = 12 when the end is the later bar.
		/// </summary>
		internal void CalculateStartYEndY(ChartControl chartControl)
		{
			#region Calculate Linear Regression Chart
			
			// return if no chart data
			if (chartControl.BarsArray.Length == 0 || GetBaseBars(chartControl) == null || GetBaseBars(chartControl).Count == 0)
				return;

			// retrieve the chart bars object
			Bars bars	= GetBaseBars(chartControl);
			
			// calculate the starting and ending bars of the chart
			int	startBar	= chartControl.EquidistantBars ? Math.Min(StartBar, bars.Count - 1) : bars.GetBarIdxByTime(chartControl, Time);
			// In equidistant mode the anchor bars are capped at the last bar; otherwise they are
			// looked up from the anchor times.
			int endBar		= chartControl.EquidistantBars ? Math.Min(EndBar, bars.Count - 1) : bars.GetBarIdxByTime(chartControl, EndTime);
			
			// calculate the linear regression values
			if (endBar == startBar)
			{
				// handle the special case where the user selects a range encompassing one bar
				int i;
				
				i		= chartControl.EquidistantBars ? startBar : bars.GetBarIdxByTime(chartControl, Time);
				// A one-bar range would give sum_x = 0 and a zero divisor. Instead the anchors are
				// set one tick above and one tick below that bar's price. The index is first
				// clamped into 0..Count-1.
				Y		= GetPriceValue(bars, Math.Max(0, Math.Min(i, bars.Count - 1))) + bars.Instrument.MasterInstrument.TickSize;
				EndY	= GetPriceValue(bars, Math.Max(0, Math.Min(i, bars.Count - 1))) - bars.Instrument.MasterInstrument.TickSize;
				return;
			}
			
			// (including current bar)
			int n					= Math.Abs(endBar - startBar) + 1;
			// (working amount)
			double sum_x			= n * (n - 1) * 0.5;
			// (working amount)
			double divisor			= sum_x * sum_x - n * n * (n - 1) * (2 * n - 1) / 6.0;
			// The divisor equals sum_x squared minus n times the sum of squares, the negative of
			// the usual denominator. So slope is the price change per bar going back from the
			// later bar.
			double sum_xy			= 0;
			double yAverage			= 0;
			// The loop runs to Math.Min(n, bars.Count), so when the range reaches the last bar
			// that bar is added too, matching n in sum_x and the divisor.
			for (int i = 0, count = Math.Min(n, bars.Count); i < count; i++)
			{
				int index = Math.Min(startBar, endBar) + i;
				if (index < bars.Count)
				{
					double d			= GetPriceValue(bars, index);
					sum_xy			+= i * d;
					yAverage			+= d;
				}
			}
			// The fitted value at offset i works out to intercept + slope * (n - 1 - i). Intercept
			// is therefore the fitted price at the later bar, and intercept + slope * (n - 1) is
			// the price at the earlier bar.
			double slope			= (n * sum_xy - sum_x * yAverage) / divisor;
			double intercept		= (yAverage - slope * sum_x) / n;
			// The prices of slope and intercept are based on end time. we want to convert back to start time here.
			double endPrice			= intercept + slope * (n - 1);
			// Y belongs to the start anchor. It receives the earlier bar's price when the start is
			// the earlier bar, and the later bar's price when the channel was drawn right to left.
			Y						= endBar > startBar ? endPrice : intercept;
			EndY					= endBar > startBar ? intercept : endPrice;

			#endregion
		}

		/// <summary>
		/// Builds the copy from the time-based constructor, so its end is anchored by time. The
		/// pens are cloned so each object owns, and later disposes, its own Pen instances.
		/// </summary>
		public override object Clone()
		{
			RegressionChannel clone		= new RegressionChannel(Panel, AutoScale, Time, Y, EndTime, EndY);
			clone.AttachedTo			= AttachedTo;
			clone.drawnByScript			= drawnByScript;
			clone.ExtendLeft			= ExtendLeft;
			clone.ExtendRight			= ExtendRight;
			clone.IsStdDevType			= IsStdDevType;
			clone.Locked				= Locked;
			clone.PenUpper				= (Pen)this.PenUpper.Clone();
			clone.PenUpper.Color		= this.PenUpper.Color;
			clone.Pen					= (Pen)this.Pen.Clone();
			clone.Pen.Color				= this.Pen.Color;
			clone.PenLower				= (Pen)this.PenLower.Clone();
			clone.PenLower.Color		= this.PenLower.Color;
			clone.PriceType				= PriceType;
			clone.StdDevUpper			= StdDevUpper;
			clone.StdDevLower			= StdDevLower;
			clone.Tag					= this.Tag;
			return clone;
		}

		/// <summary>
		/// After the base copy, copies the end anchor, extensions, band settings and freshly cloned
		/// pens onto another channel. Setting EndTime also resets that channel's end bar to -1.
		/// </summary>
		public override void CopyGlobalPropertiesTo(ChartObject chartObject)
		{
			base.CopyGlobalPropertiesTo(chartObject);

			RegressionChannel clone		= chartObject as RegressionChannel;
			clone.EndTime				= EndTime;
			clone.EndY					= EndY;
			clone.ExtendLeft			= ExtendLeft;
			clone.ExtendRight			= ExtendRight;
			clone.IsStdDevType			= IsStdDevType;
			clone.Pen					= (Pen) 		this.Pen.Clone();
			clone.Pen.Color				= 				this.Pen.Color;
			clone.PenLower				= (Pen)		this.PenLower.Clone();
			clone.PenLower.Color		= 				this.PenLower.Color;
			clone.PenUpper				= (Pen)	this.PenUpper.Clone();
			clone.PenUpper.Color		= 				this.PenUpper.Color;
			clone.PriceType				= PriceType;
			clone.StdDevLower			= StdDevLower;
			clone.StdDevUpper			= StdDevUpper;
		}
		
		/// <summary>
		/// Disposes the brush and the three pens this object owns. Pens assigned through the
		/// properties are disposed here as well.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			brush.Dispose();
			penLower.Dispose();
			pen.Dispose();
			penUpper.Dispose();
		}

		[XmlIgnore]
		public int EndBar
		{
			// Truncates the fractional internal end bar.
			get { return (int) endBarIntern; }
			set
			{
				if (endBarIntern == value)	// skip redundancy
					return;

				endBarIntern	= value;
				// Setting a bar clears the end time, so the bar becomes the anchor and
				// UpdateBarTime later derives the time from it.
				endTime			= Globals.MinDate;
			}
		}

		/// <summary>
		/// Same as EndBar but keeps the fractional bar position used for x coordinates.
		/// </summary>
		internal double endBarDouble
		{
			get { return endBarIntern; }
			set
			{
				if (endBarIntern == value)	// skip redundancy
					return;

				endBarIntern	= value;
				endTime			= Globals.MinDate;
			}
		}

		[XmlIgnore]
		public int EndBarsAgo
		{
			// Counts back from CurrentBar. For example, with CurrentBar 100 and EndBar 95 this
			// returns 5.
			get { return CurrentBar - EndBar; }
			set 
			{
				if (EndBar == CurrentBar - value)	// skip redundancy
					return;
				
				// The new value takes effect only for script-drawn objects that are currently in
				// the control's collection; otherwise it is dropped. The object is removed and
				// re-added under the collection lock, and the control is held in cc so the object
				// goes back to the same control.
				if (drawnByScript != null)
				{
					ChartControl cc;
					lock (chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this))
						{
							cc = chartControl;
							chartControl.ChartObjects.Remove(this);
							EndBar = CurrentBar - value;
							cc.ChartObjects.Add(this);
						}							
					}	// end lock
				}
			}
		}
        
		public DateTime EndTime
		{
			get { return endTime; }
			set
			{
				// Setting a time marks the bar index as unknown (-1), so UpdateBarTime recomputes
				// it from the time.
				endTime		= value;
				endBarIntern	= -1;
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

		public bool ExtendRight
		{
			get { return extendRight; }
			set { extendRight = value; }
		}

		/// <summary>
		/// Returns the screen rectangle spanning the channel's diagonal. Where start is above end
		/// it runs from the upper line at the start to the lower line at the end; otherwise from
		/// the lower line at the start to the upper line at the end. It also widens the panel's
		/// min/max scale to include both prices. Example: Y = 10, EndY = 12 and both offsets 1 give
		/// prices 9 and 13.
		/// </summary>
		internal Rectangle GetBounds(ChartControl chartControl)
		{
			#region GetBounds
			
			ChartPanel p	= chartControl.Panels[Panel];

			int		x0		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int		x1		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			// get start point
			double	price;
			price				= Y >= EndY ? Y + diffUpper : Y - diffLower;
			p.SetMax(this.ScaleJustification, Math.Max(p.GetMax(this.ScaleJustification), price));
			p.SetMin(this.ScaleJustification, Math.Min(p.GetMin(this.ScaleJustification), price));
			int		y0		= p.GetYByValue(price, this.ScaleJustification);
			// get end point
			price				= EndY > Y ? EndY + diffUpper : EndY - diffLower;
			p.SetMax(this.ScaleJustification, Math.Max(p.GetMax(this.ScaleJustification), price));
			p.SetMin(this.ScaleJustification, Math.Min(p.GetMin(this.ScaleJustification), price));
			int		y1		= p.GetYByValue(price, this.ScaleJustification);

			int		xMin	= Math.Min(x0, x1);
			int		xMax	= Math.Max(x0, x1);
			int		yMin	= Math.Min(y0, y1);
			int		yMax	= Math.Max(y0, y1);
			
			// Extends the rectangle two pixels upward; the height grows with it.
			yMin -= 2;
			
			return new Rectangle(xMin, yMin, xMax - xMin, yMax - yMin);

			#endregion
		}
        
		internal override int GetMaxBar()
		{
			// The end anchor can lie after the start, so it is included in the maximum.
			return Math.Max(base.GetMaxBar(), EndBar);
		}

		internal override DateTime GetMaxTime()
		{	
			DateTime time = base.GetMaxTime();
			return new DateTime(Math.Max(time.Ticks, EndTime.Ticks));
		}

		private double GetPriceValue(Bars bars, int idx)
		{			
			// An empty series or an index past the last bar yields 0 rather than throwing.
			if (bars.Count == 0 || idx > bars.Count - 1)
				return 0;
							
			switch (priceType)
			{
				// An unset price type of -1 is treated as Close.
				case (PriceType)(-1):
				case PriceType.Close: 		return bars.GetClose(idx);
				case PriceType.High: 			return bars.GetHigh(idx);
				case PriceType.Low: 			return bars.GetLow(idx);
				case PriceType.Median:		return (bars.GetHigh(idx) + bars.GetLow(idx)) / 2;
				case PriceType.Open: 			return bars.GetOpen(idx);
				case PriceType.Typical:		return (bars.GetLow(idx) + bars.GetHigh(idx) + bars.GetClose(idx)) / 3;
				// Example: high 12, low 8, close 11 gives (8 + 12 + 22) / 4 = 10.5.
				case PriceType.Weighted:		return (bars.GetLow(idx) + bars.GetHigh(idx) + 2 * bars.GetClose(idx)) / 4;	
				
				default:
					Trace.Assert(false, "RegressionChannel.GetPriceValue(): Unexpected price type " + priceType);
					return 0;	
			}
		}
		
		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
		{
			// Computes the mode for the hover point only to choose a cursor. The finally block
			// restores the previous mode, so hovering never changes an active drag.
			Move oldMove = move;
			try
			{
				UpdateMoveMode(chartControl, x, y);
				return move == Move.Both ? Cursors.SizeAll : Cursors.SizeNESW;
			}
			finally { move = oldMove; }
		}
		
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			// The channel counts as visible when either anchor falls in the range or the two
			// anchors straddle it in either order.
			if (firstTimeOnChart <= Time && Time <= lastTimeOnChart)
				return true;
				
			if (firstTimeOnChart <= EndTime && EndTime <= lastTimeOnChart)
				return true;
				
			if (Time < firstTimeOnChart && lastTimeOnChart < EndTime)
				return true;

			if (EndTime < firstTimeOnChart && lastTimeOnChart < Time)
				return true;
		
			// With ExtendLeft, a later anchor past the last visible time also counts. With
			// ExtendRight, an earlier anchor before the first visible time also counts.
			if (new DateTime(Math.Max(Time.Ticks, EndTime.Ticks)) > lastTimeOnChart && ExtendLeft)
				return true;
				
			if (new DateTime(Math.Min(Time.Ticks, EndTime.Ticks)) < firstTimeOnChart && ExtendRight)
				return true;
				
			return false;
		}

        /// <summary>
        /// Bar-index version of the time check above, with the same six cases in the same order.
        /// </summary>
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

            if (Math.Max(StartBar, EndBar) > lastBarOnChart && ExtendLeft)
                return true;

            if (Math.Min(StartBar, EndBar) < firstBarOnChart && ExtendRight)
                return true;

            return false;
        }

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{		
			// Hit-tests the three segments stored by the last Plot. StartFigure keeps them from
			// being joined. The 10-pixel pen accepts points within about 5 pixels of any line.
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddLine(saveUpper0.X,		saveUpper0.Y,	saveUpper1.X,		saveUpper1.Y);
				path.StartFigure();
				path.AddLine(saveMiddle0.X,		saveMiddle0.Y,	saveMiddle1.X,	saveMiddle1.Y);
				path.StartFigure();
				path.AddLine(saveLower0.X,		saveLower0.Y,	saveLower1.X,		saveLower1.Y);
				using (Pen pen = new Pen(Color.Black, 10))
					return path.IsOutlineVisible(x, y, pen);
			}			
		}

		public bool IsStdDevType
		{
			get { return isStdDevType; }
			set { isStdDevType = value;	}
		}

		internal override string Name
		{
			get { return "Regression Channel"; }
		}

		[XmlIgnore]
		public Pen Pen
		{
			get { return pen; }
			set { pen = value; }
		}

		/// <summary>
		/// Pen itself is excluded from XML, so its settings are written and read through this
		/// wrapper; the two properties below do the same for the band pens.
		/// </summary>
		public SerializablePen PenSerializable
		{
			get { return SerializablePen.FromPen(Pen); }
			set { Pen = SerializablePen.ToPen(value); }
		}

		[XmlIgnore]
		public Pen PenLower
		{
			get { return penLower; }
			set { penLower = value; }
		}

		public SerializablePen PenLowerSerializable
		{
			get { return SerializablePen.FromPen(PenLower); }
			set { PenLower = SerializablePen.ToPen(value); }
		}

		[XmlIgnore]
		public Pen PenUpper
		{
			get { return penUpper; }
			set { penUpper = value; }
		}

		public SerializablePen PenUpperSerializable
		{
			get { return SerializablePen.FromPen(PenUpper); }
			set { PenUpper = SerializablePen.ToPen(value); }
		}

		/// <summary>
		/// Repeats the fit from CalculateStartYEndY, then derives the band offsets, converts
		/// everything to screen points, applies extensions and draws. It overwrites Y and EndY with
		/// fitted prices on every call.
		/// </summary>
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			#region Plot

			if (chartControl.BarsArray.Length == 0)
				return;
			
			// nothing to plot if no chart data
			if (GetBaseBars(chartControl) == null || GetBaseBars(chartControl).Count == 0)
				return;
 
			ChartPanel panel			= chartControl.Panels[Panel];

			// retrieve the chart bars object
			Bars bars					= GetBaseBars(chartControl);
			
			// calculate the starting and ending bars of the chart
			int		startBar			= chartControl.EquidistantBars ? Math.Min(StartBar, bars.Count - 1) : bars.GetBarIdxByTime(chartControl, Time);
			int		endBar				= chartControl.EquidistantBars ? Math.Min(EndBar, bars.Count - 1) : bars.GetBarIdxByTime(chartControl, EndTime);
			
			// calculate the linear regression values
			if (endBar == startBar)
			{
				// handle the special case where the user selects a range encompassing one bar
				int		i;
				
				i						= chartControl.EquidistantBars ? startBar : bars.GetBarIdxByTime(chartControl, Time);
				Y						= GetPriceValue(bars, Math.Max(0, Math.Min(i, bars.Count - 1))) + bars.Instrument.MasterInstrument.TickSize;
				EndY					= GetPriceValue(bars, Math.Max(0, Math.Min(i, bars.Count - 1))) - bars.Instrument.MasterInstrument.TickSize;

				// draw the middle line using the Pen for this chart object
				int	x					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				// A single bar draws only the vertical middle segment. The upper and lower points
				// are reset to the origin, and IsOutlineVisible still tests them.
				saveUpper0				= new Point();
				saveUpper1				= new Point();
				saveMiddle0				= new Point(x, panel.GetYByValue(Y, this.ScaleJustification));
				saveMiddle1				= new Point(x, panel.GetYByValue(EndY, this.ScaleJustification));
				saveLower0				= new Point();
				saveLower1				= new Point();
				graphics.DrawLine(Pen, saveMiddle0.X, saveMiddle0.Y, saveMiddle1.X, saveMiddle1.Y);
				if (outline)
				{
					graphics.FillRectangle(chartControl.axisBrush, saveMiddle0.X - 3, saveMiddle0.Y - 3, 6, 6);
					graphics.FillRectangle(chartControl.axisBrush, saveMiddle1.X - 3, saveMiddle1.Y - 3, 6, 6);
				}
				return;
			}
			
			// (including current bar)
			int n					= Math.Abs(endBar - startBar) + 1;
			// (working amount)
			double sum_x			= n * (n - 1) * 0.5;
			// (working amount)
			double divisor			= sum_x * sum_x - n * n * (n - 1) * (2 * n - 1) / 6.0;
			double sum_xy			= 0;
			double yAverage			= 0;
			int count				= Math.Min(n, bars.Count);
			for (int i = 0; i < count; i++)
			{
				int index = Math.Min(startBar, endBar) + i;
				if (index < bars.Count)
				{
					double d			= GetPriceValue(bars, index);
					sum_xy			+= i * d;
					yAverage			+= d;
				}
			}
			double slope			= (n * sum_xy - sum_x * yAverage) / divisor;
			double intercept		= (yAverage - slope * sum_x) / n;

			// First pass: dev accumulates the absolute residual of each bar against its fitted
			// value.
			double dev				= 0;
			// calculate the standard deviation
			for (int i = 0; i < count; i++)
			{
				int index = Math.Min(startBar, endBar) + i;
				if (index < bars.Count)
				{
					// get actual value
					double actual		= GetPriceValue(bars, index);
					// get forecast value
					double forecast		= intercept + slope * (n - 1 - i);
					// get absolute dev
					double absDev		= Math.Abs(actual - forecast);
					dev					+= absDev;
				}
			}
			// Both passes divide by count, not n, so the averages use the bars actually summed.
			// If count is zero, avgDev and std become NaN.
			double avgDev			= dev / count;
			// Second pass: sums squared distances of each absolute residual from their mean. std
			// is therefore the population standard deviation of the absolute residuals. Example:
			// absolute residuals 1, 1, 1 give std 0.
			dev						= 0;
			for (int i = 0; i < count; i++)
			{
				int index = Math.Min(startBar, endBar) + i;
				if (index < bars.Count)
				{
					// get actual value
					double actual		= GetPriceValue(bars, index);
					// get forecast value
					double forecast		= intercept + slope * (n - 1 - i);
					// get absolute dev
					double absDev		= Math.Abs(actual - forecast);
					dev					+= (absDev - avgDev) * (absDev - avgDev);
				}
			}
			double std				= Math.Sqrt(dev / count);
			// The prices of slope and intercept are based on end time. we want to convert back to start time here.
			double endPrice			= intercept + slope * (n - 1);
			Y						= endBar > startBar ? endPrice : intercept;
			EndY					= endBar > startBar ? intercept : endPrice;

			// initialize start x coordinate of regression channel
			int	x0					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			int	x1					= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
			// Index 0 of each line is always the earlier bar's end and index 1 the later bar's
			// end, whichever anchor that is.
			int	x2					= saveMiddle0.X 		= saveUpper0.X 		= saveLower0.X 	= endBar > startBar ? x0 : x1;
			int	y2					= saveMiddle0.Y		= endBar > startBar ? panel.GetYByValue(Y,    this.ScaleJustification) : panel.GetYByValue(EndY, this.ScaleJustification);
			int	x3					= saveMiddle1.X		= saveUpper1.X		= saveLower1.X	= endBar > startBar ? x1 : x0;
			int	y3					= saveMiddle1.Y		= endBar > startBar ? panel.GetYByValue(EndY, this.ScaleJustification) : panel.GetYByValue(Y,    this.ScaleJustification);
			// In standard-deviation mode each offset is the multiplier times std. With the default
			// multipliers of 2 and std 0.5, both offsets are 1.
			if(IsStdDevType)
			{
				diffUpper					= stdDevUpper * std;
				diffLower					= stdDevLower * std;
			}
			else
			{
				// Otherwise the offsets are set so the upper line passes through the highest high
				// and the lower line through the lowest low.
				int maxBarIndex			= int.MinValue;
				int minBarIndex			= int.MaxValue;
				double maxValue			= double.MinValue;
				double minValue			= double.MaxValue;
				// Like the fit loop, this runs through max(startBar, endBar), so the bar at the
				// later end can also set the extremes.
				for (int i = 0; i <= Math.Abs(endBar - startBar); i++)
				{
					int index = Math.Min(endBar, startBar) + i;
					if (maxValue < bars.GetHigh(index))
					{
						maxValue = bars.GetHigh(index);
						maxBarIndex = index;
					}
					if (minValue > bars.GetLow(index))
					{
						minValue = bars.GetLow(index);
						minBarIndex = index;
					}
				}
				// The fitted price at a bar is intercept + slope * (later bar - index). Example:
				// fitted 10, 11, 12 and the highest high 13 at the middle bar give 13 - 11 = 2.
				diffUpper = maxValue - (intercept + slope * (Math.Max(startBar, endBar) - maxBarIndex));
				diffLower = intercept + slope * (Math.Max(startBar, endBar) - minBarIndex) - minValue;
			}

			// calculate distance between (x1,y1) and (endx, endy) when left extension
			int	differenceX			= saveMiddle1.X - saveMiddle0.X;
			double		differenceY	= EndY - Y;

			// define start point and end point of the upper line
			saveUpper0.Y		= panel.GetYByValue((endBar > startBar ? Y : EndY) + diffUpper, this.ScaleJustification);
			saveUpper1.Y		= panel.GetYByValue((endBar > startBar ? EndY : Y) + diffUpper, this.ScaleJustification);
			// define start point and end point of the lower line
			saveLower0.Y		= panel.GetYByValue((endBar > startBar ? Y : EndY) - diffLower, this.ScaleJustification);
			saveLower1.Y		= panel.GetYByValue((endBar > startBar ? EndY : Y) - diffLower, this.ScaleJustification);

			// Each line's earlier end is replaced by the point returned for a segment from that
			// end to one channel length further left.
			if (ExtendLeft)
			{
				double heightLeftUpper			= (endBar > startBar ? Y : EndY) + diffUpper;
				double heightLeftLower			= (endBar > startBar ? Y : EndY) - diffLower;
				Point saveUpper0Tmp				= GetEndPointOutsidePanelVal(chartControl, saveUpper0.X, 	heightLeftUpper, saveUpper0.X - differenceX,	heightLeftUpper - differenceY);
				Point saveMiddle0Tmp			= GetEndPointOutsidePanelVal(chartControl, saveMiddle0.X, 	Y,				saveMiddle0.X - differenceX,	Y	- differenceY);
				Point saveLower0Tmp				= GetEndPointOutsidePanelVal(chartControl, saveLower0.X,		heightLeftLower,	saveLower0.X - differenceX,	heightLeftLower - differenceY);

				saveUpper0.X					= 	saveUpper0Tmp.X;
				saveUpper0.Y					= 	saveUpper0Tmp.Y;
				saveMiddle0.X					= saveMiddle0Tmp.X;
				saveMiddle0.Y					= saveMiddle0Tmp.Y;
				saveLower0.X					= saveLower0Tmp.X;
				saveLower0.Y					= saveLower0Tmp.Y;
			}
			// Same for the later ends, stepping one channel length to the right.
			if (ExtendRight)
			{
				double heightRightUpper			= (endBar > startBar ? EndY : Y) + diffUpper;
				double heightRightLower			= (endBar > startBar ? EndY : Y) - diffLower;
				Point saveUpper1Tmp				= GetEndPointOutsidePanelVal(chartControl, saveUpper1.X, heightRightUpper, saveUpper1.X + differenceX, heightRightUpper + differenceY);
				Point saveMiddle1Tmp			= GetEndPointOutsidePanelVal(chartControl, saveMiddle1.X, EndY, saveMiddle1.X + differenceX, EndY + differenceY);
				Point saveLower1Tmp				= GetEndPointOutsidePanelVal(chartControl, saveLower1.X, heightRightLower, saveLower1.X + differenceX, heightRightLower + differenceY);

				saveUpper1.X					= 	saveUpper1Tmp.X;
				saveUpper1.Y					= 	saveUpper1Tmp.Y;
				saveMiddle1.X 					= saveMiddle1Tmp.X;
				saveMiddle1.Y					= saveMiddle1Tmp.Y;
				saveLower1.X					= saveLower1Tmp.X;
				saveLower1.Y					= saveLower1Tmp.Y;
			}
			
			// The caller's smoothing mode is restored after the three lines are drawn, so later
			// drawing is not anti-aliased.
			SmoothingMode mode	= graphics.SmoothingMode;
			graphics.SmoothingMode				= SmoothingMode.AntiAlias;
			// draw the upper line using the PenUpper for this chart object
			graphics.DrawLine(PenUpper, saveUpper0.X, saveUpper0.Y, saveUpper1.X, saveUpper1.Y);
			// draw the middle line using the Pen for this chart object
			graphics.DrawLine(Pen, 		saveMiddle0.X, saveMiddle0.Y, saveMiddle1.X, saveMiddle1.Y);
			// draw the lower line using the PenLower for this chart object
			graphics.DrawLine(PenLower, saveLower0.X, saveLower0.Y, saveLower1.X, saveLower1.Y);
			graphics.SmoothingMode				= mode;
				
			// fill in the two outside corners of the Regression Channel object if in outline mode
			if (outline)
			{
				// The handles use x2/y2 and x3/y3, captured before extension, so they mark the
				// anchors rather than the extended ends.
				graphics.FillRectangle(chartControl.axisBrush, x2 - 3, y2 - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x3 - 3, y3 - 3, 6, 6);
			}
			
			#endregion
		}

		public PriceType PriceType
		{
			get { return priceType; }
			set { priceType = value; }
		}

		private SolidBrush			brush 					= new SolidBrush(Color.Empty);
		/// <summary>
		/// -1 marks an unknown bar index and Globals.MinDate an unknown time. At least one of the
		/// two should hold the anchor.
		/// </summary>
		private double				endBarIntern	 	= -1;
		private DateTime			endTime					= Globals.MinDate;
		/// <summary>
		/// By default the bands are standard-deviation based, at two deviations on each side.
		/// </summary>
		private bool				isStdDevType			= true;
		private Pen					penLower				= new Pen(Color.FromKnownColor(KnownColor.Blue), 1f);
		internal double				orgEndBarDouble		= -1;
		internal DateTime			orgEndTime				= Globals.MinDate;
		private Pen					pen						= new Pen(Color.FromKnownColor(KnownColor.Gray), 1f);
		private Point				saveLower0				= new Point();
		private Point				saveLower1				= new Point();
		private Point				saveMiddle0				= new Point();
		private Point				saveMiddle1				= new Point();
		private Point				saveUpper0				= new Point();
		private Point				saveUpper1				= new Point();
		private double				stdDevLower				= 2;
		private double				stdDevUpper				= 2;
		private Pen					penUpper				= new Pen(Color.FromKnownColor(KnownColor.Blue), 1f);

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor. The anchors keep their
		/// unknown markers until they are set.
		/// </summary>
		public RegressionChannel()
		{
			drawTypeInt = DrawType.RegressionChannel;
		}

		public RegressionChannel(int panel, bool autoScale, int bar, double value, 
				int endBar, double endValue) : base(panel, autoScale, bar, value)
		{
			drawTypeInt		= DrawType.RegressionChannel;
			// Anchors the end by bar, so the end time stays MinDate until UpdateBarTime fills it.
			endBarIntern		= endBar;
			endY			= endValue;
		}

		public RegressionChannel(int panel, bool autoScale, DateTime time, double value, 
				DateTime endTime, double endValue) : base(panel, autoScale, time, value)
		{
			drawTypeInt		= DrawType.RegressionChannel;
			// Anchors the end by time, so the end bar stays -1 until UpdateBarTime fills it.
			this.endTime		= endTime;
			endY			= endValue;
		}

		internal override void ResetBar()
		{
			base.ResetBar();
			// When the end is time-anchored, the bar index is dropped so it is recomputed for the
			// current bar series.
			if (endTime != Globals.MinDate)
				endBarIntern		= -1;
		}

		[XmlIgnore]
		public int StartBarsAgo
		{
			get { return CurrentBar - StartBar; }
			set 
			{ 
				if (StartBar == CurrentBar - value)	// skip redundancy
					return;
				
				// Same remove-update-re-add step as EndBarsAgo, applied to the start bar.
				if (drawnByScript != null)
				{
					ChartControl cc;
					lock (chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this))
						{
							cc = chartControl;
							chartControl.ChartObjects.Remove(this);
							StartBar = CurrentBar - value;
							cc.ChartObjects.Add(this);
						}							
					}	// end lock
				}
			}
		}
		
		public DateTime StartTime
		{
			get { return Time; }
			set { Time = value; }
		}
		
		public double StartY
		{
			get { return Y; }
			set { Y = value; }
		}

		public double StdDevLower
		{
			get { return stdDevLower; }
			set { stdDevLower = value; }
		}

		public double StdDevUpper
		{
			get { return stdDevUpper; }
			set { stdDevUpper = value; }
		}
		
		internal override void UpdateBarTime(ChartControl chartControl, Bars bars)
		{
			base.UpdateBarTime(chartControl, bars);

			// Nothing to do when both the bar and the time are known, or when neither is.
			if ((EndBar >= 0 && EndTime != Globals.MinDate) || (EndBar < 0 && EndTime == Globals.MinDate))
				return;

			if (EndBar < 0 && EndTime != Globals.MinDate)
			{
				// Time is known but the bar is not: derive a fractional bar from the time.
				endBarIntern		= bars.GetBarIdxDoubleByTime(chartControl, EndTime);
				return;
			}
				
			// Bar is known but the time is not: derive the time from the fractional bar.
			endTime				= bars.GetTimeByBarIdxDouble(chartControl, endBarDouble);
		}
		
		internal void UpdateMoveMode(ChartControl chartControl, int x, int y)
		{
			ChartPanel p	= chartControl.Panels[Panel];

			int	x0			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) 	: chartControl.GetXByTime(Time);
			int	y0			= p.GetYByValue(Y, this.ScaleJustification);
			int	x1			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) 		: chartControl.GetXByTime(EndTime);
			int	y1			= p.GetYByValue(EndY, this.ScaleJustification);

			Point cursorPoint	= new Point(x, y);
			Point startPoint	= new Point(x0, y0);
			Point endPoint		= new Point(x1, y1);
			double distStart	= Distance(cursorPoint, startPoint);
			double distEnd		= Distance(cursorPoint, endPoint);
			double distCenter	= Distance(startPoint, endPoint);
			
			// On a line longer than three times pointSensitivity, an end is grabbed only within
			// pointSensitivity of it. On a shorter line, a point within a third of the length is
			// enough. Example with sensitivity 5: a 12-pixel line and a cursor 3 pixels from the
			// end give 0.25 < 1/3, so End is chosen. End is tested first and wins ties.
			if ((distCenter > 3 * pointSensitivity && distEnd < pointSensitivity) || (distCenter <= 3 * pointSensitivity && distEnd / distCenter < 1.0 / 3))
				move = Move.End;
			else if ((distCenter > 3 * pointSensitivity && distStart < pointSensitivity) || (distCenter <= 3 * pointSensitivity && distStart / distCenter < 1.0 / 3))
				move = Move.Start;
			else
				move = Move.Both;				
		}
        
		public override string ToString()
		{
			// Diagnostic text listing both anchors by time and by bar.
			return String.Format("Name='{0}' Time='{1}' StartBar='{2}' EndTime='{3}' EndBar='{4}'",
				Name, Time, StartBar, EndTime, EndBar);
        }
        
        
		/// <summary>
		/// Both moves the whole channel; End and Start move only that anchor.
		/// </summary>
		internal enum Move
		{
			Both, End, Start,
		}
	}
}
#pragma warning restore 1591
