using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Data
{
	/// <summary>
	/// An ordered collection of bars.
	/// </summary>
	public partial class Bars : IDataSeries, IDisposable
	{
		/// <summary>
		/// Lock all requests for a particular instrument
		/// </summary>
		private static string LockRequestForInstrument(string instrumentName)
		{
			// Returns the lock object still held; the caller must release it with Monitor.Exit on
			// the same thread.
			string lockObject = null;

			lock (lockList)
			{
				if (lockList.Contains(instrumentName) == false)
				{
					lockList.Add(instrumentName);
				}

				// The string instance stored in lockList is returned rather than the argument, so
				// every caller locks the same object for an instrument name even when the strings
				// passed in are different instances.
				lockObject = (string) lockList[lockList.IndexOf(instrumentName)];
			}

			// On the UI thread a blocking Monitor.Enter would stop message processing; polling
			// with TryEnter and DoEvents keeps the form responsive while another thread holds the
			// instrument lock, at the cost of letting re-entrant UI events run during the wait.
			if (Thread.CurrentThread == Globals.SynchronizeInvoke.TargetThread)
			{
				while (Monitor.TryEnter(lockObject) == false)
				{
					Thread.Sleep(10);
					Application.DoEvents();
				}
			}
			else
				Monitor.Enter(lockObject);

			return lockObject;
		}

		/// <summary>
		/// Returns the bar number at the lowest price this <see cref="Bars"/> object.
		/// </summary>
		public int LowestBar(int period)
		{
			int found = 0;
			double nr = double.MaxValue;

			// An out-of-range current bar yields offset 0 instead of throwing.
			if (currentBar < 0 || currentBar > Count - 1)
				return 0;

			// Looks back at most period bars but never before bar 0; the result is an offset back
			// from CurrentBar, not an absolute index. Example: currentBar 3, period 10 checks
			// offsets 0 to 3. Ties keep the newest bar because only a strictly lower low replaces
			// it.
			for (int idx = 0; idx <= Math.Min(currentBar, period); idx++)
			{
				if (GetLow(CurrentBar - idx) < nr)
				{
					nr = GetLow(CurrentBar - idx);
					found = idx;
				}
			}
			return found;
		}

		/// <summary>
		/// Gets the market data streams is associated with this <see cref="Bars"/> object.
		/// </summary>
		public MarketData MarketData
		{
			get { return marketData; }
		}

		/// <summary>
		/// Gets whether market data subscription is enabled for the bar collection.
		/// </summary>
		public bool MarketDataSubscribed
		{
			// A lost connection still counts as subscribed, so a temporary drop does not tear down
			// the event wiring.
			get { return marketData != null && (marketData.Connection.PriceStatus == ConnectionStatus.Connected || marketData.Connection.PriceStatus == ConnectionStatus.ConnectionLost); }
			set
			{
				if (value && MarketDataSubscribed)
					return;
				if (!value && !MarketDataSubscribed)
					return;

				MarketData currentMarketData = marketData;

				if (value && !MarketDataSubscribed)
				{
					// when market data subscription is about to change from off to on, we first 
					// clean up any old marketData object we may have laying around
					if (currentMarketData != null)
					{
						// The daily bar accumulators belong to the old stream; they are reset
						// before unsubscribing so values from the previous feed are not mixed into
						// the new one.
						ResetTodaysDailyBar();
						currentMarketData.MarketDataItem -= OnMarketData;
						currentMarketData.ReplayReset -= OnReplayReset;
					}
					marketData = currentMarketData = null;

					// get a MarketData object, if already there in Globals will be reused.
					Connection connection = null;
					lock (Globals.Connections)
						foreach (Connection c in Globals.Connections)
						{
							// The first connection in Globals.Connections that is up, offers
							// market data and supports this instrument type wins; list order
							// decides between several candidates.
							if ((c.PriceStatus == ConnectionStatus.Connected || c.PriceStatus == ConnectionStatus.ConnectionLost) 
									&& Array.IndexOf(c.Features, Feature.MarketData) >= 0
									&& Array.IndexOf(c.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) >= 0)
							{
								connection = c;
								break;
							}
						}
					// With no usable connection the setter leaves marketData null, so the property
					// keeps reading false.
					if (connection == null)
						return;

					marketData = currentMarketData = connection.MarketDataStreams[Instrument];

					// When joining a replay stream that is already running, buffered data is first
					// synced into these bars so they do not miss what was played before the
					// subscription.
					if (currentMarketData.Running && connection.Options.Provider == Provider.Replay && currentMarketData.marketDataBuf != null)
						currentMarketData.marketDataBuf.SyncBars(this);

					// reinit the objects that are missing
					currentMarketData.Connection.ConnectionStatus += OnConnectionStatus;
					currentMarketData.ReplayReset += OnReplayReset;
					currentMarketData.MarketDataItem += OnMarketData;
					currentMarketData.RecordingChartData = true;
					// Replay data is not treated as realtime.
					realtime = (connection.Options.Provider != Provider.Replay);
				}
				else if (!value && currentMarketData != null)
				{
					currentMarketData.Connection.ConnectionStatus -= OnConnectionStatus;
					currentMarketData.MarketDataItem -= OnMarketData;
					currentMarketData.ReplayReset -= OnReplayReset;
					marketData = currentMarketData = null;
				}
			}
		}

		/// <summary>
		/// Merge bars.
		/// </summary>
		/// <param name="barsInFront"></param>
		/// <param name="barsBehind"></param>
		/// <param name="rolloverDate"></param>
		internal static void MergeBars(Bars barsInFront, Bars barsBehind, DateTime rolloverDate)
		{
			if (Globals.TraceSwitch.Strict)
			{
				if (barsBehind.Count > 0)
				{
					Trace.Assert(barsBehind.GetTime(0).Date >= barsBehind.From, "(Strict) from of barsBehind bars set wrong. Time first bar: " + barsBehind.GetTime(0).Date + ". From pool bars " + barsBehind.From);
				}
				if (barsBehind.Count > 0)
				{
					Trace.Assert(barsBehind.barsType.IsIntraday ? barsBehind.GetSessionDate(barsBehind.GetTime(0)) >= barsBehind.From : true, "(Strict) from of barsBehind bars set wrong. Time first intraday bar: " + barsBehind.GetSessionDate(barsBehind.GetTime(0)) + ". From pool bars " + barsBehind.From);
				}
			}

			DateTime mergeContractsTime = Globals.MinDate;
			bool intraday					= barsBehind.barsType.IsIntraday;
			// Strict mode covers minute and second based bars, whose timestamps mark the bar end,
			// so a bar stamped exactly at the cut time still belongs to the old contract.
			bool strict						= barsBehind.barsType.BuiltFrom == PeriodType.Minute					// strict: the period is bases on minute or second method
												|| barsBehind.Period.Id == PeriodType.Second
												|| barsBehind.Period.BasePeriodType == PeriodType.Second;

			if (intraday && barsBehind.Session.SessionsOfDay.Length > 0)
			{
				// Intraday bars are cut at a session-based time derived from the rollover date;
				// front bars at or after it (after it in strict mode) are dropped so the two
				// contracts do not overlap.
				mergeContractsTime			= GetMergeContractsCutTime(barsBehind.Session, rolloverDate);

				// remove entire end sessions of memBars using mergeContractsTime
				if (strict && mergeContractsTime < barsInFront.GetTime(barsInFront.Count - 1) 
 					|| !strict && mergeContractsTime <= barsInFront.GetTime(barsInFront.Count - 1))
					barsInFront.memBars.RemoveFromEnd(mergeContractsTime.AddSeconds(strict ? 1 : 0));
			}

			if (intraday && barsBehind.Session.SessionsOfDay.Length > 0 && barsBehind.Count > 0)
			{
				int barIndex				= 0;
				DateTime mergeContracts2Time= Globals.MinDate;
				// remove entire start sessions of m/Bars using mergeContractsTime
				for (int i = 0 ; i < barsBehind.Count ; i++)
				{
					mergeContracts2Time		= barsBehind.GetTime(i);  
					// barIndex counts leading bars of barsBehind that lie before the cut; those
					// are removed so the front contract supplies that range instead.
					if (strict && mergeContracts2Time > mergeContractsTime || !strict && mergeContracts2Time >= mergeContractsTime)
						break;
					barIndex++;
				}			
				if (barIndex > 0)
				{
					if (barsBehind.UseMemBars)
						barsBehind.memBars.RemoveFromBegin(barsBehind.Count - barIndex);
					else
						barsBehind.TrimStart(barsBehind.Count - barIndex);
				}			
			}

			// now m/Bars is trucated, can copy over the Bars object
			barsInFront.To				= barsBehind.To;
			barsInFront.instrument		= barsBehind.Instrument;
			barsInFront.session			= (Session) barsBehind.Session.Clone();
			// The count before insertion is kept so the shift of every existing session bar's
			// first index can be computed afterwards.
			int oldBehindCount			= barsBehind.Count;
			DateTime behindStartSessionDate = barsBehind.Count == 0 ? Globals.MaxDate : barsBehind.GetSessionDate(barsBehind.GetTime(0));
			DateTime behindEndSessionDate	= barsBehind.Count == 0 ? Globals.MinDate : barsBehind.GetSessionDate(barsBehind.GetTime(barsBehind.Count - 1));
			DateTime infrontStartSessionDate = barsInFront.Count == 0 ? Globals.MaxDate : barsInFront.GetSessionDate(barsInFront.GetTime(0));
			DateTime infrontEndSessionDate	= barsInFront.Count == 0 ? Globals.MinDate : barsInFront.GetSessionDate(barsInFront.GetTime(barsInFront.Count - 1));
			
			if (barsBehind.Count == 0)
				barsBehind.sessionBars.Clear();

			// insert bars
			if (barsBehind.UseMemBars)
				barsBehind.memBars.InsertAtBegin(barsInFront.memBars, barsInFront.From, barsInFront.To, barsBehind);
			else
				barsBehind.bars.InsertRange(0, barsInFront.bars);

			// add external session bars, but only if the session exists in barsInFront and not in barsBehind
			for (DateTime currentDate = infrontStartSessionDate ; currentDate <= infrontEndSessionDate ; currentDate = currentDate.AddDays(1).Date)
				if (barsInFront.GetSessionBar(currentDate) != null && barsBehind.GetSessionBar(currentDate) == null)
				{
					Bar bar = barsInFront.GetSessionBar(currentDate);
					if (bar != null)
						barsBehind.SetSessionBar(currentDate, bar.Open, bar.High, bar.Low, bar.Close, bar.Time, bar.Volume, bar.firstBar, bar.FirstBarOfSession, bar);
				}

			// update first bar index of all internal session bars
			for (DateTime currentDate = behindStartSessionDate ; currentDate <= behindEndSessionDate ; currentDate = currentDate.AddDays(1).Date)
			{
				Bar bar = barsBehind.GetSessionBar(currentDate);
				if (bar != null)
				{
					// Existing session bars move right by the number of inserted bars. Example: 50
					// bars inserted before bar 20 make firstBar 70.
					bar.firstBar += barsBehind.Count - oldBehindCount;
					try
					{
						if (currentDate == behindStartSessionDate)
						{
							// The first session of barsBehind may begin inside the inserted bars
							// when the cut falls mid-session, so its firstBar walks back to the
							// earliest bar of that session date.
							while (bar.firstBar > 0 &&		// at least one more bar left
									barsBehind.GetSessionDate(barsBehind.GetTime(bar.firstBar - 1)) == behindStartSessionDate) // get the session date of the one ahead
								bar.firstBar--;
						} 
					}
					catch {}
				}
			}

			if (barsBehind.Count > 0)
			{
				// From takes the earlier of the session date and the calendar date of the first
				// bar, since a session may start on the previous calendar day.
				barsBehind.From = barsBehind.GetSessionDate(barsBehind.GetTime(0)) < barsBehind.GetTime(0).Date ? barsBehind.GetSessionDate(barsBehind.GetTime(0)) : barsBehind.GetTime(0).Date;
				barsBehind.To = barsBehind.GetTime(barsBehind.Count-1).Date;
			}
			else
			{
				barsBehind.From = barsInFront.From;
				barsBehind.To = barsBehind.To;
			}
		}

		/// <summary>
		/// Merge bars.
		/// </summary>
		/// <param name="barsToMerge"></param>
		/// <param name="barsExisting"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		internal static void MergeBarsBeforeRaw(Bars barsToMerge, Bars barsExisting, DateTime from, DateTime to)
		{
			int lastBarToMerge		= -1;
			int firstBarToMerge		= int.MaxValue;

			if (Globals.TraceSwitch.Strict)
			{
				if (barsExisting.Count > 0)
				{
					Trace.Assert(barsExisting.GetTime(0).Date >= barsExisting.From, "(Strict) from of barsExisting bars set wrong. Time first bar: " + barsExisting.GetTime(0).Date + ". From pool bars " + barsExisting.From);
				}
				if (barsExisting.Count > 0)
				{
					Trace.Assert(barsExisting.barsType.IsIntraday ? barsExisting.GetSessionDate(barsExisting.GetTime(0)) >= barsExisting.From : true, "(Strict) from of barsExisting bars set wrong. Time first intraday bar: " + barsExisting.GetSessionDate(barsExisting.GetTime(0)) + ". From pool bars " + barsExisting.From);
				}
			}

			// The merge window is the overlap of the requested range and the range barsToMerge
			// actually covers.
			DateTime newFrom		= new DateTime(Math.Max(from.Ticks, barsToMerge.From.Ticks));
			DateTime newTo			= new DateTime(Math.Min(to.Ticks, barsToMerge.To.Ticks)); 
			DateTime mergeUpTo		= Globals.MinDate;
			PeriodType periodType	= barsExisting.Period.Id;
			bool intraday			= barsExisting.barsType.IsIntraday;
			bool isMinute			= barsExisting.Period.Id == PeriodType.Minute;

			// we can only merge if bar to merge is higher in time than the bar already in Bars, thus merge first part with second
			if (intraday && barsExisting.Session.SessionsOfDay.Length > 0)
			{
				DateTime tEnd, tEndTmp, tNewEnd;

				// find the end time of the last session, we can use the raw data of barsToMerge until that time (e.g. we can be sure that we have all the data)
				barsExisting.Session.GetNextBeginEnd(to.AddDays(1), periodType == PeriodType.Minute, out tEndTmp, out tEnd);

				barsExisting.Session.GetNextBeginEnd(to, periodType == PeriodType.Minute, out tEndTmp, out tNewEnd);
				if (tNewEnd.Date > tEndTmp.Date)
					barsToMerge.Session.GetNextBeginEnd(newTo.AddDays(1).AddSeconds(-1), periodType == PeriodType.Minute, out tEndTmp, out tNewEnd);

				// get the end time of the last session on or prior to tEnd.
				DateTime time = barsToMerge.GetTime(barsToMerge.Count - 1);
				barsExisting.Session.GetNextBeginEnd(time, periodType == PeriodType.Minute, out tEndTmp, out tEnd);

				// Raw bars are only used up to the earlier of two session ends, so no partly
				// loaded session is merged.
				mergeUpTo = new DateTime(Math.Min(tNewEnd.Ticks, tEnd.Ticks));

				barsExisting.Session.GetNextBeginEnd(from, periodType == PeriodType.Minute, out tEndTmp, out tEnd);
				DateTime dt				= tEndTmp;
				lastBarToMerge			= barsToMerge.Count - 1;
				for (firstBarToMerge = 0 ; firstBarToMerge < barsToMerge.Count ; firstBarToMerge++)
				{
					if (isMinute && barsToMerge.GetTime(firstBarToMerge) > dt || !isMinute && barsToMerge.GetTime(firstBarToMerge) >= dt)
						break;
				}
				// Stops at index 1 at the lowest, so bar 0 stays in range even when no bar lies
				// before mergeUpTo.
				for (; lastBarToMerge > 0 ; lastBarToMerge--)
					if (isMinute && barsToMerge.GetTime(lastBarToMerge) <= mergeUpTo || !isMinute && barsToMerge.GetTime(lastBarToMerge) < mergeUpTo)
						break;
			}
			else
			{
				// remove bars we already have 
				// job 5. remove all bars in part of m/Bars to merge.
				if (!intraday)
				{
					int nr				= 0;
					DateTime dt			= Globals.MinDate;
					for (int i = 0 ; i < barsExisting.Count ; i++)
					{
						dt				= barsExisting.GetTime(i);
						if (dt > to)
							break;
						nr++;
					}
					if (nr > 0)
					{
						if (barsExisting.UseMemBars)
							barsExisting.memBars.RemoveFromBegin(barsExisting.Count - nr);
						else
							barsExisting.TrimStart(barsExisting.Count - nr);
					}
				}
				for (DateTime currentDate = newFrom; currentDate <= newTo ; currentDate = currentDate.AddDays(1).Date)
				{
					Bar bar = barsToMerge.GetSessionBar(currentDate);
					// Without sessions, only days that barsToMerge has and barsExisting lacks
					// decide the bar range, so days already present are not duplicated.
					if (bar != null && barsExisting.GetSessionBar(currentDate) == null)
						firstBarToMerge = Math.Min(firstBarToMerge, bar.firstBar);
				}
				for (DateTime currentDate = newFrom; currentDate <= newTo ; currentDate = currentDate.AddDays(1).Date)
				{
					if (barsToMerge.GetSessionBar(currentDate) != null && barsExisting.GetSessionBar(currentDate) == null)
						lastBarToMerge = Math.Max(lastBarToMerge, barsToMerge.GetLastBarFromSessionBar(currentDate));
				}
			}

			if (intraday && barsExisting.Session.SessionsOfDay.Length > 0 && barsExisting.Count > 0)
			{
				int barIndex			= 0;
				DateTime firstBarTime	= Globals.MinDate;
				// remove entire start sessions of barsExisting using mergeUpTo
				for (int i = 0 ; i <= barsExisting.GetLastBarFromSessionBar(barsExisting.GetSessionDate(mergeUpTo)) ; i++)
				{
					firstBarTime		= barsExisting.GetTime(i);  
					if (periodType == PeriodType.Minute ? firstBarTime > mergeUpTo : firstBarTime >= mergeUpTo)
						break;
					barIndex++;
				}			
				if (barIndex > 0)
				{
					if (barsExisting.UseMemBars)
						barsExisting.memBars.RemoveFromBegin(barsExisting.Count - barIndex);
					else
						barsExisting.TrimStart(barsExisting.Count - barIndex);
				}			
			}

			/* job 4. now merge it */
			Bars tmpMerge			= new Bars(barsExisting.instrument, barsExisting.period, from, barsExisting.To, barsExisting.SplitAdjusted, barsExisting.DividendAdjusted);
			try
			{
				// Indexes past the end of barsToMerge are skipped, because lastBarToMerge can come
				// from session bookkeeping rather than the bar count.
				for (int i = firstBarToMerge; i <= lastBarToMerge; i++)
				{
					if (i > barsToMerge.Count - 1)
						break;
					if (Globals.TraceSwitch.Strict && barsExisting.Count > 0)
						Trace.Assert(barsToMerge.GetTime(i) < barsExisting.GetTime(0), "(Strict) Timestamps overlapping on merge. last bar new timestamp: " + barsToMerge.GetTime(i) + " first bar pool timestamp: " + barsExisting.GetTime(0));
					tmpMerge.Add2(barsToMerge.GetOpen(i),barsToMerge.GetHigh(i),barsToMerge.GetLow(i),barsToMerge.GetClose(i),barsToMerge.GetTime(i),barsToMerge.GetVolume(i),barsToMerge.GetTickSize(i),false);
				}

				int oldCount		= barsExisting.Count;

				DateTime behindStartSessionDate = barsExisting.Count == 0 ? Globals.MaxDate : barsExisting.GetSessionDate(barsExisting.GetTime(0));
				DateTime behindEndSessionDate	= barsExisting.Count == 0 ? Globals.MinDate : barsExisting.GetSessionDate(barsExisting.GetTime(barsExisting.Count - 1));
		
				if (barsExisting.Count == 0)
					barsExisting.sessionBars.Clear();

				// insert bars
				if (barsExisting.UseMemBars)
					barsExisting.memBars.InsertAtBegin(tmpMerge.memBars, tmpMerge.From, tmpMerge.To, barsExisting);
				else
					barsExisting.bars.InsertRange(0, tmpMerge.bars);

				// add external session bars, but only if the session exists in tmpMerge and not in barsExisting
				for (DateTime currentDate = newFrom; currentDate < newTo.AddDays(1); currentDate = currentDate.AddDays(1).Date)
					if (tmpMerge.GetSessionBar(currentDate) != null && barsExisting.GetSessionBar(currentDate) == null)
					{
						Bar bar = tmpMerge.GetSessionBar(currentDate);
						if (bar != null)
							barsExisting.SetSessionBar(currentDate, bar.Open, bar.High, bar.Low, bar.Close, bar.Time, bar.Volume, bar.firstBar, bar.FirstBarOfSession, bar);
					}

				for (DateTime currentDate = behindStartSessionDate ; currentDate <= behindEndSessionDate ; currentDate = currentDate.AddDays(1).Date)
				{
					Bar bar = barsExisting.GetSessionBar(currentDate);
					if (bar != null)
					{
						bar.firstBar	+= barsExisting.Count - oldCount;
					}
				}

				if (barsExisting.Count > 0)
				{
					barsExisting.From = barsExisting.GetSessionDate(barsExisting.GetTime(0)) < barsExisting.GetTime(0).Date ? barsExisting.GetSessionDate(barsExisting.GetTime(0)) : barsExisting.GetTime(0).Date;
					barsExisting.To = barsExisting.GetTime(barsExisting.Count - 1).Date;
				}
				else
				{
					barsExisting.From = barsToMerge.From;
					barsExisting.To = barsExisting.To;
				}
			}
			finally
			{
				tmpMerge.Dispose();
			}
			if (Globals.TraceSwitch.Strict)
			{
				DateTime currentDate			= Globals.MinDate;
				try
				{
					// Copying the keys into a list reports a duplicate session date through the
					// catch; the check runs only with the strict trace switch.
					ArrayList sessionBars		= new ArrayList();
					// check for double dates, which can occur some how
					foreach (DictionaryEntry dictBar in barsExisting.sessionBars)
					{
						currentDate				= (DateTime) dictBar.Key;
						sessionBars.Add(currentDate);
					}
					if (sessionBars.Count > 0 && barsExisting.Count > 0)
					{
						if (barsExisting.GetTime(0).Date < (DateTime) sessionBars[0])
						{
							Trace.Assert(false, "bars without session bars. first bar: " 
									+ barsExisting.GetTime(0) + "\tfirst session bar: " + (DateTime) sessionBars[0]);
						}
					}
				}
				catch
				{
					Trace.Assert(false, "duplicate date in session bars: " + currentDate);
				}
			}
		}

		/// <summary>
		/// Gets or sets the policy used when merging data of consecutive contracts.
		/// The value is read from the configuration on first access.
		/// </summary>
		public static MergePolicy MergePolicy 
		{ 
			get 
			{ 
				// -1 marks "not loaded yet"; the double check under a lock loads the configuration
				// only once. On any read failure MergeBackAdjusted is used and written back to the
				// configuration.
				if (mergePolicy == (MergePolicy) (-1))
					lock (typeof(MergePolicy))
						if (mergePolicy == (MergePolicy) (-1))
						{
							try
							{
								ConfigDeserializer deserializer = new ConfigDeserializer(new string[] { "Options", "MergePolicy" }, typeof(MergePolicy));
								mergePolicy = (MergePolicy) deserializer.Deserialize();
							}
							catch
							{
								mergePolicy = MergePolicy.MergeBackAdjusted;
								new ConfigSerializer(new string[] { "Options", "MergePolicy" }, mergePolicy).Serialize();
							}
						}
				return mergePolicy;
			}
			set { mergePolicy = value; }
		}

		internal static void OnConnect(object conn)
		{
			// only auto reload on connect if we are fully connected, otherwise we
			// leave it to the chart to reload historical charts when the chart is shown
			bool simReconnect	= false;
			lock (poolBars.SyncRoot)
				foreach (Bars bars in poolBars)
					if (bars.lastConnectionWasMR)
					{
						simReconnect = true;
						break;
					}

			if (!simReconnect 			// do not reload historical data on every sim recon
				&& Globals.ReplayConnection == null 	// pool bars are not reloaded when a replay connection is in use
				&& !GetBarsFromProvider) 	// there's no way to get bars from data provider so do not unnecessarily reload them
			{
				lock (poolBars.SyncRoot)
					foreach (Bars bars in poolBars)
						// reload when requested or when the bars end today
						if (bars.poolReloadOnConnect || bars.To == DateTime.Now.Date)
						{
							// do this before call MarketDataSubscribed and thus resetTodaysDailyBar() to avoid side effects
							bars.poolReloadOnConnect = false;
							bars.MarketDataSubscribed = true;

							lock (bars.clientBars)
								foreach (Bars barsCur in bars.clientBars)
									barsCur.MarketDataSubscribed = true;
						}
			}
			else
				DoReloadPoolBars((Connection) conn, Globals.MinDate, Globals.MaxDate, false);
		}

		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (e.Connection.Status == ConnectionStatus.Disconnected && marketData != null && marketData.Connection == e.Connection)
			{
				MarketDataSubscribed = false;
				// get a MarketData object, if already there in Globals will be reused.
				Connection connection = null;
				lock (Globals.Connections)
					foreach (Connection c in Globals.Connections) 
						if ((c.PriceStatus == ConnectionStatus.Connected || c.PriceStatus == ConnectionStatus.ConnectionLost) 
								&& Array.IndexOf(c.Features, Feature.MarketData) >= 0
								&& Array.IndexOf(c.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) >= 0)
						{
							connection = c;
							break;
						}
				if (connection != null)
					MarketDataSubscribed = true;
			}
		}

		private ArrayList bars
		{
			get { return oldBars; }
			set { oldBars = value; }
		}

		internal void OnMarketData(object sender, MarketDataEventArgs e)
		{
			if(!todaysDailyBarComplete)
			{
				// prepare for daily bars coming from a different day than where the market data is from
				if (barsType.IsIntraday)
					todaysDailyBarComplete = true;

				DateTime tmpSessionDate = GetTradingDayFromLocal(e.Time);

				// If the series already holds a bar for the feed's trading day, or a later one for
				// weekly-type bars, the feed values would duplicate it and are skipped.
				if (Count > 0 && (barsType.Period.Id == PeriodType.Day && GetTime(Count-1).Date == tmpSessionDate
						|| !barsType.IsIntraday && barsType.Period.Id != PeriodType.Day 
						&& GetTime(Count-1).Date >= tmpSessionDate))
				{
					// assuming it is a bar that is ahead of actual trading day and therefore we skip it
					todaysDailyBarComplete = true;
				}


				// update our daily bar buffer until we received all needed data from current connection to make daily bars complete
				bool doUseDailyFields = false;
				if (e.MarketData != null && e.MarketData.Connection != null && Array.IndexOf(e.MarketData.Connection.MarketDataTypes,MarketDataType.DailyHigh) >= 0
						&& Array.IndexOf(e.MarketData.Connection.MarketDataTypes,MarketDataType.DailyLow) >= 0
						&& Array.IndexOf(e.MarketData.Connection.MarketDataTypes,MarketDataType.Opening) >= 0)
					doUseDailyFields = true;

				bool doUseCurrentVolume = false;
				if (e.MarketData != null && e.MarketData.Connection != null && Array.IndexOf(e.MarketData.Connection.MarketDataTypes,MarketDataType.DailyVolume) >= 0)
					doUseCurrentVolume = true;

				// for IB we dont use DailyFields, but LastTrade, this hack does it  
				if (!doUseDailyFields)
					todaysDailyBarComplete = true;

				// hack to merge part that is already in bars
				if (!todaysDailyBarComplete)
				{
					// IB bug, they provide a daily volume but its always wrong
					if (doUseCurrentVolume && Instrument.MasterInstrument.InstrumentType == InstrumentType.Index)
						doUseCurrentVolume = false;
					if (todaysDailyOpen == 0 && e.MarketData.Opening != null && e.MarketData.Opening.Price != 0)
						todaysDailyOpen = e.MarketData.Opening.Price;

					if (todaysDailyHigh == 0 && e.MarketData.DailyHigh != null && e.MarketData.DailyHigh.Price != 0)
						todaysDailyHigh = e.MarketData.DailyHigh.Price;

					if (todaysDailyLow == 0 && e.MarketData.DailyLow != null && e.MarketData.DailyLow.Price != 0)
						todaysDailyLow = e.MarketData.DailyLow.Price;

					// Without a daily volume field, volume is the mean of the volumes carried by
					// the opening, high and low values, at least 1. Example: 300, 600 and 0 give
					// 300.
					if (!doUseCurrentVolume)
						todaysDailyVolume = Math.Max(1, ((e.MarketData.Opening == null ? 0 : e.MarketData.Opening.Volume) + (e.MarketData.DailyHigh == null ? 0 : e.MarketData.DailyHigh.Volume) + (e.MarketData.DailyLow == null ? 0 : e.MarketData.DailyLow.Volume)) / 3);
					else if (todaysDailyVolume == 0 && e.MarketData.DailyVolume != null && e.MarketData.DailyVolume.Volume > 0)
						todaysDailyVolume = e.MarketData.DailyVolume.Volume;

					if (todaysDailyOpen != 0 && todaysDailyHigh != 0 && todaysDailyLow != 0 && todaysDailyVolume > 0)
					{
						todaysDailyBarComplete = true;
						if (!session.InSession(e.Time, period, true, barsType))
						    return;
					    // With no last price the close is the mean of open, high and low rounded
					    // to the tick size.
					    double nearEnough = e.MarketData.Last != null ? e.MarketData.Last.Price : Instrument.MasterInstrument.Round2TickSize((todaysDailyOpen + todaysDailyHigh + todaysDailyLow) / 3);
					    Add(todaysDailyOpen, todaysDailyHigh, todaysDailyLow, nearEnough, e.Time, todaysDailyVolume, 0, true);
					}

					// The event that completes the daily bar is not also added as a trade.
					return;
				}
			}

			if(e.MarketDataType == Period.MarketDataType)
			{
			    if (!session.InSession(e.Time, period, true, barsType))
			        return;

				isFirstMarketData = false;

				Add(e.Price, e.Price, e.Price, e.Price, e.Time, e.Volume, 0, true);
			}
		}

		private static void OnPoolBars(object sender, BarUpdateEventArgs e)
		{
			// Only requests registered in poolBarsRequestKeys are handled; the handler is detached
			// so each request completes once.
			if (e.Bars.CustomLink is string && poolBarsRequestKeys.Contains((string) e.Bars.CustomLink))
			{
				string key			= (string) e.Bars.CustomLink;

				e.Bars.Bar			-= OnPoolBars;
				
				if (e.Error == ErrorCode.UserAbort)
					e.Bars.errorCodeOnRequest = ErrorCode.UserAbort;
				else if (e.Error != ErrorCode.NoError)
				{
					// An invalid instrument error is not reported for keys ending in "-".
					if (e.Error != ErrorCode.InvalidInstrument || !(e.Bars.CustomLink as string).EndsWith("-"))
					{
						e.Bars.errorCodeOnRequest = e.Error;
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on loading chart data for '" + e.Bars.Instrument + "': " + e.NativeError, LogLevel.Alert));
					}
				}
				
				lock(poolBarsRequestKeys.SyncRoot)
					poolBarsRequestKeys.Remove(key);
				e.Bars.customLink	= null;
				// Finished bars are handed over through newPoolBarHashtable under its own lock.
				lock (newPoolBarHashtable)
					newPoolBarHashtable.Add(key, e.Bars);
			}
		}
	}
}
