#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Base of every strategy: the built-in order helpers (ATM, auto chase/trail, simulated stops) and
	/// user scripts. Its identity, account, orders, executions, positions and child strategies live in
	/// its StrategyData, which the database persists. It runs historically over its bars
	/// (RunBackTest, orders filled by its FillType), started on an account (Running) then in real time.
	/// </summary>
	[TypeConverter(typeof(StrategyBaseConverter))]
	public partial class StrategyBase
	{
		#region Variables
		internal Bars[]					_BarsArray				= new Bars[] { null };
		private bool					afterSimAccountResetImpl;
		private int						addedSeries;
		private bool					aggregated;
		private bool					allowRemovalOfDrawObjects;
		internal Execution				allExecutions;
		private Execution				allExecutionsLast;
		internal Order					allOrders;
		private Order					allOrdersLast;
		private ColorSeries				backColorAllSeries		= new ColorSeries();
		private ColorSeries				backColorSeries			= new ColorSeries();
		private DateTime				backTestFrom			= DateTime.Now.Date.AddDays(-5);
		private BackTestMode			backTestMode			= BackTestMode.BackTest;
		private DateTime				backTestTo				= DateTime.Now.Date;
		private ColorSeries				barColorSeries;
		private string					barsDisplayText			= string.Empty;
		internal int					barsInProgress;
		private Period[]				barsPeriods				= new Period[] { new Period(PeriodType.Minute, 1, MarketDataType.Last) };
		private Parameter				barsPeriodParameter		= new Parameter("BarsPeriod", typeof(int), 1);
		private bool					calculateOnBarClose		= true;
		private ColorSeries				candleOutlineColorSeries;
		internal Gui.Chart.ChartControl	chartControl;
		internal int[]					CurrentBarArray			= new int[] { -1 };
		private bool					dataSeriesConfigurable	= true;
		private int						days2Load				= 5;
		private int						defaultQuantity			= 1;
		private bool					disposed;
		private bool					enabled;
		private bool					excludeTradeHistoryInBacktest;
		private bool					exitOnClose				= true;
		private int						exitOnCloseSeconds		= 30;
		internal double					fillPrice;
		private FillType				fillType;
		internal DateTime				firstWalkForwardDate	= Cbi.Globals.MinDate;
		private bool					forceMaximumBarsLookBack256;
		internal bool					hadException;
		private bool					historical;
		private bool					includeCommission;
		private IndicatorCollection		indicators				= new IndicatorCollection();
		internal bool					inheritRunning			= true;
		internal bool					inInitialize;
		private string					instrumentOrInstrumentList = string.Empty;
		private int						keepBestResults			= 10;
		private IndicatorBase			leadIndicator;
		private LifeTimeStatus			lifeTime				= LifeTimeStatus.Initialized;
		private ArrayList				loadedBars				= new ArrayList();
		private MarketData				marketData;
		private bool					multiThreadSupport;
		internal StrategyBase			newGeneration;
		private OptimizationMethod		optimizationMethod;
		private int						optimizationPeriod		= 365;
		private OptimizationType		optimizationType;
		private bool					optimizeDataSeries;
		private ParameterCollection		parameters				= new ParameterCollection();
		private SystemPerformance		performance				= new SystemPerformance(false);
		private double					performanceValue;
		internal int[]					primarySeries			= new int[] { 0 };
		internal bool					propertyBacktest;
		internal bool					propertyOnChart;
		internal bool					propertyOptimize;
		internal bool					propertySelectAccount;
		internal int					propertySelectedInstruments;
		internal bool					propertyUp2CurrentDate;
		internal bool					propertyWalkForward;
		private QuantityType			quantityType			= QuantityType.DefaultQuantity;
		internal bool					recoveredStrategy;
		private bool					requiresBars			= true;
		internal bool					restrictProperties;
		internal bool					resultsOnly;
		private string					sessionData				= Session.UseInstrumentSettings;
		private bool					setup;
		private int						slippage;
		internal static StatusChangedEventHandler statusChanged;
		internal StrategyData			strategyData;
		internal ArrayList				strategiesByPerformance	= new ArrayList();
		internal Hashtable				tag2ChartObject			= new Hashtable();
		private int						testPeriod				= 30;
		private TimeSpan				timeElapsedOptimizer;
		internal bool					topLevel				= true;
		private bool					traceOrders;
		private bool					unmanaged;
		private XmlDocument				userData;
		internal bool					waitUntilFlat;
		private int						zOrder;
		#endregion

		public StrategyBase()
		{
			strategyData			= new StrategyData();
			strategyData.Strategy	= this;
			strategyData.Name		= GetType().Name;
			userData				= new XmlDocument();
			userData.AppendChild(userData.CreateElement(Cbi.Globals.ProductName));
			newGeneration			= this;
		}

		#region Identity and account
		[Category("General")]
		[TypeConverter(typeof(AccountConverter))]
		[XmlIgnore]
		public Account Account
		{
			get { return strategyData.Account; }
			set
			{
				strategyData.Account = value;
				foreach (Position position in Positions)
					if (position != null)
						position.Account = value;
			}
		}

		/// <summary>
		/// A sim account reset is in progress: the strategy's state is not persisted any more.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		internal bool afterSimAccountReset
		{
			get { return afterSimAccountResetImpl; }
			set { afterSimAccountResetImpl = value; }
		}

		[Browsable(false)]
		public Category Category
		{
			get { return strategyData.Category; }
			set { strategyData.Category = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public Gui.Chart.ChartControl ChartControl { get { return chartControl; } }

		[Browsable(false)]
		[XmlIgnore]
		public ExecutionCollection Executions { get { return strategyData.Executions; } }

		[Browsable(false)]
		[XmlIgnore]
		public string Id { get { return strategyData.Id; } }

		/// <summary>
		/// A child strategy starts and stops with its parent.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool InheritRunning
		{
			get { return inheritRunning; }
			set { inheritRunning = value; }
		}

		/// <summary>
		/// True for strategies compiled from the user's scripts, false for the order helpers built in.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool IsNinjaScript { get { return GetType().Assembly != typeof(StrategyBase).Assembly; } }

		[Browsable(false)]
		[XmlIgnore]
		public LifeTimeStatus LifeTime { get { return lifeTime; } }

		[Browsable(false)]
		public string Name
		{
			get { return strategyData.Name; }
			set { strategyData.Name = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public OrderCollection Orders { get { return strategyData.Orders; } }

		[Browsable(false)]
		[XmlIgnore]
		public StrategyCollection Strategies { get { return strategyData.Strategies; } }

		[Browsable(false)]
		[XmlIgnore]
		public StrategyData StrategyData { get { return strategyData; } }

		[Browsable(false)]
		[XmlIgnore]
		public bool TopLevel
		{
			get { return topLevel; }
			set { topLevel = value; }
		}

		/// <summary>
		/// Free XML the owner keeps with the strategy; it is persisted with it.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public XmlDocument UserData
		{
			get { return userData; }
			set { userData = value; }
		}
		#endregion

		#region Instruments, positions and bars
		/// <summary>
		/// Adds a data series for another instrument or period; only allowed in Initialize.
		/// </summary>
		public void Add(string instrumentName, Period period)
		{
			if (!inInitialize)
				throw new Exception("'Add' method only can be called from within 'Initialize' method");

			Instrument instrument = Instrument.GetObject(instrumentName);
			if (instrument == null)
				throw new ArgumentException("Instrument '" + instrumentName + "' is not supported");

			// A clone or a restored strategy has its series already: Initialize adding them again
			// finds them in place.
			if (++addedSeries < Instruments.Length)
				return;

			int count = Instruments.Length;
			Instrument[] instruments = new Instrument[count + 1];
			Array.Copy(Instruments, instruments, count);
			instruments[count] = instrument;

			Period[] periods = new Period[count + 1];
			Array.Copy(barsPeriods, periods, Math.Min(count, barsPeriods.Length));
			periods[count] = period;

			Position[] positions = new Position[count + 1];
			Array.Copy(Positions, positions, count);
			positions[count] = NewPosition(instrument);

			// A series of an instrument already traded shares the first series of that instrument.
			int[] primary = new int[count + 1];
			Array.Copy(primarySeries, primary, Math.Min(count, primarySeries.Length));
			primary[count] = count;
			for (int i = 0; i < count; i++)
				if (instruments[i] != null && instruments[i].IsEqual(instrument))
				{
					primary[count] = primary[i];
					positions[count] = positions[primary[i]];
					break;
				}

			strategyData.Instruments	= instruments;
			strategyData.Positions		= positions;
			barsPeriods					= periods;
			primarySeries				= primary;
		}

		[Browsable(false)]
		[XmlIgnore]
		public Bars[] BarsArray { get { return _BarsArray; } }

		[Browsable(false)]
		[XmlIgnore]
		public int BarsInProgress { get { return barsInProgress; } }

		[Category("\r\r\r\rData series")]
		[XmlIgnore]
		public Period BarsPeriod
		{
			get { return barsPeriods[0]; }
			set { barsPeriods[0] = value; }
		}

		[Browsable(false)]
		public Period[] BarsPeriods
		{
			get { return barsPeriods; }
			set { barsPeriods = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public int CurrentBar { get { return CurrentBarArray[Math.Min(barsInProgress, CurrentBarArray.Length - 1)]; } }

		/// <summary>
		/// Days of bars, up to today, a strategy started in real time without bars loads.
		/// </summary>
		[Category("\r\r\rTime frame")]
		public int Days2Load
		{
			get { return days2Load; }
			set { days2Load = value; }
		}

		/// <summary>
		/// The session the strategy's bars are built with: its own SessionData, else the instrument's.
		/// </summary>
		public Session GetSession(Instrument instrument)
		{
			return Bars.GetSession(instrument, SessionData);
		}

		[Browsable(false)]
		[XmlIgnore]
		public Instrument Instrument
		{
			get { return Instruments[0]; }
			set { SetBarsPeriodInstrument(barsPeriods[0], value); }
		}

		[Browsable(false)]
		[XmlIgnore]
		public Instrument[] Instruments { get { return strategyData.Instruments; } }

		/// <summary>
		/// The instrument, or the instrument list ("&lt;name&gt;") the Strategy Analyzer runs the strategy on.
		/// </summary>
		[Category("General")]
		public string InstrumentOrInstrumentList
		{
			get { return instrumentOrInstrumentList; }
			set { instrumentOrInstrumentList = value; }
		}

		/// <summary>
		/// The indicator that carries the strategy's bars, so data series a strategy creates follow them.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public IndicatorBase LeadIndicator
		{
			get
			{
				if (leadIndicator == null)
				{
					leadIndicator = new IndicatorBase();
					leadIndicator.Strategy = this;
					if (_BarsArray[0] != null)
						leadIndicator.BarsArray = _BarsArray;
				}
				return leadIndicator;
			}
		}

		private Position NewPosition(Instrument instrument)
		{
			Position position = new Position(Account, instrument, MarketPosition.Flat, 0, instrument == null ? Currency.Unknown : instrument.MasterInstrument.Currency, 0);
			position.strategy = this;
			return position;
		}

		[Browsable(false)]
		[XmlIgnore]
		public Position Position { get { return Positions[Math.Min(barsInProgress, Positions.Length - 1)]; } }

		[Browsable(false)]
		[XmlIgnore]
		public Position[] Positions { get { return strategyData.Positions; } }

		/// <summary>
		/// False for order helpers that work without bars (auto chase, ATM...).
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool RequiresBars
		{
			get { return requiresBars; }
			set { requiresBars = value; }
		}

		[Category("\r\r\rTime frame")]
		[TypeConverter(typeof(SessionDataConverter))]
		public string SessionData
		{
			get { return sessionData; }
			set { sessionData = value; }
		}

		public void SetBarsPeriodInstrument(Period period, Instrument instrument)
		{
			barsPeriods[0]				= period;
			strategyData.Instruments[0]	= instrument;
			if (Positions[0] == null || Positions[0].Instrument == null || !Positions[0].Instrument.IsEqual(instrument))
				strategyData.Positions[0] = NewPosition(instrument);
		}

		/// <summary>
		/// Loads the bars of each series for the backtest range, unless they are set already.
		/// </summary>
		internal void LoadBars()
		{
			if (_BarsArray[0] != null && _BarsArray.Length == Instruments.Length)
				return;
			Bars[] barsArray = new Bars[Instruments.Length];
			for (int i = 0; i < barsArray.Length; i++)
			{
				if (i < _BarsArray.Length && _BarsArray[i] != null)
					barsArray[i] = _BarsArray[i];
				else if (Instruments[i] != null && barsPeriods[i] != null)
					loadedBars.Add(barsArray[i] = Bars.GetBars(Instruments[i], barsPeriods[i], backTestFrom, backTestTo, GetSession(Instruments[i]), Bars.SplitAdjust, Bars.DividendAdjust));
				if (barsArray[i] == null)
					throw new InvalidOperationException("No bars for " + (Instruments[i] == null ? "(no instrument)" : Instruments[i].FullName) + " " + barsPeriods[i]);
			}
			SetInput(barsArray);
		}

		/// <summary>
		/// Sets the bars the strategy runs on, one per series. Null keeps the bars and only starts
		/// their processing over.
		/// </summary>
		public void SetInput(Bars[] barsArray)
		{
			if (barsArray != null)
				_BarsArray		= barsArray.Length == 0 ? new Bars[] { null } : barsArray;
			CurrentBarArray		= new int[_BarsArray.Length];
			for (int i = 0; i < CurrentBarArray.Length; i++)
				CurrentBarArray[i] = -1;
			if (leadIndicator != null && _BarsArray[0] != null)
				leadIndicator.BarsArray = _BarsArray;
		}

		[Browsable(false)]
		[XmlIgnore]
		public double TickSize { get { return Instruments[Math.Min(barsInProgress, Instruments.Length - 1)].MasterInstrument.TickSize; } }
		#endregion

		#region Price series
		private Bars SeriesBars { get { return _BarsArray[Math.Min(barsInProgress, _BarsArray.Length - 1)]; } }

		/// <summary>Closes of the bars in progress, [0] being the current bar</summary>
		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Close { get { return new DataSeriesHelper(SeriesBars, PriceType.Close); } }

		/// <summary>
		/// Whether two inputs are the same series: the same price of the same bars, or the same object.
		/// </summary>
		public static bool EqualsInput(IDataSeries input1, IDataSeries input2)
		{
			DataSeriesHelper helper1 = input1 as DataSeriesHelper;
			DataSeriesHelper helper2 = input2 as DataSeriesHelper;
			if (helper1 != null && helper2 != null)
				return helper1.PriceType == helper2.PriceType && EqualsInput(helper1.DataSeries, helper2.DataSeries);
			if (helper1 != null && helper1.PriceType == PriceType.Close)
				return EqualsInput(helper1.DataSeries, input2);
			if (helper2 != null && helper2.PriceType == PriceType.Close)
				return EqualsInput(input1, helper2.DataSeries);
			return object.ReferenceEquals(input1, input2);
		}

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries High { get { return new DataSeriesHelper(SeriesBars, PriceType.High); } }

		/// <summary>The input indicators get when none is given: Input</summary>
		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries DefaultInput { get { return Input; } }

		/// <summary>The primary input of the strategy: the closes of the bars in progress</summary>
		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Input { get { return Close; } }

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Low { get { return new DataSeriesHelper(SeriesBars, PriceType.Low); } }

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Median { get { return new DataSeriesHelper(SeriesBars, PriceType.Median); } }

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Open { get { return new DataSeriesHelper(SeriesBars, PriceType.Open); } }

		[Browsable(false)]
		[XmlIgnore]
		public ITimeSeries Time { get { return new TimeSeriesHelper(SeriesBars); } }

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Typical { get { return new DataSeriesHelper(SeriesBars, PriceType.Typical); } }

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Volume { get { return new VolumeSeriesHelper(SeriesBars); } }

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Weighted { get { return new DataSeriesHelper(SeriesBars, PriceType.Weighted); } }
		#endregion

		#region Condition helpers
		/// <summary>
		/// True when series1 crossed above series2 within the last lookBackPeriod bars.
		/// </summary>
		public bool CrossAbove(IDataSeries series1, IDataSeries series2, int lookBackPeriod)
		{
			for (int barsAgo = 0; barsAgo < Math.Max(1, lookBackPeriod) && barsAgo + 1 < Math.Min(series1.Count, series2.Count); barsAgo++)
				if (series1[barsAgo] > series2[barsAgo] && series1[barsAgo + 1] <= series2[barsAgo + 1])
					return true;
			return false;
		}

		public bool CrossAbove(IDataSeries series, double value, int lookBackPeriod)
		{
			for (int barsAgo = 0; barsAgo < Math.Max(1, lookBackPeriod) && barsAgo + 1 < series.Count; barsAgo++)
				if (series[barsAgo] > value && series[barsAgo + 1] <= value)
					return true;
			return false;
		}

		public bool CrossAbove(double value, IDataSeries series, int lookBackPeriod)
		{
			return CrossBelow(series, value, lookBackPeriod);
		}

		/// <summary>
		/// True when series1 crossed below series2 within the last lookBackPeriod bars.
		/// </summary>
		public bool CrossBelow(IDataSeries series1, IDataSeries series2, int lookBackPeriod)
		{
			return CrossAbove(series2, series1, lookBackPeriod);
		}

		public bool CrossBelow(IDataSeries series, double value, int lookBackPeriod)
		{
			for (int barsAgo = 0; barsAgo < Math.Max(1, lookBackPeriod) && barsAgo + 1 < series.Count; barsAgo++)
				if (series[barsAgo] < value && series[barsAgo + 1] >= value)
					return true;
			return false;
		}

		public bool CrossBelow(double value, IDataSeries series, int lookBackPeriod)
		{
			return CrossAbove(series, value, lookBackPeriod);
		}

		/// <summary>The date as yyyyMMdd, e.g. 20260113</summary>
		public int ToDay(DateTime time)						{ return time.Year * 10000 + time.Month * 100 + time.Day; }

		public int ToDay(int year, int month, int day)		{ return year * 10000 + month * 100 + day; }

		/// <summary>The time of day as HHmmss, e.g. 93000</summary>
		public int ToTime(DateTime time)					{ return time.Hour * 10000 + time.Minute * 100 + time.Second; }

		public int ToTime(int hour, int minute, int second)	{ return hour * 10000 + minute * 100 + second; }
		#endregion

		#region Chart
		/// <summary>
		/// The user may delete the strategy's drawings from the chart.
		/// </summary>
		[Browsable(false)]
		public bool AllowRemovalOfDrawObjects
		{
			get { return allowRemovalOfDrawObjects; }
			set { allowRemovalOfDrawObjects = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries BackColorAllSeries { get { return backColorAllSeries; } set { backColorAllSeries = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries BackColorSeries { get { return backColorSeries; } set { backColorSeries = value; } }

		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries BarColorSeries { get { return barColorSeries; } set { barColorSeries = value; } }

		/// <summary>
		/// The display text of the chart's bars the strategy runs on.
		/// </summary>
		[TypeConverter(typeof(BarsDisplayTextConverter))]
		[Browsable(false)]
		public string BarsDisplayText
		{
			get { return barsDisplayText; }
			set { barsDisplayText = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public ColorSeries CandleOutlineColorSeries { get { return candleOutlineColorSeries; } set { candleOutlineColorSeries = value; } }

		[Browsable(false)]
		public bool ForceMaximumBarsLookBack256
		{
			get { return forceMaximumBarsLookBack256; }
			set { forceMaximumBarsLookBack256 = value; }
		}

		/// <summary>
		/// Indicators the strategy added to be shown on its chart.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public IndicatorCollection Indicators { get { return indicators; } }

		/// <summary>
		/// Draws (or moves) the extended line of the tag: placed by bars ago when the times are
		/// Globals.MinDate, by time otherwise.
		/// </summary>
		private Gui.Chart.IExtendedLine DrawExtendedLine(string tag, bool autoScale, DateTime startTime, int startBarsAgo, double startY,
			DateTime endTime, int endBarsAgo, double endY, System.Drawing.Color color, System.Drawing.Drawing2D.DashStyle dashStyle, int width)
		{
			if (InInitialize)
				throw new Exception("'DrawExtendedLine' method can't be called from within 'Initialize' method");
			if (chartControl == null)
				return null;

			Gui.Chart.ChartExtendedLine line = tag2ChartObject[tag] as Gui.Chart.ChartExtendedLine;
			if (line == null)
			{
				if (tag2ChartObject[tag] != null)
					RemoveDrawObject((Gui.Chart.ChartObject) tag2ChartObject[tag]);
				line = startTime == Cbi.Globals.MinDate
					? new Gui.Chart.ChartExtendedLine(BarsArray[0].Panel, autoScale, new System.Drawing.Pen(color, width), CurrentBarArray[0] - startBarsAgo, startY, CurrentBarArray[0] - endBarsAgo, endY)
					: new Gui.Chart.ChartExtendedLine(BarsArray[0].Panel, autoScale, new System.Drawing.Pen(color, width), startTime, startY, endTime, endY);
				tag2ChartObject.Add(tag, line);
				lock (chartControl.ChartObjects)
					chartControl.ChartObjects.Add(line);
			}
			else
			{
				line.Pen.Color	= color;
				line.Pen.Width	= width;
				line.Y			= startY;
				line.EndY		= endY;
				if (startTime == Cbi.Globals.MinDate)
				{
					line.StartBar	= CurrentBarArray[0] - startBarsAgo;
					line.EndBar		= CurrentBarArray[0] - endBarsAgo;
				}
				else
				{
					line.Time		= startTime;
					line.EndTime	= endTime;
				}
			}
			line.Pen.DashStyle	= dashStyle;
			line.AutoScale		= autoScale;
			line.CreatedOnBar	= CurrentBarArray[0];
			line.CreatedOnTime	= BarsArray[0].GetTimeEnd(CurrentBarArray[0]);
			line.ZOrder			= line.SeparateZOrder ? chartControl.GetNewZOrder((int)Gui.Chart.ChartControl.ZOrdersDefaults.DrawObjects) : ZOrder;
			line.drawnByScript	= this;
			line.Locked			= true;
			line.Tag			= tag;
			line.Persist		= false;
			return line;
		}

		/// <summary>
		/// Removes a drawing of the strategy from its tags and from the chart.
		/// </summary>
		public void RemoveDrawObject(Gui.Chart.ChartObject chartObject)
		{
			foreach (DictionaryEntry entry in new Hashtable(tag2ChartObject))
				if (entry.Value == chartObject)
					tag2ChartObject.Remove(entry.Key);
			if (chartControl != null)
				lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(chartObject))
						chartControl.ChartObjects.Remove(chartObject);
		}

		/// <summary>
		/// Puts a non-overlay indicator on its own new panel below the panels the others use.
		/// </summary>
		public void RecalculateNonOverlayIndicatorPanel(IndicatorBase indicator, IndicatorCollection others)
		{
			int panel = _BarsArray[0] != null ? _BarsArray[0].Panel : 0;
			foreach (IndicatorBase other in others)
				if (other != indicator && !other.Overlay)
					panel = Math.Max(panel, other.Panel);
			indicator.Panel = panel + 1;
		}

		[Browsable(false)]
		[XmlIgnore]
		public int ZOrder
		{
			get { return zOrder; }
			set { zOrder = value; }
		}
		#endregion

		#region Settings
		[Category("Optimize")]
		public bool Aggregated
		{
			get { return aggregated; }
			set { aggregated = value; }
		}

		/// <summary>
		/// In real time, OnBarUpdate is called once a bar closes; otherwise on each update of the
		/// forming bar.
		/// </summary>
		[Category("General")]
		public bool CalculateOnBarClose
		{
			get { return calculateOnBarClose; }
			set { calculateOnBarClose = value; }
		}

		[Category("\r\r\rTime frame")]
		public DateTime BackTestFrom
		{
			get { return backTestFrom; }
			set { backTestFrom = value; }
		}

		[Browsable(false)]
		public BackTestMode BackTestMode
		{
			get { return backTestMode; }
			set { backTestMode = value; }
		}

		[Category("\r\r\rTime frame")]
		public DateTime BackTestTo
		{
			get { return backTestTo; }
			set { backTestTo = value; }
		}

		/// <summary>
		/// The range of bars periods the optimizer tries when OptimizeDataSeries is on.
		/// </summary>
		[Category("Optimize")]
		public Parameter BarsPeriodParameter
		{
			get { return barsPeriodParameter; }
			set { barsPeriodParameter = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public bool DataSeriesConfigurable
		{
			get { return dataSeriesConfigurable; }
			set { dataSeriesConfigurable = value; }
		}

		[Category("Order Properties")]
		public int DefaultQuantity
		{
			get { return defaultQuantity; }
			set { defaultQuantity = Math.Max(1, value); }
		}

		/// <summary>
		/// The parameters and their values, "none" shown by callers when empty: "Period=14, Fast=5".
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public string DisplayParameters
		{
			get
			{
				string ret = string.Empty;
				foreach (Parameter parameter in parameters)
				{
					PropertyInfo property = GetType().GetProperty(parameter.Name);
					object value = property != null && property.CanRead ? property.GetValue(this, null) : parameter.Value;
					ret += (ret.Length > 0 ? ", " : string.Empty) + parameter.Name + "=" + value;
				}
				if (optimizeDataSeries && barsPeriods[0] != null)
					ret = "BarsPeriod=" + barsPeriods[0].Value + (ret.Length > 0 ? ", " + ret : string.Empty);
				return ret;
			}
		}

		[Browsable(false)]
		public bool ExcludeTradeHistoryInBacktest
		{
			get { return excludeTradeHistoryInBacktest; }
			set { excludeTradeHistoryInBacktest = value; }
		}

		public bool ExitOnClose
		{
			get { return exitOnClose; }
			set { exitOnClose = value; }
		}

		public int ExitOnCloseSeconds
		{
			get { return exitOnCloseSeconds; }
			set { exitOnCloseSeconds = Math.Max(0, value); }
		}

		[Category("Historical Fill Processing")]
		[TypeConverter(typeof(FillTypeConverter))]
		[XmlIgnore]
		public FillType FillType
		{
			get { return fillType; }
			set { fillType = value; if (fillType != null) fillType.Strategy = this; }
		}

		[Browsable(false)]
		public string FillTypeSerializable
		{
			get { return fillType == null ? string.Empty : fillType.GetType().FullName; }
			set
			{
				Type type = Cbi.Globals.Assemblies.GetType(value);
				FillType = type == null ? null : (FillType) type.Assembly.CreateInstance(type.FullName);
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public bool Historical { get { return historical; } }

		[Category("General")]
		public bool IncludeCommission
		{
			get { return includeCommission; }
			set
			{
				includeCommission = value;
				if (performance.AllTrades.Count == 0)
					performance = new SystemPerformance(value);
			}
		}

		[Category("Optimize")]
		public int KeepBestResults
		{
			get { return keepBestResults; }
			set { keepBestResults = Math.Max(1, value); }
		}

		[Browsable(false)]
		[XmlIgnore]
		public bool MultiThreadSupport
		{
			get { return multiThreadSupport; }
			set { multiThreadSupport = value; }
		}

		[Category("Optimize")]
		[TypeConverter(typeof(OptimizationMethodConverter))]
		[XmlIgnore]
		public OptimizationMethod OptimizationMethod
		{
			get { return optimizationMethod; }
			set { optimizationMethod = value; }
		}

		/// <summary>
		/// Days of each walk-forward optimization window.
		/// </summary>
		[Category("Optimize")]
		public int OptimizationPeriod
		{
			get { return optimizationPeriod; }
			set { optimizationPeriod = Math.Max(1, value); }
		}

		[Category("Optimize")]
		[TypeConverter(typeof(OptimizationTypeConverter))]
		[XmlIgnore]
		public OptimizationType OptimizationType
		{
			get { return optimizationType; }
			set { optimizationType = value; }
		}

		[Browsable(false)]
		public string OptimizationTypeSerializable
		{
			get { return optimizationType == null ? string.Empty : optimizationType.GetType().FullName; }
			set
			{
				Type type = Cbi.Globals.Assemblies.GetType(value);
				optimizationType = type == null ? null : (OptimizationType) type.Assembly.CreateInstance(type.FullName);
			}
		}

		[Category("Optimize")]
		public bool OptimizeDataSeries
		{
			get { return optimizeDataSeries; }
			set { optimizeDataSeries = value; }
		}

		[Browsable(false)]
		public ParameterCollection Parameters
		{
			get { return parameters; }
			set { parameters = value; }
		}

		[Category("Order Properties")]
		public QuantityType QuantityType
		{
			get { return quantityType; }
			set { quantityType = value; }
		}

		/// <summary>
		/// Ticks of slippage the historical fills get.
		/// </summary>
		[Category("Historical Fill Processing")]
		public int Slippage
		{
			get { return slippage; }
			set { slippage = Math.Max(0, value); }
		}

		/// <summary>
		/// Days each walk-forward window is tested after its optimization period.
		/// </summary>
		[Category("Optimize")]
		public int TestPeriod
		{
			get { return testPeriod; }
			set { testPeriod = Math.Max(1, value); }
		}

		[Browsable(false)]
		[XmlIgnore]
		public TimeSpan TimeElapsedOptimizer
		{
			get { return timeElapsedOptimizer; }
			set { timeElapsedOptimizer = value; }
		}

		[Category("General")]
		public bool TraceOrders
		{
			get { return traceOrders; }
			set { traceOrders = value; }
		}

		[Browsable(false)]
		public bool Unmanaged
		{
			get { return unmanaged; }
			set { unmanaged = value; }
		}
		#endregion

		#region Performance
		/// <summary>
		/// Adds another run's trades, parameters aside, to this strategy's performance (aggregated
		/// instruments, walk-forward windows).
		/// </summary>
		public void MergePerformance(StrategyBase strategy)
		{
			foreach (Trade trade in strategy.Performance.AllTrades)
				performance.Add(trade);
			for (Execution execution = strategy.allExecutions; execution != null; execution = execution._nextExecution)
				performance.Executions.Add(execution);
		}

		[Browsable(false)]
		[XmlIgnore]
		public SystemPerformance Performance { get { return performance; } }

		/// <summary>
		/// The value the optimization type gave this run.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public double PerformanceValue
		{
			get { return performanceValue; }
			set { performanceValue = value; }
		}
		#endregion

		#region Status
		[Browsable(false)]
		[XmlIgnore]
		public bool Disposed { get { return disposed; } }

		[Category("General")]
		public virtual bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// True while Initialize runs.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		protected bool InInitialize { get { return inInitialize; } }

		[Browsable(false)]
		[XmlIgnore]
		public bool Running
		{
			get { return strategyData.Running; }
			set
			{
				if (strategyData.Running == value)
					return;
				if (value)
					Start();
				else
					Stop();
			}
		}

		public static event StatusChangedEventHandler StatusChanged
		{
			add		{ lock (typeof(StrategyBase)) statusChanged += value; }
			remove	{ lock (typeof(StrategyBase)) statusChanged -= value; }
		}

		internal static void OnStatusChanged(object sender, StrategyBase strategy, StatusChange statusChange)
		{
			StatusChangedEventHandler handler = statusChanged;
			if (handler != null)
				handler(sender, new StatusChangedEventArgs(strategy, statusChange));
		}
		#endregion

		#region Life time
		public virtual object Clone()
		{
			Type type = Cbi.Globals.Assemblies.GetType(GetType().FullName);
			if (type == null)
				type = GetType();

			StrategyBase strategy;
			try
			{
				strategy = (StrategyBase) type.Assembly.CreateInstance(type.FullName);
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to create instance of strategy '" + GetType().FullName + "': " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), LogLevel.Alert, LogCategory.Strategy));
				return null;
			}

			foreach (PropertyInfo propertyInfo in GetType().GetProperties())
			{
				if (!propertyInfo.CanRead || propertyInfo.GetSetMethod() == null || propertyInfo.GetIndexParameters().Length > 0)
					continue;
				// Live state and the properties below are taken over explicitly.
				if (propertyInfo.Name == "Running" || propertyInfo.Name == "Enabled" || propertyInfo.Name == "Account" || propertyInfo.Name == "UserData"
						|| propertyInfo.Name == "Parameters" || propertyInfo.Name == "BarsPeriodParameter" || propertyInfo.Name == "FillType" || propertyInfo.Name == "OptimizationMethod"
						|| propertyInfo.Name == "OptimizationType" || propertyInfo.Name == "BarsPeriods" || propertyInfo.Name == "BarsPeriod")
					continue;
				try { object value = propertyInfo.GetValue(this, null); PropertyInfo property = type.GetProperty(propertyInfo.Name); property.SetValue(strategy, value is Enum ? Enum.Parse(property.PropertyType, value.ToString()) : value, null); }
				catch (Exception ex)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to set property '" + propertyInfo.Name + "' for strategy '" + ToString() + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
				}
			}

			strategy.enabled				= enabled;
			strategy.Account				= Account;
			strategy.parameters				= (ParameterCollection) parameters.Clone();
			strategy.barsPeriodParameter	= (Parameter) barsPeriodParameter.Clone();
			strategy.FillType				= fillType == null ? null : (FillType) fillType.GetType().Assembly.CreateInstance(fillType.GetType().FullName);
			strategy.optimizationMethod		= optimizationMethod == null ? null : (OptimizationMethod) optimizationMethod.Clone();
			strategy.optimizationType		= optimizationType;
			strategy.barsPeriods			= (Period[]) barsPeriods.Clone();
			strategy.strategyData.Instruments = (Instrument[]) Instruments.Clone();
			strategy.strategyData.Positions	= new Position[Instruments.Length];
			for (int i = 0; i < Instruments.Length; i++)
				strategy.strategyData.Positions[i] = strategy.NewPosition(Instruments[i]);
			strategy.primarySeries			= (int[]) primarySeries.Clone();
			strategy.propertyBacktest		= propertyBacktest;
			strategy.propertyOnChart		= propertyOnChart;
			strategy.propertyOptimize		= propertyOptimize;
			strategy.propertySelectAccount	= propertySelectAccount;
			strategy.propertySelectedInstruments = propertySelectedInstruments;
			strategy.propertyUp2CurrentDate	= propertyUp2CurrentDate;
			strategy.propertyWalkForward	= propertyWalkForward;
			strategy.firstWalkForwardDate	= firstWalkForwardDate;
			strategy.resultsOnly			= resultsOnly;
			strategy.userData.LoadXml(userData.OuterXml);
			strategy.performance			= new SystemPerformance(includeCommission);
			return strategy;
		}

		/// <summary>
		/// Stops the strategy and flattens what it holds: its working orders are cancelled and its
		/// positions closed.
		/// </summary>
		public void Disable()
		{
			Running = false;
			Enabled = false;
			lock (Orders)
				foreach (Order order in (OrderCollection) Orders.Clone())
					if (!order.TerminatedState)
						order.Cancel();
			foreach (Position position in Positions)
				if (position != null && position.MarketPosition != MarketPosition.Flat && position.Account != null)
					position.Close("Close");
		}

		public virtual void Dispose()
		{
			lock (this)
			{
				if (disposed)
					return;
				disposed = true;
			}
			if (Running)
				Stop();
			if (leadIndicator != null)
				leadIndicator.Dispose();
			foreach (IndicatorBase indicator in indicators)
				indicator.Dispose();
			// the bars it loaded itself leave the pool, as a chart's do when it removes them
			foreach (Bars bars in loadedBars)
				if (bars != null)
					bars.Dispose();
			lifeTime = LifeTimeStatus.Terminated;
		}

		internal void EnsureLifeTimeStatus(LifeTimeStatus status)
		{
			if (status == LifeTimeStatus.Initialized)
				SetUp();
			else if (status == LifeTimeStatus.Terminated)
				Dispose();
			else
				lifeTime = status;
		}

		/// <summary>
		/// The strategy template saved under the name given (StrategyWizard/Strategy Analyzer
		/// "Default" template), or null.
		/// </summary>
		public static StrategyBase GetDefault(string name)
		{
			string file = Cbi.Core.UserDataDir + @"templates\Strategy\" + name + @"\Default.xml";
			if (!System.IO.File.Exists(file))
				return null;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				Type type = Cbi.Globals.Assemblies.GetType(doc.DocumentElement.GetAttribute("Type"));
				if (type == null)
					return null;
				return (StrategyBase) new Deserializer(doc, new string[] { "_Impl" }, type).Deserialize();
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to load default settings of strategy '" + name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
				return null;
			}
		}

		/// <summary>
		/// Saves this strategy's settings as the template GetDefault reads.
		/// </summary>
		public void SetDefault()
		{
			string folder = Cbi.Core.UserDataDir + @"templates\Strategy\" + GetType().Name;
			System.IO.Directory.CreateDirectory(folder);
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement(Cbi.Globals.ProductName));
			doc.DocumentElement.SetAttribute("Type", GetType().FullName);
			new Serializer(doc, new string[] { "_Impl" }, this).Serialize();
			doc.Save(folder + @"\Default.xml");
		}

		/// <summary>
		/// Marks this strategy as the one that replaces the template (chart reload, replay restart):
		/// jobs of the template are dropped from now on, and this one keeps its database row.
		/// </summary>
		public void NewGeneration(StrategyBase template)
		{
			template.newGeneration		= this;
			newGeneration				= this;
			strategyData.Id				= template.strategyData.Id;
			strategyData.Workspace		= template.strategyData.Workspace;
		}

		/// <summary>
		/// Stops the strategy for good: its database row is marked terminal.
		/// </summary>
		public void SetTerminal()
		{
			Running = false;
			strategyData.Terminal = true;
			Db.Globals.NewJob(new Db.StrategyUpdateJob(this));
		}

		/// <summary>
		/// Calls Initialize once.
		/// </summary>
		public void SetUp()
		{
			lock (this)
			{
				if (setup)
					return;
				setup = true;
			}
			inInitialize = true;
			addedSeries = 0;
			try
			{
				Initialize();
			}
			catch (Exception ex)
			{
				hadException = true;
				LogAndPrint("Failed to call method 'Initialize' for strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
			}
			finally
			{
				inInitialize = false;
			}

			// The properties marked as parameters are what the optimizer varies: each gets an entry
			// (Min = Max = its value), unless saved defaults or the strategy cloned brought them.
			if (parameters.Count == 0)
				foreach (PropertyInfo property in GetType().GetProperties())
					if (property.CanRead && property.CanWrite && (property.PropertyType == typeof(int) || property.PropertyType == typeof(double)))
						foreach (Attribute attribute in Attribute.GetCustomAttributes(property, typeof(CategoryAttribute)))
							if (GridCategoryAttribute.IsParameterAttribute(attribute))
							{
								Parameter parameter = new Parameter(property.Name, property.PropertyType, property.GetValue(this, null));
								parameter.Min = parameter.Max = Convert.ToDouble(parameter.Value);
								parameters.Add(parameter);
								break;
							}

			// The optimizer reads the bars of its template before running the clones.
			if (!hadException && requiresBars && backTestMode != BackTestMode.BackTest)
				try
				{
					LoadBars();
				}
				catch (Exception ex)
				{
					hadException = true;
					LogAndPrint("Unable to load the bars of strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
				}
		}

		public override string ToString()
		{
			return GetType().Name + " Id='" + Id + "' Name='" + Name + "' Account='" + (Account == null ? "(null)" : Account.Name) + "' Running=" + Running + " Enabled=" + Enabled;
		}
		#endregion

		#region Overridables
		/// <summary>
		/// Sets the strategy up: called once before the first bar, market data or order event.
		/// </summary>
		protected virtual void Initialize()
		{}

		/// <summary>
		/// Called for each bar of each series, BarsInProgress telling which.
		/// </summary>
		protected virtual void OnBarUpdate()
		{}

		/// <summary>
		/// Called in real time for each execution of one of the strategy's orders.
		/// </summary>
		protected virtual void OnExecution(ExecutionUpdateEventArgs e)
		{}

		/// <summary>
		/// Called in real time for each price of the strategy's first instrument.
		/// </summary>
		protected virtual void OnMarketData(MarketDataEventArgs e)
		{}

		/// <summary>
		/// Called for each state change of one of the strategy's orders.
		/// </summary>
		protected virtual void OnOrderStatus(OrderStatusEventArgs e)
		{}

		/// <summary>
		/// Called once the strategy stops running.
		/// </summary>
		protected virtual void OnTermination()
		{}
		#endregion

		#region Logging
		/// <summary>
		/// The time an order trace is stamped with: the bar's time historically, now in real time.
		/// </summary>
		internal DateTime GetTraceTime(int barsInProgress)
		{
			if (historical && barsInProgress < _BarsArray.Length && _BarsArray[barsInProgress] != null && CurrentBarArray[barsInProgress] >= 0)
				return _BarsArray[barsInProgress].GetTime(CurrentBarArray[barsInProgress]);
			return DateTime.Now;
		}

		internal void LogAndPrint(string text, LogLevel logLevel, LogCategory logCategory)
		{
			LogEventArgs.ProcessEventArgs(new LogEventArgs(text, logLevel, logCategory));
			Print(text);
		}

		internal void OnOrderTrace(DateTime time, string text)
		{
			Print(time.ToString(Cbi.Globals.CurrentCulture) + " " + text);
		}

		/// <summary>
		/// Writes a line to the output window.
		/// </summary>
		public void Print(string text)
		{
			Code.OutputEventArgs.ProcessEventArgs(new Code.OutputEventArgs(text + "\r\n"));
		}
		#endregion
	}
}
