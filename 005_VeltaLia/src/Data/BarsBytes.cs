/*
 * Reads and writes delta-compressed OHLCV bar files: one file per hour for tick-built series, per
 * day for minute-built series and per year for day-built series. FromBytes decodes a file's header
 * and bar lines into a Bars object, applying split, dividend or rollover adjustments and session
 * filtering. For non-tick series it also keeps the encoded body and the last bar, so live data can
 * continue that bar. Start subscribes OnMarketData to a MarketData feed, and each accepted tick
 * reaches OnMarketDataNow, which either rewrites the open bar or starts a new one through ToBytes,
 * which encodes lines into buf. Write flushes the header and buffered lines to disk and Close
 * releases the stream; ToBytes itself calls both when a bar crosses the current file's time
 * boundary.
 */
using System;
using System.Diagnostics;
using System.IO;
using VeltaLia.Cbi;
using VeltaLia.Server;

namespace VeltaLia.Data
{
	/// <summary>
	/// The Veltalia Datafile format is delta compressed.
	/// Each datafile contains byte encoded bars for a given hour, day or year depending on data series type.
	///
	/// Bars Byte (Data) File Header Format
	/// Size    Description                          Property
	/// 8       Tick size (negative if versioned)    None
	/// 4       File Version                         None - only present for version 1 or greater files
	/// 4       Number of bars (Count)               None
	/// 8       First open                           Bars[0].open
	/// 8       First high                           Bars[0].high
	/// 8       First low                            Bars[0].low
	/// 8       First close                          Bars[0].close
	/// 8       First time                           Bars[0].time
	/// 4|8     First volume (Int32 or Int64)        Bars[0].volume
	///
	/// Bars Byte (Data) File Line (bar) Format
	/// Size    Description                          Property
	/// 1       Build mask for time, open and volume None
	/// 0|1     Build mask for high, low and close   None (not present for 1 tick series)
	/// 0|1|2|3 Time delta (days, minutes or seconds) Bars[0].time
	/// 0|1     Open + (-128 to 127) * Tick size
	/// 0|2     Open + (-(2^14) to 2^14) * Tick size
	/// 0|4     Open + (-(2^30) to 2^30) * Tick size
	/// 0|1     High = Open + (0 to 255) * Tick size
	/// 0|2     High = Open + (0 to 32767) * Tick size
	/// 0|4     High = Open + (0 to (2^31)-1) * Tick size
	/// 0|1     Low = Open - (0 to 255) * Tick size
	/// 0|2     Low = Open - (0 to 32767) * Tick size
	/// 0|4     Low = Open - (0 to (2^31)-1) * Tick size
	/// 0|1     Close = Low + (0 to 255) * Tick size
	/// 0|2     Close = Low + (0 to 32767) * Tick size
	/// 0|4     Close = Low + (0 to (2^31)-1) * Tick size
	/// 0|1|2|4|8 Volume                             Bars[0].volume
	/// </summary>
	class BarsBytes
	{
		/// <summary>
		/// Encoded bar lines without the header; created lazily at 8192 bytes and doubled as it
		/// fills.
		/// </summary>
		byte[]					buf = null;
		/// <summary>
		/// Index of the last byte written into buf, so -1 means empty and Write emits bytesInBuf +
		/// 1 bytes.
		/// </summary>
		int						bytesInBuf = -1;
		/// <summary>
		/// Index in buf of the last byte before the bar that OnMarketDataNow is still rewriting;
		/// resetting bytesInBuf to it makes the next ToBytes overwrite that bar's line.
		/// </summary>
		int						bytesInBufOffset = -1;
		PeriodType          	builtFromPeriodType;
		int					 	count = 0;
		BarsType            	dailyBarsType;
		/// <summary>
		/// File rollover limits computed from firstTime: start of the next year for day-built
		/// series, next midnight for minute-built series and start of the next hour for tick-built
		/// series.
		/// </summary>
		DateTime            	dateTimeMaxDay = Globals.MaxDate;
		DateTime            	dateTimeMaxMinute = Globals.MaxDate;
		DateTime            	dateTimeMaxTick = Globals.MaxDate;
		/// <summary>
		/// When false, ToBytes never starts a new file, whatever the limits above.
		/// </summary>
		bool                	dayBreak = true;
		FileInfo				fileInfo = null;
		double              	firstClose;
		double              	firstHigh;
		DateTime            	firstTime = Globals.MinDate;
		double              	firstLow;
		double              	firstOpen;
		long                	firstVolume = -1;
		bool                	isIntraday = true;
		Instrument          	instrument = null;
		/// <summary>
		/// The bar currently being built from live data, rewritten in place on each tick until a
		/// tick reaches lastBarTime.
		/// </summary>
		double              	lastBarClose;
		DateTime            	lastBarDate = DateTime.MinValue;
		double              	lastBarHigh;
		double              	lastBarLow;
		double              	lastBarOpen;
		DateTime            	lastBarTime = Globals.MinDate;
		long                	lastBarVolume = -1;
		/// <summary>
		/// Open of the previously encoded line; each line's open is stored as a tick delta from it.
		/// </summary>
		double              	lastOpen;
		double              	lastPrice = Double.MinValue;
		long                	lastVolume = Int32.MinValue;
		MarketData				marketData = null;
		MarketDataType      	marketDataType;
		PeriodType     			nativePeriodType;
		int                 	periodValue;
		Period              	periodDay = new Period(PeriodType.Day, 1, MarketDataType.Last);
		/// <summary>
		/// Used only as a lock target. ToBytes re-enters it recursively and from inside
		/// OnMarketDataNow's own lock, which Monitor locks allow.
		/// </summary>
		object            		syncWrite = new object[]{};
		/// <summary>
		/// Time that the next line's time delta is measured from.
		/// </summary>
		DateTime            	timeLastTick;
		int						version = 2; // s/b 2; NOTE: version 1 is assumed if no version is declared
		/// <summary>
		/// Set whenever ToBytes adds a bar; Write does nothing while it is false and clears it
		/// after a successful flush.
		/// </summary>
		bool                	writeRequired;
		/// <summary>
		/// Opened lazily by Write and kept until Close, so repeated flushes reuse one handle.
		/// </summary>
		FileStream          	writeStream = null;

		internal BarsBytes(Period period, Instrument instrument, bool dayBreak)
		{
			// The built-from type picks the file layout and directory; the native type and value
			// tell whether this is a 1-tick series, which uses the shorter line format.
			builtFromPeriodType = BarsType.GetInstance(period).BuiltFrom;
			this.dayBreak       = dayBreak;
			this.instrument     = instrument;
			isIntraday          = BarsType.GetInstance(period).IsIntraday;
			marketDataType      = period.MarketDataType;
			nativePeriodType    = period.Id;
			periodValue         = period.Value;
		}

		internal void Close()
		{
			// Dropping fileInfo makes the next Write create a fresh FileInfo for whatever file
			// name it is given.
			fileInfo = null;
			if (writeStream != null)
			{
				writeStream.Close();

				// On a server license the closed file's last write time is set to now; any failure
				// of that call is ignored.
				if (License.IsServer)
				{
					try { System.IO.File.SetLastWriteTime(GetFileName(FirstTime), DateTime.Now); }
					catch {}
				}
			}
			// The next Write opens a new stream, which is how ToBytes moves on to the next file
			// after rolling over.
			writeStream = null;
		}

		internal int Count { get { return count; } }

		/// <summary>
		/// Generates a local path and filename for the input time
		/// </summary>
		/// <param name="time">Local time of any bar in a file (to handle month spanned requests efficiently)</param>
		/// <returns></returns>
		internal string GetFileName(DateTime time)
		{
			// Uses this series' own built-from type, market data type and instrument.
			return GetFileName(time, this.builtFromPeriodType, this.marketDataType, this.instrument);
		}

		#region Static methods

		/// <summary>
		/// Gets the local path for the series based on period type
		/// </summary>
		/// <param name="periodType"></param>
		/// <param name="instrument"></param>
		/// <returns></returns>
		internal static string GetDataDir(PeriodType periodType, Instrument instrument)
		{
			// The path is DbDir, then minute, day or tick, then the instrument's full name, joined
			// with backslashes.
			switch (periodType)
			{
				case PeriodType.Minute:	return Core.DbDir + @"minute\" + instrument.FullName;
				case PeriodType.Day:	return Core.DbDir + @"day\" + instrument.FullName;
				case PeriodType.Tick:	return Core.DbDir + @"tick\" + instrument.FullName;
			}
			// Any other period type fails the assertion and yields an empty string.
			Trace.Assert(false, "Data.BarsBytes.GetDataDir: unexpected periodType "+periodType);
			return String.Empty;
		}

		/// <summary>
		/// Generates a local path and filename for the input instrument, period and time
		/// </summary>
		/// <param name="time">Local time of any bar in a file (to handle month spanned requests efficiently)</param>
		/// <param name="periodType"></param>
		/// <param name="instrument"></param>
		internal static string GetFileName(DateTime time, PeriodType periodType, MarketDataType marketDataType, Instrument instrument)
		{
			// Minute-built files hold one day (yyyyMMdd) and day-built files one year (yyyy). Tick
			// files hold one hour named by the hour's end, so a time of 14:37 maps to a name
			// ending 1500. The market data type and .ntd follow.
			switch (periodType)
			{
				case PeriodType.Minute:
					return GetDataDir(periodType, instrument) + @"\" + time.ToString("yyyyMMdd") + "." + marketDataType + ".ntd";
				case PeriodType.Day:
					return GetDataDir(periodType, instrument) + @"\" + time.ToString("yyyy") + "." + marketDataType + ".ntd";
				case PeriodType.Tick:
					return GetDataDir(periodType, instrument) + @"\" + GetTickMaxTime(time).ToString("yyyyMMddHHmm") + "." + marketDataType + ".ntd";
			}
			Trace.Assert(false, "Data.BarsBytes.FileName: unexpected periodType "+periodType);
			return String.Empty;
		}
		#endregion

		internal DateTime FirstTime { get { return firstTime; } }
		
		internal bool FromBytes(Bytes bytes, bool fromEst, Bars bars, DateTime minTime, bool suppressSessionHandling)
		{
			bool requestMaxReached = false;
			Exception error        = null;
			DateTime lastTimeMax;
			DateTime timeMax;

			if (bars != null)
			{
				DateTime barsTo = bars.To;
				// Upper time bound for bars added: bars.To plus one day unless day-built, minus
				// one second for 1-tick series. With To at midnight, a minute-built series gets
				// the following midnight and a 1-tick series 23:59:59 of To's day.
				timeMax = barsTo.AddDays(builtFromPeriodType == PeriodType.Day ? 0 : 1).AddSeconds(nativePeriodType == PeriodType.Tick && periodValue == 1 ? -1 : 0);
			}
			else{
				timeMax = Globals.MaxDate;
			}
			lastTimeMax = Globals.MinDate;

			// A negative tick size means a version number follows. It is read into elementSize,
			// which later picks a 32- or 64-bit first volume and the meaning of volume code 0x20;
			// unversioned files keep elementSize 0.
			double tickSize	= bytes.ReadDouble();
			int elementSize = 0;
			if (tickSize < 0)
			{
				tickSize = -tickSize;
				elementSize = bytes.ReadInt32();
			}

			// large selects the strict or inclusive session-boundary comparisons used with
			// GetTradingDayFromLocal and GetNextBeginEnd below.
			bool large = bars != null && (bars.BarsType.BuiltFrom == PeriodType.Minute || bars.BarsType.BuiltFrom == PeriodType.Day
							|| (suppressSessionHandling && (bars.Period.Id == PeriodType.Second || bars.Period.BasePeriodType == PeriodType.Second)));

			double dividendSum	= 0;
			// True only for minute-built bars. It subtracts one second from a plain date used as
			// the adjustment time and makes the From comparison strict.
			bool   doSplit      = bars != null && bars.BarsType.BuiltFrom == PeriodType.Minute;
			double offsetSum	= 0;
			double split        = 1;

			count	= bytes.ReadInt32();

			double AdjustedOpen;
			double barHigh;
			double barLow;
			double barClose;
			// AdjustedOpen is the running decoded open before any split, dividend or offset
			// change; inputOpen and the high, low and close copies receive those changes.
			firstOpen			= AdjustedOpen	= bytes.ReadDouble();
			firstHigh			= barHigh		= bytes.ReadDouble();
			firstLow			= barLow		= bytes.ReadDouble();
			firstClose			= barClose		= bytes.ReadDouble();
			DateTime time		= bytes.ReadDateTime();
			// Only the first time is converted from Globals.Est to local; every later time is
			// reached by adding deltas to it.
			firstTime			=
			timeLastTick		=
			time				= fromEst ? TimeZoneInfo.ConvertTime(time, Globals.Est, TimeZoneInfo.Local) : time;

			long volume			= 0;
			firstVolume			= 0;

            if (bars != null)
            {
                // Date used to look up split factor, dividend sum or rollover offset. It is the
                // bar time for daily series, the trading day from the session or pool session, or
                // else the calendar date.
                DateTime adjustmentTime = Globals.MinDate;
			    if (bars != null && !bars.BarsType.IsIntraday)
                    adjustmentTime = time;
                else if (bars != null && bars.Session != null && bars.Session.SessionsOfDay.Length > 0)
                    adjustmentTime = Bars.GetTradingDayFromLocal(bars.Session, large, time);
                else if (bars != null && bars.poolBarsSession != null && bars.poolBarsSession.SessionsOfDay.Length > 0)
                    adjustmentTime = Bars.GetTradingDayFromLocal(bars.poolBarsSession, large, time);
                else
                {
                    adjustmentTime = time.Date.AddSeconds(doSplit ? -1 : 0);
                }
                
                // Stocks take the dividend sum and split factor as configured. Futures with
                // rollOverAdjusted take the offset sum from requestedInstrument when it is set.
                if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
			    {
				    if (bars.DividendAdjusted)	dividendSum = bars.Instrument.MasterInstrument.Dividends.GetDividendSum(adjustmentTime);
				    if (bars.SplitAdjusted)		split = bars.Instrument.MasterInstrument.Splits.GetSplitFactor(adjustmentTime);
			    }
			    else if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Future && bars.rollOverAdjusted)
			    {
				    offsetSum = bars.requestedInstrument != null ? bars.requestedInstrument.GetOffsetSum(adjustmentTime) : bars.Instrument.GetOffsetSum(adjustmentTime);
			    }
            }
            
            // Splits divide, dividends subtract and rollover offsets add. For example, close 100
            // with split 2 and dividend sum 1.5 becomes 100 / 2 - 1.5 = 48.5.
            double inputOpen = AdjustedOpen;
			if (bars != null)
			{
				if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
				{
					if (bars.SplitAdjusted)
					{
						barClose	/= split;
						barHigh		/= split;
						barLow		/= split;
						inputOpen	/= split;
					}
					if (bars.DividendAdjusted)
					{
						barClose	-= dividendSum;
						barHigh		-= dividendSum;
						barLow		-= dividendSum;
						inputOpen	-= dividendSum;
					}
				}
				else if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Future && bars.rollOverAdjusted)
				{
					barClose	+= offsetSum;
					barHigh		+= offsetSum;
					barLow		+= offsetSum;
					inputOpen	+= offsetSum;
				}
			}
			// For daily files read from EST, the bar time loses its time of day while firstTime
			// keeps it.
			if (fromEst)
			{
				if (builtFromPeriodType == PeriodType.Day)
					time = time.Date;
			}

			// Unversioned files store the first volume as Int32, versioned ones as Int64.
			if (elementSize == 0)		volume = firstVolume = bytes.ReadInt32();
			else						volume = firstVolume = bytes.ReadInt64();

			// Limits are rebuilt from the file's first bar, so later live appends roll to a new
			// file at the matching boundary.
			dateTimeMaxTick		= GetTickMaxTime(firstTime);
			dateTimeMaxMinute	= firstTime.Date.AddDays(1);
			dateTimeMaxDay		= new DateTime(firstTime.Year + 1, 1, 1);

			// A bar reaches bars only when it lies after bars.From (strictly for intraday
			// minute-built bars), after minTime (inclusively for intraday non-minute bars), and at
			// or before timeMax.
			if (bars != null && (isIntraday && doSplit ? bars.From < time : bars.From <= time))
			if ((isIntraday && !doSplit ? minTime <= time : minTime < time) && time <= timeMax)
			{
                // With session handling, daily bars and intraday bars with a session go through
                // Add, intraday ones only when InSession accepts them. Intraday bars without a
                // session, and all bars when handling is suppressed, go through Add2.
                if (!suppressSessionHandling)
                    {
					    if (!isIntraday || (bars.Session != null && bars.Session.SessionsOfDay.Length > 0))
					    {
						    if (!isIntraday || bars.Session.InSession(time, bars.Period, bars.BarsType.BuiltFrom == PeriodType.Tick, bars.BarsType))
							    bars.Add(inputOpen, barHigh, barLow, barClose, time, volume, 0, false);
					    }
					    else
						    bars.Add2(inputOpen, barHigh, barLow, barClose, time, volume, 0, false);
                    }
                else
                    bars.Add2(inputOpen, barHigh, barLow, barClose, time, volume, 0, false);

				// An intraday bar past bars.lastSessionEndTimeOnRequest marks the request as
				// satisfied; daily bars instead advance bars.lastTimeLoaded.
				if (isIntraday && time > bars.lastSessionEndTimeOnRequest)
					requestMaxReached = true;
				else if (!isIntraday)
					bars.lastTimeLoaded = time;
			}

			// sessionTime holds the end of the session last looked up, so the per-bar adjustment
			// date is recomputed only when a bar crosses it.
			DateTime lastAdjustmentTime = Globals.MinDate;
			DateTime lastSessionTime = timeLastTick;
			DateTime sessionTime = Globals.MinDate;
			// bufCount is taken as the header length in bytes. offsetCount tracks the index of the
			// last byte consumed before each line, and offsetIdx the one before the previous line.
			int bufCount = bytes.InLength;
			int offsetCount = bytes.InLength - 1;
			int offsetIdx = offsetCount;

			// The header holds the first bar, so count - 1 lines follow.
			for (int ctr = 0; ctr < count - 1; ctr++)
			{
				try
				{
					lastOpen		= AdjustedOpen;
					offsetIdx = offsetCount;
					offsetCount = bytes.InLength - 1;
					lastSessionTime = timeLastTick;
					timeLastTick	= time;
					volume			= 0;

					// The first mask byte leads every line: its low two bits give the time delta
					// length, bits 2-3 the open delta length and the high nibble the volume code.
					byte timeMask = bytes.ReadByte();
					// 1-tick series carry no second mask. A zero time code means no time change,
					// and high, low and close all equal the decoded price.
					if (this.nativePeriodType == PeriodType.Tick && this.periodValue == 1)
					{
						if ((timeMask & 0x03) > 0)
						{
							if      ((timeMask & 0x03) == 0x01)		time = time.AddSeconds(bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x02)		time = time.AddSeconds(bytes.ReadByte() * 256 + bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x03)		time = time.AddSeconds(bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte());
						}
						// The open delta is stored in excess form, big-endian: one byte biased by
						// 128, two bytes by 16384, four bytes by 2^30. Byte 0x7D gives 125 - 128 =
						// -3 ticks.
						if ((timeMask & 0x0C) == 0x04)				AdjustedOpen += (bytes.ReadByte() - 128) * tickSize;
						else if ((timeMask & 0x0C) == 0x08)			AdjustedOpen += (bytes.ReadByte() * 256 + bytes.ReadByte() - 16384) * tickSize;
						else if ((timeMask & 0x0C) == 0x0C)			AdjustedOpen += (bytes.ReadByte() * 256 * 256 * 256 + bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte() - 1073741824L) * tickSize;

						double tmp	= AdjustedOpen;
						barClose	= tmp;
						barHigh		= tmp;
						barLow		= tmp;
					}
					else
					{
						// Other series carry a second mask: bits 4-5 give the high length, 6-7 the
						// low length and 0-1 the close length.
						byte	ohlcMask	= bytes.ReadByte();

						// Here a zero time code means a step of exactly one day, minute or second
						// by built-from type, which the writer emits for a gap of one without any
						// byte.
						if (builtFromPeriodType == PeriodType.Day)
						{
							if      ((timeMask & 0x03) == 0x00)		time = time.AddDays(1);
							else if ((timeMask & 0x03) == 0x01)		time = time.AddDays(bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x02)		time = time.AddDays(bytes.ReadByte() * 256 + bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x03)		time = time.AddDays(bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte());
						}
						else if (builtFromPeriodType == PeriodType.Minute)
						{
							if      ((timeMask & 0x03) == 0x00)		time = time.AddMinutes(1);
							else if ((timeMask & 0x03) == 0x01)		time = time.AddMinutes(bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x02)		time = time.AddMinutes(bytes.ReadByte() * 256 + bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x03)		time = time.AddMinutes(bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte());
						}
						else
						{
							if      ((timeMask & 0x03) == 0x00)		time = time.AddSeconds(1);
							else if ((timeMask & 0x03) == 0x01)		time = time.AddSeconds(bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x02)		time = time.AddSeconds(bytes.ReadByte() * 256 + bytes.ReadByte());
							else if ((timeMask & 0x03) == 0x03)		time = time.AddSeconds(bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte());
						}

						if      ((timeMask & 0x0C) == 0x04)			AdjustedOpen += (bytes.ReadByte() - 128) * tickSize;
						else if ((timeMask & 0x0C) == 0x08)			AdjustedOpen += (bytes.ReadByte() * 256 + bytes.ReadByte() - 16384) * tickSize;
						else if ((timeMask & 0x0C) == 0x0C)			AdjustedOpen += (bytes.ReadByte() * 256 * 256 * 256 + bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte() - 1073741824L) * tickSize;

						// High adds to the open, low subtracts from it and close adds to the low,
						// each as an unsigned tick count of 1, 2 or 4 bytes.
						barHigh		= AdjustedOpen;

						if      ((ohlcMask & 0x30) == 0x10)			barHigh += bytes.ReadByte() * tickSize;
						else if ((ohlcMask & 0x30) == 0x20)			barHigh += (bytes.ReadByte() * 256 + bytes.ReadByte()) * tickSize;
						else if ((ohlcMask & 0x30) == 0x30)			barHigh += (bytes.ReadByte() * 256 * 256 * 256 + bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte()) * tickSize;

						barLow		= AdjustedOpen;

						if      ((ohlcMask & 0xC0) == 0x40)			barLow -= bytes.ReadByte() * tickSize;
						else if ((ohlcMask & 0xC0) == 0x80)			barLow -= (bytes.ReadByte() * 256 + bytes.ReadByte()) * tickSize;
						else if ((ohlcMask & 0xC0) == 0xC0)			barLow -= (bytes.ReadByte() * 256 * 256 * 256 + bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte()) * tickSize;

						barClose	= barLow;

						if      ((ohlcMask & 0x03) == 0x01)			barClose += bytes.ReadByte() * tickSize;
						else if ((ohlcMask & 0x03) == 0x02)			barClose += (bytes.ReadByte() * 256 + bytes.ReadByte()) * tickSize;
						else if ((ohlcMask & 0x03) == 0x03)			barClose += (bytes.ReadByte() * 256 * 256 * 256 + bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte()) * tickSize;
					}

					// Volume codes: 0x10 a raw byte; 0x30, 0x40 and 0x50 one byte times 100, 500
					// or 1000; 0x60 two bytes; 0x70 four bytes. 0x20 depends on the header: a byte
					// times 50 when unversioned, a float for version 1, eight big-endian bytes
					// otherwise.
					if      ((timeMask & 0xF0) == 0x00)				volume = 0;
					else if ((timeMask & 0xF0) == 0x10)				volume = bytes.ReadByte();
					else if ( elementSize == 0 && (timeMask & 0xF0) == 0x20)	volume = 50 * bytes.ReadByte(); // read 8-bit unit
					else if ( elementSize == 1 && (timeMask & 0xF0) == 0x20)	volume = (long)bytes.ReadSingle(); // read 32-bit float
					else if ( elementSize > 1 && (timeMask & 0xF0) == 0x20)	volume = bytes.ReadByte() * 72057594037927936 + bytes.ReadByte() * 281474976710656 + bytes.ReadByte() * 1099511627776 + bytes.ReadByte() * 4294967296 + bytes.ReadByte() * 16777216L + bytes.ReadByte() * 65536 + bytes.ReadByte() * 256 + bytes.ReadByte(); // read 64-bit unit
					else if ((timeMask & 0xF0) == 0x30)				volume = 100 * bytes.ReadByte();
					else if ((timeMask & 0xF0) == 0x40)				volume = 500 * bytes.ReadByte();
					else if ((timeMask & 0xF0) == 0x50)				volume = 1000 * bytes.ReadByte();
					else if ((timeMask & 0xF0) == 0x60)				volume = bytes.ReadByte() * 256 + bytes.ReadByte();
					else if ((timeMask & 0xF0) == 0x70)				volume = bytes.ReadByte() * 256L * 256 * 256 + bytes.ReadByte() * 256 * 256 + bytes.ReadByte() * 256 + bytes.ReadByte();

					// Daily series adjust on each bar's own time.
					if (bars != null && !bars.BarsType.IsIntraday)
					{
						lastAdjustmentTime = time;
						sessionTime = lastAdjustmentTime;
					}
					else 
					{
                        // Intraday: when a bar passes the cached session end, the next session end
                        // is fetched from the session or pool session. The adjustment date becomes
                        // the date, in the session's time zone, of one second before that end.
                        if (bars != null && bars.Session != null && bars.Session.SessionsOfDay.Length > 0
                            && ((large && time > sessionTime) || (!large && time >= sessionTime)))
                        {
                            Session currentSession = bars.Session;
                            DateTime beg, end;
                            currentSession.GetNextBeginEnd(time, large, out beg, out end);
                            lastAdjustmentTime = TimeZoneInfo.ConvertTime(end.AddSeconds(-1), TimeZoneInfo.Local, currentSession.TimeZoneInfo).Date;
                            sessionTime = end;
                        }
                        else if (bars != null && bars.poolBarsSession != null && bars.poolBarsSession.SessionsOfDay.Length > 0
                            && ((large && time > sessionTime) || (!large && time >= sessionTime)))
                        {
                            Session currentSession = (bars.poolBarsSession);
                            DateTime nbeg, nend;
                            currentSession.GetNextBeginEnd(time, large, out nbeg, out nend);
                            lastAdjustmentTime = TimeZoneInfo.ConvertTime(nend.AddSeconds(-1), TimeZoneInfo.Local, currentSession.TimeZoneInfo).Date;
                            sessionTime = nend;
                        }
                        else if (bars == null || bars.Session == null || bars.Session.SessionsOfDay.Length == 0)
                        {
                            lastAdjustmentTime = time.Date.AddSeconds(doSplit ? -1 : 0);
                        }
                    }
					// Adjustment values are fetched again only when the adjustment date moves
					// later than the last one used.
					if (bars != null && lastAdjustmentTime > lastTimeMax)
					{
						if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
						{
							if (bars.DividendAdjusted)	dividendSum = bars.Instrument.MasterInstrument.Dividends.GetDividendSum(lastAdjustmentTime);
							if (bars.SplitAdjusted)		split = bars.Instrument.MasterInstrument.Splits.GetSplitFactor(lastAdjustmentTime);
						}
						else if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Future && bars.rollOverAdjusted)
							offsetSum = bars.requestedInstrument != null ? bars.requestedInstrument.GetOffsetSum(lastAdjustmentTime) : bars.Instrument.GetOffsetSum(lastAdjustmentTime);
						
						lastTimeMax = lastAdjustmentTime;
					}

					// Same adjustment as for the first bar, applied to fresh copies, since
					// AdjustedOpen keeps the raw running value.
					inputOpen = AdjustedOpen;

					if (bars != null)
					{
						if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
						{
							if (bars.SplitAdjusted)
							{
								barClose	/= split;
								barHigh		/= split;
								barLow		/= split;
								inputOpen	/= split;
							}
							if (bars.DividendAdjusted)
							{
								barClose	-= dividendSum;
								barHigh		-= dividendSum;
								barLow		-= dividendSum;
								inputOpen	-= dividendSum;
							}
						}
						else if (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Future && bars.rollOverAdjusted)
						{
							barClose	+= offsetSum;
							barHigh		+= offsetSum;
							barLow		+= offsetSum;
							inputOpen	+= offsetSum;
						}
					}
					// Rounds to the file's tick size, including the running open, so
					// floating-point error does not build up along the chain of deltas. It is
					// skipped when session handling is suppressed and either bars is null or a
					// stock is split- or dividend-adjusted.
					if (!suppressSessionHandling || (bars != null && (bars.Instrument.MasterInstrument.InstrumentType != InstrumentType.Stock || !bars.DividendAdjusted && !bars.SplitAdjusted)))
					{
						AdjustedOpen	= MasterInstrument.RoundPrice(AdjustedOpen, tickSize);
						barHigh			= MasterInstrument.RoundPrice(barHigh, tickSize);
						barLow			= MasterInstrument.RoundPrice(barLow, tickSize);
						barClose		= MasterInstrument.RoundPrice(barClose, tickSize);
						inputOpen		= MasterInstrument.RoundPrice(inputOpen, tickSize);
					}


					// Same filter and add rules as for the first bar.
					if (bars != null && (isIntraday && doSplit ? bars.From < time : bars.From <= time))
					if ((isIntraday && !doSplit ? minTime <= time : minTime < time) && time <= timeMax)
					{
                        if (!suppressSessionHandling)
                            {
                                if (!isIntraday || (bars.Session != null && bars.Session.SessionsOfDay.Length > 0))
                                {
                                    if (!isIntraday || bars.Session.InSession(time, bars.Period, bars.BarsType.BuiltFrom == PeriodType.Tick, bars.BarsType))
                                        bars.Add(inputOpen, barHigh, barLow, barClose, time, volume, 0, false);
                                }
                                else
                                    bars.Add2(inputOpen, barHigh, barLow, barClose, time, volume, 0, false);
                            }
                        else
                            bars.Add2(inputOpen, barHigh, barLow, barClose, time, volume, 0, false);

                        if (isIntraday && time > bars.lastSessionEndTimeOnRequest)
							requestMaxReached = true;
						else if (!isIntraday)
							bars.lastTimeLoaded = time;
					}

					// Daily series also end the request once a bar is beyond both timeMax and
					// lastSessionEndTimeOnRequest, even though that bar was not added.
					if (bars != null && !isIntraday && time > timeMax && time > bars.lastSessionEndTimeOnRequest)
							requestMaxReached = true;
				}
				catch(Exception e)
				{
					// On a decoding failure the count is cut to ctr and offsetCount and
					// timeLastTick go back to their values from before the previous line. The loop
					// stops, and the error is rethrown after the buffer handling below.
					Trace.WriteLine("ERROR: Data.BarsBytes.FromBytes: " + e + " idx=" + ctr + " (count-1)=" + (count-1) + " buf.InLength=" + bytes.InLength + " dateTimeMaxDay=" + dateTimeMaxMinute.ToString("yyyy-MM-dd") + " " + bars);
					count = ctr;
					error = e;
					offsetCount = offsetIdx;
					timeLastTick = lastSessionTime;
					break;
				}
			}

			// 1-tick files are appended to, so only the delta base is kept and no line bytes are
			// copied.
			if (this.nativePeriodType == PeriodType.Tick && this.periodValue == 1)
			{
				lastOpen		= AdjustedOpen;
				timeLastTick	= time;
			}
			else
			{
				// Copies the line bytes after the header into buf. With bufCount 57 and two
				// 8192-byte input chunks, chunk 0 bytes 57..8191 land at buf[0..8134] and chunk 1
				// starts at buf[8135].
				if (count > 1)
				{
					if (bytes.InBufs.Length == 0)
						error = new ApplicationException("Data.BarsBytes.FromBytes.CopyBuf");
					else
					{
						buf = new byte[bytes.InBufs.Length * 8192];
						for (int i = 0; i < bytes.InBufs.Length; i++)
							Array.Copy(bytes.InBufs[i], (i == 0? bufCount : 0), buf, (i * 8192) - (i > 0 ? bufCount: 0), Math.Min(bytes.InBufs[i].Length, 8192) - (i == 0 ? bufCount : 0));

						// Position in buf just before the last decoded line, which OnMarketDataNow
						// rewrites when live data continues that bar.
						bytesInBufOffset = offsetCount - bufCount;
					}
				}

				// The last decoded bar becomes the bar that live data extends. For day-built
				// series its time and date are replaced by the session date of its time.
				lastBarClose		= barClose;
				lastBarHigh			= barHigh;
				lastBarLow			= barLow;
				lastBarOpen			= AdjustedOpen;
				lastBarTime			= time;
				lastBarVolume		= volume;

				if (builtFromPeriodType == PeriodType.Day)
				    instrument.MasterInstrument.Session.GetSessionDate(time, false, out lastBarDate, out lastBarTime);
			}

			// Rethrown only after buf and the last-bar fields reflect the lines read before the
			// failure.
			if (error != null)
				throw error;

			return requestMaxReached;
		}

		internal static DateTime GetTickMaxTime(DateTime time) 
		{
			// Start of the next hour: 14:37:12 gives 15:00:00, and exactly 14:00:00 also gives
			// 15:00:00.
			return time.Date.AddHours(time.Hour).AddHours(1);
		}

		internal double LastPrice { get { return lastPrice; } }

		internal long LastVolume { get { return lastVolume; } }

		void OnMarketData(object sender, MarketDataEventArgs e)
		{
			// Ticks are stored only when ConnectOptions.StoreChartData is set, and only for this
			// series' market data type.
			if (ConnectOptions.StoreChartData)
			{
				if (e.MarketDataType == marketDataType)
				{
					// Drops sub-second precision by flooring the seconds elapsed since
					// Globals.MinDate.
					DateTime time = Globals.MinDate.AddSeconds(Math.Floor(e.Time.Subtract(Globals.MinDate).TotalSeconds));

					// ignore out of session data if in day mode
					if (builtFromPeriodType == PeriodType.Day)
					{
						// The daily BarsType is created on first use and reused for every later
						// session check.
						if (dailyBarsType == null) dailyBarsType = BarsType.GetInstance(periodDay);

						if (!instrument.MasterInstrument.Session.InSession(time, periodDay, true, dailyBarsType))
							return;
					}

					OnMarketDataNow(e.Price, e.Volume, time);
				}
			}
		}

		internal void OnMarketDataNow(double price, long volume, DateTime time)
		{
			// LastPrice and LastVolume follow every tick passed in, whichever branch handles it.
			lastPrice	= price;
			lastVolume	= volume;

			// Day-built: the first tick opens a bar without writing it, and lastBarTime from
			// GetSessionDate marks where the next bar begins.
			if (builtFromPeriodType == PeriodType.Day)
				if (lastBarTime == Globals.MinDate)
				{
					lastBarClose	= lastBarHigh = lastBarLow = lastBarOpen = price;
					lastBarVolume		= volume;
				    instrument.MasterInstrument.Session.GetSessionDate(time, false, out lastBarDate, out lastBarTime);
					return;
				}
				else if (time < lastBarTime)
				{
			        double    tmpLastOpen;
			        DateTime  tmpLastTimeTick;

					lastBarHigh		= Math.Max(lastBarHigh, price);
					lastBarLow		= Math.Min(lastBarLow, price);
					lastBarClose		= price;
					lastBarVolume		+= volume;
					lock (syncWrite)
					{
						bytesInBuf = count <= 2 ? -1 : bytesInBufOffset;

						count = Math.Max(0, count - 1);
				        // ToBytes moves lastOpen and timeLastTick to this bar; restoring them
				        // keeps the next rewrite of the same bar relative to the previous bar.
				        tmpLastOpen	= lastOpen;
    			        tmpLastTimeTick	= timeLastTick;
				        ToBytes(lastBarOpen, lastBarHigh, lastBarLow, lastBarClose, lastBarVolume, lastBarDate);
				        lastOpen			= tmpLastOpen;
				        timeLastTick		= tmpLastTimeTick;
					}
				}
				else
				{
				    // New bar: the finished bar is written one last time and its end becomes the
				    // new rewrite point. The new bar is then written with the delta base restored
				    // as above.
				    double    tmpLastOpen;
				    DateTime  tmpLastTimeTick;

					lock (syncWrite)
					{
						bytesInBuf = count <= 2 ? -1 : bytesInBufOffset;

						count = Math.Max(0, count - 1);
						ToBytes(lastBarOpen, lastBarHigh, lastBarLow, lastBarClose, lastBarVolume, lastBarDate);

						bytesInBufOffset = bytesInBuf;
					
						lastBarClose = lastBarHigh = lastBarLow = lastBarOpen = price;
						lastBarVolume		= volume;
					    instrument.MasterInstrument.Session.GetSessionDate(time, false, out lastBarDate, out lastBarTime);
					
				        tmpLastOpen			= lastOpen;
				        tmpLastTimeTick		= timeLastTick;
				        ToBytes(lastBarOpen, lastBarHigh, lastBarLow, lastBarClose, lastBarVolume, lastBarDate);
				        lastOpen			= tmpLastOpen;
				        timeLastTick		= tmpLastTimeTick;
					}
				}
			else if (builtFromPeriodType == PeriodType.Minute)
				if (lastBarTime == Globals.MinDate)
				{
					lastBarClose	= lastBarHigh = lastBarLow = lastBarOpen = price;
					lastBarTime		= new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0).AddMinutes(1);
					lastBarVolume		= volume;
					timeLastTick		= new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
					return;
				}
				else if (time < lastBarTime)
				{
			        double    tmpLastOpen;
			        DateTime  tmpLastTimeTick;

					lastBarHigh		= Math.Max(lastBarHigh, price);
					lastBarLow		= Math.Min(lastBarLow, price);
					lastBarClose	= price;
					lastBarVolume	+= volume;

					lock (syncWrite)
					{
						bytesInBuf = count <= 2 ? -1 : bytesInBufOffset;

						count = Math.Max(0, count - 1);
				        tmpLastOpen			= lastOpen;
				        tmpLastTimeTick		= timeLastTick;
				        ToBytes(lastBarOpen, lastBarHigh, lastBarLow, lastBarClose, lastBarVolume, lastBarTime);
				        lastOpen			= tmpLastOpen;
				        timeLastTick		= tmpLastTimeTick;
					}
				}
				else
				{
					lock (syncWrite)
					{
						bytesInBuf = count <= 2 ? -1 : bytesInBufOffset;

						count = Math.Max(0, count - 1);
						ToBytes(lastBarOpen, lastBarHigh, lastBarLow, lastBarClose, lastBarVolume, lastBarTime);
						bytesInBufOffset = bytesInBuf;
						
						lastBarClose = lastBarHigh = lastBarLow = lastBarOpen = price;
						lastBarTime  = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0).AddMinutes(1);
						lastBarVolume		= volume;
						
						double	tmpLastOpen			= lastOpen;
						DateTime	tmpLastTimeTick		= timeLastTick;
						ToBytes(lastBarOpen, lastBarHigh, lastBarLow, lastBarClose, lastBarVolume, lastBarTime);
						lastOpen			= tmpLastOpen;
						timeLastTick		= tmpLastTimeTick;
					}
				}
			else if (   builtFromPeriodType == PeriodType.Tick)
				ToBytes(price, price, price, price, volume, time);
		}

		internal void Start(MarketData marketData)
		{
    		// Only day, minute and tick built-from types have a file layout.
    		Trace.Assert(builtFromPeriodType == PeriodType.Day || builtFromPeriodType == PeriodType.Minute || builtFromPeriodType == PeriodType.Tick, "periodType="+builtFromPeriodType);

            // A second Start while subscribed does nothing.
            if (this.marketData != null)
                return;

            this.marketData					= marketData;
            this.marketData.MarketDataItem	+= this.OnMarketData;

			// Creates the series directory before any Write needs it.
			if (!Directory.Exists(GetDataDir(builtFromPeriodType, instrument)))
				Directory.CreateDirectory(GetDataDir(builtFromPeriodType, instrument));
		}

		internal void Stop()
		{
            // Stop without a prior Start does nothing; otherwise it flushes any pending bars and
            // closes the file.
            if (marketData == null)
                return;
			
			marketData.MarketDataItem -= OnMarketData;
			marketData = null;

			Write();
			Close();
		}


		/// <summary>
		/// Convert a given bar OHLC and volume into field 'chunks' that are then converted into bytes and written to 
		/// memory ready for flust to disk
		/// </summary>
		/// <param name="open">open of bar</param>
		/// <param name="high">high of bar</param>
		/// <param name="low">low of bar</param>
		/// <param name="close">close of bar</param>
		/// <param name="volume">volume of bar</param>
		/// <param name="time">time of bar</param>
		internal void ToBytes(double open, double high, double low, double close, long volume, DateTime time)
		{
			lock (syncWrite)
			{
				// The first bar of a file goes to the header fields, not to buf, and sets the
				// delta base.
				if (count == 0)
				{
					count++;

					firstClose	= close;
					firstHigh	= high;
					firstLow	= low;
					firstOpen	= lastOpen	= open;
					firstTime	= timeLastTick = time;
					firstVolume	= volume;
					writeRequired = true;

					// Rollover limits are set only when dayBreak is on.
					if (dayBreak)
					{
						dateTimeMaxTick		= GetTickMaxTime(firstTime);
						dateTimeMaxMinute	= firstTime.Date.AddDays(1);
						dateTimeMaxDay		= new DateTime(firstTime.Year + 1, 1, 1);
					}
				}
				else {
					// Crossing the current file's limit flushes and closes the file, empties the
					// buffer and re-enters with count 0, so the bar starts the next file. Minute
					// uses >, so a bar stamped exactly at midnight, as the 23:59 minute is, stays
					// in its day's file; tick uses >=.
					if (dayBreak && (
						(builtFromPeriodType == PeriodType.Day && time > dateTimeMaxDay) ||
						(builtFromPeriodType == PeriodType.Minute && time > dateTimeMaxMinute) ||
						(builtFromPeriodType == PeriodType.Tick && time >= dateTimeMaxTick))
						)
					{
						Write();
						Close();

						count = 0;
						bytesInBuf = -1;

						ToBytes(open, high, low, close, volume, time);
						return;
					}

					count++;
					writeRequired = true;

					// Grows when fewer than 99 bytes remain. A line takes at most 1+1+3+4+4+4+4+8
					// = 29 bytes, so one line always fits.
					if (buf == null) buf = new byte[8192];
					else if (bytesInBuf + 99 > buf.Length)
					{
						byte[] oldBuf = buf;
						int newBufLength = buf.Length * 2; // double in size everytime old buf is within 99 bytes of full
						buf = new byte[newBufLength];
						oldBuf.CopyTo(buf, 0);
					}

					int timeMaskIdx = ++bytesInBuf;
					long diff = 0;

					// The mask byte is reserved first and gets its bits as each field picks its
					// length.
					buf[timeMaskIdx] = 0x00;

					if (this.nativePeriodType == PeriodType.Tick && this.periodValue == 1)
					{
						// Gap in whole seconds with negatives clamped to 0. Zero costs no byte, up
						// to 255 takes one byte, then 2 or 3 big-endian bytes; larger gaps are
						// only logged.
						diff = Math.Max(0, (long)Math.Round(time.Subtract(timeLastTick).TotalSeconds, 0));

						if (diff != 0)
						{
							     if (diff <= 0xFF)			{ buf[timeMaskIdx] |= 0x01; buf[++bytesInBuf] = (byte)diff; }
							else if (diff <= 0xFFFF)		{ buf[timeMaskIdx] |= 0x02; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else if (diff <= 0xFFFFFF)		{ buf[timeMaskIdx] |= 0x03; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.BarsBytes.ToBytes: data for '"+instrument.FullName+"' at "+time+" exceeds time gap maximum", LogLevel.Error));
						}

						// Open as a tick count from the previous line's open, using the
						// instrument's tick size. A drop of 3 ticks gives -3 + 0x80 = 0x7D under
						// mask 0x04.
						diff = (int)Math.Round((open - lastOpen) / instrument.MasterInstrument.TickSize, 0);

						if (diff != 0)
						{
							     if (-+0x80 < diff && diff < 0x80)			{ diff +=       0x80; buf[timeMaskIdx] |= 0x04; buf[++bytesInBuf] = (byte)diff; }
							else if (-+0x4000 < diff && diff < 0x4000)		{ diff +=     0x4000; buf[timeMaskIdx] |= 0x08; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else if (-+0x40000000 < diff && diff < 0x40000000)	{ diff += 0x40000000; buf[timeMaskIdx] |= 0x0C; buf[++bytesInBuf] = (byte)(diff / 0x1000000); diff -= buf[bytesInBuf] * 0x100 * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.BarsBytes.ToBytes: open for '"+instrument.FullName+"'/ "+builtFromPeriodType+" at "+time+" exceeds max price gap ("+open+")", LogLevel.Error));
						}
					}
					else
					{
						// Second mask, for the high, low and close lengths.
						int ohlcMaskIdx = ++bytesInBuf;
						buf[ohlcMaskIdx] = 0x00;
						// Day gaps use whole days (floor); minute and tick gaps use rounded
						// minutes or seconds. None is negative.
						if (builtFromPeriodType == PeriodType.Day)
							diff = (long)Math.Max(0, Math.Round(Math.Floor(time.Subtract(timeLastTick).TotalDays), 0));
						else if (builtFromPeriodType == PeriodType.Minute)
							diff = (long)Math.Max(0, Math.Round(time.Subtract(timeLastTick).TotalMinutes, 0));
						else if (builtFromPeriodType == PeriodType.Tick)
							diff = (long)Math.Max(0, Math.Round(time.Subtract(timeLastTick).TotalSeconds, 0));

						// A gap of exactly one unit needs no bits or bytes; zero and 2..255 take
						// one byte, larger gaps 2 or 3.
						if (diff != 1)
						{
							if (diff != 0 && diff > 0xFF)
							{
								if      (diff <= 0xFFFF)		{ buf[timeMaskIdx] |= 0x02; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
								else if (diff <= 0xFFFFFF)		{ buf[timeMaskIdx] |= 0x03; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
								else VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.BarsBytes.ToBytes: data for '"+instrument.FullName+"' at "+time+" exceeds time gap maximum", LogLevel.Error));
							}
							else { buf[timeMaskIdx] |= 0x01; buf[++bytesInBuf] = (byte)diff; }
						}

						diff = (int)Math.Round((open - lastOpen) / instrument.MasterInstrument.TickSize, 0);

						if (diff != 0)
						{
							     if (-+0x80 < diff && diff < 0x80)			{ diff +=       0x80; buf[timeMaskIdx] |= 0x04; buf[++bytesInBuf] = (byte)diff; }
							else if (-+0x4000 < diff && diff < 0x4000)		{ diff +=     0x4000; buf[timeMaskIdx] |= 0x08; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else if (-+0x40000000 < diff && diff < 0x40000000)	{ diff += 0x40000000; buf[timeMaskIdx] |= 0x0C; buf[++bytesInBuf] = (byte)(diff / 0x1000000); diff -= buf[bytesInBuf] * 0x100 * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.BarsBytes.ToBytes: open for '"+instrument.FullName+"'/ "+builtFromPeriodType+" at "+time+" exceeds max price gap ("+open+")", LogLevel.Error));
						}

						// High above open, low below open and close above low, as unsigned tick
						// counts. With tick 0.25, open 100.00, high 100.50, low 99.75 and close
						// 100.25, the counts are 2, 1 and 2, one byte each, and ohlcMask is 0x10 |
						// 0x40 | 0x01 = 0x51.
						diff = (long)Math.Round((high - open)	/ instrument.MasterInstrument.TickSize, 0);

						if (diff != 0)
						{
							     if (diff < 0xFF)			{ buf[ohlcMaskIdx] |= 0x10; buf[++bytesInBuf] = (byte)diff; }
							else if (diff < 0x8000)			{ buf[ohlcMaskIdx] |= 0x20; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else if (diff < 0x7FFFFFFF)		{ buf[ohlcMaskIdx] |= 0x30; buf[++bytesInBuf] = (byte)(diff / 0x1000000); diff -= buf[bytesInBuf] * 0x100 * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.BarsBytes.ToBytes: high for '"+instrument.FullName+"'/ "+builtFromPeriodType+" at "+time+" exceeds max price gap ("+high+")", LogLevel.Error));
						}

						diff = (long)Math.Round((open - low)	/ instrument.MasterInstrument.TickSize, 0);

						if (diff != 0)
						{
							     if (diff < 0xFF)			{ buf[ohlcMaskIdx] |= 0x40; buf[++bytesInBuf] = (byte)diff; }
							else if (diff < 0x8000)			{ buf[ohlcMaskIdx] |= 0x80; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else if (diff < 0x7FFFFFFF)		{ buf[ohlcMaskIdx] |= 0xC0; buf[++bytesInBuf] = (byte)(diff / 0x1000000); diff -= buf[bytesInBuf] * 0x100 * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.BarsBytes.ToBytes: low for '"+instrument.FullName+"'/ "+builtFromPeriodType+" at "+time+" exceeds max price gap ("+low+")", LogLevel.Error));
						}

						diff = (long)Math.Round((close - low)	/ instrument.MasterInstrument.TickSize, 0);

						if (diff != 0)
						{
							     if (diff < 0xFF)			{ buf[ohlcMaskIdx] |= 0x01; buf[++bytesInBuf] = (byte)diff; }
							else if (diff < 0x8000)			{ buf[ohlcMaskIdx] |= 0x02; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else if (diff < 0x7FFFFFFF)		{ buf[ohlcMaskIdx] |= 0x03; buf[++bytesInBuf] = (byte)(diff / 0x1000000); diff -= buf[bytesInBuf] * 0x100 * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
							else VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.BarsBytes.ToBytes: close for '"+instrument.FullName+"'/ "+builtFromPeriodType+" at "+time+" exceeds max price gap ("+close+")", LogLevel.Error));
						}
					}

					     // Volume takes the first form that fits: nothing for 0, a raw byte up to
					     // 255, one byte of hundreds, five hundreds or thousands when exact and at
					     // most 255, then 2, 4 or 8 bytes. 25000 is stored as 250 under 0x30;
					     // 30000 is 300 hundreds, too many, so it becomes 60 under 0x40.
					     if (volume == 0)									{ /* no volume byte needed */ }
					else if (volume <= 0xFF)								{ diff = volume; buf[timeMaskIdx] |= 0x10; buf[++bytesInBuf] = (byte)diff; }
					else if ((int)(volume / 100.0) * 100 == volume && volume / 100 <= 0xFF)
																			{ diff = volume / 100; buf[timeMaskIdx] |= 0x30; buf[++bytesInBuf] = (byte)diff; }
					else if ((int)(volume / 500.0) * 500 == volume && volume / 500 <= 0xFF)
																			{ diff = volume / 500; buf[timeMaskIdx] |= 0x40; buf[++bytesInBuf] = (byte)diff; }
					else if ((int)(volume / 1000.0) * 1000 == volume && volume / 1000 <= 0xFF)
																			{ diff = volume / 1000; buf[timeMaskIdx] |= 0x50; buf[++bytesInBuf] = (byte)diff; }
					else if (volume <= 0xFFFF)								{ diff = volume; buf[timeMaskIdx] |= 0x60; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
					else if (volume <= 0xFFFFFFFF)							{ diff = volume; buf[timeMaskIdx] |= 0x70; buf[++bytesInBuf] = (byte)(diff / 0x1000000); diff -= buf[bytesInBuf] * 0x100L * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100 * 0x100; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100; buf[++bytesInBuf] = (byte)diff; }
					else 													{ diff = volume; buf[timeMaskIdx] |= 0x20; buf[++bytesInBuf] = (byte)(diff / 72057594037927936); diff -= buf[bytesInBuf] * 0x100L * 0x100L * 0x100L * 0x100L * 0x100L * 0x100L * 0x100L; buf[++bytesInBuf] = (byte)(diff / 281474976710656); diff -= buf[bytesInBuf] * 0x100L * 0x100L * 0x100L * 0x100L * 0x100L * 0x100L; buf[++bytesInBuf] = (byte)(diff / 1099511627776); diff -= buf[bytesInBuf] * 0x100L * 0x100L * 0x100L * 0x100L * 0x100L; buf[++bytesInBuf] = (byte)(diff / 4294967296); diff -= buf[bytesInBuf] * 0x100L * 0x100L * 0x100L * 0x100L; buf[++bytesInBuf] = (byte)(diff / 16777216); diff -= buf[bytesInBuf] * 0x100L * 0x100L * 0x100L; buf[++bytesInBuf] = (byte)(diff / 0x10000); diff -= buf[bytesInBuf] * 0x100L * 0x100L; buf[++bytesInBuf] = (byte)(diff / 0x100); diff -= buf[bytesInBuf] * 0x100L; buf[++bytesInBuf] = (byte)diff; }

					// Delta base for the next line; its time never moves backward.
					lastOpen		= open;
					timeLastTick	= (time < timeLastTick ? timeLastTick : time);
				}
			}
		}

		internal DateTime TimeLastTick { get { return timeLastTick; } }


		/// <summary>
		/// Writes the .ntd files to disk based upon local data path
		/// </summary>
		internal void Write()
		{
			// The file name comes from the first bar's time, so all bars since the last rollover
			// go to the same file.
			Write(GetFileName(FirstTime));
		}


		/// <summary>
		/// Writes the .ntd files to disk based upon passed in filename
		/// </summary>
		/// <param name="fileName">the filename in format needed to overwrite incorrectly generated files</param>
		internal void Write(string fileName)
		{
			if (!writeRequired) return;

			lock (syncWrite)
			{
				// Generates the file header
				Bytes outBytes = new Bytes();
				// The header follows the class summary layout. With version 2 the tick size is
				// written negated and the version follows, so FromBytes reads the first volume
				// back as Int64.
				outBytes.Write((version > 0 ? -1 : 1) * instrument.MasterInstrument.TickSize);

				if (version > 0) outBytes.Write(version);

				outBytes.Write(count);
				outBytes.Write(firstOpen);
				outBytes.Write(firstHigh);
				outBytes.Write(firstLow);
				outBytes.Write(firstClose);
				outBytes.Write(firstTime);
				outBytes.Write(firstVolume);

				try
				{
					// Lock order is syncWrite first, then DataServer.syncBarsBytesFiles.
					lock (DataServer.syncBarsBytesFiles)
					{
						// OpenOrCreate with FileShare.ReadWrite keeps existing content and lets
						// other readers open the file while it is being written.
						if (writeStream == null) 
							writeStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);

						DateTime now = DateTime.Now;

						if (fileInfo == null)
							fileInfo = new FileInfo(fileName);

                        // The header is rewritten at offset 0 on every flush because the count
                        // changes with each bar.
                        writeStream.Seek(0, SeekOrigin.Begin);
                        writeStream.Write(outBytes.Out, 0, outBytes.OutLength);
						if (buf != null)
						{
                            // 1-tick lines are appended at the end, since buf holds only the lines
                            // added since the last flush. Other series write their whole body
                            // right after the header.
                            if (this.nativePeriodType == PeriodType.Tick && this.periodValue == 1)
                            {
                                writeStream.Seek(0, SeekOrigin.End);
                                writeStream.Write(this.buf, 0, this.bytesInBuf + 1);
                            }
                            else
                                writeStream.Write(this.buf, 0, this.bytesInBuf + 1);
						}

						writeStream.Flush();

						// The last write time is bumped by hand only when it is more than 15
						// minutes old.
						fileInfo.Refresh();
						if (now.Subtract(fileInfo.LastWriteTime).TotalMinutes > 15)
							fileInfo.LastWriteTime = now;
					}
				}
				catch (Exception e)
				{
					// On failure, bytesInBuf and writeRequired are left as they are, so a later
					// Write flushes the same data again.
					Trace.WriteLine("Data.BarsBytes.Write: ERRROR: " + e.Message);
					return;
				}

				// Reset after a successful flush. For non-tick series, OnMarketDataNow sets
				// bytesInBuf from bytesInBufOffset before its next rewrite.
				bytesInBuf		= -1;
				writeRequired	= false;
			}
		}
		

    }
}
