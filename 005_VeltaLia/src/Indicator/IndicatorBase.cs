namespace VeltaLia.Indicator
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Serialization;
	using VeltaLia.Cbi;
	using VeltaLia.Data;
	using VeltaLia.Strategy;

	/// <summary>
	/// Base of all indicators, data side: the bars the indicator runs on, its input, its values
	/// and the processing of the bars through Initialize and OnBarUpdate. Values are computed on
	/// demand: reading a value of a bar not yet processed (the series call Update) runs
	/// OnBarUpdate for the bars up to it; new bars of the primary series are processed as they
	/// come (as the Market Analyzer's columns do, see ColumnBase.Process).
	/// </summary>
	public partial class IndicatorBase : IDataSeries, ICloneable, IDisposable
	{
		internal Bars[]					_BarsArray				= new Bars[] { null };
		private Period[]				barsPeriods				= new Period[] { null };
		private int						barsRequired			= 20;
		private bool					calculateOnBarClose		= true;
		internal ArrayList				dataSeries				= new ArrayList();
		private int						displacement;
		private bool					disposed;
		private bool					enabled					= true;
		internal bool					hadException;
		private DataSeriesHelper		input					= new DataSeriesHelper((IDataSeries) null);
		private Instrument[]			instruments				= new Instrument[] { null };
		private int						lastBarProcessed		= -1;
		private MaximumBarsLookBack		maximumBarsLookBack		= MaximumBarsLookBack.TwoHundredFiftySix;
		private bool					multiThreadSupport;
		private string					name					= string.Empty;
		private bool					setup;
		private StrategyBase			strategy;
		private ArrayList				values					= new ArrayList();

		/// <summary>
		/// Adds a value series (one per plot).
		/// </summary>
		internal DataSeries AddValues()
		{
			DataSeries ret = new DataSeries(this, maximumBarsLookBack);
			values.Add(ret);
			return ret;
		}

		/// <summary>
		/// The bars the indicator runs on; the first one drives CurrentBar and the processing.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public Bars[] BarsArray
		{
			get { return _BarsArray; }
			set
			{
				if (_BarsArray[0] != null)
					_BarsArray[0].Bar -= new BarUpdateEventHandler(OnBarUpdate);

				_BarsArray = value == null || value.Length == 0 ? new Bars[] { null } : value;
				if (_BarsArray[0] != null)
				{
					SetBarsPeriodInstrument(_BarsArray[0].Period, _BarsArray[0].Instrument);
					if (input.DataSeries == null)
						input.DataSeries = _BarsArray[0];
					_BarsArray[0].Bar += new BarUpdateEventHandler(OnBarUpdate);
					// ahead of the handlers attached before (a Market Analyzer column's), so they read the values with the tick
					_BarsArray[0].barUpdateEventHandler = new BarUpdateEventHandler(OnBarUpdate) + (_BarsArray[0].barUpdateEventHandler - new BarUpdateEventHandler(OnBarUpdate));
				}
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public Period[] BarsPeriods { get { return barsPeriods; } }

		/// <summary>
		/// Bars needed before the indicator's values are plotted
		/// </summary>
		[Description("Number of bars required before the indicator plots")]
		[Category("General")]
		public int BarsRequired
		{
			get { return barsRequired; }
			set { barsRequired = Math.Max(0, value); }
		}

		/// <summary>
		/// True: the forming bar is processed once it closes; false: on every tick.
		/// </summary>
		[Description("Calculate the indicator on the bar's close only")]
		[Category("General")]
		public bool CalculateOnBarClose
		{
			get { return calculateOnBarClose; }
			set { calculateOnBarClose = value; }
		}

		/// <summary>
		/// Creates an instance of the same type (resolved through the loaded assemblies) and copies
		/// the writable public properties and the chart series it is on to it.
		/// </summary>
		public virtual object Clone()
		{
			Type type = Globals.Assemblies.GetType(GetType().FullName);
			if (type == null)
				return null;

			IndicatorBase indicator = null;
			try
			{
				indicator = (IndicatorBase) type.Assembly.CreateInstance(type.FullName);
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to create instance of indicator '" + GetType().FullName + "': " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), LogLevel.Alert));
				return null;
			}

			foreach (PropertyInfo propertyInfo in GetType().GetProperties())
			{
				if (!propertyInfo.CanRead || propertyInfo.GetSetMethod() == null || propertyInfo.GetIndexParameters().Length > 0)
					continue;
				if (propertyInfo.Name == "BarsArray" || propertyInfo.Name == "Input")
					continue;
				try { object value = propertyInfo.GetValue(this, null); PropertyInfo property = type.GetProperty(propertyInfo.Name); property.SetValue(indicator, value is Enum ? Enum.Parse(property.PropertyType, value.ToString()) : value, null); }
				catch (Exception ex)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to set property '" + propertyInfo.Name + "' for indicator '" + ToString() + "': " + ex.Message, LogLevel.Error));
				}
			}
			indicator.Input = new DataSeriesHelper(input.DataSeries, input.PriceType);
			indicator.SetBarsPeriodInstrument(barsPeriods[0], instruments[0]);
			indicator.chartBarsSeriesIdx = chartBarsSeriesIdx;
			return indicator;
		}

		public int Count { get { return _BarsArray[0] == null ? 0 : _BarsArray[0].CurrentBar + 1; } }

		/// <summary>Index of the bar being processed</summary>
		[Browsable(false)]
		[XmlIgnore]
		public int CurrentBar { get { return _BarsArray[0] == null ? -1 : _BarsArray[0].CurrentBar; } }

		/// <summary>Bars the values are shifted by when they are read</summary>
		[Description("Number of bars the plots are shifted by")]
		[Category("Visual")]
		[VeltaLia.MarketAnalyzer.VisualizationOnly]
		public int Displacement
		{
			get { return displacement; }
			set { displacement = value; }
		}

		public virtual void Dispose()
		{
			lock (this)
			{
				if (disposed)
					return;
				disposed = true;
			}

			if (_BarsArray[0] != null)
				_BarsArray[0].Bar -= new BarUpdateEventHandler(OnBarUpdate);
		}

		[Browsable(false)]
		[XmlIgnore]
		public bool Disposed { get { return disposed; } }

		[Browsable(false)]
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>Brings the indicator at least to the given status: Initialized runs SetUp.</summary>
		internal void EnsureLifeTimeStatus(LifeTimeStatus status)
		{
			if (status == LifeTimeStatus.Initialized)
				SetUp();
		}

		/// <summary>Closes of the bars, [0] being the current bar</summary>
		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Close { get { return new DataSeriesHelper(_BarsArray[0], PriceType.Close); } }

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries High { get { return new DataSeriesHelper(_BarsArray[0], PriceType.High); } }

		/// <summary>
		/// Called once before any bar is processed: set the indicator's properties here.
		/// </summary>
		protected virtual void Initialize()
		{}

		/// <summary>
		/// The input series; a price series of bars is wrapped in a DataSeriesHelper with PriceType.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Input
		{
			get { return input; }
			set
			{
				if (value is DataSeriesHelper)
					input = (DataSeriesHelper) value;
				else
					input = new DataSeriesHelper(value, input.PriceType);
			}
		}

		/// <summary>
		/// Starts the processing over, for bars loaded anew: every bar is processed again.
		/// </summary>
		internal void InputInitialize()
		{
			lastBarProcessed = -1;
		}

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries[] Inputs { get { return new IDataSeries[] { Input }; } }

		[Browsable(false)]
		[XmlIgnore]
		public Instrument Instrument { get { return instruments[0]; } }

		[Browsable(false)]
		[XmlIgnore]
		public Instrument[] Instruments { get { return instruments; } }

		public bool IsValidPlot(int barIdx)
		{
			return values.Count > 0 && ((DataSeries) values[0]).IsValidPlot(barIdx);
		}

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Low { get { return new DataSeriesHelper(_BarsArray[0], PriceType.Low); } }

		/// <summary>Last bar OnBarUpdate ran for</summary>
		[Browsable(false)]
		[XmlIgnore]
		public int LastBarProcessed { get { return lastBarProcessed; } }

		[Browsable(false)]
		public MaximumBarsLookBack MaximumBarsLookBack
		{
			get { return maximumBarsLookBack; }
			set { maximumBarsLookBack = value; }
		}

		/// <summary>True if the chart may compute the indicator on another thread</summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool MultiThreadSupport
		{
			get { return multiThreadSupport; }
			set { multiThreadSupport = value; }
		}

		[Browsable(false)]
		public string Name
		{
			get { return name.Length > 0 ? name : GetType().Name; }
			set { name = value; }
		}

		/// <summary>
		/// New bars of the primary series: processes the closed bars, and with CalculateOnBarClose
		/// false the forming bar again on every tick.
		/// </summary>
		private void OnBarUpdate(object sender, BarUpdateEventArgs e)
		{
			if (hadException || disposed || e.Bars != _BarsArray[0])
				return;

			if (!calculateOnBarClose)
				lastBarProcessed = Math.Min(lastBarProcessed, e.Bars.Count - 2);
			Update(e.Bars.Count - (calculateOnBarClose ? 2 : 1));
		}

		/// <summary>
		/// Called for every bar, with CurrentBar set to it.
		/// </summary>
		protected virtual void OnBarUpdate()
		{}

		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Open { get { return new DataSeriesHelper(_BarsArray[0], PriceType.Open); } }

		/// <summary>
		/// Writes a line to the output window.
		/// </summary>
		public void Print(string text)
		{
			Code.OutputEventArgs.ProcessEventArgs(new Code.OutputEventArgs(text + "\r\n"));
		}

		[Browsable(false)]
		[XmlIgnore]
		public PriceType PriceType
		{
			get { return input.PriceType; }
			set { input.PriceType = value; }
		}

		/// <summary>
		/// Restores the input's price type saved with a chart or analyzer (element text).
		/// </summary>
		internal void RestoreInputFromXml(XmlElement element)
		{
			if (element != null && element.InnerText.Length > 0)
				PriceType = (PriceType) Enum.Parse(typeof(PriceType), element.InnerText);
		}

		public void SetBarsPeriodInstrument(Period period, Instrument instrument)
		{
			barsPeriods[0]	= period;
			instruments[0]	= instrument;
		}

		/// <summary>
		/// Runs Initialize, once.
		/// </summary>
		public void SetUp()
		{
			lock (this)
			{
				if (setup)
					return;
				setup = true;
			}

			try
			{
				Initialize();
			}
			catch (Exception ex)
			{
				hadException = true;
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call method 'Initialize' for indicator '" + Name + "': " + ex.Message, LogLevel.Error));
			}
		}

		/// <summary>The strategy that created the indicator, or null</summary>
		[Browsable(false)]
		[XmlIgnore]
		public StrategyBase Strategy
		{
			get { return strategy; }
			set { strategy = value; }
		}

		public double this[int barsAgo]
		{
			get { return ((DataSeries) values[0])[barsAgo]; }
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Processes the bars up to the current bar.
		/// </summary>
		public void Update()
		{
			if (_BarsArray[0] != null)
				Update(_BarsArray[0].CurrentBar);
		}

		/// <summary>
		/// Runs OnBarUpdate for each bar after LastBarProcessed up to the index (never past the
		/// last bar); CurrentBar is put back afterwards. An exception stops the indicator for good.
		/// </summary>
		public void Update(int idx)
		{
			Bars bars = _BarsArray[0];
			if (hadException || bars == null)
				return;

			SetUp();
			lock (this)
			{
				int currentBar = bars.CurrentBar;
				try
				{
					for (int barIndex = lastBarProcessed + 1; barIndex <= Math.Min(idx, bars.Count - 1) && !hadException; barIndex++)
					{
						bars.CurrentBar = lastBarProcessed = barIndex;
						try
						{
							OnBarUpdate();
						}
						catch (Exception ex)
						{
							hadException = true;
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'OnBarUpdate' method for indicator '" + Name + "' on bar " + barIndex + ": " + ex.Message, LogLevel.Error));
						}
					}
				}
				finally
				{
					bars.CurrentBar = currentBar;
				}
			}
		}

		/// <summary>The value series, one per plot</summary>
		[Browsable(false)]
		[XmlIgnore]
		public DataSeries[] Values { get { return (DataSeries[]) values.ToArray(typeof(DataSeries)); } }
	}
}
