/*
 * Keeps one instrument's price series for one period, storing bars either in a MemBars store or in
 * the bars list, as UseMemBars decides, while tracking session bars, realtime state and adjustment
 * flags. Incoming prices go through Add, which normalises time and tick size, locks the bar list,
 * hands the values to the bars type's Add and, for realtime data, raises a BarUpdateEventArgs.
 * Add2 is the low-level append that updates the current session bar and stores the bar.
 * AddBarInProcessEventArgs feeds one series raw values and another adjusted ones. Indicators that
 * subscribe to the Bar event are recorded in the indicators list, which Add2 reads to refresh
 * painting. The static ClearCache methods delete files from the cache folder tree that
 * CreateCacheDir builds: template and time zone, then built-from period, then instrument.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Threading;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using VeltaLia.Indicator;
using VeltaLia.Gui.Chart;
using VeltaLia.Cbi;
using VeltaLia.Data;
namespace VeltaLia.Data
{
	public partial class Bars : IDataSeries, IDisposable
	{
#region Variables
		/// <summary>
		/// Session bar for the session now receiving data; Add2 creates it through SetSessionBar
		/// when it is null and otherwise widens it for intraday types.
		/// </summary>
		private Bar				actualSessionBar;
		internal DateTime		actualSessionBeginDate		= Globals.MinDate;
		internal DateTime		actualSessionEnd			= Globals.MinDate;
		/// <summary>
		/// Stays -1 unless set elsewhere; read only through BarsBack.
		/// </summary>
		private int				barsBack					= -1;
		internal BarsData		barsData					= new BarsData();
		/// <summary>
		/// Static, so it is shared by every Bars instance; BarsReloadNow raises it.
		/// </summary>
		private static BarsReloadEventHandler barsReload;
		private BarsType		barsType;
		internal BarUpdateEventHandler	barUpdateEventHandler;
		internal int			cacheFirstIdxPainted;
		internal int			cacheLastIdxPainted			= -1;
		private double			cacheTickSize;
		internal ArrayList		clientBars					= new ArrayList();
		internal object			clientBarsRequestKey;
		/// <summary>
		/// -1 means no current bar; the Current* properties and BarsSinceSession read bar data only
		/// when it lies in 0..Count-1.
		/// </summary>
		private int				currentBar					= -1;
		internal object			customLink;
		internal int			dayCount;
		private bool			disposed;
		private bool			dividendAdjusted;
		private ErrorCode		errorCodeOnRequest			= ErrorCode.NoError;
		private int				estimatedFutureBarTimeDiff	= -1;
		/// <summary>
		/// Routes event args to the static ProcessEventArgsInThreadContext.
		/// </summary>
		internal ProcessEventArgsHandler eventArgsHandler	= new ProcessEventArgsHandler(ProcessEventArgsInThreadContext);
		internal bool			forceReloadFromProvider;
		private bool			hadException;
		private ArrayList		index2DailyTime				= new ArrayList();
		/// <summary>
		/// Guarded by lock(indicators); the Bar event accessors fill and empty it, and Add2 reads a
		/// clone of it.
		/// </summary>
		internal ArrayList		indicators					= new ArrayList();
		internal ArrayList		indicatorChartObjectsCache	= new ArrayList();
		internal Instrument		instrument;
		private bool			isFirstMarketData			= true;
		private int				lastBarIdx					= -1;
		private int				lastBarBeforeRecording		= -1;
		private	bool			lastConnectionWasMR;
		private double			lastPrice;
		internal DateTime		lastSessionEndTimeOnRequest	= Globals.MaxDate;
		internal DateTime		lastTimeLoaded				= Globals.MinDate;
		private bool			lightWeight;
		private MarketData		marketData;
		internal MemBars		memBars;
		private ArrayList		oldBars						= new ArrayList();
		/// <summary>
		/// When set, Add hands values straight to the bars type and returns before session,
		/// roll-forward and event handling, and Add2 appends without touching session bars.
		/// </summary>
		internal bool			omitFirstBars;
		private Period			period;
		internal Session		poolBarsSession;
		internal bool			poolReloadOnConnect			= true;
		internal Bars			poolSource;
		private bool			realtime;
		internal Instrument		requestedInstrument;
		/// <summary>
		/// Dates already counted into ToRolledForwardDays, so each realtime day is added only once.
		/// </summary>
		private ArrayList		rolledToDate				= new ArrayList();
		internal bool			rollOverAdjusted;
		private bool			saveSessionBreak			= true;
		private int				saveSessionBreakCurrentBar;
		internal Session		session						= new Session();
		/// <summary>
		/// Locked while Add2 creates a session bar; CopyTo hands the same list to its target.
		/// </summary>
		internal SortedList		sessionBars					= new SortedList();
		internal ArrayList		sortedBarColorSeries		= new ArrayList();
		private bool			splitAdjusted;
		internal int			tickCount;

		private bool todaysDailyBarComplete;
		private double todaysDailyHigh;
		private double todaysDailyLow;
		private double todaysDailyOpen;
		private long todaysDailyVolume;

		internal bool throwBarUpdateEvent = true;
		/// <summary>
		/// Set by Add2 to the time of each appended value; Add clamps out-of-order times to it for
		/// some bar types.
		/// </summary>
		internal DateTime timeLastBar = Globals.MinDate;
		/// <summary>
		/// Filled by Session.GetNextBeginEnd in Add while an intraday session has no next begin
		/// time yet.
		/// </summary>
		private DateTime tmpSessionBegin = Globals.MinDate;
		private DateTime tmpSessionEnd = Globals.MinDate;
		private SortedList tradingDays = new SortedList();
		private int totalTicks;
		private bool useMemBars = true;
		internal int xPosLength;
		/// <summary>
		/// Fixed at 2500 entries when the object is created.
		/// </summary>
		internal int[] xPosCache = new int[2500];

#endregion

#region Methods

		/// <summary>
		/// Entry point for each new price: it normalises the timestamp and tick size, passes the
		/// values to barsType.Add under lock(bars), updates the rolled-forward day count and, for
		/// realtime data, raises or queues a bar update event.
		/// </summary>
		public void Add(double open, double high, double low, double close, DateTime time, long volume, double tickSize, bool isRealtime)
		{
			try
			{
				// Once any add has failed, every later call returns at once and the series stops
				// growing.
				if (hadException)
					return;

				// Only negative volume is rejected; zero passes. The throw lands in the outer
				// catch, which logs it and sets hadException.
				if (volume < 0)
					throw new Exception("Cbi.Bars.Add: volume value (" + volume + ") must be greater than 0");

				// remember if we had any bars before this add
				bool hadBarsBeforeAdd = Count > 0;

				// drop milliseconds when sub-second timestamps are not supported
				if (!Globals.SupportSubSecond && time.Millisecond > 0)
				{
					// Truncates to whole seconds counted from Globals.MinDate, so 10:15:30.750
					// becomes 10:15:30.000.
					time = Globals.MinDate.AddSeconds((double)Math.Floor(time.Subtract(Globals.MinDate).TotalSeconds));
				}

				// A zero tick size keeps the last non-zero one, which Add2 uses whenever it is
				// given zero.
				if (tickSize != 0)
					cacheTickSize = tickSize;

				if (omitFirstBars)
				{
					try
					{
						// On success this path skips all the session and event handling below.
						barsType.Add(this, open, high, low, close, time, volume, isRealtime);
						return;
					}
					catch (Exception e)
					{
						// After a failure here the return is skipped, so execution falls through
						// to the regular path below.
						hadException = true;
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Add' method for period type '" + BarsType.DisplayName + "': " + e.Message, LogLevel.Error));
					}
				}

				// The temporary begin and end are kept apart from the real session bounds. Minute
				// periods loading history pass true as the second argument.
				if (barsType.IsIntraday && Session.SessionsOfDay.Length > 0 &&
					Session.NextBeginTime == Globals.MinDate)
				{
					// we need to store the temporary session independently from the normal begin/end session, the logic
					// will only return 'IsNewSession' == true in case 1) of the below code block, anyhow we cannot store the
					// original begin/end time of the 'current' session...
					Session.GetNextBeginEnd(time, period.Id == PeriodType.Minute && !isRealtime, out tmpSessionBegin, out tmpSessionEnd);
				}

				// Clamps out-of-order times for intraday types not built from minutes and not on
				// second periods, and for types built from days. A value at 10:00:05 arriving
				// after 10:00:07 is stored at 10:00:07.
				if (hadBarsBeforeAdd && ((barsType.IsIntraday && barsType.BuiltFrom != PeriodType.Minute && Period.Id != PeriodType.Second) || barsType.BuiltFrom == PeriodType.Day) && time < timeLastBar)
					time = timeLastBar;

				int	barColorsIdx		= -1,
					currentBarsIdx		= -1;
				double lastClose		=  0,
					   lastVolume		=  0;
				bool logicApplied		= false;
				
				// The lock is taken on the bars object even when MemBars holds the data.
				lock (bars)
				{
					barsType.Operation = Operation.Insert;

					totalTicks++;
					
					// the following code block reads the volume and close of the last bar preceding this update, the values are used later
					// on to correct a problem with the order of processing 'BarUpdateEventArgs' we want to have each event to have its 
					// correct volume a close value associated, using 'Bar.Update()' will cause it to store them incorrectly
					currentBarsIdx = Count - 1;
					// The last bar's volume and close are captured before the add only for
					// realtime updates on a non-empty series, so that logicApplied can detect
					// whether the add changed them.
					if (isRealtime)	
					{	// need this for later on
						if (hadBarsBeforeAdd)
						{
							lastVolume	= GetVolume(currentBarsIdx);
							lastClose	= GetClose(currentBarsIdx);
						}
					}
					
					
					// A failure here is logged and flagged, but the rest of the block still runs,
					// so the event is raised anyway.
					try
					{
						barsType.Add(this, open, high, low, close, time, volume, isRealtime);
					}
					catch (Exception e)
					{
						hadException = true;
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Add' method for period type '" + BarsType.DisplayName + "': " + e.Message, LogLevel.Error));
					}

					// this check is relevant for updates only
					logicApplied = (isRealtime && (currentBarsIdx >= 0		// is not the 1st bar
						&& ((lastVolume != GetVolume(currentBarsIdx)		// failed to store the correct volume
						|| lastClose != GetClose(currentBarsIdx)))));		// failed to store the correct close
						
					// With 5 bars before (currentBarsIdx 4) and 6 after, barColorsIdx becomes 5,
					// the index of the new bar.
					if (Count - 1 > currentBarsIdx)	// if we have a new bar we need to throw a 'add..' message first, this is a normal process in real-time updates
						barColorsIdx = currentBarsIdx + 1;
					
					// recalculate ToRolledForwardDays to handle situation when there is no bars during some day(s)
					if (hadBarsBeforeAdd && (barsType.BuiltFrom == PeriodType.Tick ? time.Date > To.Date : timeLastBar.Date > To.Date))
					{
						// in update lastTime == To.Date
						if (isRealtime)
						{
							// Uses the later of the incoming date and the last bar's date.
							DateTime currentDate = new DateTime(Math.Max(time.Date.Ticks, timeLastBar.Date.Ticks));
							if (!rolledToDate.Contains(currentDate))
							{
								rolledToDate.Add(currentDate);
								// With To on the 2nd and currentDate on the 5th, 3 days are added
								// to ToRolledForwardDays.
								barsData.ToRolledForwardDays += (int) (currentDate.Subtract(To.Date).TotalDays);
							}
						}
						barsData.To = timeLastBar.Date;
					}
					
					// if realtime data then throw the add event coming from the pool
					if (isRealtime && throwBarUpdateEvent)
					{
						// fromBarIdx is the new bar's index, or one less when logicApplied so the
						// previous bar is repainted too, or Count-1 when no bar was added.
						// Math.Max keeps it at zero or above; for example barColorsIdx 5 with
						// logicApplied gives 4 to 5.
						BarUpdateEventArgs args = new BarUpdateEventArgs(
							ErrorCode.NoError, 
							String.Empty,
							barsType.Operation,
							this, 
	Math.Max(0, barColorsIdx >= 0 ? barColorsIdx - (logicApplied ? 1 : 0) : Count-1),	// set fromBarIdx to be used for bar color update process
							Count-1);
						

						// On the synchronize target thread the args are queued under lock in
						// postponedBarUpdateEvents instead of being processed inline.
						if (Thread.CurrentThread == Globals.SynchronizeInvoke.TargetThread)
						{
							lock (postponedBarUpdateEvents)
								postponedBarUpdateEvents.Add(args);
						}
						else
							ProcessEventArgs(args);
					}
				}
			}
			catch (Exception e)
				{
					// Writes diagnostics about the series and its pool source, then sets
					// hadException so that later adds are ignored.
					Trace.WriteLine("ERROR: outer try/catch in Add()");

					VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Failed to call 'Add' method: " + e.Message, VeltaLia.Cbi.LogLevel.Error));
		
					Trace.WriteLine(ToString());
					Trace.WriteLine(String.Format("isPoolbars null {0}", poolSource == null));
					Trace.WriteLine(String.Format("isMarketDataSubscribed {0}", MarketDataSubscribed));
					if (bars == null)
						Trace.WriteLine("ERROR: bars == null");
					else
					{
						Trace.WriteLine(String.Format("bars.Count {0}", bars.Count));
						if (poolSource != null)
						{
							Trace.WriteLine(String.Format("poolbars from {0} to {1} count {2}", poolSource.From, poolSource.To, bars.Count));
							Trace.WriteLine(String.Format("are poolbars marketDataSubscribed {0}", poolSource.MarketDataSubscribed));
						}
					}
					hadException = true;
				}
		}

		/// <summary>
		/// Low-level append: it sets timeLastBar, works out whether the value starts a new session,
		/// creates or widens the current session bar and stores the value in MemBars or the bars
		/// list.
		/// </summary>
		internal void Add2(double open, double high, double low, double close, DateTime time, long volume, double tickSize, bool isRealtime)
		{
			timeLastBar = time;

			bool tickSession		= false;

			int	index				= Count;
			
			// Non-intraday types first call IsNewSession with the realtime flag and discard the
			// result, before the call below that passes false.
			if (!barsType.IsIntraday)
				IsNewSession(time, true, isRealtime);
			
			bool newSession			= IsNewSession(time, true, false);
			// Only intraday types mark a bar as starting a session.
			tickSession				= barsType.IsIntraday ? newSession : false;
			
			if (omitFirstBars)
			{
				if (UseMemBars)
						memBars.Add(open, high, low, close, time, volume, tickSize != 0 ? tickSize : cacheTickSize, tickSession);
				else
				{
				// A one-tick period stores Tick objects and any other period stores Bar objects,
				// built here with index 0.
				IBar tmpBar = period.Id == PeriodType.Tick && period.Value == 1
							? (IBar) new Tick(open, time, volume, tickSession)
							: (IBar) new Bar(open, high, low, close, time, volume, tickSession, 0);
				bars.Add(tmpBar);
				}
				return;
			}
			
			// we need this local stand-in for the BarsData object because of the DayBreak shift and the thread setting this might be in between the sessions begin /end setting and the first bar add
			// but, if we are using membars.add we do not need to deal with any of this
			IBar dataBar			= null;
			
			// determine which kind of object to create when adding new bars
			

			if (UseMemBars == false  || barsType.IsIntraday == false)
			dataBar =  period.Id == PeriodType.Tick && period.Value == 1
						? (IBar) new Tick(open, time, volume, tickSession)
						: (IBar) new Bar(open, high, low, close, time, volume, tickSession, index);

			
			// dataBar stays null for intraday MemBars series, which is harmless because only
			// non-intraday types pass it to SetSessionBar.
			if (actualSessionBar == null)
			{
				lock (sessionBars)
				{
					actualSessionBar	= SetSessionBar(actualSessionBeginDate, open, high, low, close, actualSessionEnd, volume, index, tickSession, !barsType.IsIntraday ? dataBar as Bar : null );
				}
			}
			else
			{
				// Intraday session bars are extended with each value. Non-intraday ones are left
				// as SetSessionBar created them.
				if (barsType.IsIntraday)
					actualSessionBar.Update(high, low, close, Globals.MinDate, volume, false);
			}
			
			// now that we have the associated actualSessionBar we can handle adding a barType bar!
			if (UseMemBars)
					memBars.Add(open, high, low, close, time, volume, tickSize != 0 ? tickSize : cacheTickSize, tickSession);
			else
				bars.Add(dataBar);
			
			if (isRealtime)
			{
				// The list is cloned under the lock so it can be walked without holding indicators
				// locked.
				ArrayList indicatorsCopy;
				lock (indicators)
					indicatorsCopy = (ArrayList) indicators.Clone();
				foreach (IndicatorBase indicator in indicatorsCopy)
				{
					if (indicator.ChartControl != null && indicator.ChartControl.BarsArray != null && indicator.ChartControl.BarsArray.Length > 0)
					{
						foreach (Bars bars in indicator.ChartControl.BarsArray)
							if (bars.Equals(this))
							{
								indicator.ChartControl.RecalculateLastBarPainted();
								// Returns after the first indicator whose chart shows this series,
								// so only that chart is recalculated.
								return;
							}
					}
				}
			}
		}

		/// <summary>
		/// Appends the raw values to toSave through Add2. If the time is inside found's session, it
		/// then applies split, dividend and rollover adjustments, in that order, and adds the
		/// result to found.bars.
		/// </summary>
		private static void AddBarInProcessEventArgs(BarsRequest found, Bars toSave, double splitFactor, double dividendSum, double rollOverSum, double open, double high, double low, double close, DateTime time, long volume, double tickSize)
		{
			toSave.Add2(open, high, low, close, time, volume, tickSize, false);

			// adjust bar's price according to Session and Instrument's adjustments
			if (!found.bars.Session.InSession(time, found.bars.Period, found.bars.BarsType.BuiltFrom == PeriodType.Tick, found.bars.barsType))
				return;

			if (found.bars.SplitAdjusted && found.bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
			{
				// Stocks only: with a splitFactor of 2, a close of 100 becomes 50.
				close /= splitFactor;
				high /= splitFactor;
				low /= splitFactor;
				open /= splitFactor;
			}
			if (found.bars.DividendAdjusted && found.bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
			{
				// Stocks only: with a dividendSum of 1.5, a close of 50 becomes 48.5.
				close -= dividendSum;
				high -= dividendSum;
				low -= dividendSum;
				open -= dividendSum;
			}

			// process rollover adjusting if need
			if (found.bars.rollOverAdjusted && found.bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Future)
			{
				// Futures only: the rollover sum is added to every price.
				close	+= rollOverSum;
				high	+= rollOverSum;
				low		+= rollOverSum;
				open	+= rollOverSum;
			}

			found.bars.Add(open, high, low, close, time, volume, tickSize, false);
		}

		/// <summary>
		/// Invoked when a new bar value is received.
		/// </summary>
		public event BarUpdateEventHandler Bar
		{
			add
			{
				// When the subscriber is an indicator that uses this series, it is also recorded
				// in indicators, at most once.
				if (value.Target is IndicatorBase)
				{
					barUpdateEventHandler += value;

					foreach (Bars bars in (value.Target as IndicatorBase).BarsArray)
						if (bars == this)
							lock (indicators)
								if (!indicators.Contains(value.Target))
									indicators.Add(value.Target);
				}
				else
					barUpdateEventHandler += value;
			}

			remove
			{
				// An entry leaves indicators only when the handler method is declared on
				// IndicatorBase itself; the delegate is removed from the handler in every case.
				if (value.Method.DeclaringType == typeof(IndicatorBase))
				{
					foreach (Bars bars in (value.Target as IndicatorBase).BarsArray)
						if (bars == this)
							lock (indicators)
								if (indicators.Contains(value.Target))
									indicators.Remove(value.Target);
				}
				
				barUpdateEventHandler -= value;
			}
		}
#endregion

#region Constructors
		/// <summary>
		/// Uses a fresh default Session and a full-weight series.
		/// </summary>
		public Bars(Instrument instrument, Period period, DateTime from, DateTime to, bool splitAdjusted, bool dividendAdjusted): this(instrument, period, 
			from, to, new Session(), splitAdjusted, dividendAdjusted, false)
		{}

		internal Bars(Instrument instrument, Period period, DateTime from, DateTime to, Session session, bool splitAdjusted, bool dividendAdjusted, bool lightWeight)
		{
			// The bars type comes from the factory for the period and gets its own clone of the
			// period, so the caller's Period object is not shared.
			barsType				= VeltaLia.Data.BarsType.GetInstance(period);
			barsType.Period			= (Period) period.Clone();
			this.dividendAdjusted	= dividendAdjusted;
			// Series built from ticks keep the full timestamp; the rest are cut to midnight of
			// that date, and To below is treated the same way.
			this.From				= barsType.BuiltFrom == PeriodType.Tick ? from : from.Date;
			this.instrument			= instrument;
			barsData.Instrument		= Instrument.ToString();
			this.lightWeight		= lightWeight;
			this.period				= (Period) period.Clone();
			this.session			= session;
			this.splitAdjusted		= splitAdjusted;
			this.To					= barsType.BuiltFrom == PeriodType.Tick ? to : to.Date;
			
			// Read once here, so changing the global setting later does not affect this instance.
			useMemBars				= UseMemBarsGlobal;
			
			if (useMemBars) // MemBars is all we use nowadays
				memBars				= new MemBars(this);
		}
#endregion

#region Events
		internal int BarsBack
		{
			get {return barsBack;}
		}
		
		public BarsData BarsData
		{
			get {return barsData;}
		}
		public static event BarsReloadEventHandler BarsReload
		{
			add
			{
				barsReload += value;
			}

			remove
			{
				barsReload -= value;
			}
		}

		/// <summary>
		/// Takes its arguments as objects and casts them; it does nothing when the progress dialog
		/// was aborted or nobody subscribed.
		/// </summary>
		internal static void BarsReloadNow(object arg0, object arg1)
		{
			Instrument instrument	= (Instrument) arg0;
			PeriodType periodType	= (PeriodType) arg1;
			if (Gui.Globals.Progress.Aborted)
				return;
			if (barsReload != null)
				barsReload(typeof(Bars), new BarsReloadEventArgs(instrument, periodType));
		}		
		
		public int BarsSinceSession
		{
			get
			{
				// With currentBar 120 and a session bar whose firstBar is 100, the result is 20;
				// it is 0 when there is no current bar or no session bar.
				if (currentBar >= 0 && currentBar <= Count - 1)
				{
					Bar sessionBar = GetSessionBar(GetSessionDate(GetTime(currentBar)));
					if (sessionBar == null)
						return 0;
					return currentBar - sessionBar.firstBar;
				}
				return 0;
			}
		}
		
		public BarsType BarsType
		{
			get {return barsType;}
			set
			{
				// Stores clones, so later changes to the caller's object do not reach this series.
				barsType	= (BarsType) value.Clone();
				barsType.Period	= (Period) value.Period.Clone();
			}
		}
#endregion

#region Public methods

		/// <summary>
		/// Empties the bar storage, client bars, session bars and daily-time index under
		/// lock(this); currentBar and other counters are not reset.
		/// </summary>
		internal void Clear()
		{
			lock (this)
			{
				if (UseMemBars)
				{
					memBars.Clear();
				}
				else
				{
					bars.Clear();
				}
				clientBars.Clear();
				ClearSessionBars();
				index2DailyTime.Clear();
			}
		}

		/// <summary>
		/// Deletes the instrument's folder under every period folder of every cache directory.
		/// Errors are logged as an alert and not thrown.
		/// </summary>
		internal static void ClearCache(Instrument instrument)
		{
			try
			{
				lock (syncCacheFiles)
				{
					string[] cacheDirs			= Directory.GetDirectories(VeltaLia.Cbi.Core.DbDir + "cache");
					foreach (string cacheDir in cacheDirs)
					{
						// iterate through periods
						string[] subDirs		= Directory.GetDirectories(cacheDir);
						foreach (string subDir in subDirs)
						{
							// delete all cache files associated with instrument
							if (Directory.Exists(subDir + "\\" + instrument.FullName))
							{
								Directory.Delete(subDir + "\\" + instrument.FullName, true);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("ERROR: Data.Bars.ClearCache: " + e);
			
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to clear out cache data", LogLevel.Alert));
			}
		}

		/// <summary>
		/// Deletes the instrument's cache files for this period and market data type whose date,
		/// the second dot-separated part of the name in yyyyMMdd form, is on or after
		/// firstData2Clear. A name that does not parse ends the loop through the catch.
		/// </summary>
		internal static void ClearCache(Instrument instrument, Period period, DateTime firstData2Clear)
		{
			try
			{
				lock (syncCacheFiles)
				{
					string[] cacheDirs = Directory.GetDirectories(VeltaLia.Cbi.Core.DbDir + "cache");
					
					foreach (string cacheDir in cacheDirs)
					{
						// iterate through periods
						if (Directory.Exists(cacheDir + "\\" + period.Id.ToString().ToLower() + "\\" + instrument.FullName ))
							foreach (string cacheFile in Directory.GetFiles(cacheDir + "\\" + period.Id.ToString().ToLower() + "\\" + instrument.FullName
								, "*." + period.MarketDataType + ".ntd"))
							{
								FileInfo f = new FileInfo(cacheFile);
								if (DateTime.ParseExact(f.Name.Split(new char[] { '.' })[1], "yyyyMMdd", CultureInfo.InvariantCulture) >= firstData2Clear)
									File.Delete(cacheFile);
							}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("ERROR: Data.Bars.ClearCache: " + e);
			
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to clear out cache data", LogLevel.Alert));
			}
		}

		private void ClearSessionBars()
		{
			sessionBars.Clear();
		}

		/// <summary>
		/// Re-adds the source bars dated at or after minTime that fall inside this series' session,
		/// through the normal Add path, then sets LastPrice to the last close.
		/// </summary>
		internal void CopyFrom(Bars source, DateTime minTime)
		{
			if (source.Count == 0)
				return;
			DateTime dt = Globals.MinDate;
			for (int i = 0; i < source.Count; i++)
			{
				dt = source.GetTime(i);
				if (dt >= minTime && session.InSession(dt, period, BarsType.BuiltFrom == PeriodType.Tick, barsType))
					Add(source.GetOpen(i), source.GetHigh(i), source.GetLow(i), source.GetClose(i), dt, source.GetVolume(i), source.GetTickSize(i), false);
			}
			if (Count > 0)
				LastPrice = GetClose(Count - 1);
		}

		/// <summary>
		/// Copies state into target. The bars type and session are cloned, but client bars, old
		/// bars, session bars, rolled dates and the MemBars bar storage are handed over as the same
		/// objects. target.memBars must already exist when this series has one.
		/// </summary>
		internal void CopyTo(Bars target)
		{
			target.actualSessionBar			= actualSessionBar;
			target.actualSessionBeginDate	= actualSessionBeginDate;
			target.actualSessionEnd			= actualSessionEnd;
			target.barsType					= (BarsType) barsType.Clone();
			target.cacheTickSize			= cacheTickSize;
			target.clientBars				= clientBars;
			target.currentBar				= currentBar;
			target.customLink				= customLink;
			target.dayCount					= dayCount;
			target.disposed					= disposed;
			target.dividendAdjusted			= dividendAdjusted;
			target.errorCodeOnRequest		= errorCodeOnRequest;
			target.From						= From;
			target.hadException				= hadException;
			target.instrument				= instrument;
			target.barsData.Instrument		= instrument.ToString();
			target.isFirstMarketData		= isFirstMarketData;
			target.lastBarBeforeRecording	= lastBarBeforeRecording;
			target.realtime					= realtime;
			target.marketData				= marketData;
			if (memBars != null)
			{
				memBars.CopyTo(target.memBars);
				target.memBars.bars			= memBars.bars;
			}
			target.oldBars					= oldBars;
			target.omitFirstBars			= omitFirstBars;
			target.period					= period;
			target.poolReloadOnConnect		= poolReloadOnConnect;
			target.poolSource				= poolSource;
			target.rolledToDate				= rolledToDate;
			target.saveSessionBreakCurrentBar = saveSessionBreakCurrentBar;
			target.saveSessionBreak			= saveSessionBreak;
			target.session					= (Session) session.Clone();
			target.sessionBars				= sessionBars;
			target.splitAdjusted			= splitAdjusted;
			target.tickCount				= tickCount;
			target.timeLastBar				= timeLastBar;
			target.tmpSessionBegin			= tmpSessionBegin;
			target.tmpSessionEnd			= tmpSessionEnd;
			target.todaysDailyBarComplete	= todaysDailyBarComplete;
			target.todaysDailyHigh			= todaysDailyHigh;
			target.todaysDailyLow			= todaysDailyLow;
			target.todaysDailyOpen			= todaysDailyOpen;
			target.todaysDailyVolume		= todaysDailyVolume;
			target.totalTicks				= totalTicks;
			target.To						= To;
			target.barsData.ToRolledForwardDays = barsData.ToRolledForwardDays;	// just to make sure...
			target.useMemBars				= useMemBars;
		}

		public int Count 
		{
			get
			{
				if (UseMemBars)
					return memBars.Count;
				else
					return bars.Count;
			}
		}

		private string CreateCacheDir()
		{
			// Returns an empty string when caching is off, there is no session or the session has
			// no template name.
			if (cacheBars && Session != null && Session.TemplateName.Length > 0)
			{
				// The path layout is cache\template.timezone\builtFrom\instrument, and each
				// missing level is created under syncCacheFiles.
				string cacheDir = Cbi.Core.DbDir + "cache\\" + Gui.Globals.ToFileName(Session.TemplateName) + "." + Gui.Globals.ToFileName(TimeZoneInfo.Local.Id);
				
				lock (syncCacheFiles)
				{
					if (!Directory.Exists(cacheDir))
						Directory.CreateDirectory(cacheDir);

					cacheDir	+= "\\" + barsType.BuiltFrom.ToString().ToLower();
					if (!Directory.Exists(cacheDir))
						Directory.CreateDirectory(cacheDir);
					cacheDir	+= "\\" + Instrument.FullName;
					if (!Directory.Exists(cacheDir))
						Directory.CreateDirectory(cacheDir);
				}
				return cacheDir;
			}
			return String.Empty;
		}

		public double CurrentAsk
		{
			get
			{
				// Falls back to the current bar's close when there is no ask, and returns 0 when
				// there is no current bar.
				if (marketData != null && marketData.Ask != null)
					return marketData.Ask.Price;
				
				if (currentBar >= 0 && currentBar <= Count - 1)
					return GetClose(currentBar);
				
				return 0;
			}
		}
		public long CurrentAskVolume
		{
			get
			{
				// Falls back to the current bar's volume when there is no ask.
				if (marketData != null && marketData.Ask != null)
					return marketData.Ask.Volume;
				
				if (currentBar >= 0 && currentBar <= Count - 1)
					return GetVolume(currentBar);
				
				return 0;
			}
		}


		public double CurrentBid
		{
			get
			{
				// Falls back to the current bar's close when there is no bid.
				if (marketData != null && marketData.Bid != null)
					return marketData.Bid.Price;
				
				if (currentBar >= 0 && currentBar <= Count - 1)
					return GetClose(currentBar);
				
				return 0;
			}
		}
		public long CurrentBidVolume
		{
			get
			{
				// Falls back to the current bar's volume when there is no bid.
				if (marketData != null && marketData.Bid != null)
					return marketData.Bid.Volume;
				
				if (currentBar >= 0 && currentBar <= Count - 1)
					return GetVolume(currentBar);
				
				return 0;
			}
		}

		public int		CurrentBar 
			{
				get {return currentBar;}
				set {currentBar = value;}
			}
		/// <summary>
		/// Gets a value that can be used to store customer data.
		/// </summary>
		public object CustomLink
		{
			get {return customLink;}
		}

		public bool DayBreak
		{
			get
			{
				// False for the first bar and out-of-range values. For other bars, non-intraday
				// types always break, and intraday types break when the session date differs from
				// the previous bar's.
				if (CurrentBar > 0 && CurrentBar < Count)
				{
					if (!barsType.IsIntraday)
						return true;
					else
						return GetSessionDate(GetTime(CurrentBar - 1)) != GetSessionDate(GetTime(CurrentBar));
				}
				return false;
			}
		}

		public int DayCount
		{
			get {return dayCount;}
			set {dayCount = value;}
		}

		internal bool DisplayInDataBox
		{
			get
			{
				return barsData.DisplayInDataBox;
			}
		}

		internal string DisplayText
		{
			get
			{
				return Instrument.FullName + " (" + Period + ")";
			}
		}

		public void Dispose()
		{
			// The flag is checked and set under lock(this), so cleanup runs at most once.
			lock (this)
			{
				if (disposed)
					return;
				disposed = true;
			}
			requestedInstrument = null;
			index2DailyTime.Clear();
			indicatorChartObjectsCache.Clear();
			barsData.Dispose();
			// Lightweight series only drop MemBars. Full series also detach market data handlers,
			// queue pool cleanup when there is a pool source, and dispose the storage.
			if (lightWeight)
				memBars = null;
			else
			{
				barUpdateEventHandler = null;
				
				if (marketData != null)
					marketData.MarketDataItem	-= new MarketDataItemEventHandler(OnMarketData);
				if (marketData != null)
					marketData.ReplayReset		-= new MarketDataItemEventHandler(OnReplayReset);
				marketData = null;
				
				if (PoolSource != null)
					ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveUnreferencedPoolbarsNow));

				if (UseMemBars)
					memBars.Dispose();
				else
					bars.Clear();
			}
		}
		public bool Disposed
		{
			get {return disposed;}
		}

		public static bool DividendAdjust
		{
			get
			{
				// Lazily cached as -1 for unknown, 1 or 0. The check is repeated inside the lock
				// so the configuration is read only once.
				if (dividendAdjust != -1)
					return dividendAdjust == 1;
				
				lock (typeof(Bars))
				{
					if (dividendAdjust == -1)
					{
						try
						{
							dividendAdjust = (bool) new ConfigDeserializer(new string[2]{"Options", "DividendAdjust"}, typeof(bool)).Deserialize() ? 1 : 0;
						}
						catch
						{
							// When reading fails, the setting defaults to false and that default
							// is written back to the configuration.
							dividendAdjust = 0;
							new ConfigSerializer(new string[2]{"Options", "DividendAdjust"}, dividendAdjust == 1).Serialize();
						}
					}
					return dividendAdjust == 1;
				}
			}
			set {dividendAdjust = value ? 1 : 0;}
		}
		public bool DividendAdjusted
		{
			get {return dividendAdjusted;}
			set {dividendAdjusted = value;}
		}
#endregion
	}
}
