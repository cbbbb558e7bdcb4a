/*
 * Provides the abstract base for objects drawn on chart panels, holding an anchor (a bar index or
 * a time, plus a Y value), a panel number, lock, select and persist flags, and what the object is
 * attached to. The anchor is kept either as a bar index in startBarIntern or as a DateTime in
 * time: setting one through its property clears the other, and UpdateBarTime later derives the
 * missing one from a Bars series. Panel, ScaleJustification, ZOrder and GetBaseBars work out their
 * answers at read time from the attached Bars, indicator or Instrument, or from the script that
 * drew the object, and fall back to stored fields. Subclasses supply Plot and IsOutlineVisible,
 * and GetDefault and CreateFromDefault build instances from per-type XML templates. Dispose marks
 * the object disposed and clears the shared references chartControl, globalObjectBarSeries,
 * attachedTo and drawnByScript.
 */
namespace VeltaLia.Gui.Chart
{
    #region Using declarations
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;
    using VeltaLia.Cbi;
    using VeltaLia.Data;
    using VeltaLia.Indicator;
    using VeltaLia.Strategy;
    #endregion

    /// <summary>
    /// Custom chart objects can be created using this as base class
    /// </summary>
    public abstract class ChartObject : ICloneable, IDrawObject, IDisposable
    {
        internal bool addGlobalAsDefault;
        private bool autoScale;

        /// <summary>
        /// Determines if this object are scalable with respect to panel boundaries
        /// </summary>
        public bool AutoScale
        {
            get { return autoScale; }
            set { autoScale = value; }
        }

		/// <summary>
        /// Determines if this object will be added globaly as default object to all instruments.
        /// </summary>
        public bool AddGlobalAsDefault
        {
            get { return addGlobalAsDefault; }
            set { addGlobalAsDefault = value; }
        }

        private object attachedTo;

        internal object AttachedTo
        {
            get { return attachedTo; }
            set
            {
                // A non-null value must be Bars, IndicatorBase or Instrument, checked with
                // Trace.Assert. Null is allowed, and Dispose relies on that.
                if (value != null)
                    Trace.Assert(value is Bars || value is IndicatorBase || value is Instrument);

                // Attaching to an indicator that has an instrument, or to a Bars series, also sets
                // VisibleOnInstrument to that instrument's FullName. Attaching to an Instrument or
                // to null leaves VisibleOnInstrument as it was.
                if (value is IndicatorBase && (value as IndicatorBase).Instrument != null)
                    VisibleOnInstrument = (value as IndicatorBase).Instrument.FullName;
                else if (value is Bars)
                    VisibleOnInstrument = (value as Bars).Instrument.FullName;

                attachedTo = value;
            }
        }

        /// <summary>
        /// A value of -1 means no creation bar has been recorded.
        /// </summary>
        private int createdOnBar = -1;

        /// <summary>
        /// Gets or sets the bar this object were created at
        /// </summary>
        public int CreatedOnBar
        {
            get { return createdOnBar; }
            set { createdOnBar = value; }
        }

        private DateTime createdOnTime = Globals.MinDate;

        /// <summary>
        /// Gets or sets the time this object were created at
        /// </summary>
        public DateTime CreatedOnTime
        {
            get { return createdOnTime; }
            set { createdOnTime = value; }
        }

        /// <summary>
        /// Exposed Get of type of draw operation. This property is read only.
        /// </summary>
        public DrawType DrawType
        {
            get
            {
                return drawTypeInt;
            }
        }

        /// <summary>
        /// Protected so subclasses can choose their draw type, while DrawType exposes it read-only.
        /// </summary>
        protected DrawType drawTypeInt = DrawType.Normal;

        /// <summary>
        /// Empty by default. This overridable hook receives the XML document along with paste
        /// offsets and bar, time and value limits, and it is the counterpart of SetAnchorsInXml.
        /// </summary>
        internal virtual void GetAnchorsFromXml(XmlDocument doc, int[] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
        {
        }

        /// <summary>
        /// Lookup order: an attached Bars is returned as is; an attached indicator gives its first
        /// series; an attached Instrument gives globalObjectBarSeries if set, otherwise the first
        /// chart series with the same instrument FullName. With nothing attached, the drawing
        /// script's first series is used. A strategy whose first series is null falls back to the
        /// chart's series only when the chart has exactly one. Any other case returns null.
        /// </summary>
        internal Bars GetBaseBars(ChartControl chartControl)
        {
            if (attachedTo is Bars)
                return attachedTo as Bars;
            else if (attachedTo is IndicatorBase)
                return (attachedTo as IndicatorBase).BarsArray[0];
            else if (attachedTo is Instrument)
            {
                if (globalObjectBarSeries != null)
                    return globalObjectBarSeries;

                foreach (Bars bars in chartControl.BarsArray)
                    if (bars.Instrument.FullName == (attachedTo as Instrument).FullName)
                        return bars;
            }
            else
            {
                if (drawnByScript is IndicatorBase && (drawnByScript as IndicatorBase).BarsArray.Length > 0)
                    return (drawnByScript as IndicatorBase).BarsArray[0];
                else if (drawnByScript is StrategyBase && (drawnByScript as StrategyBase).BarsArray.Length > 0)
                {
                    if ((drawnByScript as StrategyBase).BarsArray[0] != null)
                        return (drawnByScript as StrategyBase).BarsArray[0];
                    else if (chartControl.BarsArray.Length == 1 && chartControl.BarsArray[0] != null)
                        return chartControl.BarsArray[0];
                }
            }

            return null;
        }

        // XmlLoader

        /// <summary>
        /// Gets the specified default values for the specified chart object type.
        /// </summary>
        ///
        public static ChartObject GetDefault(Type type)
        {
            #region load doc
            // The reader is declared outside the try so the second block can close it whether or
            // not loading succeeded.
            XmlTextReader reader = null;
            XmlDocument doc = new XmlDocument();
            try
            {
                // The template path is UserDataDir\templates\ChartObject\<type.Name>.xml, and a
                // missing file returns null. Any exception while loading is swallowed, so the
                // document may stay empty, and the root check below then returns null.
                if (!File.Exists(Core.UserDataDir + @"\templates\ChartObject\" + type.Name + ".xml"))
                    return null;

                reader = new XmlTextReader(Core.UserDataDir + @"\templates\ChartObject\" + type.Name + ".xml");
                doc.Load(reader);
            }
            catch {}

            try
            {
                if (reader != null)
                    reader.Close();
            }
            catch {}
            #endregion

            // The template needs a root element named Globals.ProductName with a Default child.
            if (doc[Globals.ProductName] != null && doc[Globals.ProductName]["Default"] != null)
            {
                try
                {
                    // VisibleOnInstrument is cleared and Panel set to 0 on the result, so a
                    // default carries no placement. If deserialization throws, or its result is
                    // not a ChartObject (o is null and the next line throws), the catch returns
                    // null.
                    ChartObject o = new Deserializer(doc, new string[] { "Default" }, type).Deserialize() as ChartObject;
					o.VisibleOnInstrument = "";
					o.Panel = 0;
					return o;
                }
                catch { }
            }

            return null;
        }

    	/// <summary>
    	/// Extends the segment from (startX,startY) through (endX,endY) by adding the step
    	/// (endX-startX, endY-startY) to the end point until a stop test against the panel
    	/// rectangle fires. For example, with start (100,50), end (110,50) and a panel spanning X
    	/// 0..500, the end steps 110, 120, … 500, 510, then the right-edge check stops it and
    	/// (510,50) is returned.
    	/// </summary>
    	protected Point GetEndPointOutsidePanelNT65(ChartControl chartControl, int startX, int startY, int endX, int endY)
        {
            ChartPanel chartPanel = chartControl.Panels[Panel];

            int newEndX = endX;
            int newEndY = endY;

            // Identical points return the end unchanged; otherwise the step would be zero and the
            // loop would never stop.
            if (endX == startX && endY == startY)
                return new Point(endX, endY);

            if (startX >= endX)
            {
                while (true)
                {
                    // Stops when the start already lies outside the panel on the side the line
                    // heads toward, or when the extended end has passed the left, top or bottom
                    // edge in the direction of travel.
                    if (startX > endX && startX < chartPanel.X || startX > endX && newEndX < chartPanel.X || startX < endX && startX > chartPanel.X + chartPanel.Width || startY > endY && newEndY < chartPanel.Y || startY < endY && startY > chartPanel.Y + chartPanel.Height || startY < endY && newEndY > chartPanel.Y + chartPanel.Height || startY > endY && startY < chartPanel.Y)
                        break;
                    newEndX += endX - startX;
                    newEndY += endY - startY;
                }
            }
            else
            {
                while (true)
                {
                    // In the rightward branch the right edge is checked before the other tests, so
                    // the loop ends once newEndX exceeds X+Width.
                    if (newEndX <= chartPanel.X + chartPanel.Width)
                    {
                        if (startX > endX && startX < chartPanel.X || startX > endX && newEndX < chartPanel.X || startX < endX && startX > chartPanel.X + chartPanel.Width || startY > endY && newEndY < chartPanel.Y || startY < endY && startY > chartPanel.Y + chartPanel.Height || startY < endY && newEndY > chartPanel.Y + chartPanel.Height || startY > endY && startY < chartPanel.Y)
                            break;
                        newEndX += endX - startX;
                        newEndY += endY - startY;
                    }
                    else
                        break;
                }
            }

            return new Point(newEndX, newEndY);
        }

        // point helper functions

        protected Point GetEndPointOutsidePanelVal(ChartControl chartControl, int startX, double startVal, int oldEndX, double oldEndVal)
        {
            // Value-space variant of GetEndPointOutsidePanelNT65. The end advances by the
            // bar-pixel step in X and by the value step in price, and each test converts values to
            // pixel Y with chartPanel.GetYByValue under this object's ScaleJustification. A
            // falling value is treated as moving toward Y+Height. The returned point is in pixels.
            ChartPanel chartPanel = chartControl.Panels[Panel];
            int newEndX = oldEndX;
            double newEndVal = oldEndVal;

            // When both anchors are the same, only the end is converted to pixels and returned.
            if (oldEndX == startX && oldEndVal == startVal)
                return new Point(oldEndX, chartPanel.GetYByValue(oldEndVal, ScaleJustification));

            if (startVal >= oldEndVal)
            {
                while (true)
                {
                    if (startVal > oldEndVal && chartPanel.GetYByValue(startVal, ScaleJustification) > chartPanel.Y + chartPanel.Height || (startVal > oldEndVal && chartPanel.GetYByValue(startVal, ScaleJustification) <= chartPanel.Y + chartPanel.Height && chartPanel.GetYByValue(newEndVal, ScaleJustification) > chartPanel.Y + chartPanel.Height) || (startX > oldEndX && startX < chartPanel.X || startX > oldEndX && startX >= chartPanel.X && newEndX < chartPanel.X) || (startVal < oldEndVal && chartPanel.GetYByValue(startVal, ScaleJustification) >= chartPanel.Y && chartPanel.GetYByValue(newEndVal, ScaleJustification) < chartPanel.Y) || startX < oldEndX && startX > chartPanel.X + chartPanel.Width || (startX < oldEndX && startX <= chartPanel.X + chartPanel.Width && newEndX > chartPanel.X + chartPanel.Width))
                        return new Point(newEndX, chartPanel.GetYByValue(newEndVal, ScaleJustification)); 
                    else
                        newEndX = newEndX + (oldEndX - startX);
                        newEndVal = newEndVal + (oldEndVal - startVal);
                }
            }
            else
            {
                while (true)
                {
                    // For a rising line, once the start's pixel Y lies above chartPanel.Y the loop
                    // breaks, and the end reached so far is converted and returned.
                    if (chartPanel.GetYByValue(startVal, ScaleJustification) >= chartPanel.Y)
                    {

                        if (startVal < oldEndVal && chartPanel.GetYByValue(startVal, ScaleJustification) >= chartPanel.Y && chartPanel.GetYByValue(newEndVal, ScaleJustification) < chartPanel.Y || (startX < oldEndX && startX > chartPanel.X + chartPanel.Width || startX < oldEndX && startX <= chartPanel.X + chartPanel.Width && newEndX > chartPanel.X + chartPanel.Width) || (startVal > oldEndVal && chartPanel.GetYByValue(startVal, ScaleJustification) > chartPanel.Y + chartPanel.Height || startVal > oldEndVal && chartPanel.GetYByValue(startVal, ScaleJustification) <= chartPanel.Y + chartPanel.Height && chartPanel.GetYByValue(newEndVal, ScaleJustification) > chartPanel.Y + chartPanel.Height) || (startX > oldEndX && startX < chartPanel.X || startX > oldEndX && startX >= chartPanel.X && newEndX < chartPanel.X))
                            return new Point(newEndX, chartPanel.GetYByValue(newEndVal, ScaleJustification));
                        else
                            newEndX = newEndX + (oldEndX - startX);
                        newEndVal = newEndVal + (oldEndVal - startVal);
                        continue;
                    }
                    else
                        break;
                }
            }

            return new Point(newEndX, chartPanel.GetYByValue(newEndVal, ScaleJustification));
        }

		/// <summary>
		/// Creates this instance of this ChartObject and applies the default values that can be set by the user.
		/// </summary>
		/// <param name="fullName"></param>
		/// <returns></returns>
		public static ChartObject CreateFromDefault(string fullName)
		{
			// The type is looked up by full name only in the assembly that defines ChartObject; an
			// unknown name returns null.
			Type type = typeof(ChartObject).Assembly.GetType(fullName);

			if (type == null)
				return null;

			// A saved user template is preferred. When there is none or it cannot be read, a fresh
			// instance is created through the type's parameterless constructor.
			ChartObject chartObject = GetDefault(type);

			// somehow the config is messed up, lets create the default instance
			if (chartObject == null)
				chartObject = (ChartObject)type.Assembly.CreateInstance(type.FullName);

			return chartObject;
		}

		internal int CurrentBar
		{
			get
			{
				// Objects drawn by a script read CurrentBar from the first series of the script's
				// BarsArray. Others use GetBaseBars with the stored chartControl, giving -1 when
				// there is no series or it is empty.
				if (drawnByScript is IndicatorBase)
					return (drawnByScript as IndicatorBase).BarsArray[0].CurrentBar;
				else if (drawnByScript is StrategyBase)
					return (drawnByScript as StrategyBase).BarsArray[0].CurrentBar;

				Bars bars = GetBaseBars(chartControl);
				if (bars != null && bars.Count > 0)
					return bars.CurrentBar;
				return -1;
			}
		}

		public virtual void Dispose()
		{
			// AttachedTo is cleared through the property, so the assertion is skipped for null and
			// VisibleOnInstrument keeps its last value.
			disposed = true;
			chartControl = null;
			globalObjectBarSeries = null;
			AttachedTo = null;
			drawnByScript = null;
		}

		protected double Distance(Point p1, Point p2)
		{
			// Euclidean pixel distance; for example, (0,0) to (3,4) gives 5.
			return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
		}

		internal virtual int GetMaxBar()
		{
			// By default the rightmost bar is the start anchor; subclasses with more anchors can
			// override this.
			return StartBar;
		}

		internal virtual DateTime GetMaxTime()
		{
			return Time;
		}

		internal DateTime MaxTime
		{
			get
			{
				// Horizontal lines, and any type not matched below, reach to Globals.MaxDate.
				// Vertical lines, text and markers use Time. A ChartLine whose anchors share the
				// same bar and time uses Time. Other ChartLines, except ChartRay and
				// ChartExtendedLine, as well as shapes, regression channels and retracements, use
				// the later of Time and EndTime, compared by ticks; for example, Time 10:00 and
				// EndTime 09:00 give 10:00.
				DateTime max = Globals.MaxDate;

				if (this is ChartHorizontalLine)
					max = Globals.MaxDate;
				else if (this is ChartVerticalLine || this is ChartText || this is ChartMarker)
					max = Time;
				else if (this is ChartLine && StartBar >= 0 && (this as ChartLine).EndBar >= 0 && StartBar == (this as ChartLine).EndBar && Time != Globals.MinDate && (this as ChartLine).EndTime != Globals.MinDate && Time == (this as ChartLine).EndTime)
					max = Time;
				else if (this is ChartLine && GetType() != typeof(ChartRay) && GetType() != typeof(ChartExtendedLine))
					max = new DateTime(Math.Max(((ChartLine)this).Time.Ticks, ((ChartLine)this).EndTime.Ticks));
				else if (this is ChartShape)
					max = new DateTime(Math.Max(((ChartShape)this).Time.Ticks, ((ChartShape)this).EndTime.Ticks));
				else if (this is RegressionChannel)
					max = new DateTime(Math.Max(((RegressionChannel)this).Time.Ticks, ((RegressionChannel)this).EndTime.Ticks));
				else if (this is FibonacciRetracements)
					max = new DateTime(Math.Max(((FibonacciRetracements)this).Time.Ticks, ((FibonacciRetracements)this).EndTime.Ticks));

				return max;
			}
		}

        internal virtual Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
        {
            // The default cursor for any point is the four-way move cursor.
            return Cursors.SizeAll;
        }

		private string instrumentOnCopyPaste = "";
		/// <summary>
		/// Gets or sets the instrument from which this object has been copied
		/// </summary>
		public string InstrumentOnCopyPaste
		{
			get { return instrumentOnCopyPaste; }
			set { instrumentOnCopyPaste = value; }
		}

		/// <summary>
		/// Internal method
		/// </summary>
		protected internal virtual bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			// The default treats the anchor as visible for any time range.
			return true;
		}

		/// <summary>
		/// Internal method
		/// </summary>
		protected internal virtual bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			// The default treats the anchor as visible for any bar range.
			return true;
		}

		/// <summary>
		/// Internal method
		/// </summary>
		protected internal abstract bool IsOutlineVisible(ChartControl chartControl, int x, int y);

		/// <summary>
		/// Internal method
		/// </summary>
		protected internal abstract void Plot(ChartControl chartControl, Graphics graphics, bool outline);

		private bool IsTradeLine()
		{
			// A trade line is an object of exactly type ChartLine, not a subclass, with nothing
			// attached. Only these store their own ScaleJustification.
			return AttachedTo == null && GetType() == typeof(ChartLine);
		}

		internal bool IsDrawnByScript
		{
			get
			{
				return !(drawnByScript == null);
			}
		}

		internal virtual string Name
		{
			get
			{
				return "Object";
			}
		}

		/// <summary>
		/// Globals.MinDate means never seen.
		/// </summary>
		private DateTime lastSeen = Globals.MinDate;
		/// <summary>
		/// Gets or sets when this object was last seen. Used for deleting unpersisted objects.
		/// </summary>
		public DateTime LastSeen
		{
			get { return lastSeen; }
			set { lastSeen = value; }
		}

		private bool locked;
		/// <summary>
		/// Gets or sets the if this object can be moved on the chart
		/// </summary>
		public bool Locked
		{
			get { return locked; }
			set { locked = value; }
		}

		private int panel;
		/// <summary>
		/// Gets or sets the panel number this object is placed on
		/// </summary>
		public int Panel
		{
			// A series container with an indicator takes that indicator's Panel. When attached to
			// an indicator, the stored panel is used if the drawing indicator draws on the price
			// panel; otherwise the chart's panel index for the attached indicator, then the
			// indicator's Panel if it is 0 or more. All other cases use the stored panel.
			get
			{
				// we need to determine the panel right in runtime, as the indicator panel id may change between multi tf setups
				if (this is ChartSeriesContainer)
				{
					ChartSeriesContainer cont = (this as ChartSeriesContainer);

					if (cont.indicator != null)
						return cont.indicator.Panel;
				}
				if (AttachedTo is IndicatorBase)
				{
					if (drawnByScript != null && drawnByScript is IndicatorBase && (drawnByScript as IndicatorBase).DrawOnPricePanel)
						return panel;
					else if ((AttachedTo as IndicatorBase).ChartControl != null)
						return (AttachedTo as IndicatorBase).ChartControl.GetPanelIdx(AttachedTo as IndicatorBase);
					else if ((AttachedTo as IndicatorBase).Panel >= 0)
						return (AttachedTo as IndicatorBase).Panel;
				}
				return panel;
			}
			set 
			{ 
				// Values are clamped into 0..9, so 12 becomes 9 and -3 becomes 0. For an execution
				// object the clamped value is also pushed to each of its trade lines.
				panel = Math.Max(0, Math.Min(9, value)); 

				if (this is ChartExecution)
				{
					foreach (ChartLine tl in ((ChartExecution)this).tradeLines)
						tl.Panel = panel;
				}
			}
		}

		private bool persist = true;
		/// <summary>
		/// Gets or sets if this object is persisted on disk when saving the chart
		/// </summary>
		public bool Persist
		{
			get { return persist; }
			set { persist = value; }
		}

		protected double pointSensitivity = 10;

		internal virtual void ResetBar()
		{
			// The bar index is cleared only when a time anchor exists, so UpdateBarTime recomputes
			// it from the time. Objects anchored only by bar keep their index.
			if (time != Globals.MinDate)
				startBarIntern = -1;
		}

		public virtual ScaleJustification ScaleJustification
		{
			get
			{
				// An attached indicator normally gives its own justification, but when the object
				// was drawn by that same indicator drawing on the price panel with bars on its
				// chart, its first series' justification is used. An attached Bars gives its own.
				// An attached Instrument gives the justification of the first matching series on
				// this object's panel. Trade lines use their stored value. Everything else,
				// including an unmatched instrument, is Right.
				if (AttachedTo != null && AttachedTo is IndicatorBase)
				{
					IndicatorBase atIndicator = AttachedTo as IndicatorBase;
					if (drawnByScript == atIndicator && atIndicator.DrawOnPricePanel && atIndicator.ChartControl != null && atIndicator.ChartControl.BarsArray.Length > 0)
						return atIndicator.BarsArray[0].ScaleJustification;
					else
						return (AttachedTo as IndicatorBase).ScaleJustification;
				}
				else if (AttachedTo != null && AttachedTo is Bars)
					return (AttachedTo as Bars).ScaleJustification;
				else if (AttachedTo != null && AttachedTo is Instrument && chartControl != null && Panel < chartControl.Panels.Length)
				{
					foreach (Bars bars in chartControl.Panels[Panel].barsArray)
						if (bars.Instrument.FullName == (AttachedTo as Instrument).FullName)
							return bars.ScaleJustification;
				}
				else if (IsTradeLine())
					return tradeLineScaleJustification;
				
				return ScaleJustification.Right;
			}
			set
			{
				// Assignments are stored only for trade lines and ignored for every other object.
				if (IsTradeLine())
					tradeLineScaleJustification = value;
			}
		}

		private ScaleJustification tradeLineScaleJustification;

		/// <summary>
		/// State shared across members: chartControl feeds CurrentBar and ScaleJustification,
		/// globalObjectBarSeries is checked first in GetBaseBars for instrument-attached objects,
		/// and a non-null drawnByScript marks the object as script-drawn.
		/// </summary>
		internal ChartControl chartControl;
		internal object drawnByScript;
		internal ChartObject globalObject;
		internal Bars globalObjectBarSeries;

		private bool selectable = true;
		/// <summary>
		/// Gets or sets if this object can be selected on the chart
		/// </summary>
		public bool Selectable
		{
			get { return selectable; }
			set { selectable = value; }
		}

		private bool separateZOrder;
		/// <summary>
		/// Gets or sets if this draw object should not adopt the draw order of the owning indicator
		/// </summary>
		public bool SeparateZOrder
		{
			get { return separateZOrder; }
			set { separateZOrder = value; }
		}

		internal virtual void SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
		}

		/// <summary>
		/// Held as a double so fractional bar positions survive; StartBar truncates it, so 12.7
		/// reads as 12.
		/// </summary>
		internal double startBarIntern = -1;
		[XmlIgnore]
		public int StartBar
		{
			get { return (int)startBarIntern; }
			set 
			{
				// Setting a different bar clears time to MinDate so the bar becomes the anchor.
				// Setting the same bar leaves the time intact.
				if (StartBar != value)
				{
					startBarIntern = value;
					time = Globals.MinDate;
				}
			}
		}

		internal double startBarDouble
		{
			get { return startBarIntern; }
			set 
			{
				// Same rule as StartBar but keeps the fractional value, for example 12.7.
				if (startBarIntern != value)
				{
					startBarIntern = value;
					time = Globals.MinDate;
				}
			}
		}

		private double startY;
		public double Y
		{
			get { return startY; }
			set { startY = value; }
		}

		private string tag = "";
		/// <summary>
		/// Gets or sets the tag of this object
		/// </summary>
		public string Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		private DateTime time = Globals.MinDate;
		
		public DateTime Time
		{
			get { return time; }
			set
			{
				// Setting Time always clears the bar index, even when the value is unchanged.
				time = value;
				startBarIntern = -1;
			}
		}

		internal virtual void UpdateBarTime(ChartControl chartControl, Bars bars)
		{
			// Nothing happens when both anchors are set or both are unset. Otherwise the missing
			// anchor is derived from the present one through the given series.
			if (StartBar >= 0 && Time != Globals.MinDate) return;
			if (StartBar < 0 && Time == Globals.MinDate) return;

			if (StartBar < 0 && Time != Globals.MinDate)
				startBarIntern = bars.GetBarIdxDoubleByTime(chartControl, Time);
			else
				time = bars.GetTimeByBarIdxDouble(chartControl, startBarDouble);
		}

		/// <summary>
		/// Gets a value indicating if this object was actually drawn by the user, or if it has been drawn by a indicator or strategy
		/// </summary>
		public bool UserDrawn
		{
			get { return drawnByScript == null; }
		}

		private string visibleOnInstrument = "";
		/// <summary>
		/// Gets or sets the full instrument name the object should be drawn on
		/// </summary>
		public string VisibleOnInstrument
		{
			get { return visibleOnInstrument; }
			set { visibleOnInstrument = value; }
		}

		private int zOrder = 0;

		/// <summary>
		/// Gets or sets the ZOrder of this object. Objects with a higher ZOrder is drawn in the front.
		/// </summary>

		public virtual int ZOrder
		{
			get 
			{
				// we need to determine the panel right in runtime, as the indicator panel id may change between multi tf setups
				if (!separateZOrder && attachedTo is IndicatorBase && drawnByScript is IndicatorBase && (attachedTo as IndicatorBase).ChartControl != null)
				{
					ChartControl cc = (attachedTo as IndicatorBase).ChartControl;
					int index = cc.GetPanelIdx(attachedTo as IndicatorBase);
			
					if (index == panel)
						return (attachedTo as IndicatorBase).ZOrder;					
				}

				return zOrder; 
			}
			set { zOrder = value; }
		}

		#region ICloneable Members

		public virtual object Clone()
		{
			// The base returns null; cloning depends on subclasses overriding this.
			return null;
		}

		#endregion

		#region IDrawObject Members
		
		internal bool disposed;

        #endregion

        public virtual void CopyGlobalPropertiesTo(ChartObject chartObject)
        {
            // Values are copied through the target's properties, so its AttachedTo setter updates
            // VisibleOnInstrument and its Time setter clears its bar index. StartBar is not
            // copied.
            chartObject.AttachedTo = this.AttachedTo;
            chartObject.AutoScale = this.AutoScale;
			chartObject.Locked = this.Locked;
			chartObject.Persist = this.Persist;
			chartObject.Selectable = this.Selectable;

			chartObject.Time = this.Time;
			chartObject.Y = this.Y;
        }

        public ChartObject() { }

        /// <summary>
        /// The bar anchor is written straight to the field, so time stays MinDate. The panel is not
        /// clamped here, unlike the Panel setter.
        /// </summary>
        public ChartObject(int panel, bool autoScale, int bar, double value)
        {
            this.autoScale = autoScale;
            this.startBarIntern = bar;
            this.panel = panel;
            this.startY = value;
        }

        public ChartObject(int panel, bool autoScale, DateTime time, double value)
        {
            // The time-anchored form leaves startBarIntern at -1 until UpdateBarTime derives it.
            this.autoScale = autoScale;
            this.panel = panel;
            this.time = time;
            this.startY = value;
        }
    }
}
