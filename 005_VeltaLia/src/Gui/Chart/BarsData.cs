/*
 * Holds one chart series' settings, from what to load to how to draw it, and owns the chart style,
 * brushes and pens it draws with. Brushes are internal fields other code in the assembly can use,
 * while settings are saved as XML through public properties. The Color, Pen and ChartStyle
 * properties are XmlIgnore and are carried instead by string and SerializablePen twins. Clone
 * copies every disposable so original and copy can be disposed apart, and Dispose releases them
 * all. ApplyDefaultSettings and CopyTemplate fill a series from its bars type or from a template.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The settings of one bars series on a chart: what is loaded (instrument, period, range and
	/// session), where and how it is drawn (panel, scale, chart style, executions, session breaks,
	/// price marker) and its place among the chart's series. Saved with a chart or template
	/// through its public properties.
	/// </summary>
	[TypeConverter(typeof(BarsDataConverter))]
	public class BarsData : ICloneable, IDisposable
	{
		#region Variables
		private bool				autoScale				= true;
		internal int				barSeriesPosition;
		private int					barsBack				= 256;
		/// <summary>
		/// Each series gets its own copy of the registered candlestick style, since the ChartStyle
		/// setter and Dispose release it.
		/// </summary>
		private ChartStyle			chartStyle				= (ChartStyle) ChartStyle.GetInstance(ChartStyleType.CandleStick).Clone();
		private int					daysBack				= 5;
		private bool				displayInDataBox		= true;
		/// <summary>
		/// Evaluated when the object is created, so the default range runs from five days before
		/// that day to that day, matching daysBack.
		/// </summary>
		private DateTime			from					= DateTime.Now.Date.AddDays(-5);
		internal int				generation;
		private string				instrument				= string.Empty;
		private bool				isPrimarySeries;
		private string				label					= string.Empty;
		/// <summary>
		/// The Color properties below change these brushes in place rather than replacing them, so
		/// every holder of a brush sees the new color.
		/// </summary>
		internal SolidBrush			longExecutionBrush		= new SolidBrush(Color.Blue);
		private bool				paintPriceMarker		= true;
		private int					panel;
		private Period				period					= new Period(PeriodType.Minute, 1, MarketDataType.Last);
		private ChartExecutionStyle	plotExecutions			= ChartExecutionStyle.TextAndMarker;
		private bool				plotSessionBreaks		= true;
		private Pen					positionPenLoser		= new Pen(Color.Red, 1);
		private Pen					positionPenWinner		= new Pen(Color.Green, 1);
		internal SolidBrush			priceMarkerBrush		= new SolidBrush(Color.DodgerBlue);
		private RangeType			rangeType				= RangeType.Days;
		private ScaleJustification	scaleJustification		= ScaleJustification.Right;
		private Pen					sessionBreakPen			= new Pen(Color.LightGray, 1);
		private string				sessionData				= Session.UseInstrumentSettings;
		internal SolidBrush			shortExecutionBrush		= new SolidBrush(Color.Magenta);
		private bool				showGlobalDrawObjects	= true;
		private DateTime			to						= DateTime.Now.Date;
		private int					toRolledForwardDays;
		private int					zOrder;
		#endregion

		#region What is loaded
		[Browsable(false)]
		public string Instrument
		{
			get { return instrument; }
			set
			{
				// a label left at the instrument's name follows the instrument
				if (label.Length == 0 || label == instrument)
					label = value;
				// Assigned after the test so the comparison sees the old instrument. With label
				// "X" and instrument "X", setting "Y" makes both "Y", while a label of "Z" is
				// kept.
				instrument = value;
			}
		}

		/// <summary>
		/// Returns the same string as Instrument and is XmlIgnore, so it isn't saved a second time.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public string InstrumentFullName { get { return instrument; } }

		[Category("Data")]
		[Gui.Design.DisplayName("Period")]
		public Period Period
		{
			get { return period; }
			set { period = value; }
		}

		[Category("Data")]
		[Gui.Design.DisplayName("Range type")]
		public RangeType RangeType
		{
			get { return rangeType; }
			set { rangeType = value; }
		}

		[Category("Data")]
		[Gui.Design.DisplayName("Bars back")]
		public int BarsBack
		{
			get { return barsBack; }
			// Values below 1 become 1, so a count of 0 or a negative count still asks for one bar.
			set { barsBack = Math.Max(1, value); }
		}

		[Category("Data")]
		[Gui.Design.DisplayName("Days back")]
		public int DaysBack
		{
			get { return daysBack; }
			// Negative values become 0.
			set { daysBack = Math.Max(0, value); }
		}

		[Category("Data")]
		[Gui.Design.DisplayName("From")]
		public DateTime From
		{
			get { return from; }
			set { from = value; }
		}

		[Category("Data")]
		[Gui.Design.DisplayName("To")]
		public DateTime To
		{
			get { return to; }
			set { to = value; }
		}

		/// <summary>Days the range's end was moved forward since it was set.</summary>
		[Browsable(false)]
		public int ToRolledForwardDays
		{
			get { return toRolledForwardDays; }
			set { toRolledForwardDays = value; }
		}

		[Category("Data")]
		[TypeConverter(typeof(SessionDataConverter))]
		[Gui.Design.DisplayName("Session data")]
		public string SessionData
		{
			get { return sessionData; }
			set { sessionData = value; }
		}
		#endregion

		#region Where and how it is drawn
		[Category("Visual")]
		[Gui.Design.DisplayName("Auto scale")]
		public bool AutoScale
		{
			get { return autoScale; }
			set { autoScale = value; }
		}

		[Category("Chart style")]
		[XmlIgnore]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		[Gui.Design.DisplayName("Chart style")]
		public ChartStyle ChartStyle
		{
			get { return chartStyle; }
			set
			{
				// The old style is disposed when it is replaced, so nothing else may keep using
				// it. Assigning the same object again doesn't dispose it.
				if (chartStyle != null && chartStyle != value)
					chartStyle.Dispose();
				chartStyle = value;
			}
		}

		/// <summary>
		/// Switching the type takes a copy of the registered style of that type, keeping the bar
		/// width.
		/// </summary>
		[Category("Chart style")]
		[TypeConverter(typeof(ChartStyleTypeConverter))]
		[XmlIgnore]
		[Gui.Design.DisplayName("Chart style type")]
		public ChartStyleType ChartStyleType
		{
			get { return chartStyle.ChartStyleType; }
			set
			{
				if (chartStyle != null && chartStyle.ChartStyleType == value)
					return;
				// The width is read before the ChartStyle setter below disposes the old style.
				// Without a style, the new one gets width 2.
				double barWidth = chartStyle != null ? chartStyle.BarWidth : 2;
				ChartStyle		= (ChartStyle) ChartStyle.GetInstance(value).Clone();
				chartStyle.BarWidth = barWidth;
			}
		}

		[Browsable(false)]
		public string ChartStyleSerializable
		{
			// ChartStyle is XmlIgnore, so the style is saved and restored through this string. The
			// setter goes through ChartStyle and so disposes the style it replaces.
			get { return ChartStyle.ToXml(chartStyle); }
			set { ChartStyle = ChartStyle.FromXml(value); }
		}

		[Category("Visual")]
		[Gui.Design.DisplayName("Display in data box")]
		public bool DisplayInDataBox
		{
			get { return displayInDataBox; }
			set { displayInDataBox = value; }
		}

		[Browsable(false)]
		public bool IsPrimarySeries
		{
			get { return isPrimarySeries; }
			set { isPrimarySeries = value; }
		}

		[Category("Visual")]
		[Gui.Design.DisplayName("Label")]
		public string Label
		{
			get { return label; }
			set { label = value; }
		}

		[Category("Visual")]
		[XmlIgnore]
		[Gui.Design.DisplayName("Long execution color")]
		public Color LongExecutionColor
		{
			get { return longExecutionBrush.Color; }
			set { longExecutionBrush.Color = value; }
		}

		[Browsable(false)]
		public string LongExecutionColorSerializable
		{
			// The Color property is XmlIgnore; this string form is the one written to and read
			// from XML, and it too changes the existing brush.
			get { return SerializableColor.ToString(longExecutionBrush.Color); }
			set { longExecutionBrush.Color = SerializableColor.FromString(value); }
		}

		[Category("Visual")]
		[XmlIgnore]
		[Gui.Design.DisplayName("Short execution color")]
		public Color ShortExecutionColor
		{
			get { return shortExecutionBrush.Color; }
			set { shortExecutionBrush.Color = value; }
		}

		[Browsable(false)]
		public string ShortExecutionColorSerializable
		{
			get { return SerializableColor.ToString(shortExecutionBrush.Color); }
			set { shortExecutionBrush.Color = SerializableColor.FromString(value); }
		}

		[Category("Visual")]
		[Gui.Design.DisplayName("Paint price marker")]
		public bool PaintPriceMarker
		{
			get { return paintPriceMarker; }
			set { paintPriceMarker = value; }
		}

		[Category("Visual")]
		[XmlIgnore]
		[Gui.Design.DisplayName("Price marker color")]
		public Color PriceMarkerColor
		{
			get { return priceMarkerBrush.Color; }
			set { priceMarkerBrush.Color = value; }
		}

		[Browsable(false)]
		public string PriceMarkerColorSerializable
		{
			get { return SerializableColor.ToString(priceMarkerBrush.Color); }
			set { priceMarkerBrush.Color = SerializableColor.FromString(value); }
		}

		[Category("Visual")]
		[TypeConverter(typeof(BarsPanelConverter))]
		[Gui.Design.DisplayName("Panel")]
		public int Panel
		{
			get { return panel; }
			set { panel = value; }
		}

		[Category("Visual")]
		[Gui.Design.DisplayName("Plot executions")]
		public ChartExecutionStyle PlotExecutions
		{
			get { return plotExecutions; }
			set { plotExecutions = value; }
		}

		[Category("Visual")]
		[Gui.Design.DisplayName("Plot session breaks")]
		public bool PlotSessionBreaks
		{
			get { return plotSessionBreaks; }
			set { plotSessionBreaks = value; }
		}

		[Category("Visual")]
		[XmlIgnore]
		[Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(PenConverter))]
		[Gui.Design.DisplayName("Position pen loser")]
		public Pen PositionPenLoser
		{
			get { return positionPenLoser; }
			set { positionPenLoser = value; }
		}

		[Browsable(false)]
		public SerializablePen PositionPenLoserSerializable
		{
			// The Pen itself is XmlIgnore, so it is saved in this SerializablePen form and turned
			// back into a Pen by ToPen on load.
			get { return SerializablePen.FromPen(positionPenLoser); }
			set { positionPenLoser = SerializablePen.ToPen(value); }
		}

		[Category("Visual")]
		[XmlIgnore]
		[Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(PenConverter))]
		[Gui.Design.DisplayName("Position pen winner")]
		public Pen PositionPenWinner
		{
			get { return positionPenWinner; }
			set { positionPenWinner = value; }
		}

		[Browsable(false)]
		public SerializablePen PositionPenWinnerSerializable
		{
			get { return SerializablePen.FromPen(positionPenWinner); }
			set { positionPenWinner = SerializablePen.ToPen(value); }
		}

		[Category("Visual")]
		[Gui.Design.DisplayName("Scale justification")]
		public ScaleJustification ScaleJustification
		{
			get { return scaleJustification; }
			set { scaleJustification = value; }
		}

		[Category("Visual")]
		[XmlIgnore]
		[Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(PenConverter))]
		[Gui.Design.DisplayName("Session break pen")]
		public Pen SessionBreakPen
		{
			get { return sessionBreakPen; }
			set { sessionBreakPen = value; }
		}

		[Browsable(false)]
		public SerializablePen SessionBreakPenSerializable
		{
			get { return SerializablePen.FromPen(sessionBreakPen); }
			set { sessionBreakPen = SerializablePen.ToPen(value); }
		}

		[Category("Visual")]
		[Gui.Design.DisplayName("Show global draw objects")]
		public bool ShowGlobalDrawObjects
		{
			get { return showGlobalDrawObjects; }
			set { showGlobalDrawObjects = value; }
		}

		[Browsable(false)]
		public int ZOrder
		{
			get { return zOrder; }
			set { zOrder = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// The defaults of the period's bars type (days back, period value); with
		/// applyChartStyle the chart style becomes the default one the bars type supports
		/// (CandleStick where it can), keeping the bar width.
		/// </summary>
		public static void ApplyDefaultSettings(BarsData barsData, bool applyChartStyle)
		{
			// When no bars type is found for the period, nothing is changed.
			BarsType barsType = BarsType.GetInstance(barsData.Period);
			if (barsType == null)
				return;
			// Each bars type sets its own days back and period value; for example, minute bars
			// give 5 days of 1-minute bars and year bars give 3650 days of 1-year bars.
			barsType.ApplyDefaults(barsData);

			if (applyChartStyle)
			{
				ChartStyleType[] supported = barsType.ChartStyleTypesSupported;
				// An empty list is taken to allow every style, so CandleStick is used. Otherwise
				// CandleStick is used if listed, else the first listed type. Going through
				// ChartStyleType keeps the bar width.
				if (supported.Length == 0 || Array.IndexOf(supported, ChartStyleType.CandleStick) >= 0)
					barsData.ChartStyleType = ChartStyleType.CandleStick;
				else
					barsData.ChartStyleType = supported[0];
			}
		}

		/// <summary>
		/// Copies a template's display settings onto a series, leaving what is loaded as it is;
		/// a chart style the series' bars type doesn't support is not taken.
		/// </summary>
		public static void CopyTemplate(BarsData from, BarsData to, Period period)
		{
			// Only display settings are copied; instrument, period, range, session, label and
			// z-order stay as they are.
			to.AutoScale				= from.AutoScale;
			to.DisplayInDataBox			= from.DisplayInDataBox;
			to.LongExecutionColor		= from.LongExecutionColor;
			to.ShortExecutionColor		= from.ShortExecutionColor;
			to.PaintPriceMarker			= from.PaintPriceMarker;
			to.PriceMarkerColor			= from.PriceMarkerColor;
			to.Panel					= from.Panel;
			to.PlotExecutions			= from.PlotExecutions;
			to.PlotSessionBreaks		= from.PlotSessionBreaks;
			// Pens are cloned so the template and the series each own, and later dispose, their
			// own pens.
			to.PositionPenLoser			= (Pen) from.PositionPenLoser.Clone();
			to.PositionPenWinner		= (Pen) from.PositionPenWinner.Clone();
			to.ScaleJustification		= from.ScaleJustification;
			to.SessionBreakPen			= (Pen) from.SessionBreakPen.Clone();
			to.ShowGlobalDrawObjects	= from.ShowGlobalDrawObjects;

			BarsType barsType = BarsType.GetInstance(period);
			// With no bars type for the period, the template's style is taken unchecked. The style
			// is cloned so that disposing one series' style leaves the other's intact.
			if (barsType == null || Array.IndexOf(barsType.ChartStyleTypesSupported, from.ChartStyleType) >= 0)
				to.ChartStyle			= (ChartStyle) from.ChartStyle.Clone();
		}

		public object Clone()
		{
			// MemberwiseClone shares every reference, so each owned drawing object and the Period
			// are replaced by copies. Otherwise, disposing one series would release the other's
			// pens and brushes, and editing one period would change both.
			BarsData clone				= (BarsData) MemberwiseClone();
			clone.chartStyle			= (ChartStyle) chartStyle.Clone();
			clone.period				= (Period) period.Clone();
			clone.longExecutionBrush	= new SolidBrush(longExecutionBrush.Color);
			clone.shortExecutionBrush	= new SolidBrush(shortExecutionBrush.Color);
			clone.priceMarkerBrush		= new SolidBrush(priceMarkerBrush.Color);
			clone.positionPenLoser		= (Pen) positionPenLoser.Clone();
			clone.positionPenWinner		= (Pen) positionPenWinner.Clone();
			clone.sessionBreakPen		= (Pen) sessionBreakPen.Clone();
			return clone;
		}

		public void Dispose()
		{
			// Releases every owned drawing object, after which the instance can no longer be drawn
			// or cloned.
			chartStyle.Dispose();
			longExecutionBrush.Dispose();
			shortExecutionBrush.Dispose();
			priceMarkerBrush.Dispose();
			positionPenLoser.Dispose();
			positionPenWinner.Dispose();
			sessionBreakPen.Dispose();
		}

		/// <summary>
		/// The series' header text: its label and period.
		/// </summary>
		public override string ToString()
		{
			// Uses the label rather than the instrument, so a renamed label shows in the header.
			return label + " (" + period.ToString() + ")";
		}
		#endregion
	}
}
