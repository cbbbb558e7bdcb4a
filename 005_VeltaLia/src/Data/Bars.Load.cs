#region Using declarations

using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Globalization;
using VeltaLia.Cbi;
using VeltaLia.Server;
using VeltaLia.Gui.Chart;

#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Bars are regular time intervals (minutes, days) that represent underlying data.
	/// </summary>
	public partial class Bars : IDataSeries, IDisposable
	{
		/// <summary>
		/// Returns how far loading got: Globals.MinDate when no bar falls near the start of the
		/// range, Globals.MaxDate when more data exists past the range, and otherwise the date or
		/// hour loading stopped at, for the caller to resume from.
		/// </summary>
		internal DateTime Load()
		{
			if (Globals.TraceSwitch.DataBase)
				Trace.WriteLine("(Db) Db.Globals.Load.Bars instrument='" + Instrument.FullName + "' from='" + From + "' to='" + To + "'");

			PeriodType periodType			= barsType.BuiltFrom;

			// make sure the local repository exists
			lock (DataServer.syncBarsBytesFiles)
				if (!Directory.Exists(BarsBytes.GetDataDir(periodType, Instrument)))
					Directory.CreateDirectory(BarsBytes.GetDataDir(periodType, Instrument));

			// daily data	
			if (periodType == PeriodType.Day)
			{
				bool asDailyBarData		= false;
				ArrayList inRange		= new ArrayList();
				string minFile			= From.ToString("yyyy") + "." + Period.MarketDataType + ".ntd";
				string maxFile			= To.ToString("yyyy") + "." + Period.MarketDataType + ".ntd";

				// take all daily files from daily repository, separate into in range and out of range
				foreach (string file in Directory.GetFiles(BarsBytes.GetDataDir(periodType, Instrument), "*." + Period.MarketDataType + ".ntd"))
				{
					string dailyFile = new FileInfo(file).Name;

					// there is a file after the "to" year
					if (dailyFile.CompareTo(maxFile) > 0)
						asDailyBarData = true;

					// the file is within range [From year file, To year file]
					if (dailyFile.CompareTo(minFile) >= 0 && maxFile.CompareTo(dailyFile) >= 0)
						inRange.Add(dailyFile);
				}

				inRange.Sort();

				// read our data
				for (int i=0; i<inRange.Count; i++)
				{
					string inFile = (string) inRange[i];

					try
					{
						Bytes fileBytes	= null;						
						string infilepath = BarsBytes.GetDataDir(periodType, Instrument) + @"\" + inFile;						
						lock (DataServer.syncBarsBytesFiles)
							if (File.Exists(infilepath))
								fileBytes = new Bytes(Globals.ReadAllBytes(infilepath));

						bool asIntraDay	= new BarsBytes(new Period(barsType.BuiltFrom, 1, Period.MarketDataType), Instrument, true).FromBytes(fileBytes, false, this, Globals.MinDate, false);

						// Only the result for the newest file in range counts toward whether data
						// continues.
						if (i == inRange.Count - 1)
							asDailyBarData = asIntraDay;
					} // bad day, revert..
					catch(Exception exc)
					{
						Trace.WriteLine("ERROR: Data.Bars.Load: " + exc);
						VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Historical data in your database is corrupted." + Environment.NewLine + "Please reload historical daily data for '" + Instrument.FullName + "' from " + From.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " to " + To.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + "." + Environment.NewLine + "Tools->Historical Data->Reload...", LogLevel.Alert));
						// A corrupted file drops every bar read so far, so a partial series is
						// never returned.
						Clear();
						break;
					}
				}

				// if: we have data and the first time is close enough to the start of the range
				if (Count != 0 && GetTime(0).Date <= From.AddDays(Math.Max(4, BarsType.GetInstance(Period).GetInitialLookBackDays(Period, 1))))
				{
					if (!asDailyBarData)
					{
						// if last time loaded is within the range, there is nothing after it
						if (Count <= 0 || GetTime(Count-1).Date <= To)
							return lastTimeLoaded.Date;
					}
					return Globals.MaxDate;
				}
				else
					return Globals.MinDate;
			}
			// intraday
			else
			{
				string cacheDir			= CreateCacheDir();

				// Generate a complete list of all cached bar files for this bar type and instrument
				ArrayList allPossibleCacheFiles = new ArrayList();

				DateTime nextFrom		= From;
				bool asIntradayBarData = false;

				// Generate a list of cached files witin the request data range
				ArrayList inRange		= new ArrayList();
				
				// get all daily or minute files which start within start/end time
				bool isMinutes			= (barsType.BuiltFrom == PeriodType.Minute);
				DateTime requestedTo	= To;
				DateTime sessionEnd;

				// use cache
				if (cacheBars && !VeltaLia.Cbi.License.IsServer && this.Session != null && this.Session.TemplateName.Length > 0 && barsType.IsIntraday)
				{
					try
					{
						Session.GetNextBeginEnd(From, isMinutes, out nextFrom, out sessionEnd);

						lock (syncCacheFiles)
						{
							foreach (string file in Directory.GetFiles(cacheDir, this.Period.Key + ".*." + Period.MarketDataType + ".ntd"))
							{
								string cacheFile		= new FileInfo(file).Name;
								string[] values			= cacheFile.Split('.');
								DateTime cachedFileTime	= DateTime.ParseExact(values[1], "yyyyMMdd", CultureInfo.InvariantCulture);
	
								// remember every cached file
								allPossibleCacheFiles.Add(cacheFile);
								
								// from search
								if (cachedFileTime >= nextFrom.Date &&
									// to
									requestedTo.Date >= cachedFileTime)
								{
									inRange.Add(cacheFile);
								}
							}
							inRange.Sort();
						}

						if (inRange.Count > 0)
						{
							string firstCache		= inRange[0] as string;
							string[] values			= firstCache.Split('.');
							DateTime cachedMinTime	= DateTime.ParseExact(values[1], "yyyyMMdd", CultureInfo.InvariantCulture);
	
							// edge case, cached data start beginning of our range
							if (cachedMinTime <= nextFrom.Date)
							{
								asIntradayBarData = true;
								
								foreach (string cacheFile in inRange)
								{
									byte[] fileBytes		= null;
									string cachedFilePath	= cacheDir + @"\" + cacheFile;
									lock (syncCacheFiles)
										if (File.Exists(cachedFilePath))
											fileBytes = Globals.ReadAllBytes(cachedFilePath);

									// fileBytes is null when the file disappeared between the
									// directory scan and this read.
									if (fileBytes != null && fileBytes.Length > 0)
										new BarsBytes(Period, Instrument, true).FromBytes(new Bytes(fileBytes), false, this, Globals.MinDate, true);
								}

								// get resume position
								if(Count > 0)
								{
									DateTime loadedUntil	= GetTime(Count - 1);
									// Non-minute loading resumes one second after the last cached
									// bar so that bar is not loaded twice; minute loading resumes
									// at the bar time itself.
									nextFrom				= loadedUntil.AddSeconds(isMinutes ? 0 : 1);
								}
							}
							inRange.Clear();
						}
					}
					catch(Exception exc)
					{
						Trace.WriteLine("ERROR: Data.Bars.Load1: " + exc);
						VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Unable to read cache data", LogLevel.Alert));
						Clear();
						inRange.Clear();
					}
				}
				

				// repeate from where we stop loading bars from cache, note this would be always the first day or beginning of the hour
				string minFileName = null;

				if (periodType != PeriodType.Tick)
					minFileName	= nextFrom.ToString("yyyyMMdd") + "." + Period.MarketDataType + ".ntd";
				else
					minFileName	= new DateTime(nextFrom.Year, nextFrom.Month, nextFrom.Day, nextFrom.Hour, 0, 0).ToString("yyyyMMddHHmm") + "." + Period.MarketDataType + ".ntd";

				string maxFileName = null;

				if (periodType != PeriodType.Tick)
					maxFileName	= this.To.ToString("yyyyMMdd") + "." + Period.MarketDataType + ".ntd";
				else
					maxFileName	= this.To.AddDays(1).ToString("yyyyMMddHHmm") + "." + Period.MarketDataType + ".ntd";

				ArrayList possibleFilenameStartTimes = new ArrayList();
				if (periodType == PeriodType.Tick)
				{
					// search file names day by day
					for (DateTime i = nextFrom.Date; i <= this.To.Date.AddDays(1); i = i.AddDays(1))
						possibleFilenameStartTimes.Add(i.ToString("yyyyMMdd"));
				}
				else // (periodType == PeriodType.Minute)
					// there could be assumptions on the startTime of possible partial data, but we just fix to empty now to search everything
					possibleFilenameStartTimes.Add(string.Empty);
				
				bool otherBarsInMiddle = false;
				foreach (string directories in possibleFilenameStartTimes)
					foreach (string file in Directory.GetFiles(BarsBytes.GetDataDir(periodType, Instrument), directories + "*." + Period.MarketDataType + ".ntd"))
					{
						string someFile = new FileInfo(file).Name;

						if (someFile.CompareTo(minFileName) >= 0)
						{
							// A file sorting after the upper bound means data exists beyond To.
							// That suppresses the incomplete-session stop when caching.
							if (someFile.CompareTo(maxFileName) > 0)
								otherBarsInMiddle = true;
							else
								inRange.Add(someFile);
						}
					}
				
				inRange.Sort();			

				// today.. ? if so, do not cache for tonight!
				bool loadedToday = false;

				// read our files
				for (int i=0; i<inRange.Count; i++)
				{
					string fileName = (string) inRange[i];

					try
					{
						Bytes fileBytes	= null;

						string infilepath = BarsBytes.GetDataDir(periodType, Instrument) + @"\" + fileName;
						lock (DataServer.syncBarsBytesFiles)
							if (File.Exists(infilepath))
								fileBytes = new Bytes(Globals.ReadAllBytes(infilepath));

						string[] split		= fileName.Split('.');
						DateTime fileTime	= DateTime.ParseExact(split[0], (periodType != PeriodType.Tick) ? "yyyyMMdd" : "yyyyMMddHHmm", CultureInfo.InvariantCulture);

						// date of the loaded file
						DateTime fileLastLoadedTime = fileTime.Date;

						BarsBytes barBytes	= new BarsBytes(new Period(barsType.BuiltFrom, 1, Period.MarketDataType), Instrument, true);
						bool asIntraDay		= barBytes.FromBytes(fileBytes, false, this, nextFrom, false);

						// loadedToday ends up true only if the file for the last requested session
						// day reports more intraday data. A false result triggers the search for
						// later files below.
						if (fileLastLoadedTime == lastSessionEndTimeOnRequest.Date)
							loadedToday = asIntraDay;

						if (Globals.TraceSwitch.Strict && sessionBars.Count >= 2)
							Trace.Assert((sessionBars.GetByIndex(sessionBars.Count - 1) as Bar).firstBar > (sessionBars.GetByIndex(sessionBars.Count - 2) as Bar).firstBar, "ERROR: session bars have to be increasing.");
					}
					catch(Exception exc)
					{
						Trace.WriteLine("ERROR: Data.Bars.Load2: " + exc);
						VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Historical data in your database is corrupted." + Environment.NewLine + "Please reload historical " + ((periodType == PeriodType.Tick) ? "tick" : " minute") + " data for '" + Instrument.FullName + "' from " + From.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " to " + To.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + "." + Environment.NewLine + "Tools->Historical Data->Reload...", LogLevel.Alert));
						Clear();
						break;
					}
				}

				// if data of later days up to today exists, then we did not load everything
				if (!loadedToday)
				{
					// The search starts on the day after whichever comes first, To or the last
					// requested session day, and runs up to the current local date.
					DateTime searchFrom	= new DateTime(Math.Min(To.Date.AddDays(1).Ticks, lastSessionEndTimeOnRequest.Date.AddDays(1).Ticks));

					while (searchFrom <= DateTime.Now.Date)
					{
						if (Directory.GetFiles(BarsBytes.GetDataDir(periodType, Instrument), searchFrom.ToString("yyyyMMdd") + "*." + Period.MarketDataType + ".ntd").Length > 0)
						{
							loadedToday = true;
							break;
						}
						searchFrom	= searchFrom.AddDays(1);
					}
				}

				// cache data if we're not on server, we have template and data type allows caching
				if (cacheBars && !VeltaLia.Cbi.License.IsServer && this.Session != null && this.Session.TemplateName.Length > 0 && barsType.IsIntraday && sessionBars.Count > 0 && Count > 0)
				{
					lock (DataServer.syncBarsBytesFiles)
						lock (syncCacheFiles)
						{
							try
							{
								ArrayList newCache				= new ArrayList();
								DateTime currentBarsSessionTime	= From;
								DateTime lastSessionBegin;

								// begin of the session following the last loaded bar
								this.Session.GetNextBeginEnd(GetTime(Count - 1), isMinutes, out lastSessionBegin, out sessionEnd);

								foreach(DictionaryEntry de in sessionBars)
								{
									BarsBytes barBytes					= new BarsBytes(Period, Instrument, false);

									DateTime barsSessionTime			= (DateTime) de.Key;
									string periodKey					= Period.Key;
									int barsSessionFirstBar				= (sessionBars[barsSessionTime] as Bar).firstBar;
									int currentIndex					= sessionBars.IndexOfKey(barsSessionTime);
									// The last session runs to the final loaded bar, and every
									// other session ends just before the next session's first bar,
									// so sessionBars must be in increasing firstBar order.
									int barsSessionLastBar				= currentIndex >= sessionBars.Count - 1 ? Count - 1 : (sessionBars.GetByIndex(currentIndex + 1) as Bar).firstBar - 1;

									DateTime barsSessionFirstBarTime	= GetTime(barsSessionFirstBar);
									DateTime barsSessionLastBarTime		= GetTime(barsSessionLastBar);

									bool writeCache                     = true;

									// session was already loaded from cache
									if (isMinutes && barsSessionFirstBarTime <= nextFrom || !isMinutes && barsSessionFirstBarTime < nextFrom)
									{
										currentBarsSessionTime = barsSessionLastBarTime.Date.AddDays(1);
										writeCache = false;
									}

									// the session is not complete yet, stop caching
									if (writeCache && !otherBarsInMiddle && (isMinutes && barsSessionLastBarTime > lastSessionBegin || !isMinutes && barsSessionLastBarTime >= lastSessionBegin))
										break;

									// mark days without data as cached
									if (writeCache)
										while (currentBarsSessionTime < barsSessionFirstBarTime.Date)
										{
											// An empty file is written for each day with no bars
											// so the next load treats that day as cached rather
											// than missing. newCache receives a full path here,
											// while session files are added by bare name.
											string staleFileName = periodKey + "." + currentBarsSessionTime.ToString("yyyyMMdd") + "." + currentBarsSessionTime.ToString("yyyyMMdd") + "." + Period.MarketDataType + ".ntd";
											newCache.Add(new FileInfo(staleFileName).FullName);

											if (File.Exists(cacheDir + @"\" + staleFileName))
												File.Delete(cacheDir + @"\" + staleFileName);

											File.Create(cacheDir + @"\" + staleFileName).Close();

											currentBarsSessionTime = currentBarsSessionTime.AddDays(1);
										}

									currentBarsSessionTime = barsSessionLastBarTime.Date.AddDays(1);
								
									if (writeCache)
									{
										double offset			= 0;
										DateTime lastOffset		= Globals.MinDate;

										DateTime nextSessionFrom= Globals.MinDate;
										DateTime nextSessionTo	= Globals.MinDate;

										double offsetSplit		= 0;
										double offsetSplitFactor= 1;

										for (int i=barsSessionFirstBar; i<= barsSessionLastBar; i++)
										{
											double close	= GetClose(i);
											double high		= GetHigh(i);
											double low		= GetLow(i);
											double open		= GetOpen(i);
											DateTime time	= GetTime(i);

											// get next session start and end date only on new sessions
											if (i == barsSessionFirstBar)
											{
												this.Session.GetNextBeginEnd(time, isMinutes, out nextSessionFrom, out nextSessionTo);
												periodKey += "." + nextSessionFrom.ToString("yyyyMMdd") + "." + nextSessionTo.ToString("yyyyMMdd");
											}

											// resolve session and split/dividend adjustment time
											if (isMinutes && time > lastOffset || !isMinutes && time >= lastOffset)
											{
												DateTime pInstrumentSessionBegin= Globals.MinDate;
												DateTime pInstrumentSessionEnd	= Globals.MinDate;
												this.Session.GetNextBeginEnd(time, isMinutes, out pInstrumentSessionBegin, out pInstrumentSessionEnd);
												// Dividends, splits and rollover offsets are keyed
												// by the session date in the session time zone. One
												// second is taken off the session end so a session
												// ending at midnight counts as the day it belongs
												// to.
												DateTime userSessionDate		= TimeZoneInfo.ConvertTime(pInstrumentSessionEnd.AddSeconds(-1), TimeZoneInfo.Local, Session.TimeZoneInfo).Date;

												lastOffset = pInstrumentSessionEnd;
													
												if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
												{
													if (this.DividendAdjusted)
														offset = Instrument.MasterInstrument.Dividends.GetDividendSum(userSessionDate);
												
													if (this.SplitAdjusted)
														offsetSplitFactor = Instrument.MasterInstrument.Splits.GetSplitFactor(userSessionDate);
												}
												else if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Future && this.rollOverAdjusted)
												{
													offsetSplit = requestedInstrument != null ? requestedInstrument.GetOffsetSum(userSessionDate) : Instrument.GetOffsetSum(userSessionDate);
												}
											}

											if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
											{
												if (this.SplitAdjusted)
												{
													// The split factor is applied before the dividend
													// sum is added, so the dividend offset is not
													// scaled. With factor 0.5 and offset 1.2, a close of
													// 100 is stored as 51.2.
													close	*= offsetSplitFactor;
													high	*= offsetSplitFactor;
													low		*= offsetSplitFactor;
													open	*= offsetSplitFactor;
												}

												if (this.DividendAdjusted)
												{
													close	+= offset;
													high	+= offset;
													low		+= offset;
													open	+= offset;
												}
											}
											else if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Future && this.rollOverAdjusted)
											{
												// Futures are shifted by the rollover offset sum.
												// With an offset of 3.5, a close of 1200 is stored
												// as 1196.5.
												close	-= offsetSplit;
												high	-= offsetSplit;
												low		-= offsetSplit;
												open	-= offsetSplit;
											}

											barBytes.ToBytes(open, high, low, close, GetVolume(i), time);
										}

										periodKey += "." + Period.MarketDataType + ".ntd";

										newCache.Add(periodKey);

										if (File.Exists(cacheDir + @"\" + periodKey))
											File.Delete(cacheDir + @"\" + periodKey);

										barBytes.Write(cacheDir + @"\" + periodKey);
										barBytes.Close();
									}
								}
							  
								// drop the old cache unless it was used
								if (!asIntradayBarData)
								{
									bool newContainsOld = false;
									foreach (string file in newCache)
									{
										if (allPossibleCacheFiles.Contains(file))
										{
											newContainsOld = true;
											break;
										}
									}
									if (!newContainsOld)
										foreach (string file in allPossibleCacheFiles)
											File.Delete(cacheDir + @"\" + file);
								}
							}
							catch(Exception exc)
							{
								Trace.WriteLine("ERROR: Data.Bars.Load3: " + exc);
								VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Unable to write cache data", LogLevel.Alert));
							}
						}
				}

				if (Count > 0)
					LastPrice = GetClose(Count - 1);

				// if: we have data, last time is in range and we have atleast 3 (weekend) days in range
				if (Count != 0 && GetTime(0).Date <= From.AddDays(3))
				{
					if (!loadedToday)
					{
						// if last time loaded is within the requested range, return where loading should continue
						if (Count <= 0 || GetTime(Count - 1).Date <= requestedTo)
						{
							// pagination optimization, return the hour or the day of the last loaded bar
							if (periodType == PeriodType.Tick)
							{
								DateTime lastLoadedTime = GetTime(Count - 1);
								// Tick loading resumes at the start of the hour of the last bar,
								// matching the hourly file names. For example, 14:37 gives 14:00.
								return lastLoadedTime.Date.AddHours(lastLoadedTime.Hour);
							}
							else
								return GetTime(Count - 1).Date;
						}
					}
					return Globals.MaxDate;
				}
				else
					return Globals.MinDate;
			}
		}
	}
}
