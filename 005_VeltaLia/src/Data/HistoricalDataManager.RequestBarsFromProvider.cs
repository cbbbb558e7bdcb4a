/*
 * Reloads historical bars for an instrument from the data provider, first deleting the locally
 * stored bar files for the requested range. DoReloadFromProvider takes the head request and, for a
 * futures range that crosses a rollover under a merge policy, replaces it with one request per
 * contract. It deletes the matching files through DeleteDbBars and issues the first request.
 * OnBarsReloaded handles each completed request, recognised by a per-batch key, by issuing the
 * next queued one, so requests run one at a time in list order. When the queue empties, it
 * schedules a reload of each returned series and disposes it; a user abort drops the rest of the
 * queue.
 */
#region Using declarations
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Server;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Gui.Chart;
using Globals = VeltaLia.Cbi.Globals;
#endregion

namespace VeltaLia.Data
{
    public partial class HistoricalDataManager : Form, IWorkspacePersistance
    {
        #region RequestBarsFromProvider
        public partial class RequestBarsFromProvider
        {
            /// <summary>
            /// Queue of pending requests; the head entry is the one in flight, and OnBarsReloaded
            /// removes it when its bars arrive.
            /// </summary>
            private ArrayList      barsRequested = new ArrayList();
            /// <summary>
            /// Bars returned in this batch, kept until the queue finishes so they can be reloaded
            /// and disposed together.
            /// </summary>
            private ArrayList      barsToReload  = new ArrayList();
            /// <summary>
            /// Key passed with every request of the current batch; OnBarsReloaded compares it
            /// against each callback's CustomLink to ignore bars from other requests, and it is
            /// reset to empty when a batch ends.
            /// </summary>
            private string         poolBarsRequestKey = string.Empty;
    
            public RequestBarsFromProvider(Form form)
            {
                this.parentForm = form;
            }
			// Deletes any matching bars files in DB
			internal static void DeleteDbBars(Instrument instrument, PeriodType periodType, MarketDataType marketDataType, DateTime delFrom, DateTime delTo)
			{
				// Holds the stream whose chart-data recording was switched off, so it can be
				// switched back on after the files are deleted.
				MarketData disableMarketData = null;
				
				// Recording is only paused when the range reaches the present: for daily bars when
				// delTo falls in the current year, for other period types when it falls on today.
				if (((periodType == PeriodType.Day && delTo.Year == DateTime.Now.Year) || ((periodType != PeriodType.Day) && delTo.Date == DateTime.Now.Date)))
				{
					// Walks a clone of the connection collection and stops at the first connection
					// that is connected or has lost its connection, supports the instrument type
					// and market data, and is recording chart data for the instrument; only that
					// one stream is paused.
					foreach (Connection connection in ((ConnectionCollection) Globals.Connections.Clone()))
					{
						if (((connection.PriceStatus == ConnectionStatus.Connected || connection.PriceStatus == ConnectionStatus.ConnectionLost) && Array.IndexOf(connection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) >= 0 &&
							Array.IndexOf(connection.Features, Feature.MarketData) >= 0 && connection.MarketDataStreams[instrument].RecordingChartData))
						{
							(disableMarketData = connection.MarketDataStreams[instrument]).RecordingChartData = false;
							break;
						}
					}
				}
						
				// Delete files			
				lock (DataServer.syncBarsBytesFiles)
				{
					// Daily files are matched by year through string comparison: with a from-year
					// Y and to-year Z, a name is in range when it sorts at or above "Y" and below
					// "Z+1", which takes every file whose name starts with a year from Y to Z.
					if (periodType == PeriodType.Day && Directory.Exists(BarsBytes.GetDataDir(PeriodType.Day, instrument)))
					{
						bool first    = true;
						string strYr1 = delFrom.Year.ToString();
						string strYr2 = (delTo.Year + 1).ToString();
						// Spans the whole calendar year of delFrom, so that year's bars before
						// delFrom can be written back after its file is deleted.
						Bars bars     = new Bars(instrument, new Period(periodType, 1, marketDataType), new DateTime(delFrom.Year, 1, 1), new DateTime(delFrom.Year, 12, 31), false, false);
					
						foreach (string s in Directory.GetFiles(BarsBytes.GetDataDir(PeriodType.Day, instrument), string.Format("*.{0}.ntd", marketDataType)))
						{						
							string the_file = new FileInfo(s).Name;
                            
							if (the_file.CompareTo(strYr1) >= 0 && strYr2.CompareTo(the_file) > 0)
							{
								// Merge complete original bar set and delete desired subset
								if (first)
								{
									// Only for the first matching file: load the year, drop bars
									// from the end while they are at or after delFrom, delete the
									// file and then save what is left, so the earlier part of that
									// year survives. Later matching files are simply deleted.
									bars.Load();
									while (bars.Count > 0)
									{
										if (bars.GetTime(bars.Count - 1) >= delFrom)
											bars.RemoveLastBar();
										else
											break;
									}
								}

								File.Delete(s);
								
								// Write remainder of original bar set
								if (first)
									bars.Save();
						
								first = false;
								}
						}
						bars.Dispose();
					}
					else if (periodType == PeriodType.Minute && Directory.Exists(BarsBytes.GetDataDir(PeriodType.Minute, instrument)))
					{							
						// Minute files are matched by day: with lower bound D and upper bound the
						// day after delTo, a name that starts with D sorts at or above D and below
						// the upper bound, so both end days are included.
						string strDay1 = delFrom.ToString("yyyyMMdd");
						string strDay2 = delTo.AddDays(1).ToString("yyyyMMdd");
					
						foreach (string s in Directory.GetFiles(BarsBytes.GetDataDir(PeriodType.Minute, instrument), string.Format("*.{0}.ntd", marketDataType)))
						{
							string the_file = new FileInfo(s).Name;
                            
							if (the_file.CompareTo(strDay1) >= 0 && strDay2.CompareTo(the_file) > 0)
								File.Delete(s);
						}
					}
					else if (periodType == PeriodType.Tick && Directory.Exists(BarsBytes.GetDataDir(PeriodType.Tick, instrument)))
					{						
						// Tick files use the same inclusive day range as minute files.
						string strDay1 = delFrom.ToString("yyyyMMdd");
						string strDay2 = delTo.AddDays(1).ToString("yyyyMMdd");
						foreach (string s in Directory.GetFiles(BarsBytes.GetDataDir(PeriodType.Tick, instrument), string.Format("*.{0}.ntd", marketDataType)))
						{						
							string the_file = new FileInfo(s).Name;
                            
							if (the_file.CompareTo(strDay1) >= 0 && strDay2.CompareTo(the_file) > 0)
								File.Delete(s);
						}
					}
				}
				// Restores the recording paused above.
				if (disableMarketData != null)
					disableMarketData.RecordingChartData = true;
			}

            public void DoReloadFromProvider(ArrayList barsRequested)
            {
                // A fresh key per batch, so callbacks from an earlier batch no longer match.
                poolBarsRequestKey        = Guid.NewGuid().ToString("N");
                this.barsRequested        = barsRequested;				

                // depends on the instrument
                BarsRequested br          = barsRequested[0] as VeltaLia.Data.HistoricalDataManager.BarsRequested;
                DateTime splitDate        = br.From;
                DateTime rollDate         = Bars.GetRollOverDate(br.Instrument, br.From, false);
                DateTime rollDateRequest  = Bars.GetRollOverDate(br.Instrument, br.To, false);
                Instrument rolledInstrument = Bars.GetInstrumentByDate(br.Instrument, rollDate, false);

                // A split is needed when the rollover date for the end of the range lies after
                // From and no later than To, and the contract found for the From rollover differs
                // from the requested instrument.
                bool split = rollDateRequest > br.From && rollDateRequest <= br.To && rolledInstrument != br.Instrument;

                DateTime cutTimeBackAdjusted = Globals.MinDate;

                if ((br.Instrument.MasterInstrument.InstrumentType == InstrumentType.Future) && (split == true) 
                    && ((br.Instrument.MasterInstrument.MergePolicy == MergePolicy.MergeBackAdjusted) 
                    || (br.Instrument.MasterInstrument.MergePolicy == MergePolicy.MergeNonBackAdjusted)))
                {
					Instrument  instrument   = br.Instrument;
					Period      period       = br.Period;
					DateTime    end          = br.To;
					Session     session      = br.Session;

					// The combined head request is replaced by one request per contract, inserted
					// at the front in chronological order ahead of any other queued requests.
					barsRequested.RemoveAt(0);

					int index = 0;

					// Only one of the two loops can run: this one for intraday bars with a
					// session, the next one otherwise.
					while ((BarsType.GetInstance(br.Period).IsIntraday) && (session != null) &&	(splitDate <= end))
					{
						Instrument instrumentNext = Bars.GetInstrumentByDate(instrument, splitDate, false);
						
						DateTime rolloverDateNext = Bars.GetNextRolloverDate(instrument, splitDate);

						DateTime cutTimeBackAdjustedNext = Bars.GetMergeContractsCutTime(session, rolloverDateNext);
						
						// After the first segment, a segment starts on the date of the previous
						// merge cut time when that is earlier than splitDate, and ends on the date
						// of the next cut time or at the range end, whichever is earlier.
						DateTime beginRequestTime = cutTimeBackAdjusted != Globals.MinDate && cutTimeBackAdjusted.Date < splitDate ? cutTimeBackAdjusted.Date : splitDate;
						
						DateTime endRequestTime = new DateTime(Math.Min(cutTimeBackAdjustedNext.Date.Ticks, end.Ticks));
						
						// Stops when the next rollover does not move past splitDate, since
						// splitDate would then never advance and the loop would not end.
						if (rolloverDateNext == splitDate)
							break;

						beginRequestTime = beginRequestTime.AddDays(Bars.offsetCalcToleranceDays);
							
						Bars.ClearCache(instrument);
						// Deletes stored bars of the segment's contract from the segment start
						// through the overall end, not just to the segment end.
						DeleteDbBars(instrumentNext, period.Id, br.Period.MarketDataType, beginRequestTime, end);
							
						barsRequested.Insert(index++, new BarsRequested(instrumentNext, (Period) period.Clone(), beginRequestTime, endRequestTime));

						splitDate = rolloverDateNext;
						cutTimeBackAdjusted = cutTimeBackAdjustedNext;
					}

					while ((!BarsType.GetInstance(br.Period).IsIntraday || session == null) && splitDate <= end)
					{
						Instrument instrumentNext = Bars.GetInstrumentByDate(instrument, splitDate, false);

						DateTime rolloverDateNext = Bars.GetNextRolloverDate(instrument, splitDate);

						DateTime beginRequestTime = splitDate;

						// Non-intraday segments end the day before the next rollover, or at the
						// range end, and the next segment starts the day after.
						DateTime endRequestTime = new DateTime(Math.Min(rolloverDateNext.Date.AddDays(-1).Ticks, end.Ticks));

						beginRequestTime = beginRequestTime.AddDays(Bars.offsetCalcToleranceDays);

						Bars.ClearCache(instrument);
						DeleteDbBars(instrumentNext, period.Id, br.Period.MarketDataType, beginRequestTime, end);

						barsRequested.Insert(index++, new BarsRequested(instrumentNext, (Period) period.Clone(), beginRequestTime, endRequestTime));
                            
						splitDate = endRequestTime.AddDays(1);
					}
                    
					VeltaLia.Data.HistoricalDataManager.BarsRequested brReload = barsRequested[0] as VeltaLia.Data.HistoricalDataManager.BarsRequested;
					
					// Starts only the first segment; OnBarsReloaded requests the rest one by one.
					brReload.Instrument.RequestBars(null, brReload.Period, brReload.From, brReload.To,
                        Bars.SplitAdjust, Bars.DividendAdjust, false, LookupPolicy.Provider,
                        new BarUpdateEventHandler(OnBarsReloaded), poolBarsRequestKey, session, Globals.MaxDate, Globals.MaxDate, null, Globals.MinDate, null, false, false);					
                }
                else
                {                
                    // Without a split, only the head request has its files deleted before being
                    // requested; later queued requests are sent by OnBarsReloaded without any
                    // deletion.
                    DeleteDbBars(br.Instrument, br.Period.Id, br.Period.MarketDataType, br.From, br.To);
					
                    br.Instrument.RequestBars(null, (Period) br.Period.Clone(), br.From, br.To,
                        Bars.SplitAdjust, Bars.DividendAdjust, false, LookupPolicy.Provider,
                        new BarUpdateEventHandler(OnBarsReloaded), poolBarsRequestKey, null, Globals.MaxDate, Globals.MaxDate, null, Globals.MinDate, null, false, false);                    					
                }	

            }

            internal void OnBarsReloaded(object sender, BarUpdateEventArgs e)
            {
                // Ignores bars whose CustomLink is not this batch's key, then unsubscribes so this
                // handler sees each Bars only once.
                if ((e.Bars.CustomLink is string) && (((string)e.Bars.CustomLink) == poolBarsRequestKey))
                {
                    e.Bars.Bar                  -= new BarUpdateEventHandler(OnBarsReloaded);
                
                    // Bars that arrive with an error are logged but still kept, and the queue
                    // advances; only a user abort or an aborted progress stops the batch.
                    if (e.Error != ErrorCode.UserAbort && ! VeltaLia.Gui.Globals.Progress.Aborted)
                    { 				
                        if (e.Error != ErrorCode.NoError)
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on reloading data: " + e.NativeError + " (" + e.Error + ")", LogLevel.Alert));

                        barsToReload.Add(e.Bars);
                        e.Bars.customLink           = null;
                        barsRequested.RemoveAt(0);

                        if (barsRequested.Count > 0)
                        {					
                            // abort drops the remaining requests, while the bars already received
                            // are still processed below.
                            if (abort)			
                                barsRequested.Clear();							
                            else
                            {
                                VeltaLia.Data.HistoricalDataManager.BarsRequested br = barsRequested[0] as VeltaLia.Data.HistoricalDataManager.BarsRequested;
							
                                // Issues the next head request and returns; the batch finishes
                                // only in a callback that finds the queue empty.
                                br.Instrument.RequestBars(null, (Period) br.Period.Clone(), br.From, br.To, Bars.SplitAdjust, Bars.DividendAdjust, false, LookupPolicy.Provider, new BarUpdateEventHandler(OnBarsReloaded), poolBarsRequestKey, null, Globals.MaxDate, Globals.MaxDate, null, Globals.MinDate, null, false, false);
                                return;
                            }
                        }
                        poolBarsRequestKey = string.Empty;
                    
                        // Old pool bars are removed for every returned series before any reload is
                        // scheduled.
                        foreach(Bars bars in barsToReload)						
                             Bars.RemoveOldPoolBars(bars.Period.Id, bars.Instrument);
					
                        foreach(Bars bars in barsToReload)
                        {						
                            // BarsReloadNow is queued asynchronously with the instrument and the
                            // type the bars are built from, while this Bars object is disposed
                            // right away.
                            Globals.SynchronizeInvoke.AsyncInvoke(new Connection.WorkerArgs2(Bars.BarsReloadNow), new object[] { bars.Instrument, BarsType.GetInstance(bars.Period).BuiltFrom });
						
                            // bars are cached server side - we must refresh server cache after the chart item has been initialized!						
                            bars.Dispose();
                        }		
				
                        barsToReload.Clear();
                        barsRequested.Clear();
                        GC.Collect();				

                        if (parentForm != null)
                        {
                            parentForm.Enabled = false;
                            parentForm.Enabled = true;
                        }
                    }
                    else
                    {
                        // Abort path: nothing is reloaded, the key and queue are reset, the
                        // current bars are disposed and the progress display is terminated.
                        poolBarsRequestKey = string.Empty;
                        barsRequested.Clear();

                        e.Bars.Dispose();
					
                        if (parentForm != null)
                        {
                            parentForm.Enabled = false;
                            parentForm.Enabled = true;
                        }
                        VeltaLia.Gui.Globals.Progress.Terminate();
                    }
                }
            }
        }
        #endregion
    }
}
