/*
 * Records order-book changes for one instrument into a binary file per day and plays them back.
 * While recording, the live MarketDepth handler forwards Ask and Bid changes to the low-level
 * MarketDepth method. That method packs each change into a variable-length record in buf and
 * updates a summary header for each side. Write rewrites the headers and the market maker name
 * table at the start of the file and appends the buffered records. Reset, ReadBuf and MoveNext
 * decode records in order into readCurrent, which Replay and StartReplay feed to the connection,
 * while Dump and Load convert files to and from text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Server;

namespace VeltaLia.Data
{
	/// <summary>
	/// One instance serves one MarketDepth object and works on one day's file at a time, moving to
	/// the next day when recording crosses timeLocalMax or Reset(DateTime) is called. The same
	/// fields serve writing and reading, so Start refuses to record in replay mode and StartReplay
	/// refuses to run while recording.
	/// </summary>
	internal class MarketDepthBuf
	{
		/// <summary>
		/// Market maker ids sit in the low 7 bits of a record byte, so the table holds at most 128
		/// names (ids 0 to 127), with id 0 the empty name.
		/// </summary>
		private const int maxMarketMakers	= 128;
		/// <summary>
		/// Positions share a byte with the 2-bit operation and use its low 6 bits, so only
		/// positions 0 to 63 are recorded and higher ones are dropped.
		/// </summary>
		private const int maxPositions	= 64;
		/// <summary>
		/// Each name is stored as 10 two-byte chars (20 bytes) in the file's table, and longer
		/// names are cut off on write.
		/// </summary>
		private const int marketMakerLength	= 10;

		/// <summary>
		/// Holds pending records while recording, or the current window of the file's records while
		/// reading.
		/// </summary>
		private byte[] buf;
		/// <summary>
		/// Index of the last written byte in buf, -1 when empty; Write sends bytesInBuf + 1 bytes
		/// and then sets it back to -1.
		/// </summary>
		private int bytesInBuf;
		private int bytesInBufRead;
		/// <summary>
		/// Record bytes consumed so far from the file; ReadBuf skips this many when refilling the
		/// window.
		/// </summary>
		private int bytesRead;
		/// <summary>
		/// Two DataFileHeader objects indexed by the market data type value, each holding count,
		/// time range, open/high/low/close, volume and the running decode price for its side.
		/// </summary>
		private ArrayList headers;
		/// <summary>
		/// Recorder intervals from timeFirst to the latest record; both encoder and decoder store
		/// times as differences from it.
		/// </summary>
		private int lastInterval;
		internal MarketDepth marketDepth;
		/// <summary>
		/// The index is the id stored in records, and marketMakersCount counts used slots, at least
		/// 1 for the empty name at index 0.
		/// </summary>
		private string[] marketMakers;
		private int marketMakersCount;
		/// <summary>
		/// Last record decoded by MoveNext, or null when nothing has been decoded since Init.
		/// </summary>
		private MarketDepthEventArgs readCurrent;
		private bool recording;
		private bool replaying;
		/// <summary>
		/// UTC time of the latest record written; while reading, Reset sets it to the earliest
		/// first time of the headers.
		/// </summary>
		private DateTime timeCurrent = Globals.MinDate;
		/// <summary>
		/// UTC anchor that all intervals count from; MinDate means no anchor yet, and the next
		/// write or read sets it.
		/// </summary>
		private DateTime timeFirst = Globals.MinDate;
		/// <summary>
		/// Time of the record in readCurrent: timeLocalFirst plus lastInterval intervals.
		/// </summary>
		private DateTime timeLocalCurrent;
		private DateTime timeLocalFirst;
		/// <summary>
		/// Next midnight in the Globals.Est zone, in local time; a write at or after it moves
		/// recording to the next day's file.
		/// </summary>
		private DateTime timeLocalMax;
		/// <summary>
		/// Record bytes in the file: its length less the two headers and the market maker table.
		/// </summary>
		private int totalBytes2Read;
		/// <summary>
		/// Set when buf or headers changed since the last Write, so that Write can return at once
		/// otherwise.
		/// </summary>
		private bool writeRequired;
		/// <summary>
		/// Stays open between Write calls and is closed in Stop.
		/// </summary>
		private FileStream writeStream;
		/// <summary>
		/// Lock for buf, headers and the read position, taken by the encoder, Write, Replay and
		/// StartReplay.
		/// </summary>
		private object syncWrite = new object[]{};

        /// <summary>
        /// Local calendar date of the file's start, compared by the live handler to notice a change
        /// of day.
        /// </summary>
        internal DateTime DateLocal
        {
            get { return timeLocalFirst.Date; }
        }

		private string DirName
		{
			// The folder is named after timeLocalFirst's date in the Globals.Est zone as yyyyMMdd,
			// so the file path follows that zone whatever the local one is.
			get { return Core.DbDir + @"data\" + TimeZoneInfo.ConvertTime(timeLocalFirst, TimeZoneInfo.Local, Globals.Est).Date.ToString("yyyyMMdd"); }
		}

        /// <summary>
        /// Writes every recorded event of the instrument for each day from 'from' to 'to',
        /// inclusive, to a text file. Each event is one line "type;time;operation;position;market
        /// maker;price;volume", with enums as integers and the price in en-US format, which is the
        /// format Load reads back. Days without a file produce no lines.
        /// </summary>
        internal static void Dump(Connection connection, Instrument instrument, DateTime from, DateTime to, string path)
        {
            if (from.Date > to.Date)
                throw new Exception("'from' date has to be smaller/equal 'to' date");

            StreamWriter streamWriter = null;
            try { streamWriter = new StreamWriter(path); }
            catch (Exception x) { throw new Exception(@"Unable to create file '" + path + @"'", x); }

            CultureInfo culture = new CultureInfo("en-US");

            for (DateTime date = from.Date; date <= to.Date; date = date.AddDays(1))
            {
                // A fresh reader per day: Reset loads that day's headers and first window, and
                // MoveNext decodes the first record, leaving readCurrent null when the file is
                // missing or empty.
                MarketDepthBuf recorder = new MarketDepthBuf(connection.MarketDepthStreams[instrument], date);
                recorder.Reset();
                recorder.MoveNext();

                if (recorder.readCurrent != null)
                {
                    bool more = true;
                    while (more)
                    {
                        // The yyyyMMddHHmmssff stamp keeps hundredths, giving the 16-character
                        // form that Load scales back to milliseconds.
                        streamWriter.WriteLine(((int)recorder.readCurrent.MarketDataType).ToString() + ";" +
                            recorder.readCurrent.Time.ToString(@"yyyyMMddHHmmssff") + ";" +
                            ((int)recorder.readCurrent.Operation).ToString() + ";" +
                            recorder.readCurrent.Position.ToString() + ";" +
                            recorder.readCurrent.MarketMaker + ";" +
                            recorder.readCurrent.Price.ToString(culture) + ";" +
                            recorder.readCurrent.Volume.ToString());
                        more = recorder.MoveNext();
                    }
                }
            }

            streamWriter.Close();
        }

		private string FileName
		{
			// One file per instrument per day, inside the DirName folder.
			get { return DirName + @"\" + marketDepth.Instrument.FullName + ".nt2"; }
		}

		/// <summary>
		/// Returns the name's table index and appends new names at the end. The empty name, and any
		/// new name once all 128 slots are used, map to 0, so those records replay with an empty
		/// market maker. For example, with table ["", "A"] and count 2, "B" gets id 2 and count
		/// becomes 3.
		/// </summary>
		private int GetMarketMakerId(string marketMaker)
		{
			if (marketMaker.Length == 0)
				return 0;

			for (int i = 0; i < marketMakersCount; ++i)
				if (marketMakers[i] == marketMaker)
					return i;

			if (marketMakersCount == maxMarketMakers)
				return 0;

			marketMakers[marketMakersCount] = marketMaker;
			return marketMakersCount++;
		}

		/// <summary>
		/// Resets buffers, cursors and the name table, then reads the current day's headers.
		/// timeLocalFirst must therefore point at the wanted day before this runs. The 32 KB buffer
		/// serves as both the write buffer and the read window.
		/// </summary>
		private void Init()
		{
			buf				= new byte[32768];
			// -1 so that the first ++bytesInBuf in MarketDepth writes at index 0.
			bytesInBuf		= -1;
			bytesInBufRead	= 0;
			bytesRead		= 0;
			headers			= new ArrayList();
			marketMakers	= new string[maxMarketMakers];
			marketMakers[0]	= string.Empty;
			marketMakersCount = 1;
			readCurrent		= null;
			recording		= false;
			replaying		= false;
			totalBytes2Read	= 0;

			// Only the data root is created here; Write creates the day folder.
			if (!System.IO.Directory.Exists(Core.DbDir + "data"))
				System.IO.Directory.CreateDirectory(Core.DbDir + "data");

			ReadHeaders();
		}

        /// <summary>
        /// Reads a text file in Dump's format and encodes its events into the binary file for the
        /// day of the first usable line, writing that file once at the end. A wrong field count, a
        /// bad time stamp or a bad price closes the reader and throws. Lines with a position of 64
        /// or more are skipped, as are lines with a bad volume, which are also logged as errors.
        /// </summary>
        internal static void Load(Connection connection, Instrument instrument, string path)
        {
            CultureInfo culture = new CultureInfo("en-US");

            StreamReader streamReader = null;
            try { streamReader = new StreamReader(path); }
            catch (Exception x) { throw new Exception(@"Unable to open file '" + path + @"'", x); }

            DateTime trendDate = Globals.MinDate;
            int line = 0;
            MarketDepthBuf recorder = null;
            string lineText = null;
            for (; (lineText = streamReader.ReadLine()) != null; ++line)
            {
                string[] elements = lineText.Split(';');
                if (elements.Length != 7)
                {
                    streamReader.Close();
                    throw new Exception(@"Line " + line + " in file '" + path + "' has wrong number of fields (" + elements.Length + "): " + lineText);
                }
                Operation operation = (Operation)Convert.ToInt32(elements[2]);
                int position = Convert.ToInt32(elements[3]);
                string marketMaker = elements[4];

                // Same 6-bit position limit as the encoder.
                if (position >= maxPositions)
                    continue;

                MarketDataType marketDataType	= (MarketDataType) Convert.ToInt32(elements[0]);
                DateTime datetime				= Globals.MinDate;

                try
                {
                    int millisecond = 0;

                    // Stamps have 14 digits up to seconds plus an optional 1 to 3 fractional
                    // digits, scaled to milliseconds. For example, 16 characters ending in 25 give
                    // 25 × 10 = 250 ms, and other lengths throw.
                    if (elements[1].Length != 14)
                        if (elements[1].Length == 15)
                            millisecond = Convert.ToInt32(elements[1].Substring(14, 1)) * 100;
                        else if (elements[1].Length == 16)
                            millisecond = Convert.ToInt32(elements[1].Substring(14, 2)) * 10;
                        else if (elements[1].Length == 17)
                            millisecond = Convert.ToInt32(elements[1].Substring(14, 3));
                        else
                        {
                            streamReader.Close();
                            throw new Exception("Line " + line + " in file '" + path + "' holds invalid time stamp value (milli seconds): " + lineText);
                        }

                    datetime = new DateTime(Convert.ToInt32(elements[1].Substring(0, 4)), Convert.ToInt32(elements[1].Substring(4, 2)),
                        Convert.ToInt32(elements[1].Substring(6, 2)), Convert.ToInt32(elements[1].Substring(8, 2)),
                        Convert.ToInt32(elements[1].Substring(10, 2)), Convert.ToInt32(elements[1].Substring(12, 2)), millisecond);
                }
                catch (Exception x)
                {
                    streamReader.Close();
                    throw new Exception("Line " + line + " in file '" + path + "' holds invalid time stamp '" + elements[1] + "': " + lineText, x);
                }
                if (datetime < trendDate)
                {
                    streamReader.Close();
                    throw new Exception("Line " + line + " in file '" + path + "': time stamp '" + elements[2] + "' is smaller than previous one: " + lineText);
                }

                double price = 0;
                try { price = Convert.ToDouble(elements[5], culture); }
                catch (Exception x)
                {
                    streamReader.Close();
                    throw new Exception("Line " + line + " in file '" + path + "' holds invalid price value '" + elements[5] + "': " + lineText, x);
                }

                long volume = 0;
                try { volume = Convert.ToInt64(elements[6], culture); }
                catch (Exception)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Line " + line + " in file '" + path + "' holds invalid volume '" + elements[6] + "': " + lineText, LogLevel.Error));
                    continue;
                }

                // The recorder is created for the first usable line's time and set up with Init
                // rather than Start, so no clearing records precede the loaded events.
                if (recorder == null)
                {
                    recorder = new MarketDepthBuf(connection.MarketDepthStreams[instrument], datetime);
                    recorder.Init();
                }

                // Setting timeFirst here skips the branch in MarketDepth that replaces an old
                // first time with the connection's clock, so historical stamps are kept as given.
                if (recorder.timeFirst == Globals.MinDate)
                    recorder.timeFirst = datetime.ToUniversalTime();

                recorder.MarketDepth(marketDataType, price, volume, datetime, position, operation, marketMaker);
            }
            streamReader.Close();

            // A file with no usable lines writes nothing.
            if (recorder != null)
                recorder.Write();
        }

		/// <summary>
		/// Live event handler, active only while recording. Only error-free Ask and Bid events are
		/// kept, and prices are rounded to the tick size so that the tick difference encoded later
		/// is a whole number.
		/// </summary>
		internal void MarketDepth(object sender, MarketDepthEventArgs e)
		{
			if (!recording)
				return;

			if (e.Error == ErrorCode.NoError && (e.MarketDataType == MarketDataType.Ask || e.MarketDataType == MarketDataType.Bid))
			{
				// When the event's local date differs from the file's date, the book is rewritten
				// from copies of both sides. Each side first gets one Remove at position 0 per
				// row, then every row is reinserted at its index. The first of these calls can
				// trigger the day rollover inside MarketDepth, so the new file can start with the
				// full book.
				if (e.Time.Date != DateLocal)
				{
					MarketDepthRowCollection asks = (MarketDepthRowCollection) marketDepth.Ask.Clone();
					MarketDepthRowCollection bids = (MarketDepthRowCollection) marketDepth.Bid.Clone();

					for (int i = 0; i < asks.Count; ++i)
						MarketDepth(MarketDataType.Ask, 0, 0, e.Time, 0, Operation.Remove, string.Empty);
					for (int i = 0; i < bids.Count; ++i)
						MarketDepth(MarketDataType.Bid, 0, 0, e.Time, 0, Operation.Remove, string.Empty);
					for (int i = 0; i < asks.Count; ++i)
						MarketDepth(MarketDataType.Ask, asks[i].Price, asks[i].Volume, e.Time, i, Operation.Insert, asks[i].MarketMaker);
					for (int i = 0; i < bids.Count; ++i)
						MarketDepth(MarketDataType.Bid, bids[i].Price, bids[i].Volume, e.Time, i, Operation.Insert, bids[i].MarketMaker);
				}

				MarketDepth(e.MarketDataType, marketDepth.Instrument.MasterInstrument.Round2TickSize(e.Price), e.Volume,
					e.Time, e.Position, e.Operation, e.MarketMaker);
			}
		}

		/// <summary>
		/// Encodes one change into buf as three fixed bytes followed by optional fields: a 1–3 byte
		/// time delta, a 1, 2 or 4 byte price delta in ticks, and a 1, 2 or 4 byte volume. The
		/// first byte's bits 0–1, 2–3 and 4–7 select each field's form, with 0 meaning absent. The
		/// second byte holds position (bits 0–5) and operation (bits 6–7), the third holds market
		/// maker id (bits 0–6) and market data type (bit 7), and MoveNext reads the same layout.
		/// </summary>
		internal unsafe void MarketDepth(MarketDataType marketDataType, double price, long volume, DateTime timeLocal, int position,
			Operation operation, string marketMaker)
		{
			lock (syncWrite)
			{
				if (position >= maxPositions)
					return;

				DateTime timeUTC = timeLocal.ToUniversalTime();
				long interval = 0;
				// On the first record since the anchor was cleared, an event more than an hour
				// older than the connection's clock anchors at the clock's time instead. Either
				// way the record carries no time delta.
				if (timeFirst == Globals.MinDate)
				{
					if (timeUTC.AddHours(1) < marketDepth.Connection.Now.ToUniversalTime())
						timeFirst = timeCurrent = marketDepth.Connection.Now.ToUniversalTime();
					else
						timeFirst = timeCurrent = timeUTC;

					lastInterval = 0;
				}
				else
				{
					// At or after the next Globals.Est-zone midnight, Stop flushes and closes the
					// current file, the instance moves to the new day, and Start opens it; this
					// call then returns without encoding the event.
					if (timeLocal >= timeLocalMax)
					{
						Stop();
						timeLocalFirst = timeLocal;
                        timeLocalMax = TimeZoneInfo.ConvertTime(TimeZoneInfo.ConvertTime(timeLocal, TimeZoneInfo.Local, Globals.Est).Date.AddDays(1), Globals.Est, TimeZoneInfo.Local);
						Start();
						return;
					}
					// Times become whole intervals since timeFirst, never below the previous
					// record's, and only the difference is stored. For example, with lastInterval
					// 1000 and a new value of 1300, 300 is stored.
					int s = (int) (Math.Max(0, timeUTC.Subtract(timeFirst).TotalSeconds) / ConnectOptions.recorderIntervalSeconds);
					s = Math.Max(s, lastInterval);
					interval = s - lastInterval;
					lastInterval = s;

					// Keeps timeCurrent from falling before the anchor.
					timeCurrent = new DateTime(Math.Max(timeUTC.Ticks, timeFirst.Ticks));
				}

				DataFileHeader header = (DataFileHeader) headers[(int)marketDataType];

				// A side's first record starts its time range.
				if (header.first)
					header.timeFirst = header.timeLast = timeCurrent;
				header.timeLast = timeCurrent;
				header.first = false;
				// Files written here are marked version 1; readers treat version 0 headers as 8
				// bytes shorter and choose the meaning of volume form 32 by version.
				header.version = 1;

				// Doubles the buffer when it is within 99 bytes of full; a record takes at most 14
				// bytes (3 fixed, 3 time, 4 price, 4 volume), so one record always fits.
				if (buf == null)
					buf = new byte[8192];
				else if (bytesInBuf + 99 >= buf.Length)
				{
					byte[] buf2 = new byte[buf.Length * 2];
					buf.CopyTo(buf2, 0);
					buf = buf2;
				}

				writeRequired = true;

				// Reserves the three fixed bytes. Their bits are ORed in below, which relies on
				// Write having zeroed every byte it flushed.
				int offset1 = ++bytesInBuf;
				int offset2 = ++bytesInBuf;
				int offset3 = ++bytesInBuf;

				int marketMakerId = GetMarketMakerId(marketMaker);

				// The time delta has at most three bytes, so a gap over 16,777,215 intervals is
				// traced and not encoded.
				if (interval > 16777215)
				{
					Trace.WriteLine("ERROR: MarketDepth (" + marketDataType + ") for '" + marketDepth.Instrument.FullName +
						"' at " + timeLocal + " exceeds time gap maximum");
					return;
				}

				// For example, position 5 with operation value 2 gives 5 | (2 << 6) = 133.
				buf[offset2] |= (byte) position;
				buf[offset2] |= (byte) ((int) operation << 6);
				buf[offset3] |= (byte) marketMakerId;
				buf[offset3] |= (byte) ((int) marketDataType << 7);

				if (interval != 0)
				{
					// Big-endian: 300 is stored with form 2 as bytes 1 and 44 (1 × 256 + 44).
					if (interval <= 255)
					{
						buf[offset1] |= 1;
						buf[++bytesInBuf] = (byte) interval;
					}
					else if (interval <= 65535)
					{
						buf[offset1] |= 2;
						buf[++bytesInBuf] = (byte) (interval / 256);
						interval -= buf[bytesInBuf] * 256;
						buf[++bytesInBuf] = (byte) interval;
					}
					else if (interval <= 16777215)
					{
						buf[offset1] |= 3;
						buf[++bytesInBuf] = (byte) (interval / 65536);
						interval -= buf[bytesInBuf] * 65536;
						buf[++bytesInBuf] = (byte) (interval / 256);
						interval -= buf[bytesInBuf] * 256;
						buf[++bytesInBuf] = (byte) (interval);
					}
					else
					{
						Trace.Assert(false, @"MarketDepth (" + marketDataType + ") for '" + marketDepth.Instrument.FullName + @"' at " +
							timeLocal + @" exceeds time gap maximum");
						return;
					}
				}

				// Prices are stored as a tick difference from the side's previous price in
				// header.close. With tick size 0.25, close 100.00 and price 100.75 the difference
				// is 3, stored with form 4 as 131 (3 + 128). A difference of -200 uses form 8 with
				// 16184 (-200 + 16384), written as bytes 63 and 56.
				if (header.close != double.MinValue)
				{
					// Remove records do not move high or low.
					if (operation != Operation.Remove)
					{
						header.high = Math.Max(header.high, price);
						header.low = Math.Min(header.low, price);
					}

					interval = (int) Math.Round((price - header.close) / marketDepth.Instrument.MasterInstrument.TickSize, 0);
					if (interval != 0)
					{
						if (-128 < interval && interval < 128)
						{
							interval += 128;
							buf[offset1] |= 4;
							buf[++bytesInBuf] = (byte) interval;
						}
						else if (-16384 < interval && interval < 16384)
						{
							interval += 16384;
							buf[offset1] |= 8;
							buf[++bytesInBuf] = (byte) (interval / 256);
							interval -= buf[bytesInBuf] * 256;
							buf[++bytesInBuf] = (byte) interval;
						}
						else
						{
							interval += 1073741824;
							buf[offset1] |= 12;
							buf[++bytesInBuf] = (byte) (interval / 16777216);
							interval -= buf[bytesInBuf] * 16777216;
							buf[++bytesInBuf] = (byte) (interval / 65536);
							interval -= buf[bytesInBuf] * 65536;
							buf[++bytesInBuf] = (byte) (interval / 256);
							interval -= buf[bytesInBuf] * 256;
							buf[++bytesInBuf] = (byte) interval;
						}
					}
				}
				else
				{
					// While close is double.MinValue no delta is written and this price opens the
					// side. The reader starts each side from open, so this record decodes to open.
					header.high		= price;
					header.low		= price;
					header.open		= price;
				}
				// close always ends as the last encoded price, which is the base for the next
				// delta on this side.
				header.close = price;

				// The first form that holds the volume exactly is used, and volume 0 writes no
				// field. For example, 700 uses form 48 with byte 7 (7 × 100). 1234 is no multiple
				// of 100, 500 or 1000, so it uses form 96 with bytes 4 and 210 (4 × 256 + 210).
				if (volume != 0)
				{
					if (volume <= 255)
					{
						interval = volume;
						buf[offset1] |= 16;
						buf[++bytesInBuf] = (byte) interval;
					}
					else if (header.version == 0 && (int)(volume / 50d) * 50 == volume && volume / 50 <= 255)
					{
						interval = volume / 50;
						buf[offset1] |= 32;
						buf[++bytesInBuf] = (byte) interval;
					}
					else if (header.version > 0 && volume >= uint.MaxValue)
					{
						buf[offset1] |= 32;
						float vol = volume;
						for (int i = 0; i < 4; i++)
							buf[++bytesInBuf] = ((byte*) &vol)[i];
					}
					else if ((int) (volume / 100d) * 100 == volume && volume / 100 <= 255)
					{
						interval = volume / 100;
						buf[offset1] |= 48;
						buf[++bytesInBuf] = (byte) interval;
					}
					else if ((int) (volume / 500d) * 500 == volume && volume / 500 <= 255)
					{
						interval = volume / 500;
						buf[offset1] |= 64;
						buf[++bytesInBuf] = (byte) interval;
					}
					else if ((int) (volume / 1000d) * 1000 == volume && volume / 1000 <= 255)
					{
						interval = volume / 1000;
						buf[offset1] |= 80;
						buf[++bytesInBuf] = (byte) interval;
					}
					else if (volume <= 65535)
					{
						interval = volume;
						buf[offset1] |= 96;
						buf[++bytesInBuf] = (byte) (interval / 256);
						interval -= buf[bytesInBuf] * 256;
						buf[++bytesInBuf] = (byte) interval;
					}
					else
					{
						interval = volume;
						buf[offset1] |= 112;
						buf[++bytesInBuf] = (byte) (interval / 16777216);
						interval -= buf[bytesInBuf] * 16777216;
						buf[++bytesInBuf] = (byte) (interval / 65536);
						interval -= buf[bytesInBuf] * 65536;
						buf[++bytesInBuf] = (byte) (interval / 256);
						interval -= buf[bytesInBuf] * 256;
						buf[++bytesInBuf] = (byte) interval;
					}
				}
				// Removes and zero volumes still count toward the side's record count.
				header.volume += volume;
				++header.count;
			}
		}

		/// <summary>
		/// Sets only the day and its end boundary. Init, run through Start, Reset or Load, must
		/// come before any reading or writing, since buf, headers and the name table are created
		/// there.
		/// </summary>
		internal MarketDepthBuf(MarketDepth marketDepth, DateTime timeLocal)
		{
			timeLocalFirst	= timeLocal;
            // The next midnight of timeLocal's date in the Globals.Est zone, turned back into
            // local time.
            timeLocalMax = TimeZoneInfo.ConvertTime(TimeZoneInfo.ConvertTime(timeLocal, TimeZoneInfo.Local, Globals.Est).Date.AddDays(1), Globals.Est, TimeZoneInfo.Local);
			this.marketDepth = marketDepth;
		}

		/// <summary>
		/// Decodes the next record into readCurrent and returns true, or returns false at the end
		/// of the records or when a refill fails. Times and prices are running sums: lastInterval
		/// accumulates time deltas from timeFirst, and each side's priceCurrent accumulates tick
		/// deltas from the open price that Reset sets.
		/// </summary>
		private bool MoveNext()
		{
			// The window is refilled once fewer than 99 bytes are left in it, which is enough for
			// any record.
			if (bytesRead >= totalBytes2Read || (bytesInBufRead + 99 > buf.Length && !ReadBuf()))
				return false;

			int offset = bytesInBufRead;
			byte b			= buf[bytesInBufRead];
			byte b1			= buf[++bytesInBufRead];
			byte b2			= buf[++bytesInBufRead];

			MarketDataType marketDataType	= (MarketDataType) (b2 >> 7);
			string marketMaker				= marketMakers[b2 & 0x7F];

			DataFileHeader header = (DataFileHeader) headers[(int)marketDataType];

			Operation operation	= (Operation) (b1 >> 6);
			int position		= b1 & 0x3F;
			double price		= header.priceCurrent;
			long volume			= 0;

			// The first record after Reset anchors times at the earliest header time, which Reset
			// left in timeCurrent.
			if (timeFirst == Globals.MinDate)
			{
				timeFirst = timeCurrent;
				timeLocalFirst = timeCurrent.ToLocalTime();
				lastInterval = 0;
			}

			long interval = 0;
			if ((b & 3) != 0)
			{
				if ((b & 3) == 1)
					lastInterval += buf[++bytesInBufRead];
				else if ((b & 3) == 2)
					lastInterval += buf[++bytesInBufRead] * 256 + buf[++bytesInBufRead];
				else if ((b & 3) == 3)
					lastInterval += buf[++bytesInBufRead] * 65536 + buf[++bytesInBufRead] * 256 + buf[++bytesInBufRead];
			}
			// Example: with lastInterval 300 and 1-second intervals, the record is 300 seconds
			// after timeLocalFirst.
			timeLocalCurrent = timeLocalFirst.AddSeconds(lastInterval * ConnectOptions.recorderIntervalSeconds);

			if ((b & 12) == 4)
			{
				interval = buf[++bytesInBufRead] - 128;
				price += interval * header.tickSize;
			}
			else if ((b & 12) == 8)
			{
				interval = buf[++bytesInBufRead] * 256 + buf[++bytesInBufRead] - 16384;
				price += interval * header.tickSize;
			}
			else if ((b & 12) == 12)
			{
				interval = buf[++bytesInBufRead] * 256L * 256 * 256 + buf[++bytesInBufRead] * 256 * 256 + buf[++bytesInBufRead] * 256 + buf[++bytesInBufRead] - 1073741824;
				price += interval * header.tickSize;
			}

			// Rounding clears the floating drift that builds up from repeated tick additions.
			price = MasterInstrument.RoundPrice(price, header.tickSize);
			header.priceCurrent = price;

			if ((b & 240) == 0)
				volume = 0;
			else if ((b & 240) == 16)
				volume = buf[++bytesInBufRead];
			else if ((b & 240) == 32)
			{
				if (header.version == 0)
					volume = 50 * buf[++bytesInBufRead];
				else
				{
					// This branch reads at bytesInBufRead + 1 without moving the cursor, so the 4
					// float bytes are skipped by hand.
					volume = (long) BitConverter.ToSingle(buf, bytesInBufRead + 1);
					bytesInBufRead += 4;
				}
			}
			else if ((b & 240) == 48)
				volume = 100 * buf[++bytesInBufRead];
			else if ((b & 240) == 64)
				volume = 500 * buf[++bytesInBufRead];
			else if ((b & 240) == 80)
				volume = 1000 * buf[++bytesInBufRead];
			else if ((b & 240) == 96)
				volume = buf[++bytesInBufRead] * 256 + buf[++bytesInBufRead];
			else if ((b & 240) == 112)
				volume = buf[++bytesInBufRead] * 256L * 256 * 256 + buf[++bytesInBufRead] * 256 * 256 + buf[++bytesInBufRead] * 256 + buf[++bytesInBufRead];

			// Steps past the record's last byte and adds the record's length to bytesRead for the
			// next refill.
			++bytesInBufRead;
			bytesRead += bytesInBufRead - offset;

			readCurrent = new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, position, marketMaker, operation,
				marketDataType, price, volume, timeLocalCurrent);
			return true;
		}

		/// <summary>
		/// Refills buf with the next chunk of records. It reopens the day's file, skips both
		/// headers and the name table, skips the bytesRead record bytes already consumed, and
		/// resets the read cursor. Returns false when the file is missing, empty or unreadable.
		/// </summary>
		internal bool ReadBuf()
		{
			FileInfo fileInfo = new FileInfo(FileName);
			if (fileInfo.Exists && fileInfo.Length > 0)
			{
				lock (DataServer.syncReplayFiles)
                    try
                    {
                        using (FileStream fileStream = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                        {
                            for (int i = 0; i < 2; ++i)
                            {
                                byte[] headerBuf = new byte[DataFileHeader.SizeOf];
                                fileStream.Read(headerBuf, 0, headerBuf.Length);
                                Bytes bytes = new Bytes(new byte[][] { headerBuf });
                                DataFileHeader header = (DataFileHeader)bytes.ReadSerializable();
                                // A version 0 header is 8 bytes shorter than SizeOf, so the stream
                                // steps back.
                                if (header.version == 0)
                                    fileStream.Seek(-8, SeekOrigin.Current);
                            }
                            // The seek is relative to the end of the headers.
                            fileStream.Seek(maxMarketMakers * (marketMakerLength * 2) + bytesRead, SeekOrigin.Current);
                            fileStream.Read(buf, 0, Math.Min(buf.Length, totalBytes2Read - bytesRead));
                            bytesInBufRead = 0;
                        }
                        return true;
                    }
                    catch { return false; }
			}
			return false;
		}

		/// <summary>
		/// Loads the day file's headers and name table and sets the times needed to append to it or
		/// read it. timeCurrent becomes the latest last time and timeFirst the earliest first time
		/// among sides with records, and lastInterval is set so that new records continue the
		/// existing deltas. With no file, or on a read failure, both sides get fresh headers with
		/// the instrument's tick size and times at the UTC date of timeLocalFirst.
		/// </summary>
		private void ReadHeaders()
		{
			lock (DataServer.syncReplayFiles)
			{
				headers.Clear();

				FileInfo fileInfo = new FileInfo(FileName);
				if (fileInfo.Exists && fileInfo.Length > 0)
					try
					{
						using (FileStream fileStream = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
						{
							byte[] buf = new byte[DataFileHeader.SizeOf];
							fileStream.Seek(0, SeekOrigin.Begin);

							timeCurrent = Globals.MinDate;
							timeFirst = Globals.MaxDate;

							// read headers (1. ask, 2. bid)
							for (int i = 0; i < 2; ++i)
							{
								fileStream.Read(buf, 0, buf.Length);
								Bytes bytes = new Bytes(new byte[][] { buf });
								DataFileHeader header = (DataFileHeader)bytes.ReadSerializable();
								// A side with count 0 counts as never written, so its first new
								// record restarts its time range.
								header.first = header.count == 0;
								// Decoding starts from close by default; Reset replaces this with
								// open before reading from the start.
								header.priceCurrent = header.close;
								headers.Add(header);
								if (header.version == 0)
									fileStream.Seek(-8, SeekOrigin.Current);

								if (header.count > 0 && header.timeLast > timeCurrent)
									timeCurrent = header.timeLast;
								if (header.count > 0 && header.timeFirst < timeFirst)
								{
									timeFirst = header.timeFirst;
									timeLocalFirst = timeCurrent.ToLocalTime();
								}
							}

							// read market makers
							for (int i = 0; i < maxMarketMakers; ++i)
							{
								byte[] marketMakerBytes = new byte[marketMakerLength * 2];
								fileStream.Read(marketMakerBytes, 0, marketMakerBytes.Length);

								char[] chars = new char[marketMakerLength];
								int j;
								// A name ends at the first zero char or after 10 chars.
								for (j = 0; j < marketMakerLength; ++j)
									if ((chars[j] = BitConverter.ToChar(marketMakerBytes, 2 * j)) == 0)
										break;
								marketMakers[i] = new string(chars, 0, j);
							}

							// Used slots end at the first empty name after index 0.
							int count = 1;
							for (; count < maxMarketMakers; ++count)
								if (marketMakers[count].Length == 0)
									break;
							marketMakersCount = count;

							// If timeFirst is still MaxDate, no side had records and the anchor is
							// cleared.
							if (timeFirst == Globals.MaxDate)
								timeFirst = Globals.MinDate;
							else
								lastInterval = (int) (timeCurrent.Subtract(timeFirst).TotalSeconds / ConnectOptions.recorderIntervalSeconds);

							// The record count comes from the file length minus the two full-size
							// headers and the name table.
							totalBytes2Read = (int)fileStream.Length - 2 * buf.Length - maxMarketMakers * (marketMakerLength * 2);
						}
					}
					catch (Exception)
					{
						// the record file is corrupted, start with empty headers
						headers.Clear();

						for (int i = 0; i < 2; ++i)
						{
							DataFileHeader header = new DataFileHeader();
							header.tickSize = marketDepth.Instrument.MasterInstrument.TickSize;
							header.timeFirst = timeLocalFirst.ToUniversalTime().Date;
							header.timeLast = timeLocalFirst.ToUniversalTime().Date;

							headers.Add(header);
						}

						marketMakersCount	= 1;
						marketMakers[0]		= @"";

						timeCurrent		= timeLocalFirst.ToUniversalTime().Date;
						timeFirst		= Globals.MinDate;
						totalBytes2Read	= 0;

					}
				else
				{
					for (int i = 0; i < 2; ++i)
					{
						DataFileHeader header = new DataFileHeader();
						header.tickSize = marketDepth.Instrument.MasterInstrument.TickSize;
						header.timeFirst = timeLocalFirst.ToUniversalTime().Date;
						header.timeLast = timeLocalFirst.ToUniversalTime().Date;

						headers.Add(header);
					}

					marketMakersCount	= 1;
					marketMakers[0]		= string.Empty;

					timeCurrent		= timeLocalFirst.ToUniversalTime().Date;
					timeFirst		= Globals.MinDate;
					totalBytes2Read	= 0;
				}
			}
		}

        /// <summary>
        /// Reads only the two headers of a file. Any failure is swallowed, and slots not yet filled
        /// are returned as null.
        /// </summary>
        internal static DataFileHeader[] ReadHeaders(string fileName)
        {
            DataFileHeader[] headers = new DataFileHeader[2];
            lock (DataServer.syncReplayFiles)
                try
                {
                    using (FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] buf = new byte[DataFileHeader.SizeOf];
                        fileStream.Seek(0, SeekOrigin.Begin);
                        for (int i = 0; i < 2; ++i)
                        {
                            fileStream.Read(buf, 0, buf.Length);
                            Bytes bytes = new Bytes(new byte[][] { buf });
                            DataFileHeader header = (DataFileHeader)bytes.ReadSerializable();
                            header.priceCurrent = header.close;
                            headers[i] = header;

                            if (header.version == 0)
                                fileStream.Seek(-8, SeekOrigin.Current);
                        }
                    }
                }
                catch { }
            return headers;
        }

		internal bool Recording
		{
			get { return recording; }
		}

		/// <summary>
		/// Dispatches every pending record whose time is not after the connection's clock, skipping
		/// non-Insert records at a position past the current end of their side. Returns true when
		/// it stops at a future record, which stays in readCurrent for the next call, and false
		/// when the records run out or nothing was decoded.
		/// </summary>
		internal bool Replay()
		{
			lock (syncWrite)
			{
				if (readCurrent == null)
					return false;

				bool more = true;
				for (; more; more = MoveNext())
				{
					if (readCurrent.Time > marketDepth.Connection.Now)
						break;

					if (readCurrent.Operation != Operation.Insert
						&& readCurrent.Position >= (readCurrent.MarketDataType == MarketDataType.Ask ? readCurrent.MarketDepth.Ask : readCurrent.MarketDepth.Bid).Count)
						continue;
					
					marketDepth.Connection.ProcessEventArgs(readCurrent);
				}
				return more;
			}
		}

		/// <summary>
		/// Reloads the day from the start: Init reads the headers and name table, and ReadBuf fills
		/// the first window. The anchor is then cleared so MoveNext sets it from the earliest
		/// header time left in timeCurrent, and each side's running price restarts at its open.
		/// </summary>
		private void Reset()
		{
			Init();
			ReadBuf();

			timeFirst = Globals.MinDate;
			timeCurrent = Globals.MaxDate;
			for (int i = 0; i < 2; ++i)
			{
				DataFileHeader header = (DataFileHeader) headers[i];
				header.priceCurrent = header.open;
				if (header.count > 0 && header.timeFirst < timeCurrent)
					timeCurrent = header.timeFirst;
			}
		}

		/// <summary>
		/// Switches to the day of timeLocal and decodes its first record, leaving readCurrent null
		/// when that day has no records.
		/// </summary>
		internal void Reset(DateTime timeLocal)
		{
			timeLocalFirst	= timeLocal;
            timeLocalMax = TimeZoneInfo.ConvertTime(TimeZoneInfo.ConvertTime(timeLocal, TimeZoneInfo.Local, Globals.Est).Date.AddDays(1), Globals.Est, TimeZoneInfo.Local);

			Reset();
			MoveNext();
		}

		/// <summary>
		/// Begins recording the current day after reloading its file state. It then writes 64
		/// Remove records at position 0 on both sides, dated at the first header's first time.
		/// During replay these empty any book of up to 64 rows left from earlier records and are
		/// skipped once a side is empty.
		/// </summary>
		internal void Start()
		{
			if (recording)
				return;
			if (replaying)
				throw new Exception("Unable to start recorder in replay mode");

			Init();

			recording = true;
			DateTime timeLocal = TimeZoneInfo.ConvertTime(new DateTime(((DataFileHeader) headers[0]).timeFirst.Ticks), TimeZoneInfo.Utc, TimeZoneInfo.Local);
			for (int i = 0; i < maxPositions; ++i)
			{
				MarketDepth(MarketDataType.Ask, 0, 0, timeLocal, 0, Operation.Remove, string.Empty);
				MarketDepth(MarketDataType.Bid, 0, 0, timeLocal, 0, Operation.Remove, string.Empty);
			}
		}

		/// <summary>
		/// Rebuilds the book as of the connection's clock. Both sides are emptied, then each day
		/// from the replay start to one day past its end is loaded, and its records before the
		/// clock are applied as initOnly events. The loop stops at the first record at or after the
		/// clock, and days without records empty the book again. Each resulting row is then posted
		/// asynchronously as a notifyOnly Insert.
		/// </summary>
		internal void StartReplay()
		{
			if (recording)
				throw new Exception("Unable to enter replay mode while recording");

			while (marketDepth.Ask.Count > 0)
				marketDepth.Connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, 0, string.Empty, Operation.Remove, MarketDataType.Ask, 0, 0, marketDepth.Connection.Now));
			while (marketDepth.Bid.Count > 0)
				marketDepth.Connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, 0, string.Empty, Operation.Remove, MarketDataType.Bid, 0, 0, marketDepth.Connection.Now));

			lock (syncWrite)
			{
				// The wait cursor is shown for the whole day loop and restored afterwards.
				Cursor cursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				for (DateTime date = ((ReplayOptions) Globals.ReplayConnection.Options).From;
					date.Date <= ((ReplayOptions) Globals.ReplayConnection.Options).To.AddDays(1); date = date.AddDays(1))
				{
					Reset(date);

					if (readCurrent == null)
					{
						while (marketDepth.Ask.Count > 0)
							marketDepth.Connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, 0, string.Empty, Operation.Remove, MarketDataType.Ask, 0, 0, marketDepth.Connection.Now));
						while (marketDepth.Bid.Count > 0)
							marketDepth.Connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, 0, string.Empty, Operation.Remove, MarketDataType.Bid, 0, 0, marketDepth.Connection.Now));
						continue;
					}

					for (bool more = true; more; more = MoveNext())
					{
						if (readCurrent.Time >= marketDepth.Connection.Now)
							break;

						readCurrent.initOnly = true;

						// An Update at a position the side does not yet have is applied as an
						// Insert; for example, an Update at position 3 with two rows present
						// becomes an Insert.
						if (readCurrent.Operation == Operation.Update)
						{
							if ((readCurrent.MarketDataType == MarketDataType.Ask ? marketDepth.Ask : marketDepth.Bid).Count <= readCurrent.Position)
								readCurrent.Operation = Operation.Insert;
						}

						marketDepth.Connection.ProcessEventArgs(readCurrent);
					}

					// A record at or after the clock ends the day loop and stays in readCurrent,
					// where Replay picks it up.
					if (readCurrent.Time >= marketDepth.Connection.Now)
						break;
				}

				Cursor.Current = cursor;
			}

			for (int i = 0; i < marketDepth.Ask.Count; ++i)
			{
				MarketDepthRow row = marketDepth.Ask[i];
				Globals.SynchronizeInvoke.AsyncInvoke(Globals.eventArgsHandler, new object[] { new MarketDepthEventArgs(marketDepth,
					ErrorCode.NoError, string.Empty, i, row.MarketMaker, Operation.Insert, MarketDataType.Ask, row.Price,
					row.Volume, row.Time) { notifyOnly = true } });
			}
			for (int i = 0; i < marketDepth.Bid.Count; ++i)
			{
				MarketDepthRow row = marketDepth.Bid[i];
				Globals.SynchronizeInvoke.AsyncInvoke(Globals.eventArgsHandler, new object[] { new MarketDepthEventArgs(marketDepth,
					ErrorCode.NoError, string.Empty, i, row.MarketMaker, Operation.Insert, MarketDataType.Bid, row.Price,
					row.Volume, row.Time) { notifyOnly = true } });
			}
		}

		/// <summary>
		/// Ends recording: flushes pending records and closes the file. On a server license it also
		/// sets the file's last write time to now, ignoring failures.
		/// </summary>
		internal void Stop()
		{
			if (!recording)
				return;

			recording = false;
			Write();

			if (writeStream != null)
			{
				writeStream.Close();

                if (License.IsServer)
                    try { File.SetLastWriteTime(FileName, DateTime.Now); }
                    catch { }
			}
			writeStream = null;
		}

		internal DateTime TimeLocalMax
		{
			get { return timeLocalMax; }
		}

		/// <summary>
		/// Flushes pending records. The two headers and the full 128-entry name table are rewritten
		/// at the start of the file, so counts, prices and new names stay current, and buf is
		/// appended at the end. On failure the error is traced and buf, bytesInBuf and
		/// writeRequired are kept, so the next call retries the same records.
		/// </summary>
		internal void Write()
		{
			lock (syncWrite)
			{
				if (!writeRequired)
					return;

				try
				{
					// Opened once per day and kept open until Stop.
					if (writeStream == null)
					{
						if (!Directory.Exists(DirName))
							Directory.CreateDirectory(DirName);

						writeStream = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
					}

					lock (DataServer.syncReplayFiles)
					{
						writeStream.Seek(0, SeekOrigin.Begin);
						for (int i = 0; i < 2; ++i)
						{
							Bytes bytes = new Bytes();
							bytes.WriteSerializable((DataFileHeader) headers[i]);
							writeStream.Write(bytes.Out, 0, bytes.OutLength);
						}

						string marketMaker = string.Empty;
						for (int i = 0; i < maxMarketMakers; ++i)
						{
							byte[] bytes = new byte[marketMakerLength * 2];
							// Slots past marketMakersCount are written as zero bytes, which the
							// reader takes as empty names.
							char[] chars = i < marketMakersCount ? marketMakers[i].ToCharArray() : marketMaker.ToCharArray();

							int charLength = Math.Min(chars.Length, marketMakerLength);
							for (int j = 0; j < charLength; ++j)
							{
								byte[] charBytes = BitConverter.GetBytes(chars[j]);
								bytes[2 * j] = charBytes[0];
								bytes[2 * j + 1] = charBytes[1];
							}
							writeStream.Write(bytes, 0, bytes.Length);
						}

						writeStream.Seek(0, SeekOrigin.End);
						writeStream.Write(buf, 0, bytesInBuf + 1);
						writeStream.Flush();
					}

					// Zeroing is needed because MarketDepth ORs bits into the bytes it reserves.
					for (int i = 0; i < bytesInBuf + 1; ++i)
						buf[i] = 0;
					bytesInBuf = -1;

					writeRequired = false;
				}
				catch(Exception e)
				{
					Trace.WriteLine(@"Data.MarketDepthBuf.Write: ERRROR: " + e.Message);
				}
			}
		}
	}
}
