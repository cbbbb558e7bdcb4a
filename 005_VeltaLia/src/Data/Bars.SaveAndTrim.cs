/*
 * Saves a Bars series to byte files and trims bars and their per-session entries from either end,
 * alongside small accessors, lazily loaded global options, and helper types for reload events,
 * provider requests and a MarketDataType property-grid converter. Save merges daily data with the
 * stored years and rewrites one file per calendar year; other data is chunked by day, by tick-file
 * time limit, or written whole, all under DataServer.syncBarsBytesFiles. The trim methods that
 * edit the bar list directly also remove date-keyed session bars, shift their firstBar indexes
 * when bars leave the front, and update From or To. TrimBarsOnSessionBeginEnd works out
 * session-aligned cut times, trims the end, then calls TrimBarsBeforeTime, which goes through
 * memBars or TrimStart depending on UseMemBars. Every trim clears index2DailyTime.
 */
#region Using declarations
using System;
using System.Collections;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using License = VeltaLia.Cbi.License;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Server;
#endregion

namespace VeltaLia.Data
{
	#region Public classes

	/// <summary>
	/// The Bars class provides access to price, volume, and time information for a particular Instrument.// <remarks>Use Bars to access market data related to price, volume and time.</remarks> 
	/// </summary>
	/// <seealso cref="VeltaLia.Cbi.Instrument"/>
	public partial class Bars : IDataSeries, IDisposable
	{
		#region Helper classes
		/// <summary>
		/// Orders Bars by barsData.Panel in ascending order; both arguments are cast to Bars, so
		/// anything else throws InvalidCastException.
		/// </summary>
		internal class CompareBarsByPanel : IComparer
		{
			public int Compare(object x, object y)
			{ return ((Bars)x).barsData.Panel.CompareTo(((Bars)y).barsData.Panel); }
		}
		#endregion

		#region Helper delegates
		internal delegate void ProcessEventArgsHandler(BarUpdateEventArgs eventArgs);
		#endregion

		#region Variables

		internal static ArrayList									barsRequests					= new ArrayList();
		internal static bool										cacheBars						= true;
		private  static int											dividendAdjust					= -1;
		private  static MergePolicy									mergePolicy						= MergePolicy.MergeBackAdjusted;
		private  static int											getBarsFromProvider				= -1;
		private	 static ArrayList									lockList						= new ArrayList();
		private	 static Hashtable									newPoolBarHashtable				= new Hashtable();
		internal static int											offsetCalcToleranceDays			= -4;
		/// <summary>
		/// Synchronized wrapper: single calls are thread-safe, but enumerating it still needs a
		/// lock on SyncRoot.
		/// </summary>
		internal static ArrayList									poolBars						= ArrayList.Synchronized(new ArrayList());
		private	 static ArrayList									poolBarsRequestKeys				= ArrayList.Synchronized(new ArrayList());
		internal static ArrayList									postponedBarUpdateEvents		= new ArrayList(1024);
		/// <summary>
		/// Tri-state cache for the SplitAdjust option: -1 means not yet read from config, 1 means
		/// true, 0 means false.
		/// </summary>
		private  static int											splitAdjust						= -1;
		internal static object[]									syncCacheFiles					= new object[0];
		/// <summary>
		/// Same tri-state scheme as splitAdjust, backing UseMemBarsGlobal.
		/// </summary>
		private  static int											useMemBarsGlobal				= -1;
		#endregion

		#region Save
		/// <summary>
		/// Writes the bars to disk through BarsBytes, deleting each target file before it is
		/// rewritten; an empty series writes nothing and creates no directory.
		/// </summary>
		internal void Save()
		{
			if(Globals.TraceSwitch.DataBase)
				Trace.WriteLine("(Db) Data.Bars.Save " + this.ToString());

			if(this.Count == 0)
				return;

			// The data directory is created under the same lock that later guards file writes, so
			// two saves cannot race on directory creation.
			lock(DataServer.syncBarsBytesFiles)
				if(!Directory.Exists(BarsBytes.GetDataDir(this.Period.Id, this.Instrument)))
					Directory.CreateDirectory(BarsBytes.GetDataDir(this.Period.Id, this.Instrument));

			// When the last bar is from today, recording of chart data is paused on the first
			// connection whose price feed is connected or lost, supports this instrument type and
			// market data, and is recording this instrument; marketData remembers that stream so
			// recording can resume after the save.
			MarketData marketData = null;
			if(this.Count > 0)
			{
				DateTime barsLastDate = GetTime(this.Count - 1);
				if(barsLastDate.Date == DateTime.Now.Date)
					foreach(Connection connection in (ConnectionCollection) Globals.Connections.Clone())
						if((connection.PriceStatus == ConnectionStatus.Connected || connection.PriceStatus == ConnectionStatus.ConnectionLost) &&
							Array.IndexOf(connection.InstrumentTypes, this.Instrument.MasterInstrument.InstrumentType) >= 0 &&
							Array.IndexOf(connection.Features, Feature.MarketData) >= 0 && connection.MarketDataStreams[this.Instrument].RecordingChartData)
						{
							(marketData = connection.MarketDataStreams[this.Instrument]).RecordingChartData = false;
							break;
						}
			}

			lock(DataServer.syncBarsBytesFiles)
			{
				// Daily data is rebuilt from the whole stored From-year to To-year range so that
				// each yearly file is complete, not just the part this series covers.
				if(this.Period.Id == PeriodType.Day)
				{
					// On daily data, we only save 1 file per instrument per year
					Bars bars = new Bars(Instrument, Period, new DateTime(this.From.Year, 1, 1), new DateTime(this.To.Year, 12, 31), false, false);
					int barsIndex = 0;
					Bars newBars = new Bars(Instrument, Period, new DateTime(this.From.Year, 1, 1), new DateTime(this.To.Year, 12, 31), false, false);
					newBars.omitFirstBars = true;

					// first, we load the data in front of the newly recorded data and copy it into a new bars object
					bars.Load();
					for(; barsIndex < bars.Count; barsIndex++)
					{
						// Stored bars dated before this series' first bar are kept; the first
						// stored bar on or after that date ends the copy, and barsIndex stays
						// there for the tail loop.
						if(bars.GetTime(barsIndex).Date >= this.GetTime(0).Date)
							break;
						else
							newBars.Add(bars.GetOpen(barsIndex), bars.GetHigh(barsIndex), bars.GetLow(barsIndex), bars.GetClose(barsIndex), bars.GetTime(barsIndex), bars.GetVolume(barsIndex), bars.GetTickSize(barsIndex), false);
					}

					// now we add the recorded data to the new bars object
					for(int i = 0; i < this.Count; i++)
						newBars.Add(this.GetOpen(i), this.GetHigh(i), this.GetLow(i), this.GetClose(i), this.GetTime(i), this.GetVolume(i), this.GetTickSize(i), false);

					// now we add the daily data at the end
					for(; barsIndex < bars.Count; barsIndex++)
					{
						// Stored bars that overlap this series' dates are skipped, so the new
						// values win; only stored bars after this series' last date are appended.
						if(bars.GetTime(barsIndex).Date > this.GetTime(this.Count - 1).Date)
							newBars.Add(bars.GetOpen(barsIndex), bars.GetHigh(barsIndex), bars.GetLow(barsIndex), bars.GetClose(barsIndex), bars.GetTime(barsIndex), bars.GetVolume(barsIndex), bars.GetTickSize(barsIndex), false);
					}

					int begin = 0;
					// Chunks newBars by calendar year: with bars on 2009-12-30, 2009-12-31 and
					// 2010-01-04, i=0 continues, i=1 writes indices 0..1 because the next bar is
					// in 2010, and i=2 writes index 2 as the last bar.
					for(int i = 0; i < newBars.Count; i++)
					{
						// we need to check if all data of this year have been added since we want one file per year
						if(i + 1 < newBars.Count && newBars.GetTime(i + 1).Year == newBars.GetTime(begin).Year)
							continue;

						// Each file is built with a period of the bars type's BuiltFrom with value
						// 1, so files hold the base data the series was built from.
						BarsBytes bytesData = new BarsBytes(new Period(this.barsType.BuiltFrom, 1, this.Period.MarketDataType), this.Instrument, true);
						for(int j = begin; j <= i; j++)
							bytesData.ToBytes(newBars.GetOpen(j), newBars.GetHigh(j), newBars.GetLow(j), newBars.GetClose(j), newBars.GetVolume(j), newBars.GetTime(j));

						// delete existing file(s)
						if(File.Exists(bytesData.GetFileName(bytesData.FirstTime)))
							File.Delete(bytesData.GetFileName(bytesData.FirstTime));
						// Under a server license a .zip copy of the same file name is also removed
						// so it cannot coexist with the new file.
						if(License.IsServer && File.Exists(bytesData.GetFileName(bytesData.FirstTime) + ".zip"))
							File.Delete(bytesData.GetFileName(bytesData.FirstTime) + ".zip");

						bytesData.Write();
						bytesData.Close();
						// The next chunk starts right after the one just written.
						begin = i + 1;
					}
				}
				else
				{
					// For non-daily data the cache is cleared from the first bar's date, except
					// under a server license or when caching is off.
					if(cacheBars && !License.IsServer && Count > 0)
						ClearCache(this.Instrument, this.Period, GetTime(0).Date);

					int		begin			= 0;
					// Globals.MinDate marks that no tick-file time limit has been computed for the
					// current chunk yet.
					DateTime	tickMaxTime		= Globals.MinDate;

					for(int i = 0; i < this.Count; i++)
					{
						// we keep writing ticks until we hit max size, indicated by MaxDate
						if(this.Period.Id == PeriodType.Tick && tickMaxTime == Globals.MinDate)
							tickMaxTime = BarsBytes.GetTickMaxTime(this.GetTime(begin));

						// A chunk continues while the next bar belongs with it: minute bars group
						// by day after subtracting one second, so a bar stamped 2010-01-05
						// 00:00:00 stays in the 2010-01-04 file; ticks group until the next tick
						// reaches the limit from GetTickMaxTime; every other period type never
						// breaks, so all bars go into one file.
						if(i + 1 < this.Count
							&& ((this.Period.Id == PeriodType.Minute && this.GetTime(i + 1).AddSeconds(-1).Date == this.GetTime(begin).Date)
							|| (this.Period.Id != PeriodType.Minute && this.Period.Id != PeriodType.Tick)
							|| (this.Period.Id == PeriodType.Tick && this.GetTime(i + 1) < tickMaxTime)))
							continue;

						BarsBytes bytesData = new BarsBytes(new Period(this.barsType.BuiltFrom, 1, this.Period.MarketDataType), this.Instrument, true);
						for(int j = begin; j <= i; j++)
							bytesData.ToBytes(this.GetOpen(j), this.GetHigh(j), this.GetLow(j), this.GetClose(j), this.GetVolume(j), this.GetTime(j));

						// delete existing file(s)
						if(File.Exists(bytesData.GetFileName(bytesData.FirstTime)))
							File.Delete(bytesData.GetFileName(bytesData.FirstTime));
						if(License.IsServer && File.Exists(bytesData.GetFileName(bytesData.FirstTime) + ".zip"))
							File.Delete(bytesData.GetFileName(bytesData.FirstTime) + ".zip");

						bytesData.Write();
						bytesData.Close();
						begin = i + 1;
						// Reset so the next tick chunk gets its own limit based on its first bar.
						tickMaxTime = Globals.MinDate;
					}
				}
			}
			// Turns chart-data recording back on for the stream paused above.
			if(marketData != null)
				marketData.RecordingChartData = true;
		}
		#endregion
				
		#region ScaleJustification
		public ScaleJustification ScaleJustification
		{
			get { return barsData.ScaleJustification; }
			set { barsData.ScaleJustification = value; }
		}
		#endregion

		#region SplitAdjust
		public static bool SplitAdjust
		{
			get
			{
				// Double-checked read: the fast path skips the lock once a value is cached, and
				// the check is repeated inside the lock so config is read only once.
				if(splitAdjust != -1)
					return splitAdjust == 1;

				lock(typeof(Bars))
				{
					if(splitAdjust == -1)
					{
						try
						{
							splitAdjust = (bool)new ConfigDeserializer(new string[] { "Options", "SplitAdjust" }, typeof(bool)).Deserialize() ? 1 : 0;
						}
						catch
						{
							// An unreadable or missing setting defaults to false and writes that
							// default back to config.
							splitAdjust = 0;
							new ConfigSerializer(new string[] { "Options", "SplitAdjust" }, splitAdjust == 1).Serialize();
						}
					}

					return splitAdjust == 1;
				}
			}

			set { splitAdjust = value ? 1 : 0; }
		}
		#endregion

		#region SplitAdjusted
		public bool SplitAdjusted
		{
			get { return splitAdjusted; }
			set { splitAdjusted = value; }
		}
		#endregion

		#region this
		/// <summary>
		/// Gets the close at the specified number of bars back in time
		/// </summary>
		public double this[int barsAgo] 
		{
			// barsAgo counts back from CurrentBar, so 0 gives the current bar's close and 1 the
			// one before it.
			get {return GetClose(this.CurrentBar - barsAgo);}
		}
		#endregion

		#region Session
		public Session Session
		{
			get
			{ return session; }
		}
		#endregion

		#region SessionBreak
		public bool SessionBreak
		{
			get { return FirstBarOfSession; }
		}
		#endregion

		#region SetSessionBar
		internal Bar SetSessionBar(DateTime date, double open, double high, double low, double close, DateTime time, long volume, int firstBar, bool firstBarOfSession, Bar bar)
		{
			// Intraday series get a new Bar carrying the session's values and first-bar index;
			// other series store the passed bar itself under the session date.
			Bar sBar = barsType.IsIntraday ? new Bar(open, high, low, close, time, volume, firstBarOfSession, firstBar) : bar;
			sessionBars[date] = sBar;
			return sBar;
		}
		#endregion

		#region TickCount
		public int TickCount
		{
			get { return tickCount; }
			set { tickCount = value; }
		}
		#endregion
		
		#region TimeLastBar
		public DateTime TimeLastBar { get { return timeLastBar; } }
		#endregion

		#region To
		public DateTime To
		{
			get
			{
				// For realtime series, To always moves to today's date; a day already seen in
				// rolledToDate is not counted again in ToRolledForwardDays. For example, To of Jan
				// 3 read on Jan 5 adds 2 and records Jan 5.
				if(realtime)
				{
					DateTime now = DateTime.Now;
					if(now.Date > barsData.To.Date)
					{
						if(!rolledToDate.Contains(DateTime.Now.Date))
						{
							rolledToDate.Add(DateTime.Now.Date);
							barsData.ToRolledForwardDays += (int)DateTime.Now.Date.Subtract(barsData.To.Date).TotalDays;
						}
					}
					barsData.To = DateTime.Now.Date;
				}
				return barsData.To;
			}
			set { barsData.To = value; }
		}
		#endregion

		#region ToRolledForwardDays
		public int ToRolledForwardDays
		{ get { return barsData.ToRolledForwardDays; } }
		#endregion

		#region ToString
		public override string ToString()
		{
			return
				"instrument='" + instrument.FullName + "'" +
				" from='" + this.From.ToString(this.From == this.From.Date ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss") + "'" +
				" to='" + this.To.ToString(this.To == this.To.Date ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss") + "'" +
				" period=" + this.Period.ToString() +
				" splitAdjusted=" + this.splitAdjusted +
				" dividendAdjusted=" + this.dividendAdjusted +
				" bars=" + this.Count;
		}
		#endregion

		#region TotalTicks
		public int TotalTicks
		{
			get { return totalTicks; }
			set { totalTicks = value; }
		}
		#endregion

		#region TrimBarsBeforeTime
		private void TrimBarsBeforeTime(DateTime time)
		{
			int trimbarsAgo = 0;
			DateTime barTime = Globals.MinDate;

			// When inclusive, bars stamped exactly at the cut time are also removed; otherwise
			// only bars strictly earlier than it go.
			bool trimInclusive = this.BarsType.BuiltFrom == PeriodType.Minute
				|| this.Period.Id == PeriodType.Second
				|| this.Period.BasePeriodType == PeriodType.Second;

			// Counts leading bars to drop: with bars at 9:00, 9:01, 9:02 and time 9:01, inclusive
			// mode counts 2 and keeps one bar, exclusive mode counts 1 and keeps two.
			for(int i = 0; i < this.Count; i++)
			{
				barTime = this.GetTime(i);
				if(trimInclusive ? barTime > time : barTime >= time)
					break;
				trimbarsAgo++;
			}

			if(trimbarsAgo > 0)
			{
				// Both paths receive the number of bars to keep, counted from the end, not the
				// number to remove.
				if(UseMemBars)
					this.memBars.RemoveFromBegin(this.Count - trimbarsAgo);
				else
					TrimStart(Count - trimbarsAgo);
			}
			this.index2DailyTime.Clear();
		}
		#endregion

		#region TrimBarsOnSessionBeginEnd
		internal static void TrimBarsOnSessionBeginEnd(Bars bars, DateTime previousMergeCutTime, DateTime mergeContractsCutTime, DateTime trimFirstDate, DateTime trimLastDate, DateTime liveSessionBeginTime)
		{					
			DateTime mergeBackCutTime						= Globals.MinDate;
			DateTime skipBars								= Globals.MinDate;

			// Only intraday series with at least one session of day are trimmed; otherwise only
			// index2DailyTime is cleared.
			if(BarsType.GetInstance(bars.Period).IsIntraday && bars.Session != null && bars.Session.SessionsOfDay.Length > 0)
			{
				DateTime sessionNextBeginTime					= Globals.MinDate;
				DateTime sessionNextEndTime						= Globals.MinDate;

				bars.Session.GetNextBeginEnd(trimFirstDate, bars.Period.Id == PeriodType.Minute, out sessionNextBeginTime, out sessionNextEndTime);
				// The front cut is the session begin that GetNextBeginEnd returns for
				// trimFirstDate.
				mergeBackCutTime = sessionNextBeginTime;

				bars.Session.GetNextBeginEnd(trimLastDate, bars.Period.Id == PeriodType.Minute, out sessionNextBeginTime, out sessionNextEndTime);
				// A session ending on a later date than it begins crosses midnight, so the lookup
				// is repeated from the last second of trimLastDate.
				if(sessionNextEndTime.Date > sessionNextBeginTime.Date)
					bars.Session.GetNextBeginEnd(trimLastDate.AddDays(1).AddSeconds(-1), bars.Period.Id == PeriodType.Minute, out sessionNextBeginTime, out sessionNextEndTime);

				DateTime oldSessionNextEndTime;
				// Steps through following sessions, keeping the end of the previous one, until a
				// session begins after trimLastDate's date or ends after the live session's begin;
				// oldSessionNextEndTime then holds the last session end to keep.
				while(true)
				{
					oldSessionNextEndTime = sessionNextEndTime;
					bars.Session.GetNextBeginEnd(sessionNextEndTime.AddSeconds(1), bars.Period.Id == PeriodType.Minute, out sessionNextBeginTime, out sessionNextEndTime);
					if(sessionNextBeginTime.Date > trimLastDate.Date)
						break;

					if(liveSessionBeginTime != Globals.MinDate && sessionNextEndTime > liveSessionBeginTime)
						break;
				}
				sessionNextEndTime = oldSessionNextEndTime;

				skipBars = sessionNextEndTime;

				bool trimInclusive = bars.BarsType.BuiltFrom == PeriodType.Minute
					|| bars.Period.Id == PeriodType.Second
					|| bars.Period.BasePeriodType == PeriodType.Second;

				DateTime cutDate = Globals.MinDate;
				// A live session that begins on or before the last kept session's date moves the
				// cut back to that begin time; inclusive mode adds one second so a bar stamped
				// exactly at the cut time survives the end trim.
				if(liveSessionBeginTime != Globals.MinDate && liveSessionBeginTime.Date <= skipBars.Date)
					cutDate = trimInclusive ? liveSessionBeginTime.AddSeconds(1) : liveSessionBeginTime;
				else
					cutDate = trimInclusive ? skipBars.AddSeconds(1) : skipBars;

				// A set mergeContractsCutTime takes precedence and always trims through memBars,
				// whatever UseMemBars says.
				if(mergeContractsCutTime != Globals.MinDate)
					bars.memBars.RemoveFromEnd(mergeContractsCutTime.AddSeconds(trimInclusive ? 1 : 0));
				else if(cutDate != Globals.MinDate)
				{
					if(bars.UseMemBars)
						bars.memBars.RemoveFromEnd(cutDate);
					else
						bars.TrimEndIntraday(cutDate);
				}

				// Globals.MaxDate means no previous merge cut, so the front is trimmed at the
				// session begin found for trimFirstDate.
				if(previousMergeCutTime != Globals.MaxDate)
					bars.TrimBarsBeforeTime(previousMergeCutTime);
				else
					bars.TrimBarsBeforeTime(mergeBackCutTime);
			}

			bars.index2DailyTime.Clear();
		}
		#endregion

		#region TrimEnd
		public void TrimEnd(DateTime dateFirstBarToRemove)
		{
			// Nothing happens on an empty series or when the cut date lies after To.
			if(this.Count == 0 || Count == 0 || dateFirstBarToRemove.Date > this.To)
				return;

			lock(this)
			{
				// remove session bars
				ArrayList dateList = new ArrayList();
				// Walks back from To collecting session dates on or after the cut; the first
				// session date before the cut stops the walk, since earlier ones stay.
				for(DateTime date = this.To; date >= this.From; date = date.AddDays(-1))
				{
					if(GetSessionBar(date) != null)
					{
						if(date < dateFirstBarToRemove)
							break;
						dateList.Add(date);
					}
				}

				foreach(DateTime date in dateList)
					RemoveSessionBar(date);
				
				// remove bars
				int numBarsBefore = this.Count;

				// Bars are removed from the end while their time is at or after
				// dateFirstBarToRemove.
				while(this.Count - 1 >= 0)
				{
					if(this.GetTime(this.Count - 1) < dateFirstBarToRemove)
						break;
					this.bars.RemoveAt(this.Count - 1);
				}

				if(this.Count == 0)
					ClearSessionBars();

				// reset some parameters
				if(numBarsBefore != this.Count)
				{
					// After any removal the tick and day counters restart at the period value.
					this.tickCount	= this.period.Value;
					this.dayCount	= this.period.Value;
				}

				// reset some parameters
				if(this.Count > 0)
				{
					this.timeLastBar = this.GetTime(this.Count - 1);
					// To becomes the date of the last remaining bar, dropping its time of day.
					this.To = this.TimeLastBar.Date;
				}

				// The session markers are cleared and then rebuilt by IsNewSession from the last
				// remaining bar's time.
				this.actualSessionBeginDate	= Globals.MinDate;
				this.actualSessionEnd		= Globals.MinDate;

				if(this.Count > 0)
					IsNewSession(this.GetTime(this.Count - 1), true, false);

				this.index2DailyTime.Clear();
			}
		}
		#endregion

		#region TrimEndIntraday
		// this is different from trimend because there is not matching bars index and daily date in intraday data, for example we can have lines printed for dates we don't have data for.
		// suppose we have bars for 1/1,1/2 and want to have the data trimmed at 1:30pm on 1/3, then we would also
		// need to remove the bar for 1/2 even though it is quite valid because there are no bars for 1/3
		internal void TrimEndIntraday(DateTime firstToRemoveBarTime)
		{
			if(this.Count == 0 || firstToRemoveBarTime.Date > this.To)
				return;

			lock(this)
			{
				// remove session bars
				ArrayList dateList = new ArrayList();
				for(DateTime date = this.To; date >= this.From; date = date.AddDays(-1))
				{
					if(GetSessionBar(date) != null)
					{
						// Unlike TrimEnd this compares the session date with the full cut time, so
						// a session dated at midnight of the cut day is kept here and checked
						// again after the bars are removed.
						if(date <= firstToRemoveBarTime)
							break;
						dateList.Add(date);
					}
				}
				foreach(DateTime date in dateList)
					RemoveSessionBar(date);
				
				// remove bars
				int numBarsBefore = this.Count;

				while(this.Count - 1 >= 0)
				{
					if(this.GetTime(this.Count - 1) < firstToRemoveBarTime)
						break;
					this.bars.RemoveAt(this.Count - 1);
				}

				// it is possible that we lost some of the later dates by removing the bars in the code above (e.g. if our first bar on 1/3 was at 14:00 and we want to delete after 13:30)
				// we kept a session bar for 1/3 because there are still some bars for 1/2, so we need to remove this since we have orphaned and useless session bar entries
				if(this.Count == 0)
					ClearSessionBars();
				else if(this.Count > 0)
				{
					// If the cut day's session now starts after the last bar index of the last
					// remaining bar's session, it has no bars left and is removed.
					DateTime sessionFirstToRemove	= this.GetSessionDate(this.GetTime(this.Count - 1));
					DateTime sessionCut				= this.GetSessionDate(firstToRemoveBarTime);
					
					Bar sessCut = GetSessionBar(sessionCut);
					if(sessCut != null && sessCut.firstBar > GetLastBarFromSessionBar(sessionFirstToRemove))
						RemoveSessionBar(sessionCut);
				}

				// reset some parameters
				if(numBarsBefore != this.Count)
				{
					this.tickCount	= this.period.Value;
					this.dayCount	= this.period.Value;
				}

				// reset some parameters
				if(this.Count  > 0)
					this.To = this.timeLastBar = this.GetTime(this.Count - 1);

				this.index2DailyTime.Clear();
			}
		}
		#endregion

		#region TrimStart
		/// <summary>
		/// barsAgo is the number of bars kept at the end; with Count 10 and barsAgo 4, indices 0..5
		/// are removed, session firstBar indexes drop by 6 (floored at 0), and a barsAgo of Count
		/// or more does nothing.
		/// </summary>
		internal void TrimStart(int barsAgo)
		{
			if(barsAgo >= Count) return;

			lock(this)
			{
				// trim start by barsago and remove session bars
				DateTime clearDate	= GetSessionDate(GetTime(Count-1-barsAgo));

				// Removes session bars dated before the session of the last removed bar; that
				// session stays because it may still own kept bars.
				for(DateTime date = this.From; date <= this.To; date = date.AddDays(1))
				{
					if(GetSessionBar(date) != null)
					{
						if(date >= clearDate)
							break;
						RemoveSessionBar(date);
					}						
				}

				// update session 'firstbar' indexes
				for(DateTime date = this.From; date <= this.To; date = date.AddDays(1))
				{
					Bar sBar = GetSessionBar(date);
					if(sBar != null)
						sBar.firstBar = Math.Max(0, sBar.firstBar - (Count - barsAgo));			
				}

				this.bars.RemoveRange(0, this.Count - barsAgo);

				if(this.Count > 0)
				{
					// After removal, any session dated before the first remaining bar's session is
					// dropped as well.
					for(DateTime date = this.From; date <= this.To; date = date.AddDays(1))
					{
						if(this.GetSessionBar(date) != null)
						{
							if(date >= this.GetSessionDate(GetTime(0)))
								break;
							RemoveSessionBar(date);
						}
					}
				}

				// From becomes the first remaining bar's date, or Globals.MinDate if nothing is
				// left.
				this.From = Count == 0 ? Globals.MinDate : GetTime(0).Date;

				this.index2DailyTime.Clear();
			}
		}

		/// <summary>
		/// Drops whole sessions before dateFirstBar: with sessions 1/2 holding bars 0..4 and 1/3
		/// holding 5..9, a cut at 1/3 removes the 1/2 session, shifts 1/3's firstBar from 5 to 0
		/// and removes 5 bars.
		/// </summary>
		internal void TrimStart(DateTime dateFirstBar)
		{
			// Nothing happens on an empty series or when the cut date is on or before From.
			if(this.Count == 0 || dateFirstBar.Date <= this.From)
				return;

			lock(this)
			{
				DateTime dateOfBarBeforeFirst = Globals.MinDate;

				// remove session bars
				ArrayList dateList = new ArrayList();
				for(DateTime date = this.From; date <= this.To; date = date.AddDays(1))
				{
					if(GetSessionBar(date) != null)
					{
						if(date >= dateFirstBar)
							break;

						dateList.Add(date);
						// Tracks the latest removed session; its last bar index plus one is the
						// count of bars to remove.
						dateOfBarBeforeFirst = date;
					}
				}
				foreach(DateTime date in dateList)
					RemoveSessionBar(date);
				
				// update session 'firstbar' indexes
				int indexFirstBar = GetLastBarFromSessionBar(dateOfBarBeforeFirst) + 1;
				for(DateTime date = this.From; date <= this.To; date = date.AddDays(1))
				{
					Bar sBar = GetSessionBar(date);
					if(sBar != null)
						sBar.firstBar -= indexFirstBar;
				}

				// remove bars
				this.bars.RemoveRange(0, indexFirstBar);

				// From takes the requested date even when the first remaining bar is later.
				this.From = dateFirstBar.Date;

				this.index2DailyTime.Clear();
			}
		}
		#endregion

		#region UseMemBars
		public bool UseMemBars
		{
			get { return useMemBars; }
			set { useMemBars = value; }
		}
		#endregion

		#region UseMemBarsGlobal
		public static bool UseMemBarsGlobal
		{
			get
			{
				if(useMemBarsGlobal != -1)
					return useMemBarsGlobal == 1;

				lock(typeof(Bars))
				{
					if(useMemBarsGlobal == -1)
					{
						try
						{
							useMemBarsGlobal = (bool)new ConfigDeserializer(new string[] { "Options", "UseMemBars" }, typeof(bool)).Deserialize() ? 1 : 0;
						}
						catch
						{
							// Unlike SplitAdjust, an unreadable setting defaults to true and
							// writes that default back.
							useMemBarsGlobal = 1;
							new ConfigSerializer(new string[] { "Options", "UseMemBars" }, useMemBarsGlobal == 1).Serialize();
						}
					}

					
					return useMemBarsGlobal == 1;
				}
			}

			set { useMemBarsGlobal = value ? 1 : 0; }
		}
		#endregion

		#region ZOrder
		internal int ZOrder
		{
			get { return barsData.ZOrder; }
			set { barsData.ZOrder = value; }
		}
		#endregion
	}
	#endregion

	#region BarsReloadEventArgs
	/// <summary>
	/// Carries the instrument and the period type that its bars are built from; both are set only
	/// through the internal constructor.
	/// </summary>
	public class BarsReloadEventArgs : EventArgs
	{
		#region Variables
		private Instrument	instrument;
		private PeriodType	buildFromPeriodType;
		#endregion
		
		#region Properties
		public Instrument Instrument
		{
			get { return instrument; }
		}

		public PeriodType BuildFromPeriodType
		{
			get { return buildFromPeriodType; }
		}
		#endregion

		internal BarsReloadEventArgs(Instrument instrument, PeriodType buildFromPeriodType)
		{
			this.buildFromPeriodType	= buildFromPeriodType;
			this.instrument				= instrument;
		}
	}
	#endregion

	#region BarsRequest
	/// <summary>
	/// Links a connection with two Bars objects, adapterBars and bars, with no behaviour of its
	/// own.
	/// </summary>
	internal class BarsRequest
	{
		#region Variables
		internal Bars		adapterBars;
		internal Connection	connection;
		internal Bars		bars;
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		internal string		sessionInfo	= string.Empty;
		#endregion

		internal BarsRequest(Connection connection, Bars adapterBars, Bars bars)
		{
			this.adapterBars	= adapterBars;
			this.connection		= connection;
			this.bars			= bars;
		}
	}
	#endregion
	
	#region MarketDataTypeConverter
	/// <summary>
	/// Offers Ask, Bid and Last as an exclusive list of standard values for MarketDataType
	/// properties, so a property grid shows them as a fixed drop-down.
	/// </summary>
	public class MarketDataTypeConverter : TypeConverter
	{
		private class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{ return ((MarketDataType)x).CompareTo((MarketDataType)y); }
		}
		ArrayList marketDataTypes = new ArrayList();
		public MarketDataTypeConverter()
		{
			marketDataTypes.Add(MarketDataType.Ask);
			marketDataTypes.Add(MarketDataType.Bid);
			marketDataTypes.Add(MarketDataType.Last);
		}
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if(sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if(destType == typeof(MarketDataType))
				return true;
			return base.CanConvertTo(context, destType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if(value is string)
			{
				// Matching is exact and case-sensitive; any other string or value type falls
				// through to the base converter.
				if((string)value == "Ask")
					return MarketDataType.Ask;
				if((string)value == "Bid")
					return MarketDataType.Bid;
				if((string)value == "Last")
					return MarketDataType.Last;
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if(value is MarketDataType)
				value.ToString();
			// Conversion is left to the base TypeConverter, which for a string target returns the
			// value's ToString.
			return base.ConvertTo (context, culture, value, destType);
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Without a descriptor context no standard values are offered.
			if(context == null)
				return null;

			return new TypeConverter.StandardValuesCollection(marketDataTypes);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{ return true; }

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{ return true; }
	}
	#endregion
}
