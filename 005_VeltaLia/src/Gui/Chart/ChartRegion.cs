/*
 * Fills the area between two data series, or between one series and a horizontal price, over the
 * bars between a start and an end anchor, limited to the bars currently painted. Plot builds a
 * polygon that runs forward along the first series and back along the second series or along two
 * price-level points. It fills the polygon with a translucent brush and then outlines it with the
 * pen. The region can't be selected and reports no outline hit. Its end anchor is held either as a
 * bar index or as a time, each cleared to a sentinel when the other is set, and UpdateBarTime
 * fills in whichever one is missing from the bars. StartBarsAgo and EndBarsAgo move the anchors of
 * script-drawn regions by taking the object out of the chart's object list and adding it back
 * under the list's lock.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Gui.Chart
{
    public class ChartRegion : ChartObject, IRegion
    {
        /// <summary>
        /// Backs ScaleJustification, which every value-to-y conversion in Plot passes to the panel.
        /// </summary>
        private ScaleJustification scaleJustification;
        #region Members

        // Common members
        private int      alpha        = 255;
        /// <summary>
        /// Only read when series2 is null, as the level the first series is filled against.
        /// </summary>
        private double   price        = -1;
        private Color    backColor    = Color.Empty;
        /// <summary>
        /// Its color is always backColor with the current alpha, rebuilt by the AreaColor setter.
        /// </summary>
        private SolidBrush brush          = new SolidBrush(Color.Empty);
        /// <summary>
        /// -1 means "no bar index" and Cbi.Globals.MinDate means "no time"; UpdateBarTime checks
        /// these sentinels to decide which end anchor to derive.
        /// </summary>
        private double           endBarIntern = -1;
        private DateTime         endTime      = Cbi.Globals.MinDate;
        private Pen              pen          = new Pen(Color.FromKnownColor(KnownColor.Blue), 1);
        /// <summary>
        /// series1 is required for anything to be drawn; series2 is optional and selects the
        /// two-series polygon.
        /// </summary>
        private IDataSeries series1;
        private IDataSeries series2;
        #endregion

        #region Properties

        [Category("Area")]
        [Description("Area opacity to display behind the drawing object")]
        [Gui.Design.DisplayName("Area opacity")]
        [RefreshProperties(RefreshProperties.All)]
        public int AreaOpacity
        {
            get { return alpha; }
            set
            {
                alpha = value;
                // Assigning AreaColor to itself re-runs its setter so the brush picks up the new
                // alpha; e.g. alpha 128 on blue gives a brush color of ARGB(128, blue).
                AreaColor = AreaColor;
            }
        }

        [XmlIgnore()]
        [Browsable(false)]
        [Category("Area")]
        [Description("The second color in the gradient brush")]
        [Gui.Design.DisplayName("Area")]
        public Color AreaColor
        {
            get { return backColor; }
            set
            {
                // backColor keeps the color as given, while the brush gets the same RGB with
                // AreaOpacity as its alpha.
                brush.Color = Color.FromArgb(AreaOpacity, backColor = value);
            }
        }

        [Browsable(false)]
        [Category("Area")]
        [Gui.Design.DisplayName("Area")]
        public string BackColorSerialize
        {
            // AreaColor is XmlIgnore, so the color goes through XML serialization in this string
            // form.
            get { return SerializableColor.ToString(AreaColor); }
            set { AreaColor = SerializableColor.FromString(value); }
        }

        [XmlIgnore()]
        [Browsable(false)]
        public int EndBar
        {
            // The fractional index is cast to int, so 12.7 reads as 12 and the -1 sentinel stays
            // -1.
            get { return (int)endBarIntern; }
            set
            {
                // A real change clears endTime to the sentinel so UpdateBarTime recomputes it from
                // the new index; setting the same value keeps the time.
                if (endBarIntern == value) return;
                endBarIntern = value;
                endTime = Cbi.Globals.MinDate;
            }
        }

        /// <summary>
        /// Fractional end index, used by UpdateBarTime to turn a bar position between bars into a
        /// time.
        /// </summary>
        internal double endBarDouble
        {
            get { return endBarIntern; }
            set
            {
                if (endBarIntern == value) return;
                endBarIntern = value;
                endTime = Cbi.Globals.MinDate;
            }
        }

        // EndBarsAgo property
        [Browsable(false)]
        [XmlIgnore()]
        public int EndBarsAgo
        {
            get { return CurrentBar - EndBar; }
            set
            {
                // Compares against the fractional endBarIntern, so a fractional end bar counts as
                // a change even when EndBar already equals the target.
                if (endBarIntern == CurrentBar - value) return;

                // check if end bar will be drawn again by strategy
                if (drawnByScript != null)
                {
                    lock (chartControl.ChartObjects)
                    {
                        if (chartControl.ChartObjects.Contains(this))
                        {
                            ChartControl toInvalidate = chartControl;
                            chartControl.ChartObjects.Remove(this);
                            // EndBar is changed while the object is out of the list and under its
                            // lock, just as in StartBarsAgo.
                            EndBar = CurrentBar - value;
                            toInvalidate.ChartObjects.Add(this);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        public DateTime EndTime
        {
            get { return endTime; }
            set
            {
                // Setting a time clears the bar index to -1, so UpdateBarTime will work out the
                // index from this time.
                endTime      = value;
                endBarIntern = -1;
            }
        }


        [XmlIgnore()]
        [Category("Line")]
        [Description("Line style")]
        [Gui.Design.DisplayName("Line")]
        public Pen Pen
        {
            get { return pen; }
            set { pen = value; }
        }

        [Category("Parameters")]
        [Description("Price of the second line of the region")]
        [Gui.Design.DisplayName("Price")]
        public double Price
        {
            get { return price; }
            set { price = value; }
        }

        [Browsable(false)]
        public override ScaleJustification ScaleJustification
        {
            get { return scaleJustification; }
            set { scaleJustification = value; }
        }

        [Browsable(false)]
        public DateTime StartTime
        {
            // An alias for the base Time anchor.
            get { return Time; }
            set { Time = value; }
        }

        #endregion

        public ChartRegion ()
        {
            // Every constructor turns off selection; IsOutlineVisible also never reports a hit.
            Selectable = false;
        }

        public ChartRegion(int panel, IDataSeries series1, IDataSeries series2) : base(panel, false, 0, 0.0)
        {
            this.series1 = series1;
            this.series2 = series2;
            Selectable = false;
        }

        public ChartRegion(int panel, IDataSeries series1, double price) : base(panel, false, 0, 0.0)
        {
            this.series1 = series1;
            this.price = price;
            Selectable = false;
        }

        #region Dispose

        public override void Dispose()
        {
            base.Dispose();
            // The pen is disposed here too, including one assigned through the Pen setter.
            brush.Dispose();
            pen.Dispose();
        }

        #endregion

        #region GetMaxBar

        internal override int GetMaxBar()
        {
            // Includes the end bar so the region's full extent counts toward the object's maximum
            // bar.
            return Math.Max(base.GetMaxBar(), EndBar);
        }

        #endregion

        #region GetMaxTime

        internal override DateTime GetMaxTime()
        {
            DateTime baseMaxTime = base.GetMaxTime();
            // Compares tick counts, so a MinDate end time never raises the result above the base
            // time.
            return new DateTime(Math.Max(baseMaxTime.Ticks, EndTime.Ticks));
        }

        #endregion

        #region IsOutlineVisible

        protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
        {
            return false;
        }

        #endregion

        internal override string Name { get { return "Chart Region"; }}

        #region Plot

        protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
        {
            // With no first series there is nothing to trace, so nothing is drawn.
            if (series1==null) return;
            
            // bars1 gives the x positions for both series when bars aren't equidistant. It comes
            // from the helper's DataSeries cast to Bars, or else from the indicator's first
            // BarsArray entry.
            Bars bars1 = series1 is DataSeriesHelper ? (series1 as DataSeriesHelper).DataSeries as Bars : (series1 as DataSeries).Indicator.BarsArray[0];
			
            // The range is the anchors' span clipped to the visible bars, widened by one bar each
            // side in equidistant mode so the fill reaches the panel edges. E.g. StartBar 50,
            // EndBar 10, FirstBarPainted 20 and LastBarPainted 40 give start 19 and end 41.
            int start = Math.Max(Math.Min(StartBar, EndBar), Math.Max(0, chartControl.EquidistantBars ? chartControl.FirstBarPainted - 1 : bars1.GetBar(chartControl.FirstBarTimePainted)));
            int end   = Math.Min(Math.Max(StartBar, EndBar), chartControl.EquidistantBars ? chartControl.LastBarPainted + 1 : bars1.GetBar(chartControl.LastBarTimePainted));
			
            // If the region lies wholly off screen, the method returns here, before the smoothing
            // mode is touched.
            if (start > end) return;
			
            ChartPanel panel = chartControl.Panels[Panel];
			
            int pointIdx = 0;
            Point[] points = null;
			
			
            // The old smoothing mode is restored after drawing so later plots aren't affected.
            SmoothingMode oldMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;			
			
            // calculate polygon points
            // between two data series
            if (series2 != null)
            {
                // Two points per bar, forward along series1 and back along series2; bars 19 to 41
                // give 23 bars and 46 points.
                points = new Point[(end - start + 1) * 2];

                for (int i = start; i <= end; i++)
                {
                    double val1;

                    // For bar-based series the value comes from the bar by PriceType. Median is
                    // (H+L)/2 and Typical is (H+L+C)/3, so H 10, L 6, C 8 gives 8 for both; any
                    // other type falls back to Close.
                    if (series1 is DataSeriesHelper)
                    {
                        Bars bars = (series1 as DataSeriesHelper).DataSeries as Bars;
                        IBar ibar = bars.Get(i);
                        PriceType pt = (series1 as DataSeriesHelper).PriceType;
                        if (pt == PriceType.Close)
                            val1 = ibar.Close;
						else if (pt == PriceType.High)
                            val1 = ibar.High;
						else if (pt == PriceType.Low)
                            val1 = ibar.Low;
						else if (pt == PriceType.Median)
                            val1 = (ibar.High + ibar.Low) / 2;
						else if (pt == PriceType.Open)
                            val1 = ibar.Open;
						else if (pt == PriceType.Typical)
                            val1 = (ibar.High + ibar.Low + ibar.Close) / 3;
						else
							val1 = ibar.Close;
                    }
                    else
                        val1 = (series1 as DataSeries).Get(i);

                    points[pointIdx].X = chartControl.EquidistantBars ? chartControl.GetXByBarIdxEquidistant(i) : chartControl.GetXByTime(bars1.GetTimeByBarIdx(chartControl, i));
                    // The value is clamped to the panel's min and max first, so values off the
                    // scale lie flat along the panel edge.
                    points[pointIdx++].Y = panel.GetYByValue(Math.Max(panel.GetMin(ScaleJustification), Math.Min(val1, panel.GetMax(ScaleJustification))), ScaleJustification);
                }

                // Walking series2 from end back to start makes the outline go out along one series
                // and back along the other without crossing itself.
                for (int i = end; i >= start; --i)
                {
                    double val2;

                    if (series2 is DataSeriesHelper)
                    {
                        Bars bars = (series2 as DataSeriesHelper).DataSeries as Bars;
                        IBar ibar = bars.Get(i);
                        
						PriceType pt = (series2 as DataSeriesHelper).PriceType;

						if (pt == PriceType.Close)
                            val2 = ibar.Close;
						else if (pt == PriceType.High)
                            val2 = ibar.High;
						else if (pt == PriceType.Low)
                            val2 = ibar.Low;
						else if (pt == PriceType.Median)
                            val2 = (ibar.High + ibar.Low) / 2;
						else if (pt == PriceType.Open)
                            val2 = ibar.Open;
						else if (pt == PriceType.Typical)
                            val2 = (ibar.High + ibar.Low + ibar.Close) / 3;
						else
							val2 = ibar.Close;
                    }
                    else
                        val2 = (series2 as DataSeries).Get(i);

                    // The x coordinates still come from bars1, so both series share the first
                    // series's time axis.
                    points[pointIdx].X = chartControl.EquidistantBars ? chartControl.GetXByBarIdxEquidistant(i) : chartControl.GetXByTime(bars1.GetTimeByBarIdx(chartControl, i));
                    points[pointIdx++].Y = panel.GetYByValue(Math.Max(panel.GetMin(ScaleJustification), Math.Min(val2, panel.GetMax(ScaleJustification))), ScaleJustification);
                }
            }
            else
                // calculate polygon points
                // between a data series and a horizontal price line
            {
                // One point per bar plus two on the price level; bars 19 to 41 give 23 + 2 = 25
                // points.
                points = new Point[(end - start + 1) + 2];

                for (int i = start; i <= end; i++)
                {
                    double val1;

                    if (series1 is DataSeriesHelper)
                    {
                        Bars bars = (series1 as DataSeriesHelper).DataSeries as Bars;
                        IBar ibar = bars.Get(i);
                        PriceType pt = (series1 as DataSeriesHelper).PriceType;
                        if (pt == PriceType.Close)
                            val1 = ibar.Close;
						else if (pt == PriceType.High)
                            val1 = ibar.High;
						else if (pt == PriceType.Low)
                            val1 = ibar.Low;
						else if (pt == PriceType.Median)
                            val1 = (ibar.High + ibar.Low) / 2;
						else if (pt == PriceType.Open)
                            val1 = ibar.Open;
						else if (pt == PriceType.Typical)
                            val1 = (ibar.High + ibar.Low + ibar.Close) / 3;
						else
							val1 = ibar.Close;
					}
                    else
                        val1 = (series1 as DataSeries).Get(i);

                    points[pointIdx].X = chartControl.EquidistantBars ? chartControl.GetXByBarIdxEquidistant(i) : chartControl.GetXByTime(bars1.GetTimeByBarIdx(chartControl, i));
                    points[pointIdx++].Y = panel.GetYByValue(Math.Max(panel.GetMin(ScaleJustification), Math.Min(val1, panel.GetMax(ScaleJustification))), ScaleJustification);
                }

                // The last two points drop to the price level at the end bar and then at the start
                // bar; the polygon closes back to the first series point. The price is clamped
                // like the series values.
                points[pointIdx].X = chartControl.EquidistantBars ? chartControl.GetXByBarIdxEquidistant(end) : chartControl.GetXByTime(bars1.GetTimeByBarIdx(chartControl, end));
                points[pointIdx++].Y = panel.GetYByValue(Math.Max(panel.GetMin(ScaleJustification), Math.Min(price, panel.GetMax(ScaleJustification))), ScaleJustification);

                points[pointIdx].X = chartControl.EquidistantBars ? chartControl.GetXByBarIdxEquidistant(start) : chartControl.GetXByTime(bars1.GetTimeByBarIdx(chartControl, start));
                points[pointIdx++].Y = panel.GetYByValue(Math.Max(panel.GetMin(ScaleJustification), Math.Min(price, panel.GetMax(ScaleJustification))), ScaleJustification);
            }

            // draw polygon
            graphics.FillPolygon(brush, points);
            // The outline is drawn after the fill so the border stays on top.
            graphics.DrawPolygon(pen, points);
			
            graphics.SmoothingMode = oldMode;			
			
        }

        #endregion

        #region StartBarsAgo

        [Browsable(false)]
        [XmlIgnore()]
        public int StartBarsAgo
        {
            get { return CurrentBar - StartBar; }
            set
            {
                // Works like EndBarsAgo, but on StartBar and compared against its integer value.
                if (StartBar == CurrentBar - value) return;

                // check if start bar will be drawn again by strategy
                if (drawnByScript != null)
                {
                    lock (chartControl.ChartObjects)
                    {
                        if (chartControl.ChartObjects.Contains(this))
                        {
                            ChartControl toInvalidate = chartControl;
                            chartControl.ChartObjects.Remove(this);
                            StartBar = CurrentBar - value;
                            toInvalidate.ChartObjects.Add(this);
                        }
                    }
                }
            }
        }
    
        #endregion

        #region ToString

        public override string ToString()
        {
            return String.Format("Name='{0}' Time='{1}' StartBar='{2}' EndBar='{3}'", Name, Time, StartBar, EndBar);
        }

        #endregion

        #region UpdateBarTime

        internal override void UpdateBarTime(ChartControl chartControl, Bars bars)
        {
            // The base class handles the start anchor; the rest derives the end anchor.
            base.UpdateBarTime(chartControl, bars);

            // Both an index and a time are already known.
            if (EndBar >= 0 && EndTime != Cbi.Globals.MinDate) return; // nothing to do

            // Neither end anchor is set, so there is nothing to derive from.
            if (EndBar < 0 && EndTime == Cbi.Globals.MinDate) return;  // nothing to do

            // Only the time is known, so the fractional index is computed from it; otherwise the
            // time is computed from endBarDouble. The fields are written directly so the other
            // anchor isn't cleared the way the property setters would clear it.
            if (EndBar < 0 && EndTime != Cbi.Globals.MinDate)
                endBarIntern = bars.GetBarIdxDoubleByTime(chartControl, EndTime);
            else
                endTime = bars.GetTimeByBarIdxDouble(chartControl, endBarDouble);
        }

        #endregion
    }
}
