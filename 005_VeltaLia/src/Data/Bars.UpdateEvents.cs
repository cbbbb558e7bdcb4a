#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Data
{
	public partial class Bars : IDataSeries, IDisposable
	{
		internal void OnReplayReset(object sender, MarketDataEventArgs e)
		{
			if (e.MarketDataType != Period.MarketDataType)
				return;

			// MinDate signals a replay restart. Bars at and after the replay start are cut, and
			// the painting and rollover caches are reset.
			if (e.Time == Globals.MinDate)
			{
				if (UseMemBars)
				{
					// barsData.To is saved and restored because RemoveFromEnd would otherwise move
					// it.
					DateTime holdTo               = barsData.To;
					bool isBars1MinuteBased       = BarsType.BuiltFrom == PeriodType.Minute || Period.Id == PeriodType.Second || Period.BasePeriodType == PeriodType.Second;
					// Intraday trimming starts at the replay start time, plus one second for
					// minute- or second-based bars so that the bar stamped exactly at FromTime is
					// kept. Daily bars trim from the start date.
					memBars.RemoveFromEnd(barsType.IsIntraday ? ((ReplayOptions) Globals.ReplayConnection.Options).FromTime.AddSeconds(isBars1MinuteBased ? 1 : 0) : ((ReplayOptions) Globals.ReplayConnection.Options).FromTime.Date);
					barsData.To = holdTo;
				}
				else
					TrimEnd(((ReplayOptions) Globals.ReplayConnection.Options).FromTime);

				cacheFirstIdxPainted  = 0;
				cacheLastIdxPainted   = -1;
				// This marks where recorded bars begin. The MaxDate branch reports everything
				// after it.
				lastBarBeforeRecording= Count - 1;
				rolledToDate.Clear();
				barsData.ToRolledForwardDays = 0;
			}
			else if (e.Time == Globals.MaxDate)
			{
				// MaxDate signals the end of the replay. The recorded bars are reported as an
				// insert, or, when there are none, as an empty remove range (first > last).
				if (lastBarBeforeRecording + 1 <= Count - 1)
					ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NoError, "", Operation.Insert, this, lastBarBeforeRecording + 1, Count - 1));
				else
					ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NoError, "", Operation.Remove, this, lastBarBeforeRecording + 2, lastBarBeforeRecording + 1));
			}
			else if (session.InSession(e.Time, period, true, barsType))
			{
				if (Globals.ReplayConnection != null)
				{
					// Ticks before the replay start are ignored so that trimmed history is not
					// rebuilt.
					if (e.Time < ((ReplayOptions) Globals.ReplayConnection.Options).FromTime)
						return;
				}

				// The per-tick update event is suppressed while adding. Updates are reported in
				// bulk by the MaxDate event.
				throwBarUpdateEvent = false;			
				Add(e.Price, e.Price, e.Price, e.Price, e.Time, e.Volume, 0, true);
				throwBarUpdateEvent = true;
			}
		}

		private void ResetTodaysDailyBar()
		{
			todaysDailyOpen     = 0;
			todaysDailyHigh     = 0;
			todaysDailyLow      = 0;
			todaysDailyVolume   = 0;
			todaysDailyBarComplete = false;
		}

		internal void ResetLastDayEndTimeCache()
		{
			// Only daily series with a cache entry for the last bar are reset, so that the end
			// time of the last day is recomputed.
			if (Count == 0 || index2DailyTime.Count == 0 || index2DailyTime.Count <= Count - 1 || barsType.IsIntraday)
				return;
			
			index2DailyTime[Count - 1] = Globals.MinDate;
		}

		public double PercentComplete 
		{
			get 
			{
				// Without market data the bar is treated as fully formed.
				if (!MarketDataSubscribed)
					return 1.0;

				// These bar types do not close on time, so they report 0.
				if (Count == 0 || Period != null && Period.Id == PeriodType.Range)
					return 0;
				else 
				{
					if (Period != null && (Period.Id == PeriodType.Renko || Period.Id == PeriodType.PointAndFigure || Period.Id == PeriodType.Kagi))
						return 0;
					if (Period != null && Period.Id == PeriodType.LineBreak)
						return 0;
					
					return barsType.GetPercentComplete(this, MarketData.Connection.Now);
				}
			}
		}

		internal int Panel
		{
			get { return barsData.Panel; }
		}

		public Period Period
		{
			get { return period; }
		}

		public Bars PoolSource	
		{
			get { return poolSource; }	
		}
		
		public static void ProcessEventArgs(BarUpdateEventArgs e)
		{
			if (Globals.TraceSwitch.Bars)
			{
				Trace.WriteLine("Data.BarUpdateEventArgs.ProcessEventArgs: instrument='"  + e.Bars.Instrument.FullName + 
																				   "' first="  + e.First + 
  																				   " last="    + e.Last +
																				   " period="  + e.Bars.Period.ToString());
			}

			if (e.Operation != Operation.Remove)
			{
				if (Globals.TraceSwitch.Strict)
				{
					DateTime last = Globals.MinDate;
					// Strict tracing checks each price against a 0.0001 tolerance. Tick and volume
					// bars may share a timestamp, while all other types must strictly increase in
					// time.
					for (int i = e.First; i <= e.Last; i++)
					{
						Trace.Assert(e.Bars.GetVolume(i) >= 0, "instrument='"					+ e.Bars.Instrument +
															   "' volume="						+ e.Bars.GetVolume(i));
						Trace.Assert(e.Bars.GetLow(i) <= e.Bars.GetClose(i) + 0.0001, "instrument='"+ e.Bars.Instrument +
															   "' low="							+ e.Bars.GetLow(i) +
															   " close="						+ e.Bars.GetClose(i));
						Trace.Assert(e.Bars.GetLow(i) <= e.Bars.GetHigh(i) + 0.0001, "instrument='"+ e.Bars.Instrument +
															   "' low="							+ e.Bars.GetLow(i) +
															   " high="							+ e.Bars.GetHigh(i));
						Trace.Assert(e.Bars.GetHigh(i) >= e.Bars.GetClose(i) - 0.0001, "instrument='" + e.Bars.Instrument +
															   "' high="						+ e.Bars.GetHigh(i) +
															   " close="						+ e.Bars.GetClose(i));
						Trace.Assert(e.Bars.GetHigh(i) >= e.Bars.GetLow(i) - 0.0001, "instrument='"  + e.Bars.Instrument +
															   "' high="						+ e.Bars.GetHigh(i) +
															   " low="							+ e.Bars.GetLow(i));
						Trace.Assert(e.Bars.GetHigh(i) >= e.Bars.GetOpen(i) - 0.0001, "instrument='" + e.Bars.Instrument +
															   "' high="						+ e.Bars.GetHigh(i) +
															   " open="							+ e.Bars.GetOpen(i));
						
						Trace.Assert(e.Bars.Period.Id == PeriodType.Tick 
							  || e.Bars.Period.Id == PeriodType.Volume ?  e.Bars.GetTime(i) >= last : e.Bars.GetTime(i) > last, "instrument='"						+ e.Bars.Instrument +
																																"' last="							+ last +
																																" time="							+ e.Bars.GetTime(i));
						last = e.Bars.GetTime(i);
					}
				}

				Bars bars = null;
				bool saveHistoryOff = false;

				lock (barsRequests)
				{
					BarsRequest barsRequest = null;
					foreach (BarsRequest req in barsRequests)
					{
						if (req.adapterBars == e.Bars)
							barsRequest = req;
					}
					
					if (barsRequest != null)
					{	
						if (e.Error == ErrorCode.NoError && e.Bars.Count > 0)
						{
							// A link ending in '#' keeps the merged history from being saved. It
							// is still delivered.
							if (barsRequest.bars.customLink is string && (barsRequest.bars.customLink as string).EndsWith("#"))
								saveHistoryOff = true;

							// The counters are reset because the requested bars are rebuilt from
							// the merged data.
							barsRequest.bars.tickCount = 0;
							barsRequest.bars.dayCount = barsRequest.bars.period.Value;
							// The stored bars overlap the download. Everything from the first
							// overlapping bar onward is dropped so the download replaces it. If
							// every stored bar overlaps, keepIndex ends at -1 and trimming starts
							// at bar 0.
							if (barsRequest.bars.Count > 0 && barsRequest.bars.GetTime(barsRequest.bars.Count - 1) >= e.Bars.GetTime(0))
							{
								// find index of first bar in barsRequest.bars that is fully represented
								// in the updated data (this is the first entry less than e.Bars.GetTime(0))
								// and remove all entries <e.Bars.GetTime(0) of the loaded bars

								int keepIndex = barsRequest.bars.Count - 1;
								for (; keepIndex >= 0; --keepIndex)
									if (barsRequest.bars.GetTime(keepIndex) < e.Bars.GetTime(0))
										break;

								if (barsRequest.bars.UseMemBars)
									barsRequest.bars.memBars.RemoveFromEnd(barsRequest.bars.GetTime(keepIndex + 1));
								else
									barsRequest.bars.TrimEndIntraday(barsRequest.bars.GetTime(keepIndex + 1));
							}

							double dividend = 0;
							int editIndex = 0;
							double splitFactor = 0;
							double offset = 0;
							DateTime tradingDay = Globals.MinDate;
							DateTime nextEndTime = Globals.MinDate;
							bool minuteBars = e.Bars.BarsType.BuiltFrom == PeriodType.Minute;
							ArrayList deleteList = new ArrayList();
							BarsEditCollection barsEdits = new BarsEditCollection(BarsEditCollection.GetFileName(e.Bars.Period.Id, e.Bars.Period.MarketDataType, e.Bars.Instrument));
							// Skip edits that fall before the start of the downloaded range. They
							// can never match a bar here.
							while (e.Bars.Count > 0)
							{
								if (editIndex >= barsEdits.Count)
									break;
								else if (barsEdits[editIndex].Time >= e.Bars.From)
									break;
								else
									editIndex++;
							}
							for (int idx = 0; idx < e.Bars.Count; idx++)
							{
								// Daily bars: each new bar time starts its own trading day, used
								// for the dividend, offset and split lookups below.
								if (!e.Bars.BarsType.IsIntraday && e.Bars.GetTime(idx) > nextEndTime)
								{
									tradingDay = e.Bars.GetTime(idx);
									nextEndTime = tradingDay;
								}
								else if (minuteBars && e.Bars.GetTime(idx) > nextEndTime || !minuteBars && e.Bars.GetTime(idx) >= nextEndTime)
								{
									DateTime tmpBegin, tmpEnd;
									barsRequest.bars.Session.GetNextBeginEnd(e.Bars.GetTime(idx), minuteBars, out tmpBegin, out tmpEnd);
									// One second is taken off the session end so that an end at
									// midnight maps to the day that is closing, not the next one.
									// The result is then converted to the session's time zone
									// before the date is taken.
									tradingDay = TimeZoneInfo.ConvertTime(tmpEnd.AddSeconds(-1), TimeZoneInfo.Local, barsRequest.bars.Session.TimeZoneInfo).Date;
									nextEndTime = tmpEnd;
								}

								// Each adjustment is looked up per trading day. With adjustment
								// off or the wrong instrument type, the neutral values are
								// dividend 0, offset 0 and split factor 1.
								dividend	= barsRequest.bars.DividendAdjusted && e.Bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? barsRequest.bars.Instrument.MasterInstrument.Dividends.GetDividendSum(tradingDay) : 0;
 								offset		= barsRequest.bars.rollOverAdjusted && e.Bars.Instrument.MasterInstrument.InstrumentType == Cbi.InstrumentType.Future ? (barsRequest.bars.requestedInstrument != null ? barsRequest.bars.requestedInstrument.GetOffsetSum(tradingDay) : barsRequest.bars.Instrument.GetOffsetSum(tradingDay)) : 0;
							 	splitFactor = barsRequest.bars.SplitAdjusted && e.Bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? barsRequest.bars.Instrument.MasterInstrument.Splits.GetSplitFactor(tradingDay) : 1;

 								// The downloaded prices are scaled only if the adapter bars are
 								// themselves split adjusted. For example, with a factor of 0.5 a
 								// close of 100 becomes 50.
 								double		close = e.Bars.GetClose(idx)		* (e.Bars.SplitAdjusted	? splitFactor : 1);
								double		high  = e.Bars.GetHigh(idx)			* (e.Bars.SplitAdjusted	? splitFactor : 1);
								double		low   = e.Bars.GetLow(idx)			* (e.Bars.SplitAdjusted	? splitFactor : 1);
								double		open  = e.Bars.GetOpen(idx)			* (e.Bars.SplitAdjusted	? splitFactor : 1);
								DateTime	time  = e.Bars.GetTime(idx);
								long		vol   = e.Bars.GetVolume(idx);

								if (bars == null)
								{
									bars = new Bars(e.Bars.Instrument, e.Bars.Period, e.Bars.From, e.Bars.To, false, false);
									bars.omitFirstBars = true;
								}

 								// Calculate the tickSize as the splitFactor can't be applied to Ticksize
 								double tickSize = 0;
 								// The tick size is divided by the split factor. For example, a
 								// tick of 0.01 with a factor of 0.5 gives 0.02. It stays 0 when
 								// split adjustment does not apply.
 								if (barsRequest.bars.SplitAdjusted && e.Bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
									tickSize = barsRequest.bars.instrument.MasterInstrument.TickSize / splitFactor;

								bool sobDone = false;
								while (editIndex < barsEdits.Count)
								{
									// Edits are kept in time order. Consuming stops at the first
									// edit later than this bar, so editIndex carries over to the
									// next bar.
									if (barsEdits[editIndex].Time <= time)
									{
										BarsEdit editBar = barsEdits[editIndex];
										// Always remove edit when it's a remove edit (as bar isn't there)
										// or it's an update edit with datetime < bar time
										if (editBar.Operation == Operation.Remove || editBar.Operation == Operation.Update)
											if (editBar.Time < time)
											{
												editIndex++;
												continue;
											}
									
										// The bar is removed by setting sobDone, which suppresses
										// the final add below.
										if (editBar.Operation == Operation.Remove && editBar.Time == time)
										{
											// Remove this bar, since Remove Edit was found at same DateTime
											sobDone = true;
											break;
										}

										// Today's daily update edit is only collected here. It is
										// removed after the loop and the file is rewritten, not
										// while the collection is being iterated.
										if (editBar.Operation == Operation.Update && e.Bars.Period.Id == PeriodType.Day && editBar.Time == time && editBar.Time == System.DateTime.Today)
										{
											// We can't remove the daily bar now, it has to go last in the DataArrivedEvent (since subscribers might request minute bars only in that event)
											deleteList.Add(editBar);
											break;
										}

										if (editBar.Operation == Operation.Insert)
										{
											// Important, so we dont catch Add edits again when running through the barsEdits collection for each minute bar of the tickbased histbars
											if (e.Bars.Period.Id == PeriodType.Minute || e.Bars.Period.Id == PeriodType.Day)
											{
												// An insert edit that falls between bars is added
												// before the current bar. An insert with the same
												// time as a downloaded bar is discarded, because
												// history wins.
												if (editBar.Time != time)
												{
													// Apply "Insert edit" bars for tick charts and from splitfactor >1 also to minute and daily bars
													AddBarInProcessEventArgs(barsRequest, bars, splitFactor, dividend, offset, editBar.Open, editBar.High, editBar.Low, editBar.Close, editBar.Time, editBar.Volume, tickSize);
													editIndex++;
													continue;
												}
												else
												{
													// When historical data contains a bar with the same DateTime, don't add further edits, history overrides
													editIndex++;
													break;
												}
											}
										}

										// For Tick bars check the next object in the barsEdits collection which is a tick edit BarsEdit object.
										// We'll need to add a new bar item, since that operation has not been performed before, 
										// since we are only scanning MinuteBars here to find existing entries. 
										// But only if it's an add bar - Update and remove of Bar has to be done on an existing bar!
										if (editBar.Operation == Operation.Insert && e.Bars.Period.Id == PeriodType.Tick)
										{
											// Process all insert edits
											while (editIndex < barsEdits.Count && barsEdits[editIndex].Operation == Operation.Insert && barsEdits[editIndex].Time <= time)
											{
												// These are all tickbased bars, so far an insert edit is only usable for ticks and ranges.
												AddBarInProcessEventArgs(barsRequest, bars, splitFactor, dividend, offset, barsEdits[editIndex].Open, barsEdits[editIndex].Open, barsEdits[editIndex].Open, barsEdits[editIndex].Open, barsEdits[editIndex].Time, barsEdits[editIndex].Volume, tickSize);  // for ticks apply only open (contained in the new tickBar)
												editIndex++;
											}
											
											continue;		// now insert the replaced bar below (if it's not a remove operation).
										}
	
										if (editBar.Operation == Operation.Update && (e.Bars.Period.Id == PeriodType.Minute || e.Bars.Period.Id == PeriodType.Day))
										{
											// An update applies only if the bar still has the
											// recorded original prices and volume. double.MinValue
											// and long.MinValue mark fields the edit leaves
											// unchanged. The edit is consumed either way.
											if (editBar.OriginalOpen == open && editBar.OriginalHigh == high && editBar.OriginalLow == low && editBar.OriginalClose == close)
											{
												// Update Minute Bars to overrided values
												if (editBar.OriginalVolume == vol)
												{
													if (editBar.Open != double.MinValue)
														open = editBar.Open;
													if (editBar.High != double.MinValue)
														high = editBar.High;
													if (editBar.Low != double.MinValue)
														low = editBar.Low;
													if (editBar.Close != double.MinValue)
														close = editBar.Close;
													if (editBar.Volume != long.MinValue)
														vol = editBar.Volume;
												}
											}

											editIndex++;
											break;
										}

										// All tick edits sharing this bar's time are scanned. The
										// first edit whose OriginalOpen matches replaces the tick.
										// If no edit matches, the bar is added unchanged.
										if (editBar.Operation == Operation.Update && e.Bars.Period.Id == PeriodType.Tick)
										{
											// process all edits for current minute bar (with equal time)
											int startIndex = editIndex;
											int endIndex = editIndex;
											DateTime endTime = time;
											for (int i = startIndex + 1; i < barsEdits.Count; ++i)
												if (barsEdits[i].Time != endTime)
													break;
												else
													endIndex = i;

											for (int i = startIndex; i <= endIndex; ++i)
											{
												BarsEdit tmpEdit = barsEdits[i];
												if (tmpEdit.OriginalOpen == open)
												{
													if (tmpEdit.Open != double.MinValue)
														open = high = low = close = tmpEdit.Open;

													if (tmpEdit.Volume != long.MinValue)
														vol = tmpEdit.Volume;

													if (tmpEdit.Open != double.MinValue || tmpEdit.Volume != long.MinValue)
													{
														AddBarInProcessEventArgs(barsRequest, bars, splitFactor, dividend, offset, open, high, low, close, time, vol, tickSize);
														sobDone = true;
														break;
													}
												}
											}
											
											if (!sobDone)
											{
												// add missing bar when no open/vol edit has been found
												AddBarInProcessEventArgs(barsRequest, bars, splitFactor, dividend, offset, open, high, low, close, time, vol, tickSize);
												sobDone = true;
											}

											// end processing of tick bars as else branch would add single tick bar
											break;
										}
									}
									else
										break;
								}

								// Because not all edit bars match by default with the bars loaded for the periods/instruments, we'll need to add some if none has been found (but only if it's not a remove operation)
								if (!sobDone)
									AddBarInProcessEventArgs(barsRequest, bars, splitFactor, dividend, offset, open, high, low, close, time, vol, tickSize);
							}


							// Delete our bars, which we have stored in the deleteList due to being updates and thus not possible to delete directly during loop
							if (deleteList.Count > 0)
							{
								foreach (BarsEdit editBar in deleteList)
									barsEdits.Remove(editBar);
								barsEdits.Write(BarsEditCollection.GetFileName(e.Bars.Period.Id, e.Bars.Period.MarketDataType, e.Bars.Instrument));
							}
						}

						// The next queued request is started asynchronously once this one is
						// finished. The event is then rewritten to cover all of the requested
						// bars.
						barsRequests.Remove(barsRequest);

						if (barsRequests.Count > 0)
							Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(GetBarsNow), null);
						e = new BarUpdateEventArgs(e.Error, e.NativeError, Operation.Insert, barsRequest.bars, 0, barsRequest.bars.Count - 1);
						e.Bars.poolReloadOnConnect = false;
						barsRequest.adapterBars.Dispose();
					}
				}
				// Saving is skipped on error or user abort. The temporary series is disposed in
				// every case.
				if (bars != null && e.Error == ErrorCode.NoError && !Gui.Globals.Progress.Aborted)
				{
					Gui.Globals.Progress.Initialize(0, false, null);
					Gui.Globals.Progress.Message = "Saving";
					if (!saveHistoryOff)
						bars.Save();
					Gui.Globals.Progress.Terminate();
				}
					
				if (bars != null)
					bars.Dispose();
			}
			// process bar update
			if (Globals.ReplayConnection != null)
				e.Bars.eventArgsHandler(e);
			else
				Globals.SynchronizeInvoke.AsyncInvoke(e.Bars.eventArgsHandler, new object[] { e });
		}

		private static void ProcessEventArgsInThreadContext(BarUpdateEventArgs eventArgs)
		{
			try
			{
				eventArgs.Process();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Data.Bars.ProcessEventArgsInThreadContext, exception caught: " + ex.Message);
			}
		}

		internal void RecalculateXPosCache(Gui.Chart.ChartControl chartControl)
		{
			if (chartControl.EquidistantBars)
				return;
			
			if (Count == 0)
				return;

			// The copy is capped at the length of the cache array. xPosLength still records the
			// full painted span.
			for (int i = 0; i <= Math.Min(cacheLastIdxPainted - cacheFirstIdxPainted, xPosCache.Length - 1); i++)
				xPosCache[i] = chartControl.GetXByTime(GetTimeEnd(cacheFirstIdxPainted + i));
			xPosLength = cacheLastIdxPainted - cacheFirstIdxPainted + 1;
		}

		public void RemoveLastBar()
		{
			RemoveLastBar(false);
		}

		public void RemoveLastBar(bool isRealtime)
		{
			// This assert only reports the misuse. RemoveLastBar still goes on to memBars.
			if (!UseMemBars)
				Trace.Assert(false, "Data.Bars.RemoveLastBar should only be working for MemBars");

			memBars.RemoveLastBar();

			// The session caches are cleared so that IsNewSession recomputes them from the new
			// last bar.
			actualSessionBeginDate		= Globals.MinDate;
			actualSessionEnd			= Globals.MinDate;
			Session.nextEndTime			= Globals.MinDate;

			if (Count > 0)
				IsNewSession(GetTime(Count - 1), true, isRealtime);
		}

		internal static void RemoveOldPoolBars(PeriodType periodType, Instrument instrument)
		{
			// On the UI thread the lock is polled while DoEvents is pumped, so that code holding
			// it and waiting on the UI thread can finish.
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
				ArrayList deleteList = new ArrayList();
				// Build list of bars instances to delete
				foreach (Bars poolBar in poolBars)
					// Only pool bars of exactly the same period type and id are changed equally 
					if (poolBar.Instrument.FullName == instrument.FullName && 
						(poolBar.SplitAdjusted == SplitAdjust && poolBar.DividendAdjusted == DividendAdjust) &&
						poolBar.Period.Id == periodType && poolBar.Period.Value == 1)
						deleteList.Add(poolBar);

				// Delete all bars in deleteList
				foreach (Bars poolBar in deleteList)
				{
					poolBar.MarketDataSubscribed = false;

					if (poolBar.clientBars != null)
						lock(poolBar.clientBars)
							foreach (Bars clientBar in poolBar.clientBars)
								clientBar.poolSource = null;

					poolBars.Remove(poolBar);
					poolBar.Dispose();
				}
			}
			finally { Monitor.Exit(poolBars.SyncRoot); }
		}

		private void RemoveUnreferencedPoolbarsNow(object status)
		{
			if (PoolSource == null)
				return;

			string instrFullName = LockRequestForInstrument(PoolSource.Instrument.FullName);

			// LockRequestForInstrument has entered the instrument's lock: released in finally, as GetBars does.
			try
			{
				DateTime minFrom = Globals.MaxDate;
				lock(PoolSource.clientBars)
				{
					// remove ourself from client list - only once!
					foreach (Bars bars in PoolSource.clientBars)
						if (bars == this)
						{
							PoolSource.clientBars.Remove(bars);
							break;
						}

					// find the minimum 'From' time
					foreach (Bars bars in PoolSource.clientBars)
						if (bars.From < minFrom)
							minFrom = bars.From;
				}

				// MaxDate still marks no remaining clients, so the pool bar is disposed. A clone
				// is iterated so the pool list can be changed inside the loop.
				if (minFrom == Globals.MaxDate)
				{
					// this poolBar is obsolete; remove and dispose the pool bar
					ArrayList list = (ArrayList) poolBars.Clone();
					for (int i = 0; i < list.Count; i++)
					{
						Bars poolBar = (Bars) list[i];
						if (poolBar == PoolSource)
						{
							poolBar.MarketDataSubscribed = false;
							poolBar.Dispose();
							poolBars.Remove(poolBar);
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(instrFullName);
			}

			poolSource = null;
		}

		internal void RemoveSessionBar(DateTime date)
		{
			sessionBars.Remove(date);
		}
	}
}
