#region Using declarations
using System;
using System.Collections;
using VeltaLia.Gui.Chart;
using VeltaLia.Strategy;
using VeltaLia.Indicator;
using VeltaLia.Cbi;
using Wilson.ORMapper;
using Globals = VeltaLia.Cbi.Globals;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Represents a list of bar data that can be accessed.
	/// </summary>
	/// <remarks>
	/// This class is not thread safe and requires call to Dispose() to be cleaned up.
	/// </remarks>
	/// <seealso cref="BarsPeriod" />
	/// <seealso cref="BarsType" />
	/// <seealso cref="IBar" />
	/// <seealso cref="BarsPeriodType" />
	public partial class Bars : IDataSeries
	{
		#region Properties
		/// <summary>
		/// Returns the instrument of the bars (Ie: MSFT, SPX)
		/// </summary>
		/// <returns>The bars instrument.</returns>
		public Instrument Instrument
		{
			get { return instrument; }
		}

		/// <summary>
		/// This is index of the bar that this object should be processed to.
		/// </summary>
		public int LastBarIdx
		{
			get { return lastBarIdx; }
			set { lastBarIdx = value; }
		}
		/// <summary>
		/// Returns True if the current bar is the last bar of a session.
		/// </summary>
		public bool LastBarOfSession
		{
		    get 
            {
                if (!barsType.IsIntraday)
                    return false;
                
                // The last bar of the series is taken as ending its session because no later bar
                // exists yet.
                if (this.currentBar >= this.Count - 1)
                    return true;

                return IsFirstBarOfSession(this.currentBar + 1);
		    }
		}
		/// <summary>
		/// Gets/sets the last price for real time bars when user selects historical,
		/// realtime mode. The value will change as more updated real time bars arrive
		/// and the last bar is re-set.
		/// </summary>
		public double LastPrice
		{
			get { return this.lastPrice; }
			set { this.lastPrice = value; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// This can be used to access any prior trading day. Using generically access any bar on a chart in all timeframes.
		/// </summary>
		/// <param name="tradingDaysBack">The number of trading days back we want to access. (Ie: <font face="Consolas">tradingDaysBack = 1</font> is the last trading day not the current trading day).</param>
		/// <returns>Returns the IBar at the specified number of trading days prior to the current trading day in a daily timeframe. </returns>
		/// <seealso cref="IBar" />
		/// <seealso cref="Instrument" />
		/// <seealso cref="Instrument" />
		public IBar GetDayBar(int tradingDaysBack)
		{
			if (tradingDaysBack < 0)
				return null;
			if (tradingDaysBack == 0)
				throw new Exception("GetDayBar() should only be used for accessing prior trading day data. To access current trading day data, please use the CurrentDayOHL() method.");

			// The day map is built once for the whole series and reused until IsNewSession clears
			// it on a new session.
			if (tradingDays.Count == 0)
				lock (memBars.bars)
				{
					Bar daybar = null;
					DateTime currentDay = Globals.MinDate;
					DateTime prevLocal = Globals.MinDate;

					for (int barIdx = 0; barIdx < Count; barIdx++)
					{
						// Intraday bars are grouped by the trading day of the session they start
						// in; the day only changes on a first bar of session, so bars after
						// midnight in an overnight session stay on the earlier day.
						if (BarsType.IsIntraday)
						{
							bool isFirstBarOfSession;
							if (isFirstBarOfSession = IsFirstBarOfSession(barIdx))
								currentDay = GetTradingDayFromLocal(GetTime(barIdx));

							// The first bar of a new trading day seeds the day bar; later bars of
							// the same day only extend its high, low, close, time and volume.
							if (currentDay != prevLocal)
							{
								daybar = new Bar(GetOpen(barIdx), GetHigh(barIdx), GetLow(barIdx), GetClose(barIdx), GetTime(barIdx), GetVolume(barIdx), isFirstBarOfSession, barIdx);
								// If a trading day reappears after another day, the first day bar
								// kept for it is left in place.
								if (!tradingDays.Contains(currentDay))
									tradingDays.Add(currentDay, daybar);
							}
							else
							{
								Bar bar = (tradingDays[currentDay] as Bar);
								if (bar != null)
									bar.Update(GetHigh(barIdx), GetLow(barIdx), GetClose(barIdx), GetTime(barIdx), GetVolume(barIdx), false);
							}
							prevLocal = currentDay;
						}
						else
						{
							// Daily and longer bars map one to one to their own time as the key.
							DateTime date = GetTime(barIdx);
							daybar = new Bar(GetOpen(barIdx), GetHigh(barIdx), GetLow(barIdx), GetClose(barIdx), date, GetVolume(barIdx), IsFirstBarOfSession(barIdx), barIdx);
							if (!tradingDays.Contains(date))
								tradingDays.Add(date, daybar);
						}
					}
				}

			int daysBackOffset = 0;
			DateTime localDate = GetTradingDayFromLocal(GetTime(this.currentBar));
			// The returned bar starts as the current day's bar and is replaced by each earlier day
			// found.
			Bar returnBar = (tradingDays[localDate] as Bar);
			DateTime returnBarDateTime = localDate;
			// barsAgo only advances on calendar days that have a day bar, so weekends and holidays
			// are skipped; e.g. on a Monday with tradingDaysBack 1 the loop steps back through
			// Sunday and Saturday to Friday.
			for (int barsAgo = 0; barsAgo < tradingDaysBack; )
			{
				daysBackOffset++;
				returnBarDateTime = localDate.AddDays(-daysBackOffset); 
				// don't go back more than necessary
				if (returnBarDateTime < From)
					return null;

				Bar dayBarResult = (tradingDays[returnBarDateTime] as Bar);
				if (dayBarResult != null)
				{
					returnBar = dayBarResult;
					barsAgo++;
				}
			}
			return returnBar;
		}
		/// <summary>
		/// Recursively searches for the first bar index whose end time is at or past the given time.
		/// </summary>
		/// <param name="minIdx"></param>
		/// <param name="maxIdx"></param>
		/// <param name="time"></param>
		/// <param name="isRealtime"></param>
		/// <param name="found"></param>
		/// <param name="barsType"></param>
		/// <returns></returns>
		private int GetFirstIdxWithHigherTimeRec(int minIdx, int maxIdx, DateTime time, bool isRealtime, bool found, BarsType barsType)
		{
			bool isIntraday = barsType.BuiltFrom == PeriodType.Minute ? true : false;

			// Example: minIdx 0, maxIdx 9 gives midIdx 4; the search narrows until minIdx and
			// maxIdx meet.
			int midIdx = (minIdx + maxIdx) / 2;
			DateTime midT = GetTimeEnd(midIdx);
			// In realtime intraday a bar whose end equals the search time is not yet past it, so
			// the strict compare is used; historical and daily bars count an equal end time as a
			// match.
			bool pastLowerSearchTime = ((!isIntraday && midT >= time) || (isIntraday && !isRealtime && midT >= time) || (isIntraday && isRealtime && midT > time)) ? true : false;

			// Once the match sits at the lower bound no smaller index can also match, so it is the
			// first.
			if (pastLowerSearchTime && midIdx == minIdx)
				return midIdx;
			else if (midIdx == minIdx && midIdx == maxIdx)
				return pastLowerSearchTime ? midIdx : found ? midIdx + 1 : -1;
			else
				return pastLowerSearchTime ? GetFirstIdxWithHigherTimeRec(minIdx, midIdx - 1, time, isRealtime, true, barsType) : GetFirstIdxWithHigherTimeRec(midIdx + 1, maxIdx, time, isRealtime, found, barsType);
		}
		/// <summary>
		/// Primarily a static utility method used in management of data series that
		/// involve multiple contract months in the request lookback period. Returns the
		/// time at which the given contract month is merged with the prior contract month,
		/// based upon the latest roll over whose contract month does not lie past the
		/// expiry of the given instrument. To understand the contract stitching code see
		/// the MemCache.PersistInDb method.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="instrument">The given contract month/pool series instrument.</param>
		/// <returns>date</returns>
		private static DateTime GetPoolSeriesMergeCutTime(Session session, Instrument instrument)
		{
			DateTime ret = Globals.MinDate;

			lock (instrument.MasterInstrument.RollOverCollection)
			{
				int idx;
				for (idx = instrument.MasterInstrument.RollOverCollection.Count - 1; idx >= 0; idx--)
				{
					DateTime contractMonth = instrument.MasterInstrument.RollOverCollection[idx].ContractMonth;
					// Only year and month are compared, so a roll over into the expiry month
					// itself still counts as not past the expiry.
					if (contractMonth.Year < instrument.Expiry.Year || (contractMonth.Year == instrument.Expiry.Year && contractMonth.Month <= instrument.Expiry.Month))
							break;
				}

				// With idx -1 no roll over applies and the minimum date is returned to mean no
				// merge cut.
				if (idx >= 0)
					ret = GetMergeContractsCutTime(session, instrument.MasterInstrument.RollOverCollection[idx].Date);
			}

			return ret;
		}
		/// <summary>
		/// Returns the dates that pool series contracts are to be seemlessly
		/// stitched together based upon the current front month and the
		/// RolloverDateCollection instance. In the case of a perpetual
		/// data series (no roll over policy) the value returned is always
		/// the minimum date denoting that no roll over dates are applicable.
		/// </summary>
		/// <param name="instrument"></param>
		/// <param name="lastDate"></param>
		/// <returns></returns>
		internal static DateTime GetRollOverDate(Instrument instrument, DateTime lastDate, bool resolveContinousContract)
		{
			if (instrument.MasterInstrument.InstrumentType != InstrumentType.Future)
				return Globals.MinDate;
			
			// check for back adjusted continous contract
			if (!resolveContinousContract && instrument.Expiry == Globals.ContinousContractExpiry)
				return Globals.MinDate;

			if (!resolveContinousContract && instrument.MasterInstrument.MergePolicy == MergePolicy.DoNotMerge)
				return Globals.MinDate;

			DateTime date;
			lock (instrument.MasterInstrument.RollOverCollection)
			{
				// Scanning from the newest entry returns the latest roll over on or before
				// lastDate.
				for (int r = instrument.MasterInstrument.RollOverCollection.Count - 1; r >= 0; --r)
				{
					if (instrument.MasterInstrument.RollOverCollection[r].Date <= lastDate)
					{
						date = instrument.MasterInstrument.RollOverCollection[r].Date;
						return date;
					}
				}

				// When every roll over lies after lastDate, the earliest one is used instead.
				if (instrument.MasterInstrument.RollOverCollection.Count > 0)
					date = instrument.MasterInstrument.RollOverCollection[0].Date;
				else
				{
					return Globals.MinDate;
				}
			}
			return date;
		}
		/// <summary>
		/// Get the high price at the specified index (e.g. bar). 
		/// Using index value 0 represents the first bar. Using index value Count - 1 represents the last value.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>The value as a double type</returns>
		/// <remarks>
		/// This method is the preferred access method of retrieving bar data from a strategy or indicator.
		/// </remarks>
		public double GetHigh(int index)
		{
			if (!UseMemBars)
				return (bars[index] as IBar).High;
			else
				return memBars.is1TickSeries ? memBars.GetOpen(index) : memBars.GetHigh(index);
		}

		/// <summary>
		/// This routine is used to determine what date the ending time of a
		/// bar belongs to. The issue is that, for instance, in the VeltaLia
		/// Public Emini series, sessions close at 1550 EST, and when building
		/// the daily series committed to the database we buildfrom the minute
		/// data. This results in a session bar endtime of 1600, the session bar
		/// close. We need to be able to determine, given the single live session
		/// server time, what the corresponding END by date would be in reference
		/// to historical data. Do to the way endtimes are calculated in relation
		/// to the place of responsibility of containing that data, the resultend
		/// backed up time used here is used as the index in GetHistoricalXXX
		/// methods.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="period"></param>
		/// <param name="liveSessionBeginTime"></param>
		/// <returns></returns>
		internal static DateTime GetHistoricalSessionEndTime(Session session, Period period, DateTime liveSessionBeginTime)
		{
			DateTime h_bt = Globals.MinDate;
			DateTime h_et = Globals.MinDate;

			// see if this first session is a stub session from 9pm to 9:01pm
			session.GetNextBeginEnd(liveSessionBeginTime.Date.AddDays(-1), period.Id == PeriodType.Minute ? true : false, out h_bt, out h_et);
			// A first session that begins exactly at the live begin time is taken as a short stub,
			// and the prior calendar day is returned as its end.
			if (h_bt == liveSessionBeginTime)
				return liveSessionBeginTime.Date.AddDays(-1);

			DateTime ret = h_et;
			// the day history is a strict minute containment set, so if we build FROM minutes we
			// need to make sure and include the stub.
			session.GetNextBeginEnd(h_et.AddSeconds(1), period.Id == PeriodType.Minute ? true : false, out h_bt, out h_et);
			// Walks forward keeping the last historical session end that is not after the live
			// session begin.
			while (h_et <= liveSessionBeginTime)
			{
				ret = h_et;
				session.GetNextBeginEnd(h_et.AddSeconds(1), period.Id == PeriodType.Minute ? true : false, out h_bt, out h_et);
			}
			return ret;
		}
		/// <summary>
		/// Primarily a static utility method used in the management of data series that involve
		/// multiple contract months in the request lookback period.
		/// </summary>
		/// <param name="instrument">The given contract month/pool series instrument.</param>
		/// <param name="requestFrom">The DateTime from which we wish to spot retrieve an instrument.</param>
		/// <param name="resolveContinousContract">If true, we need not concern ourselves with continous or back adjusted contract resolution.</param>
		/// <returns>The pool series instrument based upon the request date. This is not the same as the passed in instrument if more contract merging is required to span the given request date.</returns>
		internal static Instrument GetInstrumentByDate(Instrument instrument, DateTime requestFrom, bool resolveContinousContract)
		{
			if (instrument.MasterInstrument.InstrumentType != InstrumentType.Future)
				return instrument;

			// check for back adjusted continous contract
			if (!resolveContinousContract && instrument.Expiry == Globals.ContinousContractExpiry)
				return instrument;

			if (!resolveContinousContract && instrument.MasterInstrument.MergePolicy == MergePolicy.DoNotMerge)
				return instrument;

			DateTime fromContractDate = Globals.MinDate;
			DateTime pickDate = Globals.MinDate;
			DateTime expiryToUse = instrument.Expiry;
			bool updateMasterInstrumentRolloverOffsets = false;

			lock (instrument.MasterInstrument.RollOverCollection)
			{
				// Roll overs are walked in order, pickDate holding the contract month of the
				// latest roll over already passed; the loop stops at the first roll over past
				// requestFrom or past the expiry.
				foreach (RollOver r in instrument.MasterInstrument.RollOverCollection)
				{
					if (instrument.MasterInstrument.MergePolicy == MergePolicy.MergeBackAdjusted)
					{
						// if any offsets are uncalculated calculate
						if (r.Date <= DateTime.Now.Date && double.IsNaN(r.Offset))
						  updateMasterInstrumentRolloverOffsets = true;
					}
					// if we're trying to build a back adjusted series below don't go past its set expiry
					if (expiryToUse != Globals.ContinousContractExpiry && r.ContractMonth > expiryToUse)
					{
						fromContractDate = pickDate;
						break;
					}

					if (r.Date > requestFrom)
					{
						fromContractDate = pickDate;
						break;
					}
					pickDate = r.ContractMonth;
				}
			}

			if (updateMasterInstrumentRolloverOffsets)
				instrument.MasterInstrument.UpdateRolloverOffsets();

			// A minimum date means no earlier contract month is needed and the given instrument
			// covers the request.
			if (fromContractDate == Globals.MinDate)
				return instrument;

			Instrument requestFromInstrument = Instrument.GetObject(instrument.MasterInstrument.Name, instrument.MasterInstrument.InstrumentType, instrument.Exchange, fromContractDate, instrument.StrikePrice, instrument.Right);
			// Instruments not yet known are created and persisted with their object graph so later
			// lookups by the same key find them.
			if (requestFromInstrument == null)
			{
				// need to create new spot instrument
				requestFromInstrument = new Instrument(instrument.MasterInstrument, instrument.Exchange, fromContractDate, instrument.StrikePrice, instrument.Right);
				Db.Globals.Engine.StartTracking(requestFromInstrument, InitialState.Inserted);
				requestFromInstrument.MasterInstrument = instrument.MasterInstrument;
				Db.Globals.Engine.PersistChanges(requestFromInstrument, PersistDepth.ObjectGraph);
			}
			return requestFromInstrument;
		}
		/// <summary>
		/// Given a session bar time, this method returns the last bar in the series
		/// that should be considered part of that session bar. 
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		internal int GetLastBarFromSessionBar(DateTime time)
		{
			// The last bar of a session bar is the bar just before the next session bar's first
			// bar; the last session bar runs to the end of the series.
			int index = sessionBars.IndexOfKey(time);
			if (index < sessionBars.Count - 1)
				return (sessionBars.GetByIndex(index + 1) as Bar).firstBar - 1;
			return Count - 1;
		}
		/// <summary>
		/// Determines what datetime should be used to determined which
		/// contract month should be merged with the RolloverDate specified.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="rollOverDate"></param>
		/// <returns></returns>
		internal static DateTime GetMergeContractsCutTime(Session session, DateTime rollOverDate)
		{
			DateTime localTime = TimeZoneInfo.ConvertTime(rollOverDate, session.TimeZoneInfo, TimeZoneInfo.Local);
			// The search starts a week before the roll so at least one whole session before it is
			// found.
			DateTime localTimeBeforeRoll = localTime.AddDays(-7);
			DateTime bt = Globals.MinDate;
			DateTime et = Globals.MinDate;
			session.GetNextBeginEnd(localTimeBeforeRoll, true, out bt, out et);
			// Steps forward session by session until one ends after the roll time, and returns
			// that session's begin as the cut; one minute past each end avoids finding the same
			// session again.
			while (et <= localTime)
			{
				localTimeBeforeRoll = et.AddMinutes(1);
				session.GetNextBeginEnd(localTimeBeforeRoll, true, out bt, out et);
			}

			return bt;
		}

		/// <summary>
		/// This is a utility method that is used in management of multiple contract month data requests and pool series requests.
		/// </summary>
		/// <param name="period">The period.</param>
		/// <param name="barsBack">The back bars.</param>
		/// <param name="lastDate">The last date.</param>
		/// <param name="session">The session.</param>
		/// <param name="oldLookBackDays">The old look back days.</param>
		/// <returns></returns>
		internal static int GetNewLookBackDays(Period period, int barsBack, DateTime lastDate, Session session, int oldRetCount, int oldLookBackDays)
		{
			// With no earlier attempt, the bars type gives the first estimate.
			if (oldLookBackDays == 0)
				return BarsType.GetInstance(period).GetInitialLookBackDays(period, barsBack);

			if (BarsType.GetInstance(period).BuiltFrom == PeriodType.Day)
			{
				// determine the precentage of bars we're getting back in our request
				int barsPerDay = oldRetCount / Math.Max(1, oldLookBackDays); 
				// With no bars returned yet the previous lookback is simply doubled.
				int backDays = oldRetCount == 0 || barsPerDay == 0 ? 2 * oldLookBackDays : (int)((double)barsBack / (double)Math.Max(1, barsPerDay)) + 1;

				// setting tricky bits to work around weekend times, etc
				int dow = ((int)lastDate.DayOfWeek + 6) % 7; // make monday 0, sunday 6
				// Short lookbacks that reach back past Monday, or that start on a weekend, gain 3
				// days to cover the weekend.
				if ((backDays > dow || lastDate.DayOfWeek == DayOfWeek.Saturday || lastDate.DayOfWeek == DayOfWeek.Sunday) && backDays < 7)
					backDays += 3;
				else if (oldLookBackDays >= 7)
					backDays = (int)Math.Ceiling((double)backDays * 7d / 5d);

				return backDays;
			}
			// Series not built from days double the lookback on each retry.
			return 2 * oldLookBackDays;
		}
		/// <summary>
		/// Utility method used when state building pool series.
		/// </summary>
		/// <param name="instrument">The given contract month/pool series instrument.</param>
		/// <param name="date">The DateTime as a given roll over point.</param>
		/// <returns>Returns the date upon which the pool series resolves to a new contract month. This is later fettled in methods like GetPoolSeriesMergeCutTime.</returns>
		internal static DateTime GetNextRolloverDate(Instrument instrument, DateTime date)
		{
			if (instrument.MasterInstrument.InstrumentType != InstrumentType.Future)
				return Globals.MaxDate;

			// check for back adjusted continous contract
			if (instrument.Expiry == Globals.ContinousContractExpiry)
				return Globals.MaxDate;

			if (instrument.MasterInstrument.MergePolicy == MergePolicy.DoNotMerge)
				return Globals.MaxDate;

			lock (instrument.MasterInstrument.RollOverCollection)
			{
				foreach (RollOver r in instrument.MasterInstrument.RollOverCollection)
				{
					// The collection is taken in order, so the first roll over after date is the
					// next one.
					if (r.Date > date)
					{
						return r.Date;
					}
				}
			}
			return Globals.MaxDate;
		}
		/// <summary>
		/// Get the low price at the specified index (e.g. bar). 
		/// Using index value 0 represents the first bar. Using index value Count - 1 represents the last value.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>The value as a double type</returns>
		/// <remarks>
		/// This method is the preferred access method of retrieving bar data from a strategy or indicator.
		/// </remarks>
		public double GetLow(int index)
		{
			if (!UseMemBars)
				return (bars[index] as IBar).Low;
			else
				return memBars.is1TickSeries ? memBars.GetOpen(index) : memBars.GetLow(index);
		}
		/// <summary>
		/// Get the open price at the specified index (e.g. bar). 
		/// Using index value 0 represents the first bar. Using index value Count - 1 represents the last value.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>The value as a double type</returns>
		/// <remarks>
		/// This method is the preferred access method of retrieving bar data from a strategy or indicator.
		/// </remarks>
		public double GetOpen(int index)
		{
			if (!this.UseMemBars)
				return (this.bars[index] as IBar).Open;
			else
				return this.memBars.GetOpen(index);
		}
		/// <summary>
		/// This is a utility method that is used in management of multiple contract month data requests and pool series requests.
		/// </summary>
		/// <param name="instrument">The given contract month/pool series instrument.</param>
		/// <param name="sessionData">This is a value passed in by the methods that iniitate data series creation. The value MUST be set consistant with string values directly commited to the database.</param>
		/// <returns></returns>
		public static Session GetSession(Instrument instrument, string sessionData)
		{
			Session session = new Session();

			// An empty value or the instrument-settings marker both take the instrument's own
			// session.
			if (sessionData.Length == 0 || sessionData == Session.UseInstrumentSettings)
				return session = instrument.MasterInstrument.Session;

			// An unknown session template is logged and the instrument's session is used so the
			// chart still loads.
			if ((session = Session.String2Session(sessionData)) == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("A chart of '" + instrument.FullName + "' references the '" + sessionData + "' session template which no longer exists. VeltaLia will use the session template defined for this instrument instead.", LogLevel.Error));
				session = instrument.MasterInstrument.Session;
			}
			return session;
		}
		/// <summary>
		/// This will return the daily IBar at the correct datetime in memory.
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		internal Bar GetSessionBar(DateTime date)
		{
			return sessionBars[date] as Bar;
		}
		/// <summary>
		/// This method returns the IBar at the specified number of session bars prior to the current session bar in a daily timeframe.
		/// </summary>
		/// <param name="barsAgo">The number of trading days back we want to access.  (Ie: <font face= "Consolas">barsAgo = 1</font> is the last trading day not the current trading day).</param>
		/// <returns>
		/// This method returns the IBar at the specified number of session bars prior to the current session bar in a daily timeframe. 
		/// Using <font face= "Consolas">barsAgo = 1</font> will return the last session bar and not the current session bar.
		/// </returns>
		public IBar GetSessionBar(int barsAgo)
		{
			return GetDayBar(barsAgo);
		}
		/// <summary>
		/// This is a very costly method. !!Do not use in processing code.!!
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		internal DateTime GetSessionDate(DateTime time)
	    {
			// if implicit sessions of day and needed get next begin end reinitialized nextBeginTime may be MinDate...
			// A bar stamped at its end (time-compared in IsNewSession) belongs to the session it closes.
			Session.InSession(time, period, period.Id == PeriodType.Second || period.BasePeriodType == PeriodType.Second || barsType.BuiltFrom == PeriodType.Minute, barsType);

			// A minimum begin time means no session was set; intraday times then use the
			// one-second back-off so a midnight end stays on the prior day.
			if (Session.NextBeginTime == Globals.MinDate)
				return barsType.IsIntraday ? time.AddSeconds(-1).Date : time.Date;
			else
				return Session.NextBeginTime.Date;
		}
		/// <summary>
		/// This method is only used in edge primatives.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="timeLocal"></param>
		/// <returns></returns>
		public DateTime GetSessionDateFromLocal(Session session, DateTime timeLocal)
		{
			return GetTradingDayFromLocal(timeLocal);
		}

		/// <summary>
		/// This method returns an arraylist of input series both internal to an indicator/strategy and also plotted on the chart.
		/// It is expensive to call and should only be used in rendering code, not each on Bars() or Process() call.
		/// </summary>
		/// <value>The sorted bar color series.</value>
		internal ArrayList GetSortedBarColorSeries(ChartControl chartControl)
		{
			ArrayList arrayList = new ArrayList();

			foreach (ChartObject chartObject in indicatorChartObjectsCache)
				arrayList.Add(chartObject);

			ChartSeriesContainer container;

			foreach (StrategyBase strategy in chartControl.Strategies)
			{
				// Only enabled strategies without an exception whose primary series is these bars
				// are drawn with them.
				if (strategy.Enabled && !strategy.hadException && strategy.BarsArray.Length > 0 && strategy.BarsArray[0] == this)
				{
					container = new ChartSeriesContainer();
					container.strategy = strategy;
					arrayList.Add(container);
				}
			}

			arrayList.Sort(new Gui.Globals.ChartObjectComparer());
			return arrayList;
		}
		/// <summary>
		/// Get the instrument's tick size. For example, if the tick size is $0.25 the value 0.25 would be returned.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>The tick size returned as a double type.</returns>
		/// <remarks>
		/// This method is the preferred access method of retrieving the instrument's tick size from a strategy or indicator.
		/// </remarks>
		public double GetTickSize(int index)
		{
			return !UseMemBars ? instrument.MasterInstrument.TickSize : memBars.GetTickSize(index);
		}
		/// <summary>
		/// Get the containment time value at the specified index (e.g. bar). 
		/// Using index value 0 represents the first bar. Using index value Count - 1 represents the last value.
		/// </summary>
		/// <param name="barIndex"></param>
		/// <returns>The value as a DateTime type</returns>
		/// <remarks>
		/// This method is the preferred access method of retrieving bar data from a strategy or indicator.
		/// </remarks>
		public DateTime GetTime(int barIndex)
		{
			int count = this.Count;
			if (barIndex < 0) 
				throw new ArgumentException("Bar index needs to be greater/equal 0");
			
			// With no bars the series start time stands in; an index past the end returns the last
			// bar's time.
			if (count == 0)
				return this.From;
			else
				return barIndex >= count ? !this.UseMemBars ? (this.bars[count - 1] as IBar).Time : this.memBars.GetTime(count - 1) : !this.UseMemBars ? (this.bars[barIndex] as IBar).Time : this.memBars.GetTime(barIndex);
		}
		/// <summary>
		/// Useful for client/host chart applications for converting a bar idx to a UTC DateTime as we have events that happen across the tick boundry
		/// making normal indexing useless as it is masked by plot methods executing within a single pixel idx.
		/// </summary>
		/// <param name="chartControl"></param>
		/// <param name="barIndex"></param>
		/// <returns></returns>
		internal DateTime GetTimeByBarIdx(ChartControl chartControl, int barIndex)
		{
			// if out of bar range, estimate the time
			if (barIndex > Count - 1 && Count > 2)
			{
				// Past the last bar the time is extrapolated from the second-last bar's end by a
				// fixed estimated spacing per bar, through session gaps.
				int firstIdx = Count - 2;
				DateTime firstTime = GetTimeEnd(firstIdx); // use endtime as time is multiple bars apart and we're concerned about gaps closed in at the boundary 
				return firstTime.Add(chartControl.commonSession.GetGrossTimeDiff(firstTime, new TimeSpan(0, 0, (barIndex - firstIdx) * EstimatedFutureBarTimeDiff)));
			}
			else
				return GetTimeEnd(barIndex);
		}
		/// <summary>
		/// Useful for client/host chart applications for converting a bar idx to a UTC DateTime as we have events that happen across the tick boundry
		/// making normal indexing useless as it is masked by plot methods executing within a single pixel idx.
		/// </summary>
		/// <param name="chartControl"></param>
		/// <param name="idxDouble"></param>
		/// <returns></returns>
		internal DateTime GetTimeByBarIdxDouble(ChartControl chartControl, double idxDouble)
		{
			int barIndex = (int)idxDouble;

			DateTime firstTime = GetTimeByBarIdx(chartControl, barIndex);
			DateTime secondTime = GetTimeByBarIdx(chartControl, barIndex + 1);
			// The fraction of the index is weighted by net session time between the two bars and
			// then converted back to gross time, so a fraction falling over a session gap skips
			// the closed hours.
			TimeSpan timeDiff = chartControl.commonSession.GetNetTimeDiff(firstTime, secondTime.Subtract(firstTime)); // get net time dif an used it to weight 
			TimeSpan adjustedTimeDiff = chartControl.commonSession.GetGrossTimeDiff(firstTime, new TimeSpan(0, 0, 0, 0, (int)((idxDouble - barIndex) * timeDiff.TotalMilliseconds)));

			return firstTime.Add(adjustedTimeDiff);
		}

		/// <summary>
		/// Get the containment time end value at the specified index (e.g. bar). 
		/// </summary>
		/// <param name="barIndex"></param>
		/// <returns>The value as a DateTime type</returns>
		/// <remarks>
		/// This method is the preferred access method of retrieving bar data from a strategy or indicator.
		/// </remarks>
		public DateTime GetTimeEnd(int barIndex)
		{
			if (!barsType.IsIntraday)
			{
				if (Session.SessionsOfDay.Length == 0)
					return GetTime(barIndex);

				DateTime bt; 
				DateTime et;  
				DateTime time;
				DateTime prevET;

				// pre cache so locked oboe trim risk doesn't kick in
				while (barIndex >= index2DailyTime.Count)
					index2DailyTime.Add(Globals.MinDate);
				
				if ((DateTime)index2DailyTime[barIndex] == Globals.MinDate)
				{
					bt = Globals.MinDate;
					et = Globals.MinDate;
					prevET = Globals.MinDate;

					time = GetTime(barIndex);

					// this time value could be on a day the market is closed (if this is a daily series for instance):
					// IE: TimeLocal is Sat 23:00 7Jan2012 for a Forex VeltaLia Dailys SessionTemplate built on S,M,T,W,T,F,Sun-23:00-1
					// the the dailies built would include Sat data (this is a NT bug) where IB has correctly set the sun date into
					// the time component. we want the end time for this session to be the local time of
					// the end session of the next session in the SessionsOfDay for the instrument.
					// as a workaround for the build bug, we find the last valid date previous until the date computed returns as being in session, 
					if (!BarsType.IsIntraday && Session.SessionsOfDay.Length > 0)
						for (; !Session.InSession(time, Period, false); time = time.AddDays(-1)) ;

					// drop the kind of the time value
					if (time.Kind != DateTimeKind.Unspecified)
						time = new DateTime(time.Ticks);

					DateTime session = Globals.MinDate;
					DateTime localTime = TimeZoneInfo.ConvertTime(time, Session.TimeZoneInfo, TimeZoneInfo.Local);
					Session.GetNextBeginEnd(localTime, false, out bt, out et);
					Session.GetSessionDate(bt, false, out session, out prevET);
					// Moves forward session by session until the session date reaches the bar's
					// date, keeping that session's end as the bar end.
					while (session < time)
					{
						localTime = prevET.AddMinutes(1);  // break the containment for next profile
						Session.GetNextBeginEnd(localTime, false, out bt, out et);
						Session.GetSessionDate(bt, false, out session, out prevET);
					}

					index2DailyTime[barIndex] = prevET;
				}
				return (DateTime)index2DailyTime[barIndex];
			}
			// not daily
			return GetTime(barIndex);
		}
		/// <summary>
		/// This is a very costly method. !!Do not use in processing code.!!
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public DateTime GetTradingDayFromLocal(DateTime time)
		{
			return GetTradingDayFromLocal(Session, 
				BarsType.BuiltFrom == PeriodType.Day || BarsType.BuiltFrom == PeriodType.Minute || Period.Id == PeriodType.Second || Period.BasePeriodType == PeriodType.Second ? true : false, time);
		}
		/// <summary>
		/// Other than Bars data series mangement, this method should rarely if ever be used.
		/// !!It's called a lot - performance is critical!!
		/// </summary>
		/// <param name="session">Given anInstrument.Session instance for time conversion.</param>
		/// <param name="include60">True regardless in Bars data series management except in GetDayBar() for MinBuild==true && BarsPeriod=SecondBarsType for long gaps spanning short reqests i.e. in getting a years worth of dailies from seconds BarsPeriod data.</param>
		/// <param name="time">The local DateTime to convert.</param>
		/// <returns></returns>
		internal static DateTime GetTradingDayFromLocal(Session session, bool include60, DateTime time)
		{
			DateTime bt = Globals.MinDate;
			DateTime et = Globals.MinDate;
			session.GetNextBeginEnd(time, include60, out bt, out et);
			// One second before the session end is converted to the session's zone and its date
			// taken, so a session ending at midnight belongs to the day it closes.
			return TimeZoneInfo.ConvertTime(et.AddSeconds(-1), TimeZoneInfo.Local, session.TimeZoneInfo).Date;
		}
		/// <summary>
		/// Get the volume at the specified index (e.g. bar). 
		/// Using index value 0 represents the first bar. Using index value Count - 1 represents the last value.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>The volume returned as a long type</returns>
		/// <remarks>
		/// This method is the preferred access method of retrieving bar data from a strategy or indicator.
		/// </remarks>
		public long GetVolume(int index)
		{
			return !UseMemBars ? (bars[index] as IBar).Volume : memBars.GetVolume(index);
		}

		/// <summary>
		/// Returns the number of bars ago that the highest high was made from the 
		/// current bar.
		/// </summary>
		/// <param name="period">The number of bars to look back</param>
		/// <returns></returns>
		public int HighestBar(int period)
		{
			// An out-of-range current bar, including before any bar is processed, gives 0.
			if (currentBar < 0 || currentBar > Count - 1) return 0;

			int barsAgo = 0;
			double maxval = double.MinValue;
			
			// Looks back period bars plus the current one, clipped at the first bar; with equal
			// highs the most recent bar wins because only a strictly higher high replaces it.
			for (int lookback = 0; lookback <= Math.Min(currentBar, period); lookback++)
				if (GetHigh(currentBar - lookback) > maxval)
				{
					maxval = GetHigh(currentBar - lookback);
					barsAgo = lookback;
				}
			return barsAgo;
		}
		/// <summary>
		/// Get weather the specified index is the first bar of a session.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public bool IsFirstBarOfSession(int index)
		{
			return UseMemBars ? memBars.IsFirstBarOfSession(index) : (bars[index] as IBar).FirstBarOfSession;
		}
		/// <summary>
		/// Pool series bar containment and state building management logic. Reference the basic dates/assumptions below:
		/// 
		/// The following dates are assumed for proper pool series building:
		/// d is a date range of contracts
		/// whole is the entire active date range
		///|--d1--|--d2--|--d3--|--d4--|--d5--|--d6--|
		///|--------------------------------------------|
		///          |---now--|
		///          goodBt   goodEt
		///              badBt   badEt
		///          firstBt     firstEt      
		///               bt     et
		/// </summary>
		/// <param name="instrument">The given contract month/pool series instrument.</param>
		/// <param name="session">The given session for the pool sereies (the same for all contract months) as per the Cbi.Session.</param>
		/// <param name="firstSessionBegin">The first pool series session begin time for the given request/plot.</param>
		/// <param name="lastSessionEnd">The last pool series session end time for the given request/plot.</param>
		/// <returns>True if any date intersects the given samples. False if the date fails outside of any given sample.</returns>
		private static bool IsMergingContracts(Instrument instrument, Session session, DateTime firstSessionBegin, DateTime lastSessionEnd)
		{
			if (instrument.MasterInstrument.InstrumentType != InstrumentType.Future)
				return false;

			// check for back adjusted continous contract
			if (instrument.Expiry == Globals.ContinousContractExpiry)
				return false;

			if (instrument.MasterInstrument.MergePolicy == MergePolicy.DoNotMerge)
				return false;

			lock (instrument.MasterInstrument.RollOverCollection)
			{
				foreach (RollOver r in instrument.MasterInstrument.RollOverCollection)
				{
					DateTime mergeContractsCutTime = GetMergeContractsCutTime(session, r.Date);
					// return true if any date intersects the given samples
					if (mergeContractsCutTime > firstSessionBegin && mergeContractsCutTime < lastSessionEnd)  // goodBt = first session    
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// This method is used determine whether a new session bar needs to be constructed based on the time given.  This is a faster alternative to obtaining the session date each bar.  This method is primarily used for daily data series or data series defined using days.
		/// </summary>
		/// <param name="time"></param>
		/// <returns>Returns true if the given time requires a new session to be constructed, otherwise false.</returns>
		public bool IsNewSession(DateTime time)
		{
			return IsNewSession(time, false, false);
		}
		/// <summary>
		/// This method is used determine whether a new session bar needs to be constructed based on the time given.  This is a faster alternative to obtaining the session date each bar.  This method is primarily used for daily data series or data series defined using days.
		/// </summary>
		/// <param name="time"></param>
		/// <returns>Returns true if the given time requires a new session to be constructed, otherwise false.</returns>
		public bool IsNewSession(DateTime time, bool isRealtime)
		{
			return IsNewSession(time, false, isRealtime);
		}
		/// <summary>
		/// This method is used determine whether a new session bar needs to be constructed based on the time given.
		/// The session cache is set upon completion of this call if updateSessionCache == true and a new session is found. This method is extremely performance critical. 
		/// </summary>
		/// <param name="time"></param>
		/// <returns>Returns true if the given time requires a new session to be constructed, otherwise false.</returns>
		internal bool IsNewSession(DateTime time, bool updateSessionCache, bool isRealtime)
		{
			// in intraday always concerned about new sessions bc we care about time, not date in session context - check bt and et
			// in other series check next begin against date only as time is always fixed - passed time must be next day

			// NOTE: PERFORMANCE CRITICAL
			// minutes are mapped up by date
			// intraday period from seconds period bars type can be begin time/time comparison
			bool timeCompare = (
				Period.Id == PeriodType.Second								// base series not session dependent - i.e. minute data	
				|| this.Period.BasePeriodType == PeriodType.Second			// period is not a base series not session dependent but is built from the base series - i.e. 5 minute data	
				|| (this.BarsType.BuiltFrom == PeriodType.Minute && !isRealtime)	// minutes 1-many mapping - 45 minutes data feed three 15 minute bars for a given day
			) ? true : false;

			if (Count > 0)
			{
				// Time-compare series treat a time equal to the session end as still inside it, so
				// a bar stamped exactly at the close stays in the old session; other series need a
				// strictly earlier time.
				if (timeCompare && time <= this.actualSessionEnd)
					return false;
				else if (!timeCompare && time < this.actualSessionEnd)
					return false;
			}

			// be sure to recalc and/or clear tradingdays afterwards
			if (updateSessionCache)
			{
				if (this.barsType.IsIntraday)
				{
					if (this.Session.SessionsOfDay.Length > 0)
					{
						this.Session.InSession(time, this.Period, isRealtime, this.barsType);
						this.actualSessionBeginDate = GetSessionDate(time);
						this.actualSessionEnd = this.Session.NextEndTime;
					}
					else
					{
						// Without session templates the day runs midnight to midnight; subtracting
						// one second puts a bar stamped exactly at 00:00 on the day it closes,
						// e.g. 00:00 on the 6th maps to the 5th with end 00:00 on the 6th.
						this.actualSessionBeginDate = time.AddSeconds(-1).Date;
						this.actualSessionEnd = time.AddSeconds(-1).AddDays(1).Date;
					}
				}
				else // daily builds this way - setup cache
				{
					// Daily series set begin and end to the same date, so any later call with a
					// time at or past that date reports a new session.
					this.actualSessionBeginDate = time.Date;
					this.actualSessionEnd = this.actualSessionBeginDate;
				}
				this.actualSessionBar = GetSessionBar(this.actualSessionBeginDate);
				this.tradingDays.Clear();
			}
			return true;
		}

		/// <summary>
		/// Used to determine if the plot should happen given the active bars series, bar idx, and the plot sample point.
		/// </summary>
		/// <param name="barIdx"></param>
		/// <returns></returns>
		public bool IsValidPlot(int barIdx)
		{
			// An index equal to Count is still accepted, one past the last bar.
			return barIdx < 0 || barIdx > Count ? false : true;
		}
		#endregion
	}
}
