#region Using declarations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using static VeltaLia.Gui.Globals;
#endregion

namespace VeltaLia.Data
{
	#region Bars
	/// <summary />
	public partial class Bars : IDataSeries, IDisposable
	{
		/// <summary>
		/// Moves pooled series that may reload for this connection out of the pool, then queues a
		/// reload for each one. A series that is not reloaded but ends today is marked as
		/// subscribed, and so are its client series.
		/// </summary>
		internal static void DoReloadPoolBars(Connection connection, DateTime from, DateTime to, bool reloadOnReplay)
		{
			if (poolBars.Count == 0)
				return;

			ArrayList adds = new ArrayList();
			ArrayList barsToReload = new ArrayList();
			// On the UI thread a blocking wait would stop the message pump. So the lock is polled
			// every 10 ms while DoEvents keeps the form alive. Other threads simply block.
			if (Thread.CurrentThread == Globals.SynchronizeInvoke.TargetThread)
			{
				while (!Monitor.TryEnter(poolBars.SyncRoot))
				{
					Thread.Sleep(10);
					Application.DoEvents();
				}
			}
			else
				Monitor.Enter(poolBars.SyncRoot);

			try
			{
				// This lock nests inside the Monitor already held on the same SyncRoot, which is
				// legal because Monitor is re-entrant. It is released once here and once in the
				// finally.
				lock (poolBars.SyncRoot)
				{				
					foreach (Bars bar in poolBars)
					{
						if (bar.poolReloadOnConnect || reloadOnReplay)
						{
							if (Array.IndexOf(connection.InstrumentTypes, bar.Instrument.MasterInstrument.InstrumentType) >= 0)
							{
								// A reload is allowed under replay, when the last connection was
								// the one recorded in lastConnectionWasMR, or when the connection
								// offers bars of this period and market data type: Last uses the
								// Bars features, and Ask/Bid use the Quotes features.
								if (
									(Globals.ReplayConnection != null || bar.lastConnectionWasMR ||
									(
									// If live data, need to know the feature supporting intervals to determine we are allowed to reload historical:
									bar.Period.MarketDataType == MarketDataType.Last &&
										(
											(bar.Period.Id == PeriodType.Day && Array.IndexOf(connection.Features, Feature.BarsDaily) >= 0) ||
											(bar.Period.Id == PeriodType.Minute && Array.IndexOf(connection.Features, Feature.Bars1Minute) >= 0) ||
											(bar.Period.Id == PeriodType.Tick && Array.IndexOf(connection.Features, Feature.BarsTick) >= 0)
										)
									) || 
									(
									bar.Period.MarketDataType == MarketDataType.Ask || bar.Period.MarketDataType == MarketDataType.Bid) &&
										(
											(bar.Period.Id == PeriodType.Day && Array.IndexOf(connection.Features, Feature.QuotesDaily) >= 0) ||
											(bar.Period.Id == PeriodType.Minute && Array.IndexOf(connection.Features, Feature.Quotes1Minute) >= 0) ||
											(bar.Period.Id == PeriodType.Tick && Array.IndexOf(connection.Features, Feature.QuotesTick) >= 0)
										)
									)
								)
								{
									adds.Add(bar);
									barsToReload.Add(bar);
									// Reloaded series skip the subscription marking below, because
									// they are disposed after the lock is released.
									continue;
								}
							}
						}

						if (bar.To == DateTime.Now.Date)
						{
							bar.MarketDataSubscribed = true;
							lock (bar.clientBars)
							{
								foreach (Bars cBar in bar.clientBars)
									cBar.MarketDataSubscribed = true;
							}
						}
					}
				}

				// Removal happens after the foreach because changing poolBars while enumerating it
				// would throw.
				foreach (Bars bar in adds)
					poolBars.Remove(bar);
			}
			finally
			{
				Monitor.Exit(poolBars.SyncRoot);
			}

			// Reload and dispose run after the pool lock is released, so the queued BarsReloadNow
			// never waits on this lock. The reload is posted asynchronously to the synchronizing
			// thread.
			foreach (Bars bar in barsToReload)
			{
				Globals.SynchronizeInvoke.AsyncInvoke(
						new Connection.WorkerArgs2(BarsReloadNow),
						new object[] { bar.Instrument, BarsType.GetInstance(bar.Period).BuiltFrom });
				bar.Dispose();
			}
		}

		#region Methods
		#region Instance methods
		/// <summary>
		/// Dumps the bars to an ASCII format file.
		/// This file can be imported in other software such as Microsoft Excel
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="seperator">The seperator.</param>
		/// <param name="showProgress">if set to <c>true</c> [show progress].</param>
		/// <returns></returns>
		public bool Dump(string path, char seperator, bool showProgress)
		{
			// en-US formatting keeps '.' as the decimal mark whatever the local culture is, so the
			// chosen separator never clashes with the number format.
			CultureInfo culture = new CultureInfo("en-US");

			string delimiter = seperator.ToString();

			StreamWriter w = null;
			
			try
			{
				w = new StreamWriter(path);
			}
			catch (Exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to create file '" + path + "'", LogLevel.Error));
				return false;
			}

			if (showProgress)
			{
				// One progress step per 1000 bars. A series of 2500 bars gives 2 steps, and
				// progress calls are made at indexes 0, 1000 and 2000.
				Progress.Initialize(Count / 1000, false, null);
				Progress.Message = "Exporting data...";
			}

			DateTime maxDate = Globals.MinDate;
			DateTime timeSquare = Globals.MinDate;
			for (int idx = 0; idx < Count; idx++)
			{
				if (showProgress && idx % 1000 == 0)
				{
					Progress.PerformStep();
					Application.DoEvents();
				}

				DateTime time = GetTime(idx);

				// Daily and longer bars are written unchanged. Intraday times are converted from
				// local time to UTC only when time moves forward. A bar whose time is not later
				// than the maximum seen so far reuses the previous converted stamp, so output
				// times never go backwards.
				if (!barsType.IsIntraday)
					timeSquare = time;
				else if (time > maxDate)
				{
					timeSquare = TimeZoneInfo.ConvertTime(time, TimeZoneInfo.Local, TimeZoneInfo.Utc);
					maxDate = time;
				}
				// Day bars omit the time. 1-tick bars write only one price, because open, high,
				// low and close are the same. The line is date[
				// time];open[;high;low;close];volume.
				w.WriteLine(timeSquare.ToString("yyyyMMdd") + (Period.Id == PeriodType.Day ? "" : " " 
					+ timeSquare.ToString("HHmmss")) + delimiter + GetOpen(idx).ToString(culture)
					+ (Period.Id == PeriodType.Tick && Period.Value == 1 ? String.Empty 
						: delimiter + GetHigh(idx).ToString(culture) + delimiter + GetLow(idx).ToString(culture) + delimiter + GetClose(idx).ToString(culture)) + delimiter
					+ GetVolume(idx));
			}

			if (showProgress)
				Progress.Terminate();

			w.Close();

			return true;
		}

		internal int EstimatedFutureBarTimeDiff
		{
			get
			{
				// Returns 1 with no bars, which keeps callers that divide by this value away from
				// zero.
				if (Count < 1) 
					return 1;

				if (estimatedFutureBarTimeDiff > 0)
					return estimatedFutureBarTimeDiff;

				int timeDiff = Int32.MaxValue;
				int tDiff = 0;

				// For tick-like intraday types, the value is the average gap over the last 10
				// bars: (t[Count-1] - t[Count-10]) / 10. For example, 90 s across 10 bars gives 9
				// s. For other types, it is the smallest gap between neighbouring bars among the
				// last ten.
				if (barsType.BuiltFrom != PeriodType.Minute && Period.Id != PeriodType.Second && barsType.IsIntraday)
				{
					int idx0 = Math.Max(Count - 10, 1);
					int idx1 = Math.Max(Count - 1, 1);
					timeDiff = (int)Math.Max(1, GetTime(idx1).Subtract(GetTime(idx0)).TotalSeconds / ((idx1 - idx0) + 1));
				}
				else
				{
					for (int Idx = Math.Max(Count - 1, 1); Idx >= Math.Max(Count - 10, 1); Idx--)
					{
						tDiff = (int)Math.Max(1, GetTime(Idx).Subtract(GetTime(Idx - 1)).TotalSeconds);

						if (tDiff < timeDiff)
							timeDiff = tDiff;
					}
				}

				// The result is cached only once at least 10 bars exist. Shorter series recompute
				// it on every call.
				if (Count >= 10)
					estimatedFutureBarTimeDiff = timeDiff;

				return Math.Max(1, timeDiff);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this bars is the first bar of the session
		/// </summary>
		/// <value><c>true</c> if [first bar of session]; otherwise, <c>false</c>.</value>
		public bool FirstBarOfSession
		{
			get
			{
				if (!barsType.IsIntraday)
					return false;

				if (currentBar <= 0)
					return true;
				
				return IsFirstBarOfSession(currentBar);
			}
		}

		/// <summary>
		/// Gets or sets from date start of the bars.
		/// </summary>
		/// <value>From.</value>
		public DateTime From
		{
			get { return barsData.From; }
			set
			{
				barsData.From = value;
				// DaysBack follows From so the two stay consistent. For example, To = 10th and
				// From = 3rd at 12:00 gives 6.5 days, which floors to 6.
				barsData.DaysBack = (int) Math.Floor(barsData.To.Subtract(barsData.From).TotalDays);
			}
		}

		/// <summary>
		/// Gets the bar data at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>An IBar instance</returns>
		public IBar Get(int index)
		{
			if (!UseMemBars)
				return (IBar) bars[index];

			return new Bar (
				memBars.GetOpen(index) ,
				memBars.GetHigh(index) ,
				memBars.GetLow(index) ,
				memBars.GetClose(index),
				memBars.GetTime(index),
				memBars.GetVolume(index),
				memBars.IsFirstBarOfSession(index),
				-1);
		}

		/// <summary>
		/// Gets the bar index by a specific time
		/// </summary>
		/// <param name="time">The time.</param>
		/// <returns></returns>
		public int GetBar(DateTime time)
		{
			return GetBar(time, false);
		}

		/// <summary>
		/// Out-of-range times clamp to the first or last bar index. Returns -1 only for an empty
		/// series.
		/// </summary>
		internal int GetBar(DateTime time, bool isRealtime)
		{
			int bIdx;
			int bCount = Count;

			if (bCount == 0)
				return -1;

			// The time is smaller than the first bar
			if (time < GetTimeEnd(0))
				return 0;

			// The time is bigger than the latest bar
			if (time > GetTimeEnd(bCount - 1))
				return bCount - 1;

			Bar sessionBar = null;

			// Get the session bar containing the given time
			DateTime sessionDate1 = GetSessionDate(time);
			if (barsType.IsIntraday)
				sessionBar = GetSessionBar(sessionDate1);
			else
				sessionBar = GetSessionBar(time.Date);

			// When no session holds the time, it walks forward one day at a time up to To. It
			// returns the first bar of the next session, or the last bar if none is found.
			if (sessionBar == null)
			{
				do
				{
					// Get next session bar
					if (sessionDate1 <= To)
					{
						sessionDate1 = sessionDate1.AddDays(1);
						sessionBar = GetSessionBar(sessionDate1);
					}

					// A later session bar is available
					if (sessionBar != null)
						return sessionBar.firstBar;

				} while (sessionDate1 <= To);

				// Last bar
				return bCount - 1;
			}

			if (barsType.IsIntraday)
			{
				int lastBar = GetLastBarFromSessionBar(sessionDate1);
				// Searches within the session for the first bar whose time is later than the given
				// time. If none is found, the session's last bar is used.
				bIdx = GetFirstIdxWithHigherTimeRec(sessionBar.firstBar, lastBar, time, isRealtime, false, this.BarsType);
					
				if (bIdx > -1)
					return bIdx;
		
				return GetLastBarFromSessionBar(sessionDate1);
			}
			return sessionBar.firstBar;
		}

		internal int GetBarIdxByTime(ChartControl chartControl, DateTime time)
		{	
			// Times past the last bar are projected into future slots. The net session time from
			// the second-to-last bar is divided by the estimated bar spacing. For example, 300 s
			// at 60 s per bar gives fromBar + 5.
			if (Count > 2 && time > GetTimeEnd(Count - 1))
			{	
				int fromBar = Count - 2;
				DateTime from = GetTimeEnd(fromBar);
				
				int offset = (int) Math.Floor(chartControl.commonSession.GetNetTimeDiff(from, time.Subtract(from)).TotalSeconds / EstimatedFutureBarTimeDiff);
				return fromBar + offset;
			}
			return GetBar(time);
		}
		
		/// <summary>
		/// Returns a fractional index for the time by interpolating between neighbouring bar times.
		/// The Math.Max(1, ...) divisors avoid dividing by zero when two bars share a time.
		/// </summary>
		internal double GetBarIdxDoubleByTime(ChartControl chartControl, DateTime time)
		{
			int idx = GetBarIdxByTime(chartControl, time);
			
			if (Count == 0)
				return -1;
				
			if (idx != -1)
			{
				if (time < GetTimeEnd(0))
					return 0.0;
				
				DateTime idxTime = GetTimeByBarIdx(chartControl, idx);
				
				if (time > idxTime)
				{
					DateTime idxTimeNext = GetTimeByBarIdx(chartControl, idx + 1);

					return idx + (time.Subtract(idxTime).TotalSeconds / Math.Max(1, idxTimeNext.Subtract(idxTime).TotalSeconds));
				}
				else
				{
					DateTime barNextTime = idx == 0 ? GetTimeEnd(0) : GetTimeByBarIdx(chartControl, idx - 1);
					
					return Math.Max(0, idx - 1) + (time.Subtract(barNextTime).TotalSeconds / Math.Max(1, idxTime.Subtract(barNextTime).TotalSeconds));
				}
			}
	
			return -1;
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// Gets or sets whether to get cached bars only from provider.
		/// </summary>
		/// <value><c>true</c> if [get bars from provider]; otherwise, <c>false</c>.</value>
		public static bool GetBarsFromProvider
		{
			get 
			{ 
				// The setting is read lazily with double-checked locking. The values are -1 for
				// not loaded, 1 for true and 0 for false. If the stored config is missing or
				// unreadable, it defaults to true and writes that value back.
				if (getBarsFromProvider != -1)
					return getBarsFromProvider == 1;
	
				lock (typeof(Bars))
				{
					if (getBarsFromProvider == -1)
					{
						try
						{
							getBarsFromProvider = (bool) new ConfigDeserializer(new string[] { "Options", "GetBarsFromProvider" }, typeof(bool)).Deserialize() ? 1 : 0;
						}
						catch
						{
							getBarsFromProvider = 1;
							new ConfigSerializer(new string[] { "Options", "GetBarsFromProvider" }, getBarsFromProvider == 1).Serialize();
						}
					}

					return getBarsFromProvider == 1;
				}
			}
			set { getBarsFromProvider = value ? 1 : 0; }
		}

		/// <summary>
		/// Allows you to request a specific number of bars back. Dynamically determines correct historical request days to accommodate request
		/// </summary>
		/// <param name="instrument">Instrument requested</param>
		/// <param name="period">Bar period value requested</param>
		/// <param name="barsAgo">Number of bars back requested</param>
		/// <param name="lastDate">Last bar date to be requested</param>
		/// <param name="session">Market template requested</param>
		/// <param name="splitAdjusted">Requests theh historical data is adjusted for splits.</param>
		/// <param name="dividendAdjusted">Requests theh historical data is adjusted for dividends.</param>
		/// <param name="forceReloadFromProvider">Requests theh historical data is forced to be reloaded from provider.</param>
		/// <returns>An initialized Bars object populated with requested data</returns>
		public static Bars GetBarsAgo(Instrument instrument, Period period, int barsAgo, DateTime lastDate, Session pSession, bool splitAdjusted, bool dividendAdjusted, bool forceReloadFromProvider)
		{
			return GetBarsAgo(instrument, period, barsAgo, lastDate, pSession, splitAdjusted, dividendAdjusted, forceReloadFromProvider, false);
		}

		internal static Bars GetBarsAgo(Instrument instrument, Period period, int barsBack, DateTime lastDate, Session pSession, bool splitAdjusted, bool dividendAdjusted, bool forceReloadFromProvider, bool calculateContractOffset)
		{
			Bars bars = null;
			
			// Saftey-first with references. Providers are not allowed to modify the requested specifications.
			// Some like IB do this and it create nasty problems we try to protect against
			period					= (Period) period.Clone();
			pSession				= (Session) pSession.Clone();

			PeriodType type = BarsType.GetInstance(period).BuiltFrom;
			
			int lookBackDays		= 0;
			int lastBarCount		= -1;
			bool isBeyondMinDate	= false;
			
			string id = LockRequestForInstrument(instrument.FullName);
			
			try
			{
				lock (poolBars.SyncRoot)
				{		
					foreach (Bars poolBar in poolBars)
					{
						if (poolBar.Instrument.FullName != instrument.FullName || poolBar.SplitAdjusted != splitAdjusted || poolBar.DividendAdjusted != dividendAdjusted)
							continue;

						// A pooled series matches when it has the same period, or when it is the
						// period this type is built from. The pooled series must also have value
						// 1, the same session and the same market data type.
						if (poolBar.Period.Id != period.Id && 
							!(type == PeriodType.Day && poolBar.Period.Id == PeriodType.Day) && 
							!(type == PeriodType.Minute && poolBar.Period.Id == PeriodType.Minute) && 
							!(type == PeriodType.Tick && poolBar.Period.Id == PeriodType.Tick))
							continue;
						
						if (poolBar.Session.Session2String() != pSession.Session2String() 
							|| poolBar.Period.Value != 1
							|| poolBar.Period.MarketDataType != period.MarketDataType)
							continue;
					
						bars = new Bars(instrument, period, poolBar.From, poolBar.To, pSession, splitAdjusted, dividendAdjusted, false);
						bars.barsBack = barsBack;
						bars.CopyFrom(poolBar, Globals.MinDate);

						// The copy is trimmed to the bars before lastDate + 1 day and then cut
						// down to barsBack. If it is too short, it is disposed and the provider is
						// asked instead.
						if (bars.UseMemBars)
							bars.memBars.RemoveFromEnd(lastDate.AddDays(1));
						else
							bars.TrimEnd(lastDate.AddDays(1));
						
						if (bars.Count >= barsBack)
						{
							if (bars.UseMemBars)
								bars.memBars.RemoveFromBegin(barsBack);
							else
								bars.TrimStart(barsBack);

							poolBar.clientBars.Add(bars);
							bars.poolSource = poolBar;

							DateTime to = poolBar.To;
							
							if (to.Date == DateTime.Now.Date || Globals.ReplayConnection != null)
								bars.MarketDataSubscribed		= true;
							
							return bars;
						}
						else
							bars.Dispose();
					}	
				}
			}
			finally
			{
				// The per-instrument lock taken by LockRequestForInstrument is held only for the
				// pool search, not for the provider requests below.
				Monitor.Exit(id);
			}
			
			do
			{
				// Each pass widens the look-back based on the previous count. The loop stops once
				// enough bars arrive, or when it gives up.
				lookBackDays = GetNewLookBackDays(period, barsBack, lastDate, pSession, lookBackDays != 0 ? bars.Count : 0, lookBackDays);

				// Protect against Out of Range exception when doing DateTime calculations
				try
				{
					// The result is discarded. The call only checks whether lastDate minus
					// lookBackDays underflows DateTime.MinValue, and clamps to Globals.MinDate
					// when it does.
					lastDate.AddDays(-lookBackDays);
				}
				catch (ArgumentOutOfRangeException)
				{
					lookBackDays = (int) lastDate.Subtract(Globals.MinDate).TotalDays;
					isBeyondMinDate = true;
				}
				
				if (Globals.ReplayConnection != null)
				{
					// Under replay the request ends the day before replay start, so the first
					// replayed day is not loaded twice.
					lastDate = ((ReplayOptions) Globals.ReplayConnection.Options).From.AddDays(-1);		// Bars dates inclusive, From is already a bar we want
					bars = GetBars(instrument, period, lastDate.AddDays(-lookBackDays), lastDate, pSession, splitAdjusted, dividendAdjusted, forceReloadFromProvider,
						calculateContractOffset);
				}
				else
				{
					bars = GetBars(instrument, period, lastDate.AddDays(-lookBackDays), lastDate, pSession, splitAdjusted, dividendAdjusted, forceReloadFromProvider, 
						calculateContractOffset);
				}

				bars.barsBack = barsBack;
				
				if (bars.Count >= barsBack)
				{					
					if (bars.UseMemBars)
						bars.memBars.RemoveFromBegin(barsBack);
					else
						bars.TrimStart(barsBack);

					break;
				}
				else
				{
					// We have searched before but got no more bars. We assume every bar is available for the instrument through this provider but for some reason they just omit some.					
					if (lastBarCount == bars.Count && lookBackDays > Math.Max(10, BarsType.GetInstance(period).GetInitialLookBackDays(period, barsBack)) ||
						isBeyondMinDate || bars.errorCodeOnRequest != ErrorCode.NoError ||
						(bars.Count > 0 && bars.GetTime(0).Subtract(lastDate.AddDays(-lookBackDays)).TotalDays > 4))
					{
						if (bars.errorCodeOnRequest != ErrorCode.NoError)
							bars.errorCodeOnRequest = ErrorCode.NoError;
						break;
					}
					
					lastBarCount = bars.Count;
					bars.Dispose();
				}

				// Not optimized for speed but will always find its way.
			} while (true);
			
			return bars;
		}

		/// <summary>
		/// Gets an historical data series
		/// </summary>
		/// <param name="instrument">The instrument.</param>
		/// <param name="barsType">Type of the bars.</param>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		/// <param name="session">The session.</param>
		/// <param name="splitAdjusted">if set to <c>true</c> the data will be split adjusted.</param>
		/// <param name="dividendAdjusted">if set to <c>true</c> the data will be dividend adjusted.</param>
		/// <returns>A bars instance</returns>
		public static Bars GetBars(Instrument instrument, Period period, DateTime from, DateTime to, Session pSession, bool splitAdjusted, bool dividendAdjusted)
		{
			return GetBars(instrument, period, from, to, pSession, splitAdjusted, dividendAdjusted, false, false);
		}
		#endregion
		#endregion
	}
	#endregion
}
