using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace VeltaLia.Strategy
{
	public partial class StrategyBase : System.ICloneable, IDisposable
	{
        /// <summary>
        /// This function draws a arrow line on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="startTime">Time indicating the location of the start anchor point.</param>
        /// <param name="startBarsAgo">Number of bars ago indicating the location of the start anchor point.</param>
        /// <param name="startY">Y indicating the location of the start anchor point.</param>
        /// <param name="endTime">Time indicating the location of the end anchor point.</param>
        /// <param name="endBarsAgo">Number of bars ago indicating the location of the end anchor point.</param>
        /// <param name="endY">Y indicating the location of the end anchor point.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <param name="dashStyle">Dash style of the drawing tool.</param>
        /// <param name="width">Width of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        private VeltaLia.Gui.Chart.IArrowLine DrawArrowLine(string tag, bool autoScale, 
            System.DateTime startTime, int startBarsAgo, double startY, System.DateTime endTime, int endBarsAgo, double endY, 
            System.Drawing.Color color, System.Drawing.Drawing2D.DashStyle dashStyle, int width) 
        {
            // Drawing needs bars and a chart, so calls made during Initialize are rejected
            // outright instead of returning null.
            if (InInitialize)
                throw new System.Exception("'DrawArrowLine' method can't be called from within 'Initialize' method");

			// Without a chart nothing is drawn and the caller gets null, so callers must allow for
			// a null result.
			if (chartControl == null)
				return null;

			// A tag names at most one shape. The lookup must yield null for an unknown tag,
			// because that null is what chooses between creating and reusing.
			Gui.Chart.ChartObject chartObject = (Gui.Chart.ChartObject) this.tag2ChartObject[tag];
			if(chartObject != null) // remove existing chartObject with same tag
			{
				// The old entry leaves the tag map first, so the Add near the end of the method
				// never meets a duplicate key.
				this.tag2ChartObject.Remove(tag);
				if(this.chartControl != null)
				{
					// Every change to ChartObjects in this file happens under a lock on the list
					// itself, so a reader holding the same lock never sees it half-changed.
					lock(this.chartControl.ChartObjects)
					{
                        if (this.chartControl.ChartObjects.Contains(chartObject))
						    this.chartControl.ChartObjects.Remove(chartObject);
					}
				}				
				
				// A shape of another type drawn under the same tag is dropped rather than reused,
				// so one tag can move from, say, a dot to an arrow line.
				if(!(chartObject is Gui.Chart.ChartArrowLine))
					chartObject = null;
			}

			// From here on, chartObject is either null (build a new one) or an existing
			// ChartArrowLine that only needs its values updated.
			if(chartObject == null)
			{
				// load / clone drawing tool defaults
				chartObject = Gui.Chart.ChartObject.GetDefault(typeof(Gui.Chart.ChartArrowLine));
				// GetDefault may return null when no default exists for the type; the constructor
				// branch below then builds the shape instead.
				if(chartObject != null)
				{
					// Globals.MinDate is the marker for "placed by bars ago". Any other start time
					// places both ends by time, and the bars-ago values are then ignored.
					if (startTime == Cbi.Globals.MinDate)
					{
						// A bars-ago value becomes an absolute bar index. With the current bar at
						// 100, startBarsAgo 3 gives StartBar 97 and endBarsAgo 0 gives EndBar 100.
						chartObject.StartBar = CurrentBarArray[0] - startBarsAgo;
						((VeltaLia.Gui.Chart.ChartArrowLine)chartObject).EndBar = CurrentBarArray[0] - endBarsAgo;
					}
					else
					{
						chartObject.Time = startTime;
						((VeltaLia.Gui.Chart.ChartArrowLine)chartObject).EndTime = endTime;
					}
					// Shapes always go on the panel of the first bar series, whatever series the
					// script uses.
					chartObject.Panel = this.BarsArray[0].Panel;
					// The default's own Pen is disposed before a new one replaces it, so the GDI+
					// pen it held is not left unreleased.
					chartObject.Y = startY;
					((VeltaLia.Gui.Chart.ChartArrowLine)chartObject).EndY = endY;
					((VeltaLia.Gui.Chart.ChartArrowLine)chartObject).Pen.Dispose();
					((VeltaLia.Gui.Chart.ChartArrowLine)chartObject).Pen = new Pen(color, width);
				}
				
				// This runs only when no default was available. A shape built from a default skips
				// it.
				if(chartObject == null)
				{
					if (startTime == Cbi.Globals.MinDate)
						chartObject = new Gui.Chart.ChartArrowLine(this.BarsArray[0].Panel, autoScale, new Pen(color, width), CurrentBarArray[0] - startBarsAgo, startY, CurrentBarArray[0] - endBarsAgo, endY);
					else
						chartObject = new Gui.Chart.ChartArrowLine(this.BarsArray[0].Panel, autoScale, new Pen(color, width), startTime, startY, endTime, endY);
				}

				((Gui.Chart.ChartArrowLine) chartObject).Pen.DashStyle = dashStyle;

			}				
			else
			{					
				// When an existing arrow line is reused, its pen is updated in place rather than
				// replaced.
				Gui.Chart.ChartArrowLine cLine = (Gui.Chart.ChartArrowLine) chartObject;
				cLine.Pen.Color    = color; 
				cLine.Pen.DashStyle = dashStyle;
				cLine.Pen.Width	   = width;
				cLine.EndY         = endY;
				cLine.Y		       = startY;
				// A reused line is re-anchored the same way as a new one: by bar index when the
				// start time is MinDate, otherwise by time.
				if (startTime == Cbi.Globals.MinDate)
				{
					cLine.StartBar = CurrentBarArray[0] - startBarsAgo;
					cLine.EndBar   = CurrentBarArray[0] - endBarsAgo;
				}
				else
				{
					cLine.Time     = startTime;
					cLine.EndTime  = endTime;
				}
			}

            // The bookkeeping below runs for new and reused shapes alike, so every drawn shape
            // ends up with the same ownership and locking state.
            chartObject.AutoScale        = autoScale;
            // The bar and the closing time of the bar it was drawn on are recorded from the first
            // bar series.
            chartObject.CreatedOnBar     = CurrentBarArray[0];
			chartObject.CreatedOnTime    = this.BarsArray[0].GetTimeEnd(CurrentBarArray[0]);
			// A shape flagged SeparateZOrder gets a fresh z-order from the chart; any other shape
			// shares the script's ZOrder.
			chartObject.ZOrder           = chartObject.SeparateZOrder ? chartControl.GetNewZOrder((int)Gui.Chart.ChartControl.ZOrdersDefaults.DrawObjects) : ZOrder;
			chartObject.drawnByScript    = this;
            // Locked shapes are owned by this script through drawnByScript and the tag, not by
            // hand edits on the chart.
            chartObject.Locked			 = true;
            chartObject.Tag				 = tag;
			
			// The tag map and the chart list are both refilled so that the next call with this tag
			// can find and remove this shape.
			this.tag2ChartObject.Add(tag, chartObject);

			if(chartControl != null)
			{
				lock (chartControl.ChartObjects) {
					chartControl.ChartObjects.Add(chartObject);
				}
			}

			// Persist is cleared only after the shape is on the chart.
			chartObject.Persist = false; // because manually added to standard ninjascript persist code
            return chartObject as VeltaLia.Gui.Chart.IArrowLine; 
        }

        /// <summary>
        /// This function draws an up arrow on the chart. This tool is useful for plotting signals on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="barsAgo">The bar to draw the drawing object on, based on the original bar series. A value of 0 mean current bar.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        public VeltaLia.Gui.Chart.IArrowUp DrawArrowUp(string tag, int barsAgo, double y, System.Drawing.Color color)
        {
            // Short form: autoScale is on and the shape is placed by bars ago.
            return DrawArrowUp(tag, true, barsAgo, y, color);
        }

        /// <summary>
        /// This function draws an up arrow on the chart. This tool is useful for plotting signals on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="time">The time of this drawing tool.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        public VeltaLia.Gui.Chart.IArrowUp DrawArrowUp(string tag, bool autoScale, DateTime time, double y, System.Drawing.Color color)
        {
            // Times before Globals.MinDate are refused. MinDate itself passes this check and is
            // then read as the bars-ago marker.
            if (time < Cbi.Globals.MinDate)
                throw new Exception(GetType().Name + ".DrawArrowUp: time must be greater/equal the minimum Date but was " + time);

            // The -1 bars ago is only a filler. Because the time is not MinDate, placement goes by
            // time and the value is never used.
            return DrawArrowUp(tag, autoScale, time, -1, y, color);
        }

        /// <summary>
        /// This function draws an up arrow on the chart. This tool is useful for plotting signals on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="barsAgo">The bar to draw the drawing object on, based on the original bar series. A value of 0 mean current bar.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        [VeltaLia.Gui.Design.DisplayName("Up arrow")]
        [VeltaLia.Gui.Design.WizardAction("Drawing")]
        public VeltaLia.Gui.Chart.IArrowUp DrawArrowUp(string tag, bool autoScale, int barsAgo, double y, System.Drawing.Color color)
        {
            // Refuses positions older than the first bar, so CurrentBarArray[0] - barsAgo never
            // falls below 0. For example, current bar 50 with barsAgo 50 gives index 0, and
            // barsAgo 51 throws.
            if (barsAgo > CurrentBarArray[0])
                throw new Exception(GetType().Name + ".DrawArrowUp: bar out of valid range 0 through " + CurrentBarArray[0] + ", was " + barsAgo + ".");

            // Passing MinDate as the time selects bars-ago placement in the core method.
            return DrawArrowUp(tag, autoScale, Cbi.Globals.MinDate, barsAgo, y, color);
        }

        /// <summary>
        /// This function draws an up arrow on the chart. This tool is useful for plotting signals on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="time">The time of this drawing tool.</param>
        /// <param name="barsAgo">The bar to draw the drawing object on, based on the original bar series. A value of 0 mean current bar.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        private VeltaLia.Gui.Chart.IArrowUp DrawArrowUp(string tag, bool autoScale, DateTime time, int barsAgo, double y, System.Drawing.Color color)
        {
            // Core routine shared by every up-arrow overload. The replace-by-tag steps match
            // DrawArrowLine.
            if (InInitialize)
                throw new System.Exception("'DrawArrowUp' method can't be called from within 'Initialize' method");

            if (chartControl == null)
                return null;

            Gui.Chart.ChartObject chartObject = (Gui.Chart.ChartObject)tag2ChartObject[tag];
            if (chartObject != null) // remove existing chartObject with same tag
            {
                tag2ChartObject.Remove(tag);
                if (chartControl != null)
                {
                    lock (chartControl.ChartObjects)
                    {
                        if (chartControl.ChartObjects.Contains(chartObject))
                            chartControl.ChartObjects.Remove(chartObject);
                    }
                }

                // A tag held by a shape of another kind is dropped and a new up arrow is built.
                if (!(chartObject is Gui.Chart.ChartArrowUp))
                    chartObject = null;
            }

            if (chartObject == null)
            {
                // load / clone drawing tool defaults
                chartObject = Gui.Chart.ChartObject.GetDefault(typeof(Gui.Chart.ChartArrowUp));
                if (chartObject != null)
                {
                    chartObject.Panel = this.BarsArray[0].Panel;
                    
                    chartObject.Y = y;					
                    // Only the anchor is set here; the color is applied after the branches, so it
                    // reaches default-built, constructed and reused arrows alike.
                    if (time == Cbi.Globals.MinDate)
                        chartObject.StartBar = CurrentBarArray[0] - barsAgo;
                    else
                        chartObject.Time = time;
                } 

                if (chartObject == null)
                {
                    if (time == Cbi.Globals.MinDate)
                        chartObject = new Gui.Chart.ChartArrowUp(this.BarsArray[0].Panel, autoScale, color, CurrentBarArray[0] - barsAgo, y);
                    else
                        chartObject = new Gui.Chart.ChartArrowUp(this.BarsArray[0].Panel, autoScale, color, time, y);
                }
            }
            else
            {
                Gui.Chart.ChartArrowUp cArrowUp = (Gui.Chart.ChartArrowUp)chartObject;
                cArrowUp.Y = y;
                if (time == Cbi.Globals.MinDate)
                    cArrowUp.StartBar = CurrentBarArray[0] - barsAgo;
                else
                    cArrowUp.Time = time;
            }

            ((Gui.Chart.ChartArrowUp)chartObject).Color = color;

            // Same ownership, z-order and locking steps as DrawArrowLine, so up arrows replace and
            // stack the same way.
            chartObject.CreatedOnBar = CurrentBarArray[0];
            chartObject.CreatedOnTime = this.BarsArray[0].GetTimeEnd(CurrentBarArray[0]);
            chartObject.ZOrder = chartObject.SeparateZOrder ? chartControl.GetNewZOrder((int)Gui.Chart.ChartControl.ZOrdersDefaults.DrawObjects) : ZOrder;
            chartObject.drawnByScript = this;
            chartObject.Locked = true;
            chartObject.AutoScale = autoScale;
            chartObject.Tag = tag;
            // Safe to Add here because any earlier entry under this tag was removed above.
            this.tag2ChartObject.Add(tag, chartObject);

            if (chartControl != null)
            {
                lock (chartControl.ChartObjects)
                {
                    chartControl.ChartObjects.Add(chartObject);
                }
            }

            // Persist is cleared only after the shape is on the chart.
            chartObject.Persist = false; // because manually added to standard ninjascript persist code
            return chartObject as VeltaLia.Gui.Chart.IArrowUp;
        }

        /// <summary>
        /// This function draws a diamond on the chart. This tool is useful for plotting signals on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="time">The time of this drawing tool.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        public VeltaLia.Gui.Chart.IDiamond DrawDiamond(string tag, bool autoScale, DateTime time, double y, System.Drawing.Color color)
        {
            // Times before Globals.MinDate are refused. MinDate itself would be read as bars-ago
            // placement.
            if (time < Cbi.Globals.MinDate)
                throw new Exception(GetType().Name + ".DrawDiamond: time must be greater/equal the minimum Date but was " + time);

            // The -1 is ignored, because a time other than MinDate means placement by time.
            return DrawDiamond(tag, autoScale, time, -1, y, color);
        }

        /// <summary>
        /// This function draws a diamond on the chart. This tool is useful for plotting signals on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="barsAgo">The bar to draw the drawing object on, based on the original bar series. A value of 0 mean current bar.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        [VeltaLia.Gui.Design.DisplayName("Diamond")]
        [VeltaLia.Gui.Design.WizardAction("Drawing")]
        public VeltaLia.Gui.Chart.IDiamond DrawDiamond(string tag, bool autoScale, int barsAgo, double y, System.Drawing.Color color)
        {
            // Keeps the bar index CurrentBarArray[0] - barsAgo at or above 0.
            if (barsAgo > CurrentBarArray[0])
                throw new Exception(GetType().Name + ".DrawDiamond: bar out of valid range 0 through " + CurrentBarArray[0] + ", was " + barsAgo + ".");

            return DrawDiamond(tag, autoScale, Cbi.Globals.MinDate, barsAgo, y, color);
        }

        /// <summary>
        /// Core routine shared by the diamond overloads. Its steps mirror DrawArrowUp with
        /// ChartDiamond in place of ChartArrowUp.
        /// </summary>
        private VeltaLia.Gui.Chart.IDiamond DrawDiamond(string tag, bool autoScale, DateTime time, int barsAgo, double y, System.Drawing.Color color)
        {
            if (InInitialize)
                throw new System.Exception("'DrawDiamond' method can't be called from within 'Initialize' method");

            if (chartControl == null)
                return null;

            Gui.Chart.ChartObject chartObject = (Gui.Chart.ChartObject)tag2ChartObject[tag];
            if (chartObject != null) // remove existing chartObject with same tag
            {
                tag2ChartObject.Remove(tag);
                if (chartControl != null)
                {
                    lock (chartControl.ChartObjects)
                    {
                        if (chartControl.ChartObjects.Contains(chartObject))
                            chartControl.ChartObjects.Remove(chartObject);
                    }
                }

                // A shape of another kind under this tag is discarded and not reused.
                if (!(chartObject is Gui.Chart.ChartDiamond))
                    chartObject = null;
            }

            if (chartObject == null)
            {
                // load / clone drawing tool defaults
                chartObject = Gui.Chart.ChartObject.GetDefault(typeof(Gui.Chart.ChartDiamond));
                if (chartObject != null)
                {
                    chartObject.Panel = this.BarsArray[0].Panel;
                   
                    chartObject.Y = y;					
                    if (time == Cbi.Globals.MinDate)
                        chartObject.StartBar = CurrentBarArray[0] - barsAgo;
                    else
                        chartObject.Time = time;
                } 

                if (chartObject == null)
                {
                    if (time == Cbi.Globals.MinDate)
                        chartObject = new Gui.Chart.ChartDiamond(this.BarsArray[0].Panel, autoScale, color, CurrentBarArray[0] - barsAgo, y);
                    else
                        chartObject = new Gui.Chart.ChartDiamond(this.BarsArray[0].Panel, autoScale, color, time, y);
                }
            }
            else
            {
                Gui.Chart.ChartDiamond cDiamond = (Gui.Chart.ChartDiamond)chartObject;
                cDiamond.Y = y;
                if (time == Cbi.Globals.MinDate)
                    cDiamond.StartBar = CurrentBarArray[0] - barsAgo;
                else
                    cDiamond.Time = time;
            }

            ((Gui.Chart.ChartDiamond)chartObject).Color = color;

            // Same bookkeeping as the other tools: creation bar and time, z-order, owner, lock and
            // tag.
            chartObject.CreatedOnBar = CurrentBarArray[0];
            chartObject.CreatedOnTime = this.BarsArray[0].GetTimeEnd(CurrentBarArray[0]);
            chartObject.ZOrder = chartObject.SeparateZOrder ? chartControl.GetNewZOrder((int)Gui.Chart.ChartControl.ZOrdersDefaults.DrawObjects) : ZOrder;
            chartObject.drawnByScript = this;
            chartObject.Locked = true;
            chartObject.AutoScale = autoScale;
            chartObject.Tag = tag;
            // Safe to Add here because any earlier entry under this tag was removed above.
            this.tag2ChartObject.Add(tag, chartObject);

            if (chartControl != null)
            {
                lock (chartControl.ChartObjects)
                {
                    chartControl.ChartObjects.Add(chartObject);
                }
            }

            chartObject.Persist = false; // because manually added to standard ninjascript persist code
            return chartObject as VeltaLia.Gui.Chart.IDiamond;
        }
        
        /// <summary>
        /// This function draws a dot at the specified location on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="time">The time of this drawing tool.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        public VeltaLia.Gui.Chart.IDot DrawDot(string tag, bool autoScale, DateTime time, double y, System.Drawing.Color color)
        {
            // Times before Globals.MinDate are refused. MinDate itself would switch to bars-ago
            // placement.
            if (time < Cbi.Globals.MinDate)
                throw new Exception(GetType().Name + ".DrawDot: time must be greater/equal the minimum Date but was " + time);

            // The -1 is ignored when placement goes by time.
            return DrawDot(tag, autoScale, time, -1, y, color);
        }

        /// <summary>
        /// This function draws a dot at the specified location on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="autoScale">true if the y-values of this drawing tool are relevant for calculating the scale of the price scale.</param>
        /// <param name="barsAgo">The bar to draw the drawing object on, based on the original bar series. A value of 0 mean current bar.</param>
        /// <param name="y">Y coordinate for which to anchor this drawing tool.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        [VeltaLia.Gui.Design.WizardAction("Drawing")]
        [VeltaLia.Gui.Design.DisplayName("Dot")]
        public VeltaLia.Gui.Chart.IDot DrawDot(string tag, bool autoScale, int barsAgo, double y, System.Drawing.Color color)
        {
            // This overload runs the Initialize and chart checks before the range check, so with
            // no chart it returns null even for an out-of-range barsAgo.
            if (InInitialize)
                throw new System.Exception("'DrawDot' method can't be called from within 'Initialize' method");

            if (chartControl == null)
                return null;

            // Keeps the bar index CurrentBarArray[0] - barsAgo at or above 0.
            if (barsAgo > CurrentBarArray[0])
                throw new Exception(GetType().Name + ".DrawDot: bar out of valid range 0 through " + CurrentBarArray[0] + ", was " + barsAgo + ".");

            return DrawDot(tag, autoScale, Cbi.Globals.MinDate, barsAgo, y, color);
        }

        /// <summary>
        /// Core routine shared by the dot overloads, in the same pattern as DrawArrowUp.
        /// </summary>
        private VeltaLia.Gui.Chart.IDot DrawDot(string tag, bool autoScale, DateTime time, int barsAgo, double y, System.Drawing.Color color)
        {
            if (InInitialize)
                throw new System.Exception("'DrawDot' method can't be called from within 'Initialize' method");

            if (chartControl == null)
                return null;

            Gui.Chart.ChartObject chartObject = (Gui.Chart.ChartObject)tag2ChartObject[tag];
            if (chartObject != null) // remove existing chartObject with same tag
            {
                tag2ChartObject.Remove(tag);
                if (chartControl != null)
                {
                    lock (chartControl.ChartObjects)
                    {
                        if (chartControl.ChartObjects.Contains(chartObject))
                            chartControl.ChartObjects.Remove(chartObject);
                    }
                }

                // A shape of another kind under this tag is discarded and not reused.
                if (!(chartObject is Gui.Chart.ChartDot))
                    chartObject = null;
            }

            if (chartObject == null)
            {
                // load / clone drawing tool defaults
                chartObject = Gui.Chart.ChartObject.GetDefault(typeof(Gui.Chart.ChartDot));
                if (chartObject != null)
                {
                    chartObject.Panel = this.BarsArray[0].Panel;
                   
                    chartObject.Y = y;					
                    if (time == Cbi.Globals.MinDate)
                        chartObject.StartBar = CurrentBarArray[0] - barsAgo;
                    else
                        chartObject.Time = time;
                } 

                if (chartObject == null)
                {
                    if (time == Cbi.Globals.MinDate)
                        chartObject = new Gui.Chart.ChartDot(this.BarsArray[0].Panel, autoScale, color, CurrentBarArray[0] - barsAgo, y);
                    else
                        chartObject = new Gui.Chart.ChartDot(this.BarsArray[0].Panel, autoScale, color, time, y);
                }
            }
            else
            {
                Gui.Chart.ChartDot cDot = (Gui.Chart.ChartDot)chartObject;
                cDot.Y = y;
                if (time == Cbi.Globals.MinDate)
                    cDot.StartBar = CurrentBarArray[0] - barsAgo;
                else
                    cDot.Time = time;
            }

            ((Gui.Chart.ChartDot)chartObject).Color = color;

            // Same bookkeeping as the other tools.
            chartObject.CreatedOnBar = CurrentBarArray[0];
            chartObject.CreatedOnTime = this.BarsArray[0].GetTimeEnd(CurrentBarArray[0]);
            chartObject.ZOrder = chartObject.SeparateZOrder ? chartControl.GetNewZOrder((int)Gui.Chart.ChartControl.ZOrdersDefaults.DrawObjects) : ZOrder;
            chartObject.drawnByScript = this;
            chartObject.Locked = true;
            chartObject.AutoScale = autoScale;
            chartObject.Tag = tag;
            // Safe to Add here because any earlier entry under this tag was removed above.
            this.tag2ChartObject.Add(tag, chartObject);

            if (chartControl != null)
            {
                lock (chartControl.ChartObjects)
                {
                    chartControl.ChartObjects.Add(chartObject);
                }
            }

            chartObject.Persist = false; // because manually added to standard ninjascript persist code
            return chartObject as VeltaLia.Gui.Chart.IDot;
        }

        /// <summary>
        /// This function draws an ellipse on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="startBarsAgo">Number of bars ago indicating the location of the start anchor point.</param>
        /// <param name="startY">Y indicating the location of the start anchor point.</param>
        /// <param name="endBarsAgo">Number of bars ago indicating the location of the end anchor point.</param>
        /// <param name="endY">Y indicating the location of the end anchor point.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        [VeltaLia.Gui.Design.DisplayName("Ellipse")]
        [VeltaLia.Gui.Design.WizardAction("Drawing")]
        public VeltaLia.Gui.Chart.IEllipse DrawEllipse(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, System.Drawing.Color color)
        {
            // Short form: no autoScale, a blue fill and opacity 2, which the core turns into alpha
            // 255 * 2 / 10 = 51.
            return DrawEllipse(tag, false, startBarsAgo, startY, endBarsAgo, endY, color, Color.Blue, 2);
        }

        public VeltaLia.Gui.Chart.IEllipse DrawEllipse(string tag, bool autoScale, 
            System.DateTime startTime, double startY, System.DateTime endTime, double endY, System.Drawing.Color color, 
            Color areaColor, int areaOpacity)
        {
            // Both ends are checked, but only startTime decides the placement mode in the core
            // method.
            if (startTime < Cbi.Globals.MinDate)
                throw new Exception(GetType().Name + ".DrawEllipse: startTime must be greater/equal the minimum Date but was " + startTime);

            if (endTime < Cbi.Globals.MinDate)
                throw new Exception(GetType().Name + ".DrawEllipse: endTime must be greater/equal the minimum Date but was " + endTime);

            // Both -1 bars-ago values are ignored because placement goes by time.
            return DrawEllipse(tag, autoScale, startTime, -1, startY, endTime, -1, endY, color, areaColor, areaOpacity);
        }

        public VeltaLia.Gui.Chart.IEllipse DrawEllipse(string tag, bool autoScale,
            int startBarsAgo, double startY, int endBarsAgo, double endY, System.Drawing.Color color,
            Color areaColor, int areaOpacity) 
        {
            // Each end is checked separately, so both bar indexes stay at or above 0.
            if (startBarsAgo > CurrentBarArray[0])
                throw new Exception(GetType().Name + ".DrawEllipse: startBarsAgo out of valid range 0 through " + CurrentBarArray[0] + ", was " + startBarsAgo + ".");
            if (endBarsAgo > CurrentBarArray[0])
                throw new Exception(GetType().Name + ".DrawEllipse: endBarsAgo out of valid range 0 through " + CurrentBarArray[0] + ", was " + endBarsAgo + ".");

            // MinDate for both times selects bars-ago placement for both ends.
            return DrawEllipse(tag, autoScale, Cbi.Globals.MinDate, startBarsAgo, startY, Cbi.Globals.MinDate, endBarsAgo, endY, color, areaColor, areaOpacity);
        }

        /// <summary>
        /// areaOpacity is on a 0 to 10 scale and is turned into an alpha of 0 to 255.
        /// </summary>
        private VeltaLia.Gui.Chart.IEllipse DrawEllipse(string tag, bool autoScale,
            DateTime startTime, int startBarsAgo, double startY, DateTime endTime, int endBarsAgo, double endY, System.Drawing.Color color,
            Color areaColor, int areaOpacity) 
        {
            if (InInitialize)
                throw new System.Exception("'DrawEllipse' method can't be called from within 'Initialize' method");

			if (chartControl == null)
                return null;

			Gui.Chart.ChartObject chartObject = (Gui.Chart.ChartObject) this.tag2ChartObject[tag];
			if(chartObject != null) // remove existing chartObject with same tag
			{
				this.tag2ChartObject.Remove(tag);
				if(this.chartControl != null)
				{
					lock(this.chartControl.ChartObjects)
					{
                        if (this.chartControl.ChartObjects.Contains(chartObject))
						    this.chartControl.ChartObjects.Remove(chartObject);
					}
				}				

				// A shape of another kind under this tag is discarded and not reused.
				if(!(chartObject is Gui.Chart.ChartEllipse))
					chartObject = null;
			}

			if(chartObject == null)
			{
                // load / clone drawing tool defaults
                chartObject = Gui.Chart.ChartObject.GetDefault(typeof(Gui.Chart.ChartEllipse));
                if (chartObject != null)
                {
                    chartObject.Panel = this.BarsArray[0].Panel;

                    ((Gui.Chart.ChartEllipse)chartObject).EndY = endY;
                    chartObject.Y = startY;
                    // The start time alone picks the mode: when it is MinDate, both ends are
                    // placed by bars ago and endTime is not read.
                    if (startTime == Cbi.Globals.MinDate)
                    {
                        chartObject.StartBar = CurrentBarArray[0]- startBarsAgo;
                        ((Gui.Chart.ChartEllipse)chartObject).EndBar = CurrentBarArray[0]- endBarsAgo;
                    }
                    else
                    {
                        chartObject.Time = startTime;
                        ((Gui.Chart.ChartEllipse)chartObject).EndTime = endTime;
                    }
                }

				// Alpha is 255 * areaOpacity / 10, truncated and then clamped. For example, 4
				// gives 102, 10 gives 255, 12 is held at 255, and -1 is held at 0.
				if(chartObject == null)
					if (startTime == Cbi.Globals.MinDate)
						chartObject = new Gui.Chart.ChartEllipse(this.BarsArray[0].Panel, autoScale, new Pen(color), CurrentBarArray[0] - startBarsAgo, startY, CurrentBarArray[0] - endBarsAgo, endY, areaColor, Math.Min(255, Math.Max(0, (int)(255d * areaOpacity / 10.0))));
					else
						chartObject = new Gui.Chart.ChartEllipse(this.BarsArray[0].Panel, autoScale, new Pen(color), startTime, startY, endTime, endY, areaColor, Math.Min(255, Math.Max(0, (int)(255d * areaOpacity / 10.0))));
			}
			else
			{
				// A reused ellipse keeps its pen; only its color is changed further down.
				Gui.Chart.ChartEllipse cEllipse = (Gui.Chart.ChartEllipse) chartObject;
				cEllipse.EndY     = endY;
				cEllipse.Y        = startY;
				if (startTime == Cbi.Globals.MinDate)
				{
					cEllipse.StartBar = CurrentBarArray[0] - startBarsAgo;
					cEllipse.EndBar   = CurrentBarArray[0] - endBarsAgo;
				}
				else
				{
					cEllipse.Time     = startTime;
					cEllipse.EndTime  = endTime;
				}
			}

            ((Gui.Chart.ChartEllipse)chartObject).AreaOpacity = Math.Min(255, Math.Max(0, (int)(255d * areaOpacity / 10.0)));
            ((Gui.Chart.ChartEllipse)chartObject).AreaColor = areaColor;
			((Gui.Chart.ChartEllipse)chartObject).Pen.Color = color; 
				
			// Fill, alpha and pen color are set on every path above, so the default, constructed
			// and reused ellipses all end with the requested look.
			chartObject.AutoScale        = autoScale;
			chartObject.CreatedOnBar     = CurrentBarArray[0];
			chartObject.CreatedOnTime    = this.BarsArray[0].GetTimeEnd(CurrentBarArray[0]);
			chartObject.ZOrder           = chartObject.SeparateZOrder ? chartControl.GetNewZOrder((int)Gui.Chart.ChartControl.ZOrdersDefaults.DrawObjects) : ZOrder;
			chartObject.drawnByScript    = this;
            chartObject.Locked			 = true;
            chartObject.Tag				 = tag;
			
			// Safe to Add here because any earlier entry under this tag was removed above.
			this.tag2ChartObject.Add(tag, chartObject);

			if(chartControl != null)
			{
				lock (chartControl.ChartObjects) {
					chartControl.ChartObjects.Add(chartObject);
				}
			}

			// Persist is cleared only after the shape is on the chart.
			chartObject.Persist = false; // because manually added to standard ninjascript persist code
			return chartObject as VeltaLia.Gui.Chart.IEllipse;
        }

        /// <summary>
        /// This function draws a extended line on the chart. 
        /// </summary>
        /// <param name="tag">Unique identifier for referencing this object.</param>
        /// <param name="startBarsAgo">Number of bars ago indicating the location of the start anchor point.</param>
        /// <param name="startY">Y indicating the location of the start anchor point.</param>
        /// <param name="endBarsAgo">Number of bars ago indicating the location of the end anchor point.</param>
        /// <param name="endY">Y indicating the location of the end anchor point.</param>
        /// <param name="color">Color of the drawing tool.</param>
        /// <returns>ChartObject that can be brought to front/back relative to other ChartObject's (via ZOrder property)</returns>
        [VeltaLia.Gui.Design.WizardAction("Drawing")]
        [VeltaLia.Gui.Design.DisplayName("Extended line")]
        public VeltaLia.Gui.Chart.IExtendedLine DrawExtendedLine(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, System.Drawing.Color color)
        {
            // Short form: no autoScale, a solid line 1 pixel wide.
            return DrawExtendedLine(tag, false, startBarsAgo, startY, endBarsAgo, endY, color, DashStyle.Solid, 1);
        }

        public VeltaLia.Gui.Chart.IExtendedLine DrawExtendedLine(string tag, bool autoScale, 
            System.DateTime startTime, double startY, System.DateTime endTime, double endY, System.Drawing.Color color, 
            System.Drawing.Drawing2D.DashStyle dashStyle, int width)
        {
            // Both ends are checked against Globals.MinDate. A MinDate start would be read as
            // bars-ago placement.
            if (startTime < Cbi.Globals.MinDate)
                throw new Exception(GetType().Name + ".DrawExtendedLine: startTime must be greater/equal the minimum Date but was " + startTime);

            if (endTime < Cbi.Globals.MinDate)
                throw new Exception(GetType().Name + ".DrawExtendedLine: endTime must be greater/equal the minimum Date but was " + endTime);

            // Width must be from 1 to 10 inclusive. 0 and 11 both throw.
            if (width <= 0)
                throw new Exception(GetType().Name + ".DrawExtendedLine: width must be greater than 0 but was " + width);

            if (width > 10)
                throw new Exception(GetType().Name + ".DrawExtendedLine: width must be less/eqal than 10 but was " + width);

            // Both -1 bars-ago values are ignored because placement goes by time.
            return DrawExtendedLine(tag, autoScale, startTime, -1, startY, endTime, -1, endY, color, dashStyle, width);
        }

        public VeltaLia.Gui.Chart.IExtendedLine DrawExtendedLine(string tag, bool autoScale,
            int startBarsAgo, double startY, int endBarsAgo, double endY, System.Drawing.Color color,
            System.Drawing.Drawing2D.DashStyle dashStyle, int width)
        {
            // Each end is checked separately, so both bar indexes stay at or above 0.
            if (startBarsAgo > CurrentBarArray[0])
                throw new Exception(GetType().Name + ".DrawExtendedLine: startBarsAgo out of valid range 0 through " + CurrentBarArray[0] + ", was " + startBarsAgo + ".");
            if (endBarsAgo > CurrentBarArray[0])
                throw new Exception(GetType().Name + ".DrawExtendedLine: endBarsAgo out of valid range 0 through " + CurrentBarArray[0] + ", was " + endBarsAgo + ".");

            // Same width range as the time overload: 1 to 10.
            if (width <= 0)
                throw new Exception(GetType().Name + ".DrawExtendedLine: width must be greater than 0 but was " + width);

            if (width > 10)
                throw new Exception(GetType().Name + ".DrawExtendedLine: width must be less/eqal than 10 but was " + width);

            // MinDate for both times selects bars-ago placement for both ends.
            return DrawExtendedLine(tag, autoScale, Cbi.Globals.MinDate, startBarsAgo, startY, Cbi.Globals.MinDate, endBarsAgo, endY, color, dashStyle, width);
        }
	}
}
