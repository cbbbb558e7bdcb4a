/*
 * GannFan draws a Gann fan on a chart: up to nine lines from one anchor point, given by time or
 * bar and a price Y, that open toward one of four directions. The constructors fill Levels with
 * ten entries, and Plot draws only the first nine, taking each line's ratio from its index. The
 * IsAnchorOnChart overloads and IsOutlineVisible decide whether the fan still needs drawing and
 * whether a click selects it. Changing BarsAgo moves the anchor by taking the object out of the
 * chart's ChartObjects and adding it back, under that collection's lock.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The Gann fan is based on the Fibonacci sequence and research performed by W.D. Gann. 
	/// Use a Gann fan to calculate expected levels of support or resistance, based upon a trend line that 
	/// joins an important high or low with a consecutive high or low found later in the price series. 
	/// Gann focused on angles, and each fan line typically has its own angle.
	/// </summary>
	/// <remarks>Gann Fan is based upon Fibonacci Retracement so there are shared common methods used.</remarks>
	public class GannFan : FibonacciRetracements, IDrawObject, IGannFan
	{
		#region Properties
		/// <summary>
		/// Set or get how many bars ago the Gann fan starts at.
		/// </summary>		
		[XmlIgnore]
		public int BarsAgo
		{
			// The offset is measured back from the newest bar: CurrentBar 100 and StartBar 95 give
			// 5.
			get { return base.CurrentBar - this.StartBar; }
			set
			{
				// Setting the same offset again returns before the lock is taken.
				if (StartBar == base.CurrentBar - value) 
					return;
				
				// The new start bar is stored only when drawnByScript is set and the chart already
				// holds this object; in every other case the setter leaves StartBar as it is.
				if (this.drawnByScript != null)
				{
					lock(this.chartControl.ChartObjects)
					{
						if (this.chartControl.ChartObjects.Contains(this))
						{
							// The control is held in a local before Remove, and that local is used
							// to add the object back once StartBar has its new value.
							ChartControl temp = this.chartControl;
							this.chartControl.ChartObjects.Remove(this);
							this.StartBar = base.CurrentBar - value;
							temp.ChartObjects.Add(this);
						}
					}
				}
			}	
		}
			
		public override object Clone()
		{
			GannFan g = new GannFan(this.Panel, this.AutoScale, this.Time, this.Y);
			g.AttachedTo = this.AttachedTo;
			g.drawnByScript = this.drawnByScript;
			g.GannFanDirection = this.GannFanDirection;
			// Each level is cloned as well as the array, so the copy owns its own levels and
			// Dispose on one fan does not dispose the other's.
			g.Levels = (FibonacciLevel[])this.Levels.Clone();
			for (int i = 0; i < this.Levels.Length; i++)
			{
				g.Levels[i] = (FibonacciLevel)this.Levels[i].Clone();
			}
			g.Locked = this.Locked;
			g.PointsPerBar = this.PointsPerBar;
			g.ShowText = this.ShowText;
			g.Tag = this.Tag;

			return g;
		}

		public override void Dispose()
		{
			// Only the levels are disposed here.
			foreach (FibonacciLevel f in this.Levels)
				f.Dispose();
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public GannFan()
		{
			// This constructor leaves Levels as the base class sets it, so the nine default colors
			// come only from the other constructors.
			this.drawTypeInt = VeltaLia.Gui.Chart.DrawType.GannFan;
		}
		
		public GannFan(int panel, bool autoScale, DateTime time, double value)
			: base(panel, autoScale, time, value, time, value)
		{
			this.drawTypeInt = VeltaLia.Gui.Chart.DrawType.GannFan;
			// The start point is passed twice, as both ends of the base retracement. The nine
			// colors mirror each other around the gray 1x1 line at index 4, and the tenth default
			// level is never read by Plot.
			this.Levels = new FibonacciLevel[] { new FibonacciLevel(0, Color.Red), new FibonacciLevel(0, Color.Magenta), new FibonacciLevel(0, Color.Goldenrod), new FibonacciLevel(0, Color.DarkTurquoise), new FibonacciLevel(0, Color.LightGray), new FibonacciLevel(0, Color.DarkTurquoise), new FibonacciLevel(0, Color.Goldenrod), new FibonacciLevel(0, Color.Magenta), new FibonacciLevel(0, Color.Red), new FibonacciLevel() };
		}
		
		public GannFan(int panel, bool autoScale, int bar, double value)
			: base(panel, autoScale, bar, value, bar, value)
		{
			this.drawTypeInt = VeltaLia.Gui.Chart.DrawType.GannFan;
			this.Levels = new FibonacciLevel[] { new FibonacciLevel(0, Color.Red), new FibonacciLevel(0, Color.Magenta), new FibonacciLevel(0, Color.Goldenrod), new FibonacciLevel(0, Color.DarkTurquoise), new FibonacciLevel(0, Color.LightGray), new FibonacciLevel(0, Color.DarkTurquoise), new FibonacciLevel(0, Color.Goldenrod), new FibonacciLevel(0, Color.Magenta), new FibonacciLevel(0, Color.Red), new FibonacciLevel() };
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets the name of the DrawObject.
		/// </summary>
		internal override string Name { get { return "Gann Fan"; } }
		
		/// <summary>
		/// An anchor outside the visible range still counts when the fan opens toward that range. A
		/// right-facing fan anchored before the first visible time still crosses the screen, and a
		/// left-facing one anchored after the last visible time does too.
		/// </summary>
		protected override internal bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			if (firstTimeOnChart <= this.Time && this.Time <= lastTimeOnChart)
				return true;
			if (this.Time > lastTimeOnChart 
				&& (this.GannFanDirection == GannFanDirection.DownLeft 
				|| this.GannFanDirection == GannFanDirection.UpLeft)) 
				return true;
			if (this.Time < firstTimeOnChart 
				&& (this.GannFanDirection == GannFanDirection.DownRight
				|| this.GannFanDirection == GannFanDirection.UpRight)) 
				return true;
			return false;
		}
		
		/// <summary>
		/// This applies the same rule to bar indexes, using StartBar instead of Time.
		/// </summary>
		protected override internal bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			if (firstBarOnChart <= this.StartBar && this.StartBar <= lastBarOnChart)
				return true;
			if (this.StartBar > lastBarOnChart 
				&& (this.GannFanDirection == GannFanDirection.DownLeft ||
				this.GannFanDirection == GannFanDirection.UpLeft)) 
				return true;
			if (this.StartBar < firstBarOnChart 
				&& (this.GannFanDirection == GannFanDirection.DownRight 
				|| this.GannFanDirection == GannFanDirection.UpRight)) 
				return true;
			return false;
		}
		
		protected override internal bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			ChartPanel chartPanel = chartControl.Panels[this.Panel];
			// A hit is possible only when the anchor price lies inside the panel's scale and the
			// anchor sits among the painted bars or in the right margin.
			if (this.Y >= chartPanel.GetMin(ScaleJustification) && this.Y <= chartPanel.GetMax(ScaleJustification)) 
			{
				if ((chartControl.EquidistantBars
				&& this.StartBar >= chartControl.FirstBarPainted && this.StartBar <= chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars())
				|| (!chartControl.EquidistantBars
				&& this.Time >= chartControl.FirstBarTimePainted && this.Time <= chartControl.LastBarTimePainted + chartControl.GetRightMarginVirtTime()))
				{
					// With equidistant bars the fractional start bar gives the X position.
					// Otherwise the time does.
					int thisX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
					int thisY = chartPanel.GetYByValue(this.Y, ScaleJustification);
					
					// The hit area is a 10-pixel square on the side the fan opens toward. Screen Y
					// grows downward, so "Up" needs the click above the anchor. For example,
					// UpRight with the anchor at (200,150) and a click at (205,143) gives
					// x-thisX=5 and thisY-y=7, which is a hit.
					if ((GannFanDirection == GannFanDirection.UpLeft
					&& 0 <= thisX-x && thisX-x <= 10
					&& 0 <= thisY-y && thisY-y <= 10) 
					|| (this.GannFanDirection == GannFanDirection.UpRight
					&& 0 <= x-thisX && x-thisX <= 10
					&& 0 <= thisY-y && thisY-y <= 10) 
					|| (this.GannFanDirection == GannFanDirection.DownLeft
					&& 0 <= thisX-x && thisX-x <= 10
					&& 0 <= y-thisY && y-thisY <= 10) 
					|| (this.GannFanDirection == GannFanDirection.DownRight
					&& 0 <= x-thisX && x-thisX <= 10
					&& 0 <= y-thisY && y-thisY <= 10))
						return true;
				}
			}
			return false;
		}
		
		protected override internal void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			if (chartControl.BarsArray.Length == 0) return;

			ChartPanel chartPanel = chartControl.Panels[this.Panel];
			int thisX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
			int thisY = chartPanel.GetYByValue(this.Y, ScaleJustification);
			// One brush is reused for every label, and its color is changed for each level.
			SolidBrush textBrush = new SolidBrush(Color.Empty);
			// Label placement uses the size of a fixed three-character sample, not the real label.
			Size textSize = graphics.MeasureString("XXX", chartControl.Font).ToSize();
			
			for (int i = 0; i < 9; i++)
			{
				FibonacciLevel fibLevel = Levels[i];
				if (fibLevel.Active == false) continue;
				
				// Index sets the ratio: 0→1x8, 1→1x4, 2→1x3, 3→1x2, 4→1x1, 5→2x1, 6→3x1, 7→4x1,
				// 8→8x1.
				int primeDirection = i == 8 ? 8 : i <= 4 ? 1 : i-3;
				int secondDirection = i == 0 ? 8 : i <= 4 ? 5-i : 1;
				string text = primeDirection.ToString()+"x"+secondDirection.ToString();
				// X steps are in pixels and Y steps are in price units. With BarSpace 8 and
				// pointsPerBar 0.5, the 2x1 line's second point is 16 pixels across and 0.5 up or
				// down.
				int timesX = primeDirection * chartControl.BarSpace;
				double timesY = secondDirection * this.pointsPerBar;
				Point endPoint;
				switch (this.GannFanDirection)
				{
					case GannFanDirection.UpLeft: 
						endPoint = GetEndPointOutsidePanelVal(chartControl, thisX, Y, thisX-timesX, Y+timesY);
						break;
					// Every direction without its own case, UpRight among them, goes right and up.
					default: 
						endPoint = GetEndPointOutsidePanelVal(chartControl, thisX, Y, thisX+timesX, Y+timesY);
						break;
					case GannFanDirection.DownLeft: 
						endPoint = GetEndPointOutsidePanelVal(chartControl, thisX, Y, thisX-timesX, Y-timesY);
						break;
					case GannFanDirection.DownRight: 
						endPoint = GetEndPointOutsidePanelVal(chartControl, thisX, Y, thisX+timesX, Y-timesY);
						break;
				}

				textBrush.Color = fibLevel.Pen.Color;
				// Anti-aliasing is turned on only for the line and restored before the text is
				// drawn.
				SmoothingMode originalSmoothing = graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				
				graphics.DrawLine(fibLevel.Pen, thisX, thisY, endPoint.X, endPoint.Y);
				
				graphics.SmoothingMode = originalSmoothing;
				if (this.showText)
				{
					Point textPoint = GetMarginPointForText(chartControl, thisX, thisY, endPoint.X, endPoint.Y, textSize);
					graphics.DrawString(text, chartControl.Font, textBrush, textPoint.X, textPoint.Y);
				}
			}
			textBrush.Dispose();
			
			// When selected, the fan gets a 6x6 handle centered on the anchor.
			if (outline)
				graphics.FillRectangle(chartControl.axisBrush, thisX-3, thisY-3, 6, 6);
		}
		
		public override string ToString()
		{
			// Y is shown with two decimals.
			return String.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}'", Name, Time, StartBar, Y);
		}
		#endregion		
	}
}
