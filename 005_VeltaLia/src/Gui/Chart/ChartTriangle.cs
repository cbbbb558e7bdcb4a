/*
 * Models a three-anchor triangle drawing on a chart panel. Each anchor is a price (Y) plus either
 * a bar index or a time. For the middle anchor, the bar index and time are cached in paired
 * fields: setting one clears the other, and UpdateBarTime later recomputes the missing one from
 * the bars. Plot, GetBounds, IsOutlineVisible and UpdateMoveMode all convert the anchors to pixels
 * the same way, by bar index when the chart spaces bars equidistantly and by time otherwise.
 * SetAnchorsInXml and GetAnchorsFromXml write and read every anchor for copy and paste, shifting
 * each pasted copy by a growing offset, while UpdateMoveMode records in move which anchor a drag
 * should change.
 */
namespace VeltaLia.Gui.Chart
{
    using VeltaLia.Cbi;
    using VeltaLia.Data;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Adds a middle anchor to the start and end anchors inherited from ChartShape; when
    /// MiddleDefined is false only the start-to-middle segment is drawn.
    /// </summary>
    public class ChartTriangle : ChartShape, IDrawObject, IShape, ITriangle
    {
        /// <summary>
        /// Middle anchor bar index as a double, with -1.0 meaning not yet known; MiddleBar reads it
        /// truncated and middleBarDouble reads it at full precision.
        /// </summary>
        private double middleBarIntern = -1.0;
        /// <summary>
        /// When false, Plot draws only the start-to-middle segment and puts the centre handle at
        /// that segment's midpoint.
        /// </summary>
        private bool middleDefined = true;
        private double middleY;
        /// <summary>
        /// Globals.MinDate marks the middle time as unknown, which lets UpdateBarTime fill it from
        /// middleBarDouble.
        /// </summary>
        private DateTime middleTime = Globals.MinDate;
        /// <summary>
        /// Anchor picked by UpdateMoveMode for the current drag; GetResizeMoveCursor reads it and
        /// then puts the previous value back.
        /// </summary>
        internal Move move;
        internal double orgMiddleBarDouble = -1.0;
        internal double orgMiddleY;
        internal DateTime orgMiddleTime = Globals.MinDate;

        /// <summary>
        /// Leaves the middle bar at -1 and the middle time at MinDate, so the middle anchor stays
        /// unset until one of them is assigned.
        /// </summary>
        public ChartTriangle()
        {
            this.drawTypeInt = DrawType.Triangle;
            this.AreaColor = Color.FromKnownColor(KnownColor.Blue);
            this.type = ChartShape.Type.Triangle;
        }

        /// <summary>
        /// Bar-based constructor: only the middle bar index is stored, and middleTime stays at
        /// MinDate so UpdateBarTime can later derive it.
        /// </summary>
        public ChartTriangle(int panel, bool autoScale, Pen pen, int startBar, double startY, int middleBar, double middleY, int endBar, double endY, Color backColor, int alpha) : base(panel, autoScale, pen, startBar, startY, endBar, endY, backColor, alpha)
        {
            this.drawTypeInt = DrawType.Triangle;
            this.type = ChartShape.Type.Triangle;
            this.middleBarIntern = (double) middleBar;
            this.middleY = middleY;
        }

        /// <summary>
        /// Time-based constructor: middleBarIntern stays at -1 so UpdateBarTime can derive the
        /// index from the middle time.
        /// </summary>
        public ChartTriangle(int panel, bool autoScale, Pen pen, DateTime startTime, double startY, DateTime middleTime, double middleY, DateTime endTime, double endY, Color backColor, int alpha) : base(panel, autoScale, pen, startTime, startY, endTime, endY, backColor, alpha)
        {
            this.drawTypeInt = DrawType.Triangle;
            this.type = ChartShape.Type.Triangle;
            this.middleTime = middleTime;
            this.middleY = middleY;
        }

        /// <summary>
        /// Start anchor counted back from CurrentBar; for example, CurrentBar 100 and StartBar 95
        /// read as 5.
        /// </summary>
        [XmlIgnore]
        public int Anchor1BarsAgo
        {
            get
            {
                return (this.CurrentBar - this.StartBar);
            }
            set
            {
                // The setter takes effect only for script-drawn objects that are already in the
                // chart's list. The object is removed and re-added under the list's lock around
                // the change, so it goes back in with its new start bar. In every other case the
                // assignment is ignored.
                if (this.StartBar != (this.CurrentBar - value))
                {
                    if (this.drawnByScript != null)
                    {
                        ChartControl chartControl = this.chartControl;
                        lock (chartControl.ChartObjects)
                        {
                            if (this.chartControl.ChartObjects.Contains(this))
                            {
                                this.chartControl.ChartObjects.Remove(this);
                                this.StartBar = this.CurrentBar - value;
                                chartControl.ChartObjects.Add(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same bars-ago pattern as Anchor1BarsAgo, applied to the middle anchor through MiddleBar,
        /// which also clears the cached middle time.
        /// </summary>
        [XmlIgnore]
        public int Anchor2BarsAgo
        {
            get
            {
                return (this.CurrentBar - this.MiddleBar);
            }
            set
            {
                if (this.MiddleBar != (this.CurrentBar - value))
                {
                    if (this.drawnByScript != null)
                    {
                        ChartControl chartControl = this.chartControl;
                        lock (chartControl.ChartObjects)
                        {
                            if (this.chartControl.ChartObjects.Contains(this))
                            {
                                this.chartControl.ChartObjects.Remove(this);
                                this.MiddleBar = this.CurrentBar - value;
                                chartControl.ChartObjects.Add(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same bars-ago pattern as Anchor1BarsAgo, applied to the end anchor.
        /// </summary>
        [XmlIgnore]
        public int Anchor3BarsAgo
        {
            get
            {
                return (this.CurrentBar - this.EndBar);
            }
            set
            {
                if (this.EndBar != (this.CurrentBar - value))
                {
                    if (this.drawnByScript != null)
                    {
                        ChartControl chartControl = this.chartControl;
                        lock (chartControl.ChartObjects)
                        {
                            if (this.chartControl.ChartObjects.Contains(this))
                            {
                                this.chartControl.ChartObjects.Remove(this);
                                this.EndBar = this.CurrentBar - value;
                                chartControl.ChartObjects.Add(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The time and Y accessors pass straight through: anchor 1 maps to the start fields,
        /// anchor 2 to the end fields and anchor 3 to the middle fields.
        /// </summary>
        public DateTime Anchor1Time
        {
            get
            {
                return this.StartTime;
            }
            set
            {
                this.StartTime = value;
            }
        }

        public DateTime Anchor2Time
        {
            get
            {
                return this.EndTime;
            }
            set
            {
                this.EndTime = value;
            }
        }

        /// <summary>
        /// Assigning through here goes to the MiddleTime setter, which also resets the cached
        /// middle bar index to -1.
        /// </summary>
        public DateTime Anchor3Time
        {
            get
            {
                return this.MiddleTime;
            }
            set
            {
                this.MiddleTime = value;
            }
        }

        public double Anchor1Y
        {
            get
            {
                return this.Y;
            }
            set
            {
                this.Y = value;
            }
        }

        public double Anchor2Y
        {
            get
            {
                return this.EndY;
            }
            set
            {
                this.EndY = value;
            }
        }

        public double Anchor3Y
        {
            get
            {
                return this.MiddleY;
            }
            set
            {
                this.MiddleY = value;
            }
        }

        /// <summary>
        /// Builds a time-based copy with a cloned pen, then copies the script owner, lock state,
        /// tag and middle fields. The MiddleTime assignment in the initializer leaves the copy's
        /// middle bar at -1, so its index is resolved later from the time by UpdateBarTime.
        /// </summary>
        public override object Clone()
        {
            return new ChartTriangle(this.Panel, this.AutoScale, VeltaLia.Gui.Globals.Clone(this.Pen), this.Time, this.Y, this.MiddleTime, this.MiddleY, this.EndTime, this.EndY, this.AreaColor, this.AreaOpacity) { 
                AttachedTo=this.AttachedTo,
                drawnByScript=this.drawnByScript,
                Locked=this.Locked,
                MiddleDefined=this.MiddleDefined,
                MiddleTime=this.MiddleTime,
                MiddleY=this.MiddleY,
                Tag=this.Tag
             };
        }

        /// <summary>
        /// Copies appearance and the middle anchor onto another triangle after the base copy. The
        /// pen is cloned so the two objects hold separate Pen instances, and its color is then set
        /// again from the source.
        /// </summary>
        public override void CopyGlobalPropertiesTo(ChartObject chartObject)
        {
            base.CopyGlobalPropertiesTo(chartObject);
            ChartTriangle triangle = chartObject as ChartTriangle;
            triangle.AreaOpacity = this.AreaOpacity;
            triangle.AreaColor = this.AreaColor;
            triangle.MiddleDefined = this.MiddleDefined;
            triangle.MiddleTime = this.MiddleTime;
            triangle.MiddleY = this.MiddleY;
            triangle.Pen = (Pen) this.Pen.Clone();
            triangle.Pen.Color = this.Pen.Color;
        }

        /// <summary>
        /// Reads the anchors written by SetAnchorsInXml. With equidistant bars it restores bar
        /// indices: when newBaseBars has data, the start is re-found from the stored time and the
        /// middle and end keep their saved offsets from it. For example, saved bars 10, 14 and 20
        /// with the start time now at bar 50 give 50, 54 and 60. Otherwise it restores the three
        /// times.
        /// </summary>
        internal override void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
        {
            // Y values are parsed in the current culture, matching the culture-less ToString in
            // SetAnchorsInXml; bar values and times use the invariant culture.
            this.Y = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartY"].InnerText);
            this.MiddleY = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["MiddleY"].InnerText);
            this.EndY = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["EndY"].InnerText);
            if (chartControl.EquidistantBars)
            {
                double startBarValue = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
                double middleBarValue = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["MiddleBarDouble"].InnerText, CultureInfo.InvariantCulture);
                double endBarValue = Convert.ToDouble(doc[Globals.ProductName]["Anchors"]["EndBarDouble"].InnerText, CultureInfo.InvariantCulture);
                double endOffset = endBarValue - startBarValue;
                double middleOffset = middleBarValue - startBarValue;
                if ((newBaseBars != null) && (newBaseBars.Count > 0))
                {
                    this.startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
                    this.middleBarDouble = this.startBarDouble + middleOffset;
                    this.endBarDouble = this.startBarDouble + endOffset;
                }
                else
                {
                    this.startBarDouble = startBarValue;
                    this.endBarDouble = endBarValue;
                    this.middleBarDouble = middleBarValue;
                }
            }
            else
            {
                this.Time = DateTime.Parse(doc[Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);
                this.MiddleTime = DateTime.Parse(doc[Globals.ProductName]["Anchors"]["MiddleTime"].InnerText, CultureInfo.InvariantCulture);
                this.EndTime = DateTime.Parse(doc[Globals.ProductName]["Anchors"]["EndTime"].InnerText, CultureInfo.InvariantCulture);
            }
            // pasteOffsetCounter is a one-element array shared across pastes. A paste whose
            // anchors all stay before maxBars and above yMin increments it, then shifts every
            // anchor right by the new count and down by count*yOffset. For example, counter 0 and
            // yOffset 2 move the first paste 1 bar right and 2 down, and the next paste 2 bars and
            // 4. If any anchor fails the test, nothing moves and the counter stays.
            if (chartControl.EquidistantBars && ((((this.startBarDouble + pasteOffsetCounter[0]) < maxBars) && ((this.StartY - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin)) && (((this.middleBarDouble + pasteOffsetCounter[0]) < maxBars) && ((this.MiddleY - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin))) && ((((this.endBarDouble + pasteOffsetCounter[0]) < maxBars) && ((this.EndY - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin)) && incrementOffset))
            {
                pasteOffsetCounter[0]++;
                this.startBarDouble += pasteOffsetCounter[0];
                this.StartY -= pasteOffsetCounter[0] * yOffset;
                this.middleBarDouble += pasteOffsetCounter[0];
                this.MiddleY -= pasteOffsetCounter[0] * yOffset;
                this.endBarDouble += pasteOffsetCounter[0];
                this.EndY -= pasteOffsetCounter[0] * yOffset;
            }
            else if (!chartControl.EquidistantBars && incrementOffset)
            {
                // Time-based charts apply the same shift in seconds, estimatedFutureBarTimeDiff
                // per step. Start, middle and end are checked in turn, and the shift happens only
                // when all three fit before maxTime and above yMin.
                DateTime time = this.Time;
                if ((time.AddSeconds((double) (chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime) && (this.Y - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin)
                {
                    time = this.MiddleTime;
                    if ((time.AddSeconds((double) (chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime) && (this.MiddleY - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin)
                    {
                        time = this.EndTime;
                        if ((time.AddSeconds((double) (chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0])) < maxTime) && (this.EndY - ((pasteOffsetCounter[0] + 1) * yOffset)) > yMin)
                        {
                            pasteOffsetCounter[0]++;
                            this.Time = this.Time.AddSeconds((double) (chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
                            this.Y -= pasteOffsetCounter[0] * yOffset;
                            this.MiddleTime = this.MiddleTime.AddSeconds((double) (chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
                            this.MiddleY -= pasteOffsetCounter[0] * yOffset;
                            this.EndTime = this.EndTime.AddSeconds((double) (chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]));
                            this.EndY -= pasteOffsetCounter[0] * yOffset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pixel box spanning the three anchors, taking the min and max on each axis; for example,
        /// points (10,50), (30,20) and (40,60) give x 10, y 20, width 30 and height 40.
        /// </summary>
        internal override Rectangle GetBounds(ChartControl chartControl)
        {
            ChartPanel panel = chartControl.Panels[this.Panel];
            int xStart = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
            int xMiddle = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.middleBarDouble) : chartControl.GetXByTime(this.MiddleTime);
            int xEnd = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);
            int yStart = panel.GetYByValue(this.Y, this.ScaleJustification);
            int yMiddle = panel.GetYByValue(this.MiddleY, this.ScaleJustification);
            int yEnd = panel.GetYByValue(this.EndY, this.ScaleJustification);
            int top = Math.Min(yStart, Math.Min(yMiddle, yEnd));
            int bottom = Math.Max(yStart, Math.Max(yMiddle, yEnd));
            int left = Math.Min(xStart, Math.Min(xMiddle, xEnd));
            int right = Math.Max(xStart, Math.Max(xMiddle, xEnd));
            return new Rectangle(left, top, Math.Abs(right - left), Math.Abs(bottom - top));
        }

        /// <summary>
        /// Runs UpdateMoveMode only to learn which cursor fits, then restores move in finally so
        /// hovering does not change the drag mode: SizeAll over the body, SizeNESW near an anchor.
        /// </summary>
        internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
        {
            Move savedMove = this.move;
            Cursor cursor;
            try
            {
                this.UpdateMoveMode(chartControl, x, y);
                cursor = (this.move == Move.All) ? Cursors.SizeAll : Cursors.SizeNESW;
            }
            finally
            {
                this.move = savedMove;
            }
            return cursor;
        }

        /// <summary>
        /// True when any anchor time lies in the visible range, or when the visible range lies
        /// wholly between the start and middle times or between the middle and end times, in either
        /// order.
        /// </summary>
        protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
        {
            if ((firstTimeOnChart <= this.Time) && (this.Time <= lastTimeOnChart))
            {
                return true;
            }
            if ((firstTimeOnChart <= this.MiddleTime) && (this.MiddleTime <= lastTimeOnChart))
            {
                return true;
            }
            if ((firstTimeOnChart <= this.EndTime) && (this.EndTime <= lastTimeOnChart))
            {
                return true;
            }
            if ((this.Time <= firstTimeOnChart) && (lastTimeOnChart <= this.MiddleTime))
            {
                return true;
            }
            if ((this.MiddleTime <= firstTimeOnChart) && (lastTimeOnChart <= this.Time))
            {
                return true;
            }
            if ((this.MiddleTime <= firstTimeOnChart) && (lastTimeOnChart <= this.EndTime))
            {
                return true;
            }
            return ((this.EndTime <= firstTimeOnChart) && (lastTimeOnChart <= this.MiddleTime));
        }

        /// <summary>
        /// Bar-index version of the time overload, with the same seven tests.
        /// </summary>
        protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
        {
            if ((firstBarOnChart <= this.StartBar) && (this.StartBar <= lastBarOnChart))
            {
                return true;
            }
            if ((firstBarOnChart <= this.MiddleBar) && (this.MiddleBar <= lastBarOnChart))
            {
                return true;
            }
            if ((firstBarOnChart <= this.EndBar) && (this.EndBar <= lastBarOnChart))
            {
                return true;
            }
            if ((this.StartBar <= firstBarOnChart) && (lastBarOnChart <= this.MiddleBar))
            {
                return true;
            }
            if ((this.MiddleBar <= firstBarOnChart) && (lastBarOnChart <= this.StartBar))
            {
                return true;
            }
            if ((this.MiddleBar <= firstBarOnChart) && (lastBarOnChart <= this.EndBar))
            {
                return true;
            }
            return ((this.EndBar <= firstBarOnChart) && (lastBarOnChart <= this.MiddleBar));
        }

        /// <summary>
        /// Hit test. It first rejects triangles whose three anchors all lie below the panel
        /// minimum, above its maximum, before the first painted bar or time, or past the last
        /// painted one (the middle and end anchors allowing the right margin). It then tests the
        /// point against the three edges plus a centre square, using a pen at least 10 pixels wide
        /// so thin lines still have a click tolerance.
        /// </summary>
        protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
        {
            ChartPanel panel = chartControl.Panels[this.Panel];
            if (((this.Y < panel.GetMin(this.ScaleJustification)) && (this.MiddleY < panel.GetMin(this.ScaleJustification)) && (this.EndY < panel.GetMin(this.ScaleJustification)))
                || ((this.Y > panel.GetMax(this.ScaleJustification)) && (this.MiddleY > panel.GetMax(this.ScaleJustification)) && (this.EndY > panel.GetMax(this.ScaleJustification)))
                || (chartControl.EquidistantBars && (this.StartBar < chartControl.FirstBarPainted) && (this.MiddleBar < chartControl.FirstBarPainted) && (this.EndBar < chartControl.FirstBarPainted))
                || (chartControl.EquidistantBars && (this.StartBar > chartControl.LastBarPainted) && (this.MiddleBar > (chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars())) && (this.EndBar > (chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars())))
                || (!chartControl.EquidistantBars && (this.Time < chartControl.FirstBarTimePainted) && (this.MiddleTime < chartControl.FirstBarTimePainted) && (this.EndTime < chartControl.FirstBarTimePainted))
                || (!chartControl.EquidistantBars && (this.Time > chartControl.LastBarTimePainted) && (this.MiddleTime > (chartControl.LastBarTimePainted + chartControl.GetRightMarginVirtTime())) && (this.EndTime > (chartControl.LastBarTimePainted + chartControl.GetRightMarginVirtTime()))))
            {
                return false;
            }
            using (GraphicsPath path = new GraphicsPath())
            {
                int xStart = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
                int xMiddle = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.middleBarDouble) : chartControl.GetXByTime(this.MiddleTime);
                int xEnd = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);
                int yStart = panel.GetYByValue(this.Y, this.ScaleJustification);
                int yMiddle = panel.GetYByValue(this.MiddleY, this.ScaleJustification);
                int yEnd = panel.GetYByValue(this.EndY, this.ScaleJustification);
                path.AddLine(xStart, yStart, xMiddle, yMiddle);
                path.AddLine(xStart, yStart, xEnd, yEnd);
                path.AddLine(xMiddle, yMiddle, xEnd, yEnd);
                // Centre square at the integer average of the corners; for example, x values 10,
                // 30 and 40 give 80/3 = 26, so the square spans 23 to 29, the same square Plot
                // draws as the handle.
                path.AddRectangle(new RectangleF((float) ((((xStart + xMiddle) + xEnd) / 3) - 3), (float) ((((yStart + yMiddle) + yEnd) / 3) - 3), 6f, 6f));
                using (Pen pen = new Pen(Color.Black, Math.Max(this.Pen.Width, 10f)))
                {
                    return path.IsOutlineVisible(x, y, pen);
                }
            }
        }

        /// <summary>
        /// Integer view of middleBarIntern, truncated by the cast, so 12.7 reads as 12 and an unset
        /// -1.0 reads as -1.
        /// </summary>
        [XmlIgnore]
        public int MiddleBar
        {
            get
            {
                return (int) this.middleBarIntern;
            }
            set
            {
                // Truncated values are compared, so assigning 12 while 12.7 is stored keeps 12.7
                // and the cached time; a real change clears middleTime for UpdateBarTime to
                // recompute.
                if ((int) this.middleBarIntern != value)
                {
                    this.middleBarIntern = value;
                    this.middleTime = Globals.MinDate;
                }
            }
        }

        /// <summary>
        /// Full-precision middle bar index used for pixel positions and XML; a real change clears
        /// middleTime just as MiddleBar does.
        /// </summary>
        internal double middleBarDouble
        {
            get
            {
                return this.middleBarIntern;
            }
            set
            {
                if (this.middleBarIntern != value)
                {
                    this.middleBarIntern = value;
                    this.middleTime = Globals.MinDate;
                }
            }
        }

        /// <summary>
        /// Same bars-ago pattern as Anchor2BarsAgo, for the middle anchor.
        /// </summary>
        [XmlIgnore]
        public int MiddleBarAgo
        {
            get
            {
                return (this.CurrentBar - this.MiddleBar);
            }
            set
            {
                if (this.MiddleBar != (this.CurrentBar - value))
                {
                    if (this.drawnByScript != null)
                    {
                        ChartControl chartControl = this.chartControl;
                        lock (chartControl.ChartObjects)
                        {
                            if (this.chartControl.ChartObjects.Contains(this))
                            {
                                this.chartControl.ChartObjects.Remove(this);
                                // This goes through the MiddleBar setter, so the cached middle
                                // time is cleared.
                                this.MiddleBar = this.CurrentBar - value;
                                chartControl.ChartObjects.Add(this);
                            }
                        }
                    }
                }
            }
        }

        internal bool MiddleDefined
        {
            get
            {
                return this.middleDefined;
            }
            set
            {
                this.middleDefined = value;
            }
        }

        /// <summary>
        /// Writing any time, even an unchanged one, discards the bar index by setting it to -1,
        /// which is the reverse pairing of the MiddleBar setter.
        /// </summary>
        public DateTime MiddleTime
        {
            get
            {
                return this.middleTime;
            }
            set
            {
                this.middleTime = value;
                this.middleBarIntern = -1.0;
            }
        }

        public double MiddleY
        {
            get
            {
                return this.middleY;
            }
            set
            {
                this.middleY = value;
            }
        }

        internal override string Name
        {
            get
            {
                return "Triangle";
            }
        }

        /// <summary>
        /// Draws nothing until the chart has bar series. It switches to antialiasing for the shape
        /// and restores the caller's smoothing mode afterwards. When outline is set, it then draws
        /// 6-pixel handles on each anchor plus one at the centre.
        /// </summary>
        protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
        {
            if (chartControl.BarsArray.Length != 0)
            {
                ChartPanel panel = chartControl.Panels[this.Panel];
                int xStart = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
                int xMiddle = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.middleBarDouble) : chartControl.GetXByTime(this.MiddleTime);
                int xEnd = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);
                int yStart = panel.GetYByValue(this.Y, this.ScaleJustification);
                int yMiddle = panel.GetYByValue(this.MiddleY, this.ScaleJustification);
                int yEnd = panel.GetYByValue(this.EndY, this.ScaleJustification);
                SmoothingMode smoothingMode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                if (this.MiddleDefined)
                {
                    // The clip spans the full panel height but only the anchors' horizontal extent
                    // plus 3 pixels on each side, kept inside the panel's bounds, so the polygon
                    // cannot paint past its panel.
                    int left = Math.Max(panel.bounds.X, Math.Min(xStart, Math.Min(xMiddle, xEnd)) - 3);
                    int top = panel.bounds.Y;
                    int right = Math.Min(panel.bounds.X + panel.bounds.Width, Math.Max(xStart, Math.Max(xMiddle, xEnd)) + 3);
                    int bottom = panel.bounds.Y + panel.bounds.Height;
                    Rectangle rect = new Rectangle(left, top, right - left, bottom - top);
                    // The start point is repeated at the end to close the point list.
                    Point[] points = new Point[] { new Point(xStart, yStart), new Point(xMiddle, yMiddle), new Point(xEnd, yEnd), new Point(xStart, yStart) };
                    // The caller's clip is saved and restored after drawing, so later painting is
                    // not limited to this triangle's strip.
                    Region clip = graphics.Clip;
                    graphics.SetClip(rect);
                    graphics.DrawPolygon(this.Pen, points);
                    // The fill is skipped when the area brush is fully transparent (alpha 0); it
                    // is painted after the outline.
                    if (this.brush.Color.A > 0)
                    {
                        graphics.FillPolygon(this.brush, points);
                    }
                    graphics.Clip = clip;
                    clip.Dispose();
                }
                else
                {
                    // Without a defined middle, only the start-to-middle segment is drawn,
                    // although all three anchor handles are still shown.
                    graphics.DrawLine(this.Pen, xStart, yStart, xMiddle, yMiddle);
                }
                graphics.SmoothingMode = smoothingMode;
                if (outline)
                {
                    graphics.FillRectangle(chartControl.axisBrush, (float) (xStart - 3), (float) (yStart - 3), 6f, 6f);
                    graphics.FillRectangle(chartControl.axisBrush, (float) (xMiddle - 3), (float) (yMiddle - 3), 6f, 6f);
                    graphics.FillRectangle(chartControl.axisBrush, (float) (xEnd - 3), (float) (yEnd - 3), 6f, 6f);
                    // The centre handle sits at the midpoint of the single segment when no middle
                    // is defined, otherwise at the corners' integer average.
                    if (!this.MiddleDefined)
                    {
                        graphics.FillRectangle(chartControl.axisBrush, (float) (((xStart + xMiddle) / 2) - 3), (float) (((yStart + yMiddle) / 2) - 3), 6f, 6f);
                    }
                    else
                    {
                        graphics.FillRectangle(chartControl.axisBrush, (float) ((((xStart + xMiddle) + xEnd) / 3) - 3), (float) ((((yStart + yMiddle) + yEnd) / 3) - 3), 6f, 6f);
                    }
                }
            }
        }

        /// <summary>
        /// After the base reset, a middle anchor with a known time drops its bar index so
        /// UpdateBarTime re-derives it; a middle anchor known only by bar keeps its index.
        /// </summary>
        internal override void ResetBar()
        {
            base.ResetBar();
            if (this.middleTime != Globals.MinDate)
            {
                this.middleBarIntern = -1.0;
            }
        }

        /// <summary>
        /// Appends each anchor value under the Anchors element, which must already exist beneath
        /// the root named Globals.ProductName. Both times and bar indices are written whatever the
        /// chart mode, so GetAnchorsFromXml can read back whichever set it needs; Y values use the
        /// current culture.
        /// </summary>
        internal override void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
        {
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
            return string.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}' MiddleTime='{4}' MiddleBar='{5}' MiddleY='{6:F2}' EndTime='{7}' EndBar='{8}' EndY='{9:F2}'", new object[] { this.Name, this.Time, this.StartBar, this.Y, this.MiddleTime, this.MiddleBar, this.MiddleY, this.EndTime, this.EndBar, this.EndY });
        }

        /// <summary>
        /// Fills in whichever half of the middle anchor is missing: the bar index from the time
        /// when the index is negative, or the time from the fractional index when the time is
        /// MinDate. When both or neither are set, nothing changes.
        /// </summary>
        internal override void UpdateBarTime(ChartControl chartControl, Bars bars)
        {
            base.UpdateBarTime(chartControl, bars);
            if ((this.MiddleBar < 0) && (this.MiddleTime != Globals.MinDate))
            {
                this.middleBarIntern = bars.GetBarIdxDoubleByTime(chartControl, this.MiddleTime);
            }
            else if ((this.MiddleBar >= 0) && (this.MiddleTime == Globals.MinDate))
            {
                this.middleTime = bars.GetTimeByBarIdxDouble(chartControl, this.middleBarDouble);
            }
        }

        /// <summary>
        /// Chooses which anchor a drag at (x, y) moves. Usually an anchor is picked when the mouse
        /// is within pointSensitivity pixels of it. When two anchors are within 3*pointSensitivity
        /// of each other, the test becomes mouse distance divided by their separation being under a
        /// third. For example, with sensitivity 5, start and end 12 apart and the mouse 3 from
        /// start, 0.25 selects StartAnchor.
        /// </summary>
        internal override void UpdateMoveMode(ChartControl chartControl, int x, int y)
        {
            ChartPanel panel = chartControl.Panels[this.Panel];
            int xStart = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.startBarDouble) : chartControl.GetXByTime(this.Time);
            int xMiddle = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.middleBarDouble) : chartControl.GetXByTime(this.MiddleTime);
            int xEnd = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(this.endBarDouble) : chartControl.GetXByTime(this.EndTime);
            Point startPoint = new Point(xStart, panel.GetYByValue(this.Y, this.ScaleJustification));
            Point middlePoint = new Point(xMiddle, panel.GetYByValue(this.MiddleY, this.ScaleJustification));
            Point endPoint = new Point(xEnd, panel.GetYByValue(this.EndY, this.ScaleJustification));
            Point mousePoint = new Point(x, y);
            double startToMiddle = base.Distance(startPoint, middlePoint);
            double middleToEnd = base.Distance(middlePoint, endPoint);
            double startToEnd = base.Distance(startPoint, endPoint);
            double toStart = base.Distance(mousePoint, startPoint);
            double toMiddle = base.Distance(mousePoint, middlePoint);
            double toEnd = base.Distance(mousePoint, endPoint);
            // Start is tested before middle and middle before end, so overlapping zones go to the
            // earlier anchor; coinciding anchors make the ratio infinite or NaN, and that ratio
            // test then fails.
            if (((startToMiddle > (3.0 * this.pointSensitivity)) && (toStart < this.pointSensitivity))
                || ((startToMiddle <= (3.0 * this.pointSensitivity)) && ((toStart / startToMiddle) < 0.33333333333333331) && (startToEnd > (3.0 * this.pointSensitivity)) && (toStart < this.pointSensitivity))
                || ((startToEnd <= (3.0 * this.pointSensitivity)) && ((toStart / startToEnd) < 0.33333333333333331)))
            {
                this.move = Move.StartAnchor;
            }
            else if (((((startToMiddle > (3.0 * this.pointSensitivity)) && (toMiddle < this.pointSensitivity)) || ((startToMiddle <= (3.0 * this.pointSensitivity)) && ((toMiddle / startToMiddle) < 0.33333333333333331))) && ((middleToEnd > (3.0 * this.pointSensitivity)) && (toMiddle < this.pointSensitivity)))
                || ((middleToEnd <= (3.0 * this.pointSensitivity)) && ((toMiddle / middleToEnd) < 0.33333333333333331)))
            {
                this.move = Move.MiddleAnchor;
            }
            else if (((middleToEnd > (3.0 * this.pointSensitivity)) && (toEnd < this.pointSensitivity))
                || ((middleToEnd <= (3.0 * this.pointSensitivity)) && ((toEnd / middleToEnd) < 0.33333333333333331) && (startToEnd > (3.0 * this.pointSensitivity)) && (toEnd < this.pointSensitivity))
                || ((startToEnd <= (3.0 * this.pointSensitivity)) && ((toEnd / startToEnd) < 0.33333333333333331)))
            {
                this.move = Move.EndAnchor;
            }
            else
            {
                // Anything not claimed by an anchor drags the whole triangle.
                this.move = Move.All;
            }
        }

        internal enum Move
        {
            All,
            StartAnchor,
            MiddleAnchor,
            EndAnchor
        }
    }
}
