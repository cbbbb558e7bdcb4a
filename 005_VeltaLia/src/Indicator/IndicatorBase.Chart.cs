/*
 * Holds the chart side of an indicator and draws it. Add pairs each plot with a colour series and
 * a value series, so Plots, PlotColors and Values line up by index. GetMinMaxValues and
 * GetMinMaxOfLastValues widen a min and max passed in by reference. DoPlot returns early without a
 * chart or primary bars, and otherwise calls Plot. The range methods and Plot walk bars
 * FirstBarIndexPainted through LastBarIndexPainted, reading each value Displacement bars earlier
 * and skipping bars that are invalid, NaN or infinite. SetToUserDefault copies settings back from
 * a fresh instance by reflection, and SaveInputToXml writes the price type that
 * RestoreInputFromXml reads back.
 */
namespace VeltaLia.Indicator
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Xml;
	using System.Xml.Serialization;
	using VeltaLia.Data;
	using VeltaLia.Gui.Chart;

	/// <summary>
	/// Base of all indicators, chart side: the plots and lines drawn for the value series, the
	/// panel and scale they are drawn on, the colour series an indicator may set per bar, and the
	/// painting the chart panel asks for. (The data side is in IndicatorBase.cs.)
	/// </summary>
	public partial class IndicatorBase
	{
		private bool					allowRemovalOfDrawObjects;
		private bool					autoScale				= true;
		private ColorSeries				backColorAllSeries		= new ColorSeries();
		private ColorSeries				backColorSeries			= new ColorSeries();
		private ColorSeries				barColorSeries			= new ColorSeries();
		private string					barsDisplayText			= string.Empty;
		internal int					cacheInputBarsPanel		= -1;
		internal int					cacheInputIndicatorPanel	= -1;
		private ColorSeries				candleOutlineColorSeries	= new ColorSeries();
		/// <summary>
		/// Clone copies this to the new indicator; -1 until set.
		/// </summary>
		internal int					chartBarsSeriesIdx		= -1;
		private ChartControl			chartControl;
		private bool					disableScaleBuffer;
		private bool					displayInDataBox		= true;
		private bool					drawOnPricePanel		= true;
		/// <summary>
		/// With this default of -1 and LastBarIndexPainted at -2, the painting loops run no
		/// iteration (-1 &lt;= -2 is false) until the painted range is set.
		/// </summary>
		private int						firstBarIndexPainted	= -1;
		private bool					horizontalGridLines		= true;
		internal bool					inHitTest;
		internal bool					isPanelSetFromUser;
		private int						lastBarIndexPainted		= -2;
		private ArrayList				lines					= new ArrayList();
		private bool					overlay;
		private bool					paintPriceMarkers		= true;
		private int						panel					= -1;
		/// <summary>
		/// Kept parallel to plots by Add(Plot): entry i colours plot i.
		/// </summary>
		private ArrayList				plotColors				= new ArrayList();
		private ArrayList				plots					= new ArrayList();
		private ScaleJustification		scaleJustification		= ScaleJustification.Right;
		private int						selectedSeries;
		private bool					sessionBreakLines		= true;
		internal bool					showProperties			= true;
		private bool					verticalGridLines		= true;
		private int						zOrder;

		#region Plots and lines
		/// <summary>
		/// Adds a plot and the value series it draws.
		/// </summary>
		public void Add(Plot plot)
		{
			// All three lists grow in the same call, so index i of Plots, PlotColors and Values
			// refers to the same plot; Plot pairs them by index.
			plots.Add(plot);
			plotColors.Add(new ColorSeries());
			AddValues();
		}

		/// <summary>
		/// Adds a horizontal line.
		/// </summary>
		public void Add(Line line)
		{
			lines.Add(line);
		}

		/// <summary>
		/// ToArray builds a new array on every call, so changing the returned array leaves the
		/// indicator's list as it is.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public Plot[] Plots { get { return (Plot[]) plots.ToArray(typeof(Plot)); } }

		[Browsable(false)]
		[XmlIgnore]
		public Line[] Lines { get { return (Line[]) lines.ToArray(typeof(Line)); } }

		/// <summary>
		/// Colours by bar of each plot; Color.Empty leaves the plot's pen colour.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries[] PlotColors { get { return (ColorSeries[]) plotColors.ToArray(typeof(ColorSeries)); } }

		[Browsable(false)]
		public int SelectedSeries
		{
			get { return selectedSeries; }
			set { selectedSeries = value; }
		}
		#endregion

		#region Colour series
		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries BackColorAllSeries { get { return backColorAllSeries; } set { backColorAllSeries = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries BackColorSeries { get { return backColorSeries; } set { backColorSeries = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries BarColorSeries { get { return barColorSeries; } set { barColorSeries = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries CandleOutlineColorSeries { get { return candleOutlineColorSeries; } set { candleOutlineColorSeries = value; } }
		#endregion

		#region Chart settings
		[Browsable(false)]
		public bool AllowRemovalOfDrawObjects { get { return allowRemovalOfDrawObjects; } set { allowRemovalOfDrawObjects = value; } }

		[Category("Visual")]
		[VeltaLia.MarketAnalyzer.VisualizationOnly]
		public bool AutoScale { get { return autoScale; } set { autoScale = value; } }

		[Browsable(false)]
		public string BarsDisplayText { get { return barsDisplayText; } set { barsDisplayText = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public ChartControl ChartControl { get { return chartControl; } set { chartControl = value; } }

		/// <summary>
		/// True leaves out the indicator's last values from the scale's buffer around the prices.
		/// </summary>
		[Browsable(false)]
		public bool DisableScaleBuffer { get { return disableScaleBuffer; } set { disableScaleBuffer = value; } }

		[Category("Visual")]
		[VeltaLia.MarketAnalyzer.VisualizationOnly]
		public bool DisplayInDataBox { get { return displayInDataBox; } set { displayInDataBox = value; } }

		/// <summary>
		/// Draw objects of an indicator on another panel go to the price panel.
		/// </summary>
		[Browsable(false)]
		public bool DrawOnPricePanel { get { return drawOnPricePanel; } set { drawOnPricePanel = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public int FirstBarIndexPainted { get { return firstBarIndexPainted; } set { firstBarIndexPainted = value; } }

		[Browsable(false)]
		public bool HorizontalGridLines { get { return horizontalGridLines; } set { horizontalGridLines = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public int LastBarIndexPainted { get { return lastBarIndexPainted; } set { lastBarIndexPainted = value; } }

		/// <summary>
		/// An overlay is drawn on the panel of its input (the price panel).
		/// </summary>
		[Browsable(false)]
		public bool Overlay { get { return overlay; } set { overlay = value; } }

		[Category("Visual")]
		[VeltaLia.MarketAnalyzer.VisualizationOnly]
		public bool PaintPriceMarkers { get { return paintPriceMarkers; } set { paintPriceMarkers = value; } }

		[Category("Visual")]
		[VeltaLia.MarketAnalyzer.VisualizationOnly]
		[TypeConverter(typeof(PanelConverter))]
		public int Panel { get { return panel; } set { panel = value; } }

		[Category("Visual")]
		[VeltaLia.MarketAnalyzer.VisualizationOnly]
		public ScaleJustification ScaleJustification { get { return scaleJustification; } set { scaleJustification = value; } }

		[Browsable(false)]
		public bool SessionBreakLines { get { return sessionBreakLines; } set { sessionBreakLines = value; } }

		[Browsable(false)]
		public bool VerticalGridLines { get { return verticalGridLines; } set { verticalGridLines = value; } }

		[Browsable(false)]
		public int ZOrder { get { return zOrder; } set { zOrder = value; } }
		#endregion

		#region Methods
		/// <summary>
		/// Price markers of a price panel overlay take the instrument's price format, others a
		/// plain number.
		/// </summary>
		public virtual string FormatPriceMarker(double price)
		{
			// Only an overlay with an instrument uses the instrument's price format; every other
			// case goes through the chart's Y value format.
			if (Overlay && Instrument != null)
				return Instrument.MasterInstrument.FormatPrice(price);
			return ChartControl.FormatYValue(price);
		}

		/// <summary>
		/// The smallest and largest values of the bars painted, over all value series.
		/// </summary>
		public virtual void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
		{
			// min and max are only widened, never reset, so the caller seeds them. With
			// Displacement 2, bar 5 reads value 3, and bars 0 and 1 give a negative index and are
			// skipped.
			foreach (DataSeries series in Values)
				for (int idx = FirstBarIndexPainted; idx <= LastBarIndexPainted; idx++)
				{
					int valueIdx = idx - Displacement;
					if (valueIdx < 0 || !series.IsValidPlot(valueIdx))
						continue;
					double value = series.Get(valueIdx);
					if (double.IsNaN(value) || double.IsInfinity(value))
						continue;
					min = Math.Min(min, value);
					max = Math.Max(max, value);
				}
		}

		/// <summary>
		/// The smallest and largest of the last values painted, over all value series.
		/// </summary>
		public virtual void GetMinMaxOfLastValues(ChartControl chartControl, ref double min, ref double max)
		{
			// Only the single last painted bar counts here. With the default LastBarIndexPainted
			// of -2, valueIdx is negative and min and max come back unchanged.
			int valueIdx = LastBarIndexPainted - Displacement;
			if (valueIdx < 0)
				return;
			foreach (DataSeries series in Values)
				if (series.IsValidPlot(valueIdx))
				{
					double value = series.Get(valueIdx);
					if (double.IsNaN(value) || double.IsInfinity(value))
						continue;
					min = Math.Min(min, value);
					max = Math.Max(max, value);
				}
		}

		internal void DoPlot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			// Plot reads chartControl and BarsArray[0] without checks, so this guard is what keeps
			// a detached indicator from drawing.
			if (chartControl == null || BarsArray[0] == null)
				return;
			Plot(graphics, bounds, min, max);
		}

		/// <summary>
		/// Draws each value series with its plot over the bars painted. An indicator may override
		/// this to draw itself.
		/// </summary>
		public virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			DataSeries[]	values		= Values;
			Plot[]			plotArray	= Plots;
			ColorSeries[]	colors		= PlotColors;
			// Half the bar spacing, at least 1: a BarSpace of 7 gives 3, and a BarSpace of 1 gives
			// 1.
			int				barWidth	= Math.Max(1, chartControl.BarSpace / 2);

			// Stops at the shorter of the two lists, so a value series without a plot is not
			// drawn.
			for (int seriesIdx = 0; seriesIdx < values.Length && seriesIdx < plotArray.Length; seriesIdx++)
			{
				Plot			plot	= plotArray[seriesIdx];
				DataSeries		series	= values[seriesIdx];
				ArrayList		points	= new ArrayList();
				for (int idx = FirstBarIndexPainted; idx <= LastBarIndexPainted; idx++)
				{
					int valueIdx = idx - Displacement;
					if (valueIdx < 0 || !series.IsValidPlot(valueIdx))
						continue;
					double value = series.Get(valueIdx);
					if (double.IsNaN(value) || double.IsInfinity(value))
						continue;

					int x = chartControl.GetXByBarIdx(BarsArray[0], idx);
					int y = chartControl.GetYByValue(this, value);
					// With fewer colour series than value series, the colour falls back to Empty,
					// which keeps the plot's pen.
					Color color = seriesIdx < colors.Length ? colors[seriesIdx].Get(valueIdx) : Color.Empty;

					// Line points are only collected here and drawn once after the loop as a
					// polyline with plot.Pen, so per-bar colours do not apply to line plots.
					if (plot.PlotStyle == PlotStyle.Line)
					{
						points.Add(new Point(x, y));
						continue;
					}

					// A new pen is made only when the bar's colour differs from the plot's pen; it
					// is disposed at the end of this bar's step, and the plot's own pen never is.
					Pen pen = color == Color.Empty || color == plot.Pen.Color ? plot.Pen : new Pen(color, plot.Pen.Width);
					using (SolidBrush brush = new SolidBrush(pen.Color))
					{
						// The marker half-size is the pen width plus 2, at least 2: a 1-pixel pen
						// gives 3, so a dot or square is 6 pixels across.
						int size = (int) Math.Max(2, pen.Width + 2);
						switch (plot.PlotStyle)
						{
							case PlotStyle.Bar:
								// The bar runs from the value to zero, clamped into the visible
								// range. With min 5 and max 10, zero clamps to 5, so the bar ends
								// at the y of 5.
								graphics.DrawLine(pen, x, y, x, chartControl.GetYByValue(this, Math.Max(min, Math.Min(max, 0))));
								break;
							case PlotStyle.Block:
								// The block is centred on x, barWidth wide (at least 1) and 2 *
								// size tall.
								graphics.FillRectangle(brush, x - barWidth / 2, y - size, Math.Max(1, barWidth), 2 * size);
								break;
							case PlotStyle.Cross:
								graphics.DrawLine(pen, x - size, y, x + size, y);
								graphics.DrawLine(pen, x, y - size, x, y + size);
								break;
							case PlotStyle.Dot:
								graphics.FillEllipse(brush, x - size, y - size, 2 * size, 2 * size);
								break;
							case PlotStyle.Hash:
							// Hash and HLine draw the same horizontal stroke, 2 * barWidth long,
							// centred on the bar.
							case PlotStyle.HLine:
								graphics.DrawLine(pen, x - barWidth, y, x + barWidth, y);
								break;
							case PlotStyle.Square:
								graphics.FillRectangle(brush, x - size, y - size, 2 * size, 2 * size);
								break;
							case PlotStyle.TriangleDown:
								graphics.FillPolygon(brush, new Point[] { new Point(x - size, y - size), new Point(x + size, y - size), new Point(x, y + size) });
								break;
							case PlotStyle.TriangleLeft:
								graphics.FillPolygon(brush, new Point[] { new Point(x + size, y - size), new Point(x + size, y + size), new Point(x - size, y) });
								break;
							case PlotStyle.TriangleRight:
								graphics.FillPolygon(brush, new Point[] { new Point(x - size, y - size), new Point(x - size, y + size), new Point(x + size, y) });
								break;
							case PlotStyle.TriangleUp:
								graphics.FillPolygon(brush, new Point[] { new Point(x - size, y + size), new Point(x + size, y + size), new Point(x, y - size) });
								break;
						}
					}
					if (pen != plot.Pen)
						pen.Dispose();
				}

				// DrawLines needs at least two points, so a single valid bar draws no line at all.
				if (points.Count > 1)
					graphics.DrawLines(plot.Pen, (Point[]) points.ToArray(typeof(Point)));
			}
		}

		/// <summary>
		/// Removes a draw object this indicator drew from its chart.
		/// </summary>
		public void RemoveDrawObject(ChartObject chartObject)
		{
			if (chartControl == null || chartObject == null)
				return;
			// The lock is held on the chart's object list while it is checked and changed. An
			// object that is not in the list is neither removed nor disposed.
			lock (chartControl.ChartObjects)
				if (chartControl.ChartObjects.Contains(chartObject))
				{
					chartControl.ChartObjects.Remove(chartObject);
					chartObject.Dispose();
				}
		}

		/// <summary>
		/// The input's price type, as RestoreInputFromXml reads it back.
		/// </summary>
		internal XmlNode SaveInputToXml(XmlDocument document)
		{
			// The enum name is written as element text, and RestoreInputFromXml parses it back
			// with Enum.Parse.
			return document.CreateTextNode(PriceType.ToString());
		}

		/// <summary>
		/// Sets the indicator's settings to the values of a new instance of its type.
		/// </summary>
		internal void SetToUserDefault()
		{
			// Activator.CreateInstance needs a public parameterless constructor on the indicator's
			// type.
			IndicatorBase defaults = (IndicatorBase) Activator.CreateInstance(GetType());
			foreach (System.Reflection.PropertyInfo propertyInfo in GetType().GetProperties())
			{
				// Read-only properties and indexers are passed over, since they cannot be copied
				// with SetValue.
				if (!propertyInfo.CanRead || propertyInfo.GetSetMethod() == null || propertyInfo.GetIndexParameters().Length > 0)
					continue;
				// The bars, the input, the chart and every XmlIgnore property are left alone, so
				// only saved settings return to their defaults, while runtime state such as the
				// plots stays.
				if (propertyInfo.Name == "BarsArray" || propertyInfo.Name == "Input" || propertyInfo.Name == "ChartControl" || propertyInfo.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length > 0)
					continue;
				// A failing property is skipped without logging, so the remaining properties are
				// still reset.
				try { propertyInfo.SetValue(this, propertyInfo.GetValue(defaults, null), null); }
				catch {}
			}
		}
		#endregion
	}
}
