/*
 * Stores a bar series (open, high, low, close, time, volume, tick size and session flag) as
 * compact byte records in chunks of 16 bars, with 256 chunks per group in chunkGroups, and decodes
 * fields on demand. Add keeps the newest bar in the lastBar fields, where UpdateLastBar can still
 * merge ticks into it. That bar is encoded into its chunk only when the next bar arrives, and the
 * getters answer the last index from those fields. Each chunk header holds its first bar's time
 * and its open in ticks, and later bars store variable-length deltas against them. Removing bars
 * from the front advances offset instead of moving data, so every lookup uses index + offset.
 * Per-field 256-slot ring caches speed up repeated reads; Clear and the bulk removals reset them.
 */
#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Data
{
	// represents the data in a bar series. Bars are stored in chunks of 16 bars, 256 chunks per chunk group.
	public class MemBars : IDisposable
	{
		/// <summary>
		/// Selects how CopyAndReplaceBuf resizes a chunk buffer. Compress trims a finished chunk to
		/// the bytes its bars use. ExpandTo256 restores INITIALCHUNKSIZE. ExpandTo512 adds 256
		/// bytes beyond that for bars whose data end past the one-byte offset range.
		/// </summary>
		private enum ExpandType { Compress = 0, ExpandTo256 = 1, ExpandTo512 = 2 }
		
		#region Constants
		/// <summary>
		/// Decoded prices are rounded to this many decimals to drop the floating-point noise left
		/// by base + ticks * tickSize.
		/// </summary>
		private const int		decimals2Round = 7;
		
		/// <summary>
		/// Length of each per-field ring cache; because it is 256, a real index maps to its slot
		/// with &amp; 0xff.
		/// </summary>
		private const	int		cacheSize = 256;	
		/// <summary>
		/// Sentinel for an empty slot in cacheVolume; a slot holding it counts as a miss and is
		/// decoded again.
		/// </summary>
		private const	long	noVolumeValue = long.MinValue;
		/// <summary>
		/// Sentinel for empty price cache slots; a slot holding it counts as a miss.
		/// </summary>
		private const	double	noValue = double.MaxValue;				
			
		/// <summary>
		/// Chunk buffer layout. Bytes 0-15 hold, for the bar at each position, the offset of its
		/// last byte relative to OVERFLOWBARIDX, so byte k-1 locates bar k. Bytes 16-23 hold the
		/// first bar's time ticks and bytes 24-27 the first open as a tick count. Byte 28 holds the
		/// position of the first bar whose end needs the +256 base, with 0 meaning unset. Bar
		/// records start at 29, and INITIALCHUNKSIZE = 29 + 255.
		/// </summary>
		private const int 
			FIRSTTIMEIDX = 16,
			FIRSTOPENIDX = 24,
			FIRSTDATAIDX = 29,	// Index where data of the first bar really starts
			OVERFLOWBARIDX = 28,// Index where variable overflow barlength starts
			INITIALCHUNKSIZE = 284;
		
		/// <summary>
		/// Room set aside for the pending bar: Add grows the buffer when that bar's record would
		/// start within this many bytes of the buffer end.
		/// </summary>
		private const long maxBarBytes = 29L; // for initial chunk
		#endregion

		#region Variables

		/// <summary>
		/// Unit of the stored time deltas: days for Day, minutes for Minute, seconds otherwise. It
		/// is taken from the period type the BarsType builds from.
		/// </summary>
		private PeriodType			buildFromPeriodId		= PeriodType.Minute;
		/// <summary>
		/// List of Chunk[256] groups. Bits 12 and up of a real index pick the group, bits 4-11 the
		/// chunk and bits 0-3 the position in the chunk. Example: real index 5000 (0x1388) is group
		/// 1, chunk 56, position 8.
		/// </summary>
		private ArrayList			chunkGroups				= new ArrayList();
		/// <summary>
		/// With the other lastBar fields, this holds the newest bar, which is not yet encoded in
		/// any chunk. Getters return these values for index count - 1, and UpdateLastBar edits them
		/// in place.
		/// </summary>
		private DateTime			lastBarTime				= Globals.MinDate;

		/// <summary>
		/// Lock object for Add, UpdateLastBar and the final swap in InsertAtBegin; Clear and the
		/// removal methods lock bars instead.
		/// </summary>
		private ArrayList			syncMemBars				= new ArrayList();
		
		internal Bars				bars;
		/// <summary>
		/// Each cache*MaxIdx is the highest real index cached for that field, or -1. A slot is
		/// valid only for real indexes in the window (max - 256, max].
		/// </summary>
		private int					cacheCloseMaxIdx		= -1;
		
		private int					cacheHighMaxIdx			= -1;
		private int					cacheLowMaxIdx			= -1;
		private int					cacheOpenMaxIdx			= -1;
		private int					cacheTimeMaxIdx			= -1;
		private int					cacheVolumeMaxIdx		= -1;
		
		/// <summary>
		/// Number of bars visible to callers, the pending last bar included.
		/// </summary>
		private int					count					= 0;
		/// <summary>
		/// True for 1-tick series, whose records store only the time, the open, the volume and an
		/// optional tick size. GetOpen, GetTickSize and GetVolume then skip only the time and open
		/// bytes.
		/// </summary>
		internal bool				is1TickSeries;
		private double				lastBarClose			= 0;
		private bool				lastBarFirstBarOfSession= false;
		
		private double				lastBarHigh;
		private double				lastBarLow				= 0;
		private double				lastBarOpen				= 0;
		private double				lastBarTickSize			= 0;
		private long				lastBarVolume			= 0;
		
		/// <summary>
		/// Number of bars RemoveRange has dropped from the front. Real index = index + offset, so
		/// chunks keep their positions and removal copies no data.
		/// </summary>
		private int					offset					= 0;
		/// <summary>
		/// Sentinel for empty cacheTime slots.
		/// </summary>
		private DateTime			noTimeValue				= DateTime.MinValue;
		#endregion

		#region Caches															 	
		/// <summary>
		/// Per-field ring caches of decoded values. Each is created on its field's first decode and
		/// filled with sentinels.
		/// </summary>
		private double[]			cacheClose;
		
		private double[]			cacheHigh;
		private double[]			cacheLow;				
		private double[]			cacheOpen;
		private DateTime[]			cacheTime;
		private long[]				cacheVolume;
		#endregion

		
		#region Construction of the MemBars (baseObject and holder for ChunkGroup)
		/// <summary>
		/// The Period of the owning Bars decides whether the 1-tick record layout is used and which
		/// time unit deltas are in. Chunk storage starts empty and is allocated by Add.
		/// </summary>
		public MemBars(Bars bars)
		{
			this.bars					= bars;
			is1TickSeries			= bars.Period.Id == PeriodType.Tick && bars.Period.Value == 1;
			
			buildFromPeriodId	= BarsType.GetInstance(bars.Period).BuiltFrom;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Number of bars
		/// </summary>
		public int Count 
		{ 
			get { return count; }
		}
		#endregion



		#region Add Data
		/// <summary>
		/// Appends a bar. The new values go only to the lastBar fields, and the bar they replace is
		/// encoded first, so chunk buffers hold every bar but the last. Steps: open a group every
		/// 4096 positions and a chunk every 16 (its header takes this bar's time and open), grow
		/// the previous bar's buffer if it is near full, encode the previous bar, then compress the
		/// chunk that bar closed. A tickSizeIn of 0 falls back to the instrument tick size.
		/// </summary>
		public void Add(double open, double high, double low, double close, DateTime time, long volume, double tickSizeIn, bool firstBarOfSession)
		{
			
			// Under strict tracing, asserts that the time lies in the accepted range and is not
			// earlier than the previous bar's time.
			if (Globals.TraceSwitch.Strict)
			{
				Trace.Assert(time >= Globals.MinDate && time < new DateTime(2015, 1,1));
				if (Count > 0)
				Trace.Assert(time >= GetTime(Count - 1));
			}
			
			double effectiveTickSize 	= tickSizeIn != 0 ? tickSizeIn : bars.Instrument.MasterInstrument.TickSize;
			
			lock (syncMemBars)
			{ 
				// 4096 is 256 chunks per chunk group * 16 bars per chunk               	
				if ((((count + offset) & 0xfff) == 0))
					chunkGroups.Add(new Chunk[cacheSize]);			
	
				// 16 is 1 chunk
				// create chunks for new data               	
				if ((((count + offset) & 0xf) == 0))
				{
					// A new chunk always goes into the newest group, which the step above created
					// when the position was a multiple of 4096.
					Chunk[] cg = (Chunk[])chunkGroups[chunkGroups.Count - 1];

					// Example: position 32 fills slot (32 >> 4) & 0xff = 2 of its group.
					cg[((count + offset) >> 4) & 0xff] = new Chunk(INITIALCHUNKSIZE, effectiveTickSize);
					// The new bar's time and open become the base that every later bar in this
					// chunk is stored against. The open is stored as a tick count rounded to
					// effectiveTickSize.
					WriteHeader(count, effectiveTickSize, time, open);	// Write first bar datetime and open
				}

				// Check max chunk length
				if (count > 0)
				{
					int dataIdx = 0; // ref
					// dataIdx comes back as the byte before the previous bar's record, which is
					// where WriteLastBar will start writing it; the check keeps maxBarBytes free
					// after it.
					byte[] buf = GetChunkBuf(count -1, ref dataIdx);								// read last added bar from buffer:
					if (dataIdx > (buf.Length - maxBarBytes))												// if the last bar's start is close to the buffer length
					{
						// A buffer shorter than INITIALCHUNKSIZE is grown back to it. A buffer
						// already at full size gains 256 more bytes and records the overflow bar.
						if (buf.Length < INITIALCHUNKSIZE)
							CopyAndReplaceBuf(count - 1, ExpandType.ExpandTo256);
						else
							CopyAndReplaceBuf(count - 1, ExpandType.ExpandTo512);				// expand buffer
					}
				}

				// Write data for last bar, now addition has been moved to end
				if (count > 0)
					WriteLastBar(lastBarOpen, lastBarHigh, lastBarLow, lastBarClose, lastBarTime, 
						lastBarVolume, lastBarTickSize, lastBarFirstBarOfSession);	
				
				// if last bar of chunk then compress
				if (Count > 0 && (((count + offset) & 0xf) == 0))
					CopyAndReplaceBuf(count - 1, ExpandType.Compress);	
		
				// Increment number of bars
				count++;
				
				// The new bar is kept pending. The next Add encodes it, and until then
				// UpdateLastBar can still change its high, low, close, time and volume.
				lastBarOpen					= open;
				lastBarHigh					= high;
				lastBarLow					= low;
				lastBarClose				= close;
				lastBarTime					= time;
				lastBarVolume				= volume;
				lastBarTickSize				= effectiveTickSize;
				lastBarFirstBarOfSession	= firstBarOfSession;
			}
			
		}
			#endregion

		#region Buffer management

		/// <summary>
		/// Drops all bars and chunks and resets offset and the caches. It also clears the session
		/// bars of the shared bars object, so clearing any MemBars built on the same bars empties
		/// that list, which InsertAtBegin restores. The lastBar fields keep their values.
		/// </summary>
		public void Clear()
		{
			lock(bars)
			{	
				count       = 0;
				chunkGroups.Clear();
				offset          = 0;
				ClearCache();
				bars.sessionBars.Clear();
			}
		}

		/// <summary>
		/// Fills every allocated cache slot with its sentinel and sets each max index to -1, so the
		/// next read decodes from the chunks. Arrays not yet created stay null.
		/// </summary>
		private void ClearCache()
		{
			if (cacheOpen != null)
				for (int i = 0; i < cacheOpen.Length; i++)
					cacheOpen[i] = noValue;
			
			if (cacheHigh != null)
				for (int i = 0; i < cacheHigh.Length; i++)
					cacheHigh[i] = noValue;
			
			if (cacheLow != null)
				for (int i = 0; i < cacheLow.Length; i++)
					cacheLow[i] = noValue;

			if (cacheClose != null)
				for (int i = 0; i < cacheClose.Length; i++)
					cacheClose[i] = noValue;
			
			if (cacheTime != null)
				for (int i = 0; i < cacheTime.Length; i++)
					cacheTime[i] = noTimeValue;			
			
			if (cacheVolume != null)
				for (int i = 0; i < cacheVolume.Length; i++)
					cacheVolume[i] = noVolumeValue;
			
			cacheOpenMaxIdx = cacheHighMaxIdx = cacheLowMaxIdx = cacheCloseMaxIdx = cacheTimeMaxIdx = cacheVolumeMaxIdx = -1;
		}
		#endregion

		#region buffer Compression
		/// <summary>
		/// Replaces the buffer of the chunk holding bar index with a new array of the chosen
		/// length, copying as many old bytes as fit; the Chunk object and its tick size stay. For
		/// ExpandTo512 it also writes this bar's position to byte OVERFLOWBARIDX, unless a nonzero
		/// earlier position is already there.
		/// </summary>
		private void CopyAndReplaceBuf(int index, ExpandType expandType)
		{
			// Get existing chunk
			Chunk existingChunk = ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff];
			byte[] existingBuf = existingChunk.buf;
			
			// Set index for first bar with overflow barlengths
			// if we are expanding and the variable overflow index hasnt been set yet or is set to a later bar
			if (expandType == ExpandType.ExpandTo512 && 
			    (existingBuf[OVERFLOWBARIDX] == 0 || existingBuf[OVERFLOWBARIDX] >= ((index + offset) & 0x0f)) )
				
				existingBuf[OVERFLOWBARIDX] = (byte)((index + offset) & 0x0f);

			// new len
			int newLen;
			// ExpandTo256 gives 284 bytes and ExpandTo512 gives 540. Compress keeps the header
			// plus the data up to the last bar's end, read from byte 15, and adds 256 when the
			// overflow marker is set. Example: buf[15] = 200 gives 29 + 200 = 229 bytes, with the
			// last at index 228.
			if (expandType == ExpandType.ExpandTo256)
				newLen = INITIALCHUNKSIZE;
			else if (expandType == ExpandType.ExpandTo512)
				newLen = INITIALCHUNKSIZE + 256;
			else  // compress
			{
				// with overflow barlengths the data ends 256 bytes further
				if (expandType == ExpandType.Compress && existingBuf[OVERFLOWBARIDX] > 0)
					newLen = FIRSTDATAIDX + 256 + existingBuf[15];
				else
					newLen = FIRSTDATAIDX + existingBuf[15];
			}

			// new buffer
			byte[] newBuf = new byte[newLen];
			
			// Copy old data
			for (int i = 0, max = Math.Min(newLen, existingBuf.Length); i < max; i++)
				newBuf[i] = existingBuf[i];

			// Assign to chunk
			existingChunk.buf = newBuf;
		}
		#endregion

		#region get Data
		/// <summary>
		/// Copies this series' state into target. ArrayList.Clone is shallow, so the Chunk arrays
		/// and their buffers are shared, and writes through either series land in both. The pending
		/// bar is copied too, so target's next Add encodes it.
		/// </summary>
		internal void CopyTo(MemBars target)
		{
			target.buildFromPeriodId	= buildFromPeriodId;
			target.chunkGroups       	= (ArrayList)chunkGroups.Clone();
			target.count        		= count;
			target.is1TickSeries		= is1TickSeries;
			target.lastBarClose			= lastBarClose;
			target.lastBarFirstBarOfSession	= lastBarFirstBarOfSession;
			target.lastBarHigh			= lastBarHigh;
			target.lastBarLow			= lastBarLow;
			target.lastBarOpen			= lastBarOpen;
			target.lastBarTickSize		= lastBarTickSize;
			target.lastBarTime			= lastBarTime;
			target.lastBarVolume		= lastBarVolume;
			target.offset				= offset;
			target.ClearCache();								// call at end otherwise is restored with values from source
		}
		
		/// <summary>
		/// Disposal only empties the storage through Clear, which also clears bars.sessionBars.
		/// </summary>
		public void Dispose()
		{
			Clear();
		}
		#endregion

		#region Chunk management
			/// <summary>
			/// dataIdx will return with starting position of the variable bar length data. it manages overflow.
			/// return the buffer from the chunk that the barindex is in
			/// </summary>
			/// <param name="index"></param>
			/// <param name="dataIdx"></param>
			/// <returns></returns>
			private byte[] GetChunkBuf(int index, ref int dataIdx)
			{
				// Same bit split as everywhere else: bits 12 and up give the group, bits 4-11 the
				// chunk.
				Chunk[] cg = (Chunk[])chunkGroups[(index + offset) >> 12];
				Chunk ch = cg[((index + offset) >> 4) & 0xff];
				int relStart = (index + offset) & 0x0f;
						
				// Position 0 starts right after the header. Later positions read the previous
				// bar's stored end, on base 28, or on base 284 (28 + 256) once they lie after the
				// overflow bar. Example: relStart 5, marker 3 and buf[4] = 40 give dataIdx 324.
				if (relStart == 0)			// if the first bar data starts
					dataIdx = OVERFLOWBARIDX;
				else if (ch.buf[OVERFLOWBARIDX] > 0 && relStart > ch.buf[OVERFLOWBARIDX]) // bar lies behind the first bar with overflow barlength
					dataIdx = INITIALCHUNKSIZE + ch.buf[relStart - 1];
				else
					dataIdx = OVERFLOWBARIDX + ch.buf[relStart - 1];
		

				return ch.buf;							// return buffer
			}

		#endregion

		#region Getters
		/// <summary>
		/// Decodes a bar's close by trying the cache, then the pending bar, then the record in its
		/// chunk. It skips the time, open, high and low bytes and reads the tick size stored behind
		/// the record when info bit 6 is set. It then adds the biased tick delta to the chunk's
		/// first open and stores the result in the ring cache.
		/// </summary>
		public double GetClose(int index)
		{
			int realIndex = index + offset; 
			// A cache hit needs the real index inside the window (max - 256, max] and a slot that
			// doesn't hold the sentinel.
			if (cacheClose != null && realIndex <= cacheCloseMaxIdx && realIndex > cacheCloseMaxIdx - cacheSize)
			{
				double tmpClose = cacheClose[realIndex & 0xff];
				if (tmpClose != noValue)
					return tmpClose;		
			}			
			
			// The pending bar isn't encoded yet, so its value comes from the lastBar fields.
			if (index == (count - 1))
				return lastBarClose;
			
			// pointer to the chunk
			Chunk ch = ((Chunk[])chunkGroups[(realIndex) >> 12])[(realIndex >> 4) & 0xff];
		
			byte[] buf = ch.buf;
			int relStart = (realIndex) & 0x0f;
			// Same record-start rule as GetChunkBuf, leaving dataIdx on the byte before the
			// record.
			int dataIdx = relStart == 0 
				? OVERFLOWBARIDX  // first bar of chunk
				: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
					? OVERFLOWBARIDX + buf[relStart - 1] // no overflow barlength
					: INITIALCHUNKSIZE + buf[relStart - 1];	 // overflow barlength
				
			// look at actual data
			double chunkTickSize = ch.TickSize;		// first bar of chunk: reference for the double low OHLC prices

			// low holds the chunk's first open price, the stored tick count times the chunk's tick
			// size. Every stored price delta is added to it.
			double low			= ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].TickSize *
								 BitConverter.ToInt32(((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].buf, FIRSTOPENIDX);				
			byte byt1, byt0;
			
			byt1 = buf[++dataIdx];								// first byte: bytes used for open, high, low, close
			byt0 = buf[++dataIdx];								// second byte: time bytes, volume type and flags
			
			// Advances to the byte before the close delta. Each two-bit field, time included,
			// gives the number of bytes its value uses, from 0 to 3.
			dataIdx += (byt0 & 0x3)            //time    
					+ (byt1 & 0x3)             //open    	
					+ ((byt1 & 0xc) >> 2)      //high    
					+ ((byt1 & 0x30) >> 4);    //low
		
			// Info bit 6 means this bar's tick size differs from the chunk's and is stored as 8
			// bytes after all value and volume bytes. The deltas must then be scaled by it.
			if ((byt0 & 0x40) == 0x40)
			{
				// Maps the three-bit volume code in info bits 2-4 to the number of volume bytes to
				// skip.
				int tickSizeIndex = dataIdx;
				
				// skip the volume bytes
				switch ((byt0 & 0x1c) >> 2)
				{
					default: tickSizeIndex += 1;           break;
					case 1:  tickSizeIndex += 1;           break;
					case 0:  tickSizeIndex += 0;           break;
					case 2:  tickSizeIndex += 4;           break;
					case 3:  tickSizeIndex += 1;           break;
					case 4:  tickSizeIndex += 1;           break;
					case 5:  tickSizeIndex += 1;           break;
					case 6:  tickSizeIndex += 2;           break;
					case 7:  tickSizeIndex += 4;           break;
				}
				
				// Skips the close bytes as well; the ++ below then lands on the first tick size
				// byte.
				tickSizeIndex += ((byt1 & 0xc0) >> 6);       //close
				
				chunkTickSize = BitConverter.ToDouble(ch.buf, ++tickSizeIndex);    // tick size stored behind the bar data
			}

			double actualValue;
			// Two-bit close code: 0 means equal to the base, 1 is one byte biased by 128, 2 is two
			// bytes biased by 32768 and 3 is three bytes biased by 8388608. Example: base 1000,
			// tick size 0.25, code 1 with byte 142 gives 1000 + 14 * 0.25 = 1003.5.
			if ((byt1 & 0xc0) == 0x40)
				actualValue = Math.Round(low + ((buf[++dataIdx] - 128) * chunkTickSize), decimals2Round);
			else if ((byt1 & 0xc0) == 0)
				actualValue = Math.Round(low, decimals2Round);				
			else if ((byt1 & 0xc0) == 0x80)
				actualValue = Math.Round(low + ( ((buf[++dataIdx] << 8) + buf[++dataIdx] - 32768) * chunkTickSize), decimals2Round);
			else                                             // 0xc0
				actualValue = Math.Round(low + ( ((buf[++dataIdx] << 16) + (buf[++dataIdx] << 8) + buf[++dataIdx] - 8388608) * chunkTickSize), decimals2Round);
				
			// Cache update rules. The cache is created on first use. A read at or below the window
			// start wipes the ring and restarts it at this index. A jump of more than one past max
			// clears the skipped slots, so older entries sharing them aren't served. A step of one
			// only moves max, and reads inside the window leave max alone.
			if (cacheClose == null)
			{
				cacheClose = new double[cacheSize];
				for (int i = 0; i < cacheClose.Length; i++)
					cacheClose[i] = noValue;
			}
			else if (realIndex <= cacheCloseMaxIdx - cacheSize)
			{
				for (int i = 0; i < cacheClose.Length; i++)
					cacheClose[i] = noValue;
				cacheCloseMaxIdx = realIndex;
			}
			else if (realIndex > cacheCloseMaxIdx + 1)
			{
				// Example: max 10 and real index 300 give min = max(44, 10) = 44. Slots for 45-299
				// are cleared, slot 300 & 0xff = 44 is written, and the window becomes (44, 300].
				for (int i = realIndex - 1, min = Math.Max(realIndex - cacheSize, cacheCloseMaxIdx); i > min; i--)
					cacheClose[i & 0xff] = noValue;
				cacheCloseMaxIdx = realIndex;
			}	
			else if (realIndex > cacheCloseMaxIdx)
				cacheCloseMaxIdx = realIndex;
		
			return cacheClose[realIndex & 0xff] = actualValue;
		}
		
		/// <summary>
		/// Price base of the chunk holding index: the stored first-open tick count times the
		/// chunk's tick size. WriteLastBar measures the open, high, low and close deltas from it.
		/// </summary>
		private double GetFirstOpen(int index)
		{
			return (((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].TickSize *  
					BitConverter.ToInt32(((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].buf, FIRSTOPENIDX));
		}

		/// <summary>
		/// Time base of the chunk holding index, read back from the 8 tick bytes that
		/// WriteFirstTime stored at FIRSTTIMEIDX.
		/// </summary>
		private DateTime GetFirstTime(int index)
		{
			return new DateTime(
				BitConverter.ToInt64(((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].buf, FIRSTTIMEIDX));
		}				
	
		/// <summary>
		/// Same decoding path as GetClose, applied to the high field in opLo bits 2-3. Only the
		/// time and open bytes lie before the high delta.
		/// </summary>
		public double GetHigh(int index)
		{
			int realIndex = index + offset;
			
			if (cacheHigh != null && realIndex <= cacheHighMaxIdx && realIndex > cacheHighMaxIdx - cacheSize)
			{
				double tmpHigh = cacheHigh[realIndex & 0xff];
				if (tmpHigh != noValue)
					return tmpHigh;					
			}
			
			if (index == (count - 1))
				return lastBarHigh;
			
				Chunk ch = ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff];		                
				byte[] buf = ch.buf;
				
				int relStart = (index + offset) & 0x0f;

				int dataIdx = relStart == 0 
					? OVERFLOWBARIDX 
					: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
						? OVERFLOWBARIDX + buf[relStart - 1]
						: INITIALCHUNKSIZE + buf[relStart - 1];
				
				double chunkTickSize = ch.TickSize;		// first bar of chunk: reference for the double low OHLC prices

				double low			= ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].TickSize *  
									 BitConverter.ToInt32(((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].buf, FIRSTOPENIDX);				
				byte byt1, byt0;
				
				byt1 = buf[++dataIdx];	// first byte: bytes used for open, high, low, close
				byt0 = buf[++dataIdx];	// second byte: time bytes, volume type and flags
				
				dataIdx += (byt0 & 0x3)            //time    
						+ (byt1 & 0x3);            //open

				if ((byt0 & 0x40) == 0x40)
				{
					int tickSizeIndex = dataIdx;
					
					// skip the volume bytes
					switch ((byt0 & 0x1c) >> 2)
					{
						default: tickSizeIndex += 1;                       break;
						case 1:  tickSizeIndex += 1;                       break;
						case 0:  tickSizeIndex += 0;                       break;
						case 2:  tickSizeIndex += 4;                       break;
						case 3:  tickSizeIndex += 1;                       break;
						case 4:  tickSizeIndex += 1;                       break;
						case 5:  tickSizeIndex += 1;                       break;
						case 6:  tickSizeIndex += 2;                       break;
						case 7:  tickSizeIndex += 4;                       break;
					}

					// The tick size sits after the high, low and close bytes as well as the
					// volume. High is added here because dataIdx was only advanced past the open.
					tickSizeIndex += ((byt1 & 0x0c) >> 2)      //high    
						+ ((byt1 & 0x30) >> 4)          //low
						+ ((byt1 & 0xc0) >> 6);       //close
			
					chunkTickSize = BitConverter.ToDouble(ch.buf, ++tickSizeIndex);    // tick size stored behind the bar data
				}
				
				double high;
				
				if ((byt1 & 0x0c) == 0x04)
					high = Math.Round(low + ((buf[++dataIdx] - 128) * chunkTickSize) , decimals2Round);
				else if ((byt1 & 0x0c) == 0)
					high = Math.Round(low, decimals2Round);				
				else if ((byt1 & 0x0c) == 0x08)
					high = Math.Round(low + ( ((buf[++dataIdx] << 8) + buf[++dataIdx] - 32768) * chunkTickSize), decimals2Round);
				else
					high = Math.Round(low + ( ((buf[++dataIdx] << 16) + (buf[++dataIdx] << 8) + buf[++dataIdx] - 8388608) * chunkTickSize), decimals2Round);
			
			if (cacheHigh == null)
			{
				cacheHigh = new double[cacheSize];
				for (int i = 0; i < cacheHigh.Length; i++)
					cacheHigh[i] = noValue;
			}
			else if (realIndex <= cacheHighMaxIdx - cacheSize)
			{
				for (int i = 0; i < cacheHigh.Length; i++)
					cacheHigh[i] = noValue;
				cacheHighMaxIdx = realIndex;
			}
			else if (realIndex > cacheHighMaxIdx + 1)
			{
				for (int i = realIndex - 1, min = Math.Max(realIndex - cacheSize, cacheHighMaxIdx); i > min; i--)
					cacheHigh[i & 0xff] = noValue;
				cacheHighMaxIdx = realIndex;
			}	
			else if (realIndex > cacheHighMaxIdx)
				cacheHighMaxIdx = realIndex;		

			return cacheHigh[realIndex & 0xff] = high;
		}
		
		/// <summary>
		/// Reads bit 7 of the bar's info byte, which WriteLastBar sets for the first bar of a
		/// session. The pending bar uses lastBarFirstBarOfSession, and the result isn't cached.
		/// </summary>
		public bool IsFirstBarOfSession(int index)
		{			
			if (index == (count - 1))
				return lastBarFirstBarOfSession;
			
			Chunk ch = ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff];		                
			byte[] buf = ch.buf;
			
			int relStart = (index + offset) & 0x0f;
			
			int dataIdx = relStart == 0 
				? OVERFLOWBARIDX
				: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
					? OVERFLOWBARIDX + buf[relStart - 1]
					: INITIALCHUNKSIZE + buf[relStart - 1];
			
			byte byt1, byt0;
			
			byt1 = buf[++dataIdx];	// first byte: bytes used for open, high, low, close
			byt0 = buf[++dataIdx];	// second byte: time bytes, volume type and flags
			
			return (byt0 & 0x80) >> 7 == 1;
		}
		
		/// <summary>
		/// Decodes the low from opLo bits 4-5 after skipping the time, open and high bytes. Tick
		/// size, rounding and caching work as in GetClose.
		/// </summary>
		public double GetLow(int index)
		{
			int realIndex = index + offset;
			
			if (cacheLow != null && realIndex <= cacheLowMaxIdx && realIndex > cacheLowMaxIdx - cacheSize)
			{
				double tmpLow = cacheLow[realIndex & 0xff];
				if (tmpLow != noValue)
					return tmpLow;		
			}
			
			if (index == (count - 1))
				return lastBarLow;
			
			Chunk ch = ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff];		                
			byte[] buf = ch.buf;
			
			int relStart = (index + offset) & 0x0f;
			int dataIdx = relStart == 0 
				? OVERFLOWBARIDX
				: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
					? OVERFLOWBARIDX + buf[relStart - 1]
					: INITIALCHUNKSIZE + buf[relStart - 1];
			
			double chunkTickSize = ch.TickSize;		// first bar of chunk: reference for the double low OHLC prices

			double low			= ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].TickSize *  
								 BitConverter.ToInt32(((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].buf, FIRSTOPENIDX);				
			byte byt1, byt0;
			
			byt1 = buf[++dataIdx];	// first byte: bytes used for open, high, low, close
			byt0 = buf[++dataIdx];	// second byte: time bytes, volume type and flags
			dataIdx += (byt0 & 0x3)            //time    
					+ (byt1 & 0x3)             //open    	
					+ ((byt1 & 0xc) >> 2);     //high    

			if ((byt0 & 0x40) == 0x40)
			{
				int tickSizeIndex = dataIdx;
				switch ((byt0 & 0x1c) >> 2)
				{
					default: tickSizeIndex += 1;                       break;
					case 1:  tickSizeIndex += 1;                       break;
					case 0:  tickSizeIndex += 0;                       break;
					case 2:  tickSizeIndex += 4;                       break;
					case 3:  tickSizeIndex += 1;                       break;
					case 4:  tickSizeIndex += 1;                       break;
					case 5:  tickSizeIndex += 1;                       break;
					case 6:  tickSizeIndex += 2;                       break;
					case 7:  tickSizeIndex += 4;                       break;
				}

				tickSizeIndex += ((byt1 & 0x30) >> 4)          //low
						 + ((byt1 & 0xc0) >> 6);       //close
				chunkTickSize = BitConverter.ToDouble(ch.buf, ++tickSizeIndex);    // tick size stored behind the bar data
			}


			double actualLow;
			// Example: base 1000, tick size 0.25, code 2 with bytes 127 and 56 gives (127 * 256 +
			// 56) - 32768 = -200 ticks, so the low is 950.
			if ((byt1 & 0x30) == 0)
				actualLow = Math.Round(low, decimals2Round);
			else if ((byt1 & 0x30) == 0x10)
				actualLow = Math.Round(low + ((buf[++dataIdx] - 128) * chunkTickSize), decimals2Round);
			else if ((byt1 & 0x30) == 0x20)
				actualLow = Math.Round(low + ( ((buf[++dataIdx] << 8) + buf[++dataIdx] - 32768) * chunkTickSize), decimals2Round);
			else                                            // 0x30
				actualLow = Math.Round(low + ( ((buf[++dataIdx] << 16) + (buf[++dataIdx] << 8) + buf[++dataIdx] - 8388608) * chunkTickSize), decimals2Round);

			
			if (cacheLow == null)
			{
				cacheLow = new double[cacheSize];
				for (int i = 0; i < cacheLow.Length; i++)
					cacheLow[i] = noValue;
			}
			else if (realIndex <= cacheLowMaxIdx - cacheSize)
			{
				for (int i = 0; i < cacheLow.Length; i++)
					cacheLow[i] = noValue;
				cacheLowMaxIdx = realIndex;
			}
			else if (realIndex > cacheLowMaxIdx + 1)
			{
				for (int i = realIndex - 1, min = Math.Max(realIndex - cacheSize, cacheLowMaxIdx); i > min; i--)
					cacheLow[i & 0xff] = noValue;
				cacheLowMaxIdx = realIndex;
			}	
			else if (realIndex > cacheLowMaxIdx)
				cacheLowMaxIdx = realIndex;					

			return cacheLow[realIndex & 0xff] = actualLow;
		}
		
		/// <summary>
		/// Decodes the open from opLo bits 0-1, which come right after the time bytes. 1-tick
		/// series records use this path as well, since the open is the only price they hold.
		/// </summary>
		public double GetOpen(int index)
		{
			int realIndex = index + offset;

			if (cacheOpen != null && realIndex <= cacheOpenMaxIdx && realIndex > cacheOpenMaxIdx - cacheSize)
			{
				double tmpOpen = cacheOpen[realIndex & 0xff];
				if (tmpOpen != noValue)
					return tmpOpen;		
			}			
			
			if (index == (count - 1))
				return lastBarOpen;
		

			Chunk				ch					= ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff];		                
			byte[]				buf					= ch.buf;
					
			int					relStart			= (index + offset) & 0x0f;
			int dataIdx = relStart == 0 
				? OVERFLOWBARIDX
				: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
					? OVERFLOWBARIDX + buf[relStart - 1]
					: INITIALCHUNKSIZE + buf[relStart - 1];
		
			double chunkTickSize = ch.TickSize;		// first bar of chunk: reference for the double low OHLC prices

			double baseValue			= ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].TickSize *  
								 BitConverter.ToInt32(((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff].buf, FIRSTOPENIDX);				
			byte byt1, byt0;
			
			byt1 = buf[++dataIdx];	    // first byte: bytes used for open, high, low, close
			byt0 = buf[++dataIdx];	    // second byte: time bytes, volume type and flags
			dataIdx += (byt0 & 0x3);    //time    
				
			if ((byt0 & 0x40) == 0x40)
			{
				int tickSizeIndex = dataIdx;
				
				// skip the volume bytes
				switch ((byt0 & 0x1c) >> 2)
				{
					default: tickSizeIndex += 1;                       break;
					case 1:  tickSizeIndex += 1;                       break;
					case 0:  tickSizeIndex += 0;                       break;
					case 2:  tickSizeIndex += 4;                       break;
					case 3:  tickSizeIndex += 1;                       break;
					case 4:  tickSizeIndex += 1;                       break;
					case 5:  tickSizeIndex += 1;                       break;
					case 6:  tickSizeIndex += 2;                       break;
					case 7:  tickSizeIndex += 4;                       break;
				}
				
				// In 1-tick records only the open follows the time, so the tick size starts right
				// after the volume and open bytes.
				if (is1TickSeries)
					tickSizeIndex += (byt1 & 0x3);			//open
				else
				tickSizeIndex += (byt1 & 0x3)            //open    
						+ ((byt1 & 0xc) >> 2)        //high    	
						+ ((byt1 & 0x30) >> 4)       //low    
						+ ((byt1 & 0xc0) >> 6);      //close
				
				chunkTickSize = BitConverter.ToDouble(ch.buf, ++tickSizeIndex);    // tick size stored behind the bar data
			}

			
			double actualOpen;
			if ((byt1 & 0x03) == 0)
				actualOpen = Math.Round(baseValue, decimals2Round);
			else if ((byt1 & 0x03) == 1)
				actualOpen = Math.Round(baseValue + ((buf[++dataIdx] - 128) * chunkTickSize), decimals2Round);
			else if ((byt1 & 0x03) == 2)
				actualOpen = Math.Round(baseValue + ( ((buf[++dataIdx] << 8) + buf[++dataIdx] - 32768) * chunkTickSize), decimals2Round);
			else                                            // 3
				actualOpen = Math.Round(baseValue + ( ((buf[++dataIdx] << 16) + (buf[++dataIdx] << 8) + buf[++dataIdx] - 8388608) * chunkTickSize), decimals2Round);
				
			if (cacheOpen == null)
			{
				cacheOpen = new double[cacheSize];
				for (int i = 0; i < cacheOpen.Length; i++)
					cacheOpen[i] = noValue;
			}
			else if (realIndex <= cacheOpenMaxIdx - cacheSize)
			{
				for (int i = 0; i < cacheOpen.Length; i++)
					cacheOpen[i] = noValue;
				cacheOpenMaxIdx = realIndex;
			}
			else if (realIndex > cacheOpenMaxIdx + 1)
			{
				for (int i = realIndex - 1, min = Math.Max(realIndex - cacheSize, cacheOpenMaxIdx); i > min; i--)
					cacheOpen[i & 0xff] = noValue;
				cacheOpenMaxIdx = realIndex;
			}	
			else if (realIndex > cacheOpenMaxIdx)
				cacheOpenMaxIdx = realIndex;	

			return cacheOpen[realIndex & 0xff] = actualOpen;
		}
		
		/// <summary>
		/// Returns the tick size the bar was written with. That is the chunk's own tick size,
		/// unless info bit 6 shows a different one stored behind the record. Under strict tracing,
		/// the finally block asserts the result is nonzero.
		/// </summary>
		public double GetTickSize(int index)
		{
			if (index == (count - 1))
				return lastBarTickSize;
			
			Chunk ch = ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff];		                
			byte[] buf = ch.buf;
			
			int relStart = (index + offset) & 0x0f;

			int dataIdx = relStart == 0 
				? OVERFLOWBARIDX
			: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
					? OVERFLOWBARIDX + buf[relStart - 1]
					: INITIALCHUNKSIZE + buf[relStart - 1];

			byte byt1, byt0;
			
			byt1 = buf[++dataIdx];	// first byte: bytes used for open, high, low, close
			byt0 = buf[++dataIdx];	// second byte: time bytes, volume type and flags
			
			double tickSize = 0;
			
			try
			{
				// Flag clear: the bar used the chunk's tick size.
				if ((byt0 & 0x40) != 0x40)
					return tickSize = ch.TickSize;
				
				// skip the volume bytes
				int tickSizeIndex = dataIdx;
				switch ((byt0 & 0x1c) >> 2)
				{
					default: tickSizeIndex += 1;                       break;
					case 1:  tickSizeIndex += 1;                       break;
					case 0:  tickSizeIndex += 0;                       break;
					case 2:  tickSizeIndex += 4;                       break;
					case 3:  tickSizeIndex += 1;                       break;
					case 4:  tickSizeIndex += 1;                       break;
					case 5:  tickSizeIndex += 1;                       break;
					case 6:  tickSizeIndex += 2;                       break;
					case 7:  tickSizeIndex += 4;                       break;
				}
				
				
				// dataIdx is only past the two flag bytes here, so the time bytes are added along
				// with the value bytes.
				if (is1TickSeries)
					tickSizeIndex += (byt0 & 0x3) 
						+ (byt1 & 0x3);
				else
					tickSizeIndex += (byt0 & 0x3)            //time    
							+ (byt1 & 0x3)            //open 
							+ ((byt1 & 0xc) >> 2)     //high    
							+ ((byt1 & 0x30) >> 4)    //low
							+ ((byt1 & 0xc0) >> 6);   //close
				
							
				return tickSize = BitConverter.ToDouble(ch.buf, ++tickSizeIndex);    // return tickSize
			}
			finally
			{
				if (Globals.TraceSwitch.Strict)
					Trace.Assert(tickSize != 0);
			}
		}

		/// <summary>
		/// Decodes a bar's time as the chunk's base time plus a delta in the unit of
		/// buildFromPeriodId. Position 0 of a chunk is the base itself. Cache and pending-bar
		/// handling match the price getters.
		/// </summary>
		public DateTime GetTime(int index)
		{
			int realIndex = index + offset;
			
			if (cacheTime != null && realIndex <= cacheTimeMaxIdx && realIndex > cacheTimeMaxIdx - cacheSize)
			{
				DateTime tmpTime = cacheTime[realIndex & 0xff];
				if (tmpTime != noTimeValue)
					return tmpTime;		
			}
		
			if (index == (count - 1))
				return lastBarTime;
			
			Chunk				ch					= ((Chunk[])chunkGroups[(index + offset) >> 12])[(index + offset >> 4) & 0xff];		                
			byte[]				buf					= ch.buf;

			int relStart = (index + offset) & 0x0f;
			int dataIdx = relStart == 0 
				? OVERFLOWBARIDX 
				: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
					? OVERFLOWBARIDX + buf[relStart - 1]
					: INITIALCHUNKSIZE + buf[relStart - 1];

			DateTime firstTime = GetFirstTime(index);
			
			// The first bar's time is the header base, so that bar has no delta bytes.
			if (((index + offset) & 0x0f) == 0)
				return firstTime;

			byte byt1 = buf[++dataIdx];	// first byte: bytes used for open, high, low, close
			byte byt0 = buf[++dataIdx];	// second byte: time bytes, volume type and flags

			DateTime actualTime;
			// Time code in info bits 0-1: 0 means exactly one unit, and 1-3 give the number of
			// big-endian delta bytes. Example: Minute base 09:30 with code 1 and byte 45 gives
			// 10:15, while code 0 gives 09:31.
			if (buildFromPeriodId == PeriodType.Day)
			{
				if ((byt0 & 0x3) == 1)
					actualTime = firstTime.AddDays(buf[++dataIdx]);
				else if ((byt0 & 0x3) == 0)
					actualTime = firstTime.AddDays(1);
				else if ((byt0 & 0x3) == 2)
				{
					int value = buf[++dataIdx] << 8;
					actualTime = firstTime.AddDays(value + buf[++dataIdx]);
				}
				else
				{
					int value = buf[++dataIdx] << 16;
					value += buf[++dataIdx] << 8;
					actualTime = firstTime.AddDays(value + buf[++dataIdx]);
				}
			}
			else if (buildFromPeriodId == PeriodType.Minute)
			{
				if ((byt0 & 0x3) == 1)									
					actualTime = firstTime.AddMinutes(buf[++dataIdx]);
				else if ((byt0 & 0x3) == 0)
					actualTime = firstTime.AddMinutes(1);
				else if ((byt0 & 0x3) == 2)  // two byte delta
				{
					int value = buf[++dataIdx] << 8;
					actualTime = firstTime.AddMinutes(value + buf[++dataIdx]);
				}
				else
				{
					int value = buf[++dataIdx] << 16;
					value += buf[++dataIdx] << 8;
					actualTime = firstTime.AddMinutes(value + buf[++dataIdx]);
				}		
			}	
			else	
			{
				if ((byt0 & 0x3) == 1)
					actualTime = firstTime.AddSeconds(buf[++dataIdx]);
				else if ((byt0 & 0x3) == 0)
					actualTime = firstTime.AddSeconds(1);
				else if ((byt0 & 0x3) == 2)
				{
					int value = buf[++dataIdx] << 8;
					actualTime = firstTime.AddSeconds(value + buf[++dataIdx]);
				}
				else
				{
					int value = buf[++dataIdx] << 16;
					value += buf[++dataIdx] << 8;
					actualTime = firstTime.AddSeconds(value + buf[++dataIdx]);
				}
			}
			
			// store time bar to cache
			if (cacheTime == null)
			{
				cacheTime = new DateTime[cacheSize];
				for (int i = 0; i < cacheTime.Length; i++)
					cacheTime[i] = noTimeValue;
			}
			else if (realIndex <= cacheTimeMaxIdx - cacheSize)
			{
				for (int i = 0; i < cacheTime.Length; i++)
					cacheTime[i] = noTimeValue;
				cacheTimeMaxIdx = realIndex;
			}
			else if (realIndex > cacheTimeMaxIdx + 1)
			{
				for (int i = realIndex - 1, min = Math.Max(realIndex - cacheSize, cacheTimeMaxIdx); i > min; i--)
					cacheTime[i & 0xff] = noTimeValue;
				cacheTimeMaxIdx = realIndex;
			}	
			else if (realIndex > cacheTimeMaxIdx)
				cacheTimeMaxIdx = realIndex;			

			return cacheTime[realIndex & 0xff] = actualTime;
		}

		/// <summary>
		/// Decodes the volume after skipping the time and all price bytes, or only the open for
		/// 1-tick series. It uses the volume code in info bits 2-5, and cache and pending-bar
		/// handling match the price getters.
		/// </summary>
		public long GetVolume(int index)
		{
			int realIndex = index + offset;
			
			if (cacheVolume != null && realIndex <= cacheVolumeMaxIdx && realIndex > cacheVolumeMaxIdx - cacheSize)
			{
				long tmpVolume = cacheVolume[realIndex & 0xff];
				if (tmpVolume != noVolumeValue)
					return tmpVolume;		
			}			
			
			if (index == (count - 1))
				return lastBarVolume;
		
			Chunk				ch					= ((Chunk[])chunkGroups[(realIndex) >> 12])[(realIndex >> 4) & 0xff];
		                
			byte[]				buf					= ch.buf;
					
			int					relStart			= (realIndex) & 0x0f;
			
				int dataIdx = relStart == 0 
					? OVERFLOWBARIDX 
					: (buf[OVERFLOWBARIDX] <= 0 || relStart <= buf[OVERFLOWBARIDX])
						? OVERFLOWBARIDX + buf[relStart - 1]
						: INITIALCHUNKSIZE + buf[relStart - 1];
				
				byte byt1, byt0;
				
				byt1 = buf[++dataIdx];	// first byte: bytes used for open, high, low, close
				byt0 = buf[++dataIdx];	// second byte: time bytes, volume type and flags
				
				// 1-tick records have no high, low or close bytes to skip.
				if (is1TickSeries)
					dataIdx += (byt0 & 0x3)            					//time    
							+ (byt1 & 0x3);            					//open    	
				else
					dataIdx += (byt0 & 0x3)            					//time    
								+ (byt1 & 0x3)            				//open    	
								+ ((byt1 & 0xc) >> 2)      				//high    
								+ ((byt1 & 0x30) >> 4)          		//low
								+ ((byt1 & 0xc0) >> 6);       			//close

				long volume;

				// Volume codes: 0x04 one byte, 0x0C byte x 100, 0x10 byte x 500, 0x14 byte x 1000,
				// 0x18 two bytes, 0x1C four bytes, 0x08 eight bytes and 0x00 zero volume.
				// Multi-byte values are big-endian.
				if ((byt0 & 0x3c) == 0x18) 
				{
					#region Volume 2 byte
					
					int value = buf[++dataIdx] << 8;
					volume = value + buf[++dataIdx];
					#endregion
				}
				else if ((byt0 & 0x3c) == 0x04)
				{
					#region Volume single byte
					volume = buf[++dataIdx];
					#endregion
				}
				else if ((byt0 & 0x3c) == 0x08)
				{
					#region  Volume 8 byte
					ulong value = ((ulong)buf[++dataIdx] << 56);
					ulong value2 = value + ((ulong)buf[++dataIdx] << 48);
					ulong value3 = value2 + ((ulong)buf[++dataIdx] << 40);
					ulong value4 = value3 + ((ulong)buf[++dataIdx] << 32);
					ulong value5 = value4 + ((ulong)buf[++dataIdx] << 24);
					ulong value6 = value5 + ((ulong)buf[++dataIdx] << 16);
					ulong value7 = value6 + ((ulong)buf[++dataIdx] << 8);
					volume = (long)value7 + buf[++dataIdx];
					#endregion
				}
				else if ((byt0 & 0x3c) == 0x0C)
				{
					#region  Volume x 100
					// Example: byte 12 with code 0x0C gives 1200.
					volume = 100 * buf[++dataIdx];
					#endregion
				}
				else if ((byt0 & 0x3c) == 0x10)
				{
					#region Volume x 500
					volume = 500 * buf[++dataIdx];
					#endregion
				}
				else if ((byt0 & 0x3c) == 0x14)
				{
					#region Volume x 1000
					volume = 1000 * buf[++dataIdx];
					#endregion
				}
				else if ((byt0 & 0x3c) == 0x00)
				{
					#region no volume
					volume = 0;
					#endregion
				}
				else 
				{
					#region Volume 4 byte
					ulong value = ((ulong)buf[++dataIdx] << 24);
					ulong value2 = value + ((ulong)buf[++dataIdx] << 16);
					ulong value3 = value2 + ((ulong)buf[++dataIdx] << 8);
					volume = (long)value3 + buf[++dataIdx];
					#endregion
				}

				if (cacheVolume == null)
				{
					cacheVolume = new long[cacheSize];
					for (int i = 0; i < cacheVolume.Length; i++)
						cacheVolume[i] = noVolumeValue;
				}
				else if (realIndex <= cacheVolumeMaxIdx - cacheSize)
				{
					for (int i = 0; i < cacheVolume.Length; i++)
						cacheVolume[i] = noVolumeValue;
					cacheVolumeMaxIdx = realIndex;
				}
				else if (realIndex > cacheVolumeMaxIdx + 1)
				{
					for (int i = realIndex - 1, min = Math.Max(realIndex - cacheSize, cacheVolumeMaxIdx); i > min; i--)
						cacheVolume[i & 0xff] = noVolumeValue;
					cacheVolumeMaxIdx = realIndex;
				}	
				else if (realIndex > cacheVolumeMaxIdx)
					cacheVolumeMaxIdx = realIndex;					

				return cacheVolume[realIndex & 0xff] = volume;
		}
		#endregion
	
		#region Parallel bars implementation, used by minute bar for writing the first day 
		/// <summary>
		/// Rebuilds this series from three parts in order: insertBars, then this series' bars later
		/// than insertBars' last time, then any bars added to this series after it was cleared. The
		/// work goes through two scratch MemBars on the same bars object. Every Clear empties the
		/// shared bars.sessionBars, so a clone of it is taken first and restored in finally.
		/// </summary>
		internal void InsertAtBegin(MemBars insertBars, DateTime from, DateTime to, Bars compBars)
		{
			lock(bars)
			{	
			// original keeps the current data, and target receives the merged result.
			MemBars original 	= new MemBars(bars); 
			MemBars target 		= new MemBars(bars);
			
			// store session cache from before
			SortedList savedSessionBars = (SortedList)bars.sessionBars.Clone();
			try
			{
				// Save original data
				this.CopyTo(original);				
				
				this.Clear();
				
				// target now shares insertBars' Chunk arrays, and its pending bar is insertBars'
				// last bar.
				insertBars.CopyTo(target);		// CLONES arraylist events

				// Original bars at or before this time are skipped, so the inserted data wins
				// where the two overlap. An empty insertBars keeps everything after the minimum
				// date.
				DateTime maxTime = target.Count == 0 ? Globals.MinDate : target.GetTime(target.Count - 1);
					
					
				// Each Add encodes target's previous pending bar, so the copied bars are
				// re-encoded against target's chunk bases.
				for (int i = 0; i < original.Count; i++)
				{
					if (original.GetTime(i) <= maxTime)
						continue;
						
					target.Add(original.GetOpen(i), 
						original.GetHigh(i), 
						original.GetLow(i), 
						original.GetClose(i), 
						original.GetTime(i), 
						original.GetVolume(i), 
						original.GetTickSize(i),						
						original.IsFirstBarOfSession(i));
				}
				
				// Holding syncMemBars stops any Add on this series while the bars appended since
				// Clear move over and this series takes target's state.
				lock (syncMemBars)
				{
					// Save added data				
					for (int i = 0; i < this.Count; i++)
						target.Add(this.GetOpen(i), 
							this.GetHigh(i), 
							this.GetLow(i), 
							this.GetClose(i), 
							this.GetTime(i), 
							this.GetVolume(i), 
							this.GetTickSize(i),
							this.IsFirstBarOfSession(i));
				
					this.Clear();			
						
					// this now shares target's chunk arrays; the target.Clear that follows empties
					// only target's own list of them.
					target.CopyTo(this);
					
					target.Clear();
				}
			}
			finally
			{
				// Restores the session bars that the Clear calls emptied.
				bars.sessionBars = savedSessionBars;
			}
			}
		}		
		#endregion

		#region Methods to remove bars
		/// <summary>
		/// Drops every session dated before dateFirstBar, and all bars up to the end of the latest
		/// dropped session. Session dates are found by walking day by day from bars.From to
		/// bars.To. The remaining sessions have their firstBar lowered by the number of removed
		/// bars.
		/// </summary>
		internal void RemoveFromBegin(DateTime dateFirstBar)
		{
			DateTime maxSession = Globals.MinDate;
			ArrayList sessionsToRemove = new ArrayList();
			
			// Nothing lies before bars.From, so there is nothing to remove.
			if (dateFirstBar < bars.From)
				return;
			
			lock (bars)
			{
				DateTime tmp = bars.From;
				while (tmp <= bars.To)
				{
					if (bars.GetSessionBar(tmp) != null)
					{
						 if (tmp >= dateFirstBar)
							break;
						 else
						 {
							sessionsToRemove.Add(tmp);
							maxSession = tmp;
						 }
					}
				 tmp = tmp.AddDays(1);
				}
				
				foreach (DateTime session in sessionsToRemove)
					bars.RemoveSessionBar(session);
				
				if (sessionsToRemove.Count == 0)
					return;
		
				#region Remove Bars
				
				// Example: if the last dropped session ends at bar 249, indexToCut is 250 and bars
				// 0-249 are removed. A result of -1 from GetLastBarFromSessionBar gives 0, which
				// stops here.
				int indexToCut = bars.GetLastBarFromSessionBar(maxSession) + 1; // In the session +1

				if (indexToCut == 0)
					return;

				// Update firstBar-indexes of sessions
				tmp = bars.From;
				// The shift runs after the dropped sessions are gone, so only kept sessions move.
				// In the example, a session starting at index 300 moves to 50.
				while (tmp <= bars.To)
				{
					Bar sessionBar = bars.GetSessionBar(tmp);
					if (sessionBar != null)
						sessionBar.firstBar -= indexToCut;
					 tmp = tmp.AddDays(1);
				}

				RemoveRange(indexToCut);
				// bars.From follows the new first bar's date, or the minimum date when no bars
				// remain.
				bars.From = Count == 0 ? Globals.MinDate : GetTime(0).Date;
				ClearCache();
				#endregion
			}
		}
		
		/// <summary>
		/// Keeps only the newest barsAgo bars. Sessions before the session of the last removed bar
		/// go first, and kept sessions have firstBar lowered with a floor of 0. RemoveRange then
		/// drops the front bars. A final pass, starting two days before bars.From, removes sessions
		/// older than the session of the new first bar.
		/// </summary>
		internal void RemoveFromBegin(int barsAgo)
		{
			// A barsAgo of count or more would keep every bar, so nothing is done.
			if (barsAgo >= count)
				return;
			
			lock (bars)
			{
				// Example: Count 100 and barsAgo 30 remove bars 0-69. The session of bar 69 is
				// kept because it may still hold kept bars.
				DateTime minSessionDate = bars.GetSessionDate(GetTime(Count - 1 - barsAgo)); // needed to remove sessionModelInfos
				DateTime tmp = bars.From; // pointer
				// Find first session model info to remove
				while (tmp <= bars.To)
				{
					if (bars.GetSessionBar(tmp) != null)
					{
						 if (tmp >= minSessionDate)
							break;
						 else
							bars.RemoveSessionBar(tmp);
					}
					tmp = tmp.AddDays(1);
				}

				DateTime removeModelInfosOlderThan = (tmp = bars.From).AddDays(-2);  // we need 2 preceeding days for calculateion of initial session begin and end
				// update firstBar indexes in all step info items
				for (tmp = bars.From.AddDays(-1); tmp <= bars.To; tmp = tmp.AddDays(1))
				{
					// In the example each firstBar drops by 70, and sessions that started among
					// the removed bars are clamped to 0.
					Bar sessionBar = bars.GetSessionBar(tmp);
					if (sessionBar != null)
						sessionBar.firstBar = Math.Max(0, sessionBar.firstBar - (Count - barsAgo));						
				}
				
				RemoveRange(Count - barsAgo);
								
				if (Count > 0)
				{
					for (tmp = removeModelInfosOlderThan; tmp <= bars.To; tmp = tmp.AddDays(1))
					{
						if (bars.GetSessionBar(tmp) != null)
						{
							if (tmp >= bars.GetSessionDate(GetTime(0)))
								break;
							else
								bars.RemoveSessionBar(tmp);
						}
					}
				}
				// bars.From becomes the date of the new first bar, or the minimum date when no
				// bars remain.
				bars.From = Count == 0 ? Globals.MinDate : GetTime(0).Date;
			}
			ClearCache();
		}
		
		/// <summary>
		/// Removes every bar at or after firstTimeToRemove. It walks back day by day from bars.To,
		/// dropping sessions dated after that time's date and keeping the one on the same date
		/// unless none of its bars remain. Bars are then popped with RemoveLastBar. bars.To, the
		/// session bounds and the counters are then reset, so the session is worked out again from
		/// the new last bar.
		/// </summary>
		internal void RemoveFromEnd(DateTime firstTimeToRemove)
		{
			lock (bars)
			{	
				int previousCount = 0;
				ArrayList sessionsToRemove = new ArrayList();
				DateTime sessionToReset = Globals.MinDate;
				DateTime tmp = bars.To;
				while (tmp >= bars.From)
				{
					if (bars.GetSessionBar(tmp) != null)
					{
						 if (tmp < firstTimeToRemove.Date)
							break;
						 else if (tmp == firstTimeToRemove.Date)
						 {
							sessionToReset = tmp;
							break;
						 }
						 else
							sessionsToRemove.Add(tmp);
					}
					tmp = tmp.AddDays(-1);
				}
				
				foreach (DateTime session in sessionsToRemove)
					bars.RemoveSessionBar(session);
				
				// Each RemoveLastBar moves the previous bar into the lastBar fields, so the next
				// test of GetTime(Count - 1) sees the new last bar.
				while (Count > 0 && GetTime(Count - 1) >= firstTimeToRemove)
					RemoveLastBar();
				
				// With no bars left, no session can refer to one. Otherwise the same-date session
				// is removed only if its first bar index was removed.
				if (Count == 0 && bars.sessionBars.Count > 0)
					bars.sessionBars.Clear();
				else if (sessionToReset != Globals.MinDate && bars.GetSessionBar(sessionToReset).firstBar >= Count)
				{
					// if the sessionToReset equals the last sessionBar and the first bar of it is no longer within the data series, it gets removed, too
					bars.RemoveSessionBar(sessionToReset);
				}

				// bars.To only moves back here, never forward.
				if (count > 0 && GetTime(count - 1).Date < bars.To)
					bars.To = GetTime(count - 1).Date;
				
				ClearCache();
				
				bars.actualSessionBeginDate = Globals.MinDate; // enforces recalculation
				bars.actualSessionEnd = Globals.MinDate; // enforces recalculation
				
				bars.Session.nextEndTime = Globals.MinDate;
				
				// IsNewSession runs on the new last bar's time with the session bounds reset just
				// above, so it computes them again.
				if (Count > 0)
					bars.IsNewSession(GetTime(Count - 1), true, false);
				
				if (previousCount != Count)
				{
					bars.tickCount = bars.Period.Value;
					bars.dayCount = bars.Period.Value;
				}

				if (Count > 0)
					bars.timeLastBar = GetTime(Count - 1);
			}
		}

		/// <summary>
		/// Drops the pending bar. The previous bar is decoded into the lastBar fields and becomes
		/// pending, and a chunk or group that held only the dropped bar is released. The previous
		/// bar's bytes stay in its buffer and are overwritten when the next Add encodes the pending
		/// bar again.
		/// </summary>
		internal void RemoveLastBar()
		{
			if (count == 0)
				return;

			lock (bars)
			{	
				if (count > 0)
				{
					// With one bar left the index is that same bar, and the getters just return
					// the lastBar fields.
					int backFromIndex = (count >= 2) ? count - 2 : count - 1;

					lastBarOpen = GetOpen(backFromIndex);
					lastBarHigh = GetHigh(backFromIndex);
					lastBarLow = GetLow(backFromIndex);
					lastBarClose = GetClose(backFromIndex);
					lastBarTime = GetTime(backFromIndex);
					lastBarVolume = GetVolume(backFromIndex);
					lastBarTickSize = GetTickSize(backFromIndex);
					lastBarFirstBarOfSession = IsFirstBarOfSession(backFromIndex);
					
					// The getter calls above cached bar count - 2, which is about to become the
					// pending bar. Clearing the top slot of each cache and stepping its max back
					// drops that copy when it is the highest cached entry. Later reads then reach
					// the lastBar fields, which UpdateLastBar changes.
					if (cacheOpenMaxIdx > 0)
						cacheOpen[cacheOpenMaxIdx-- & 0xff] = noValue;
					if (cacheHighMaxIdx > 0)
						cacheHigh[cacheHighMaxIdx-- & 0xff] = noValue;						
					if (cacheLowMaxIdx > 0)
						cacheLow[cacheLowMaxIdx-- & 0xff] = noValue;	
					if (cacheCloseMaxIdx > 0)
						cacheClose[cacheCloseMaxIdx-- & 0xff] = noValue;
					if (cacheTimeMaxIdx > 0)						
						cacheTime[cacheTimeMaxIdx-- & 0xff] = noTimeValue;
					if (cacheVolumeMaxIdx > 0)							
						cacheVolume[cacheVolumeMaxIdx-- & 0xff] = noVolumeValue;
					bars.timeLastBar = lastBarTime;
				}
			
			
				object[] cg = null;
		
				// A value of 1 means the dropped bar was position 0 of its chunk, so that chunk's
				// slot in the last group is nulled. Example: count + offset = 33 clears slot 2.
				if ((((count + offset) & 0x0f) == 1))
				{
					cg = (object[])chunkGroups[chunkGroups.Count - 1];
					cg[(((count + offset) >> 4) & 0xff)] = null;
				}
			
				// At a group boundary the group itself is removed as well, the same last group the
				// chunk was cleared from.
				if ((((count + offset) & 0xfff) == 1))
					chunkGroups.Remove(cg);


				count--; 
			}
			
			// bars.LastPrice follows the close of the bar that is now last.
			if (count > 0)
				bars.LastPrice = lastBarClose;
		} 

		/// <summary>
		/// Removes the first barsToRemove bars without moving any data. A chunk whose last position
		/// is removed loses its slot, and removed positions in a partly kept chunk have their end
		/// bytes zeroed. offset then grows and count shrinks. Example: with offset 0, removing 20
		/// releases chunk 0 at bar 15 and zeroes end bytes 0-2 of chunk 1. Index 0 becomes real
		/// index 20, chunk 1 position 4, still found through end byte 3.
		/// </summary>
		private void RemoveRange(int barsToRemove)
		{
			if (Globals.TraceSwitch.Strict)
				Trace.Assert(barsToRemove < Count);

			lock (bars)
			{	
				for (int i = 0; i < barsToRemove; i++)
				{
					int off = i + offset;

					int dataIdx = 0; // ref
					byte[] buf = GetChunkBuf(i, ref dataIdx);
	
					// if the last one in a chunk
					if (((off) & 0x0f) == 0x0f)
					{
						// The group array stays in chunkGroups even when all its chunks are gone,
						// so group numbers computed from real indexes stay valid.
						object[] cg = (object[])chunkGroups[(off >> 12)];
						cg[((off >> 4) & 0xff)] = null;
					}

					// within a Chunk: reset the barlength byte of this bar
					if (((off) & 0x0f) > 0)
						buf[((off) & 0x0f) - 1] = 0;
				}

				offset += barsToRemove;
				count -= barsToRemove;
				ClearCache();
			
				// The session bounds are reset and worked out again from the last bar, as in
				// RemoveFromEnd.
				bars.actualSessionBeginDate = Globals.MinDate; // enforces recalculation
				bars.actualSessionEnd = Globals.MinDate; // enforces recalculation
				bars.Session.nextEndTime = Globals.MinDate;
				
				if (Count > 0)
					bars.IsNewSession(GetTime(Count - 1), true, false);
			}
		}
		#endregion

		#region Update last bar
		/// <summary>
		/// Merges a new tick into the pending bar. The close is replaced, the high and low only
		/// widen, the time only moves forward, the volume accumulates, and the session flag stays
		/// set once set. Only the lastBar fields change, because this bar isn't encoded until the
		/// next Add. Example: high 10 and low 8 updated with 11 and 9 give high 11 and low 8.
		/// </summary>
		internal void UpdateLastBar(double newHigh, double newLow, double newClose, DateTime newTime, 
			long addVolume, bool isFirstBarOfSession, Bars compBars)
		{
			lock (syncMemBars)
			{
				lastBarClose = newClose;

				lastBarHigh = newHigh > lastBarHigh ? newHigh : lastBarHigh;
			
				lastBarLow = newLow < lastBarLow ? newLow : lastBarLow;
			
				lastBarTime = newTime > lastBarTime ? newTime : lastBarTime;
			
				lastBarVolume += addVolume;
				
				lastBarFirstBarOfSession |= isFirstBarOfSession;
				
			}
		}
		#endregion

		#region Write Data
		/// <summary>
		/// Writes a new chunk's base time and base open. The open is kept as a whole number of
		/// ticks: open 1000.00 at tick size 0.25 stores 4000, and GetFirstOpen returns 4000 * 0.25.
		/// Add passes the same tick size it gave the Chunk, since readers multiply the count by the
		/// chunk's tick size.
		/// </summary>
		private void WriteHeader(int index, double tickSize, DateTime firstTime, double firstOpen)
		{
			int dataIdx = 0; // ref
			byte[] buf = GetChunkBuf(index, ref dataIdx);
			
			WriteFirstTime(index, firstTime);
			
			int ticksToOpenIndex = FIRSTOPENIDX;
			int roundedTicksToOpen = (int) Math.Round(firstOpen / tickSize, 0);
			unsafe 
			{
				// The int's four bytes are copied in memory order, which BitConverter.ToInt32
				// reads back the same way on the same machine.
				for(int i = 0; i < 4; i++)
					buf[ticksToOpenIndex++] = ((byte*)&roundedTicksToOpen)[i];
			}
		}

		/// <summary>
		/// Stores the chunk's base time as DateTime ticks at FIRSTTIMEIDX. WriteLastBar calls it
		/// again for the first bar of each chunk.
		/// </summary>
		private void WriteFirstTime(int index, DateTime firstTime)
		{
			int dataIdx = 0; // ref
			byte[] buf = GetChunkBuf(index, ref dataIdx);
			
			// Write base date
			int firstTimeIndex = FIRSTTIMEIDX;
			unsafe 
			{
				long	 tempBaseTime = firstTime.Ticks;
				for (int i = 0; i < 8; i++)
					buf[firstTimeIndex++] = ((byte*)&tempBaseTime)[i];
			}
		}
		
 		/// <summary>
 		/// Encodes bar count - 1 into its chunk. The record is an opLo byte (bytes used by open,
 		/// high, low and close) and an info byte (time bytes, volume code, tick size flag, session
 		/// flag). Then come the time delta, the price deltas and the volume, plus the tick size
 		/// when it differs from the chunk's. Last, the bar's end offset goes into the chunk's
 		/// length table so the next bar can be found.
 		/// </summary>
 		private void WriteLastBar(double open, double high, double low, double close, DateTime time, long volume, double tickSizeIn, bool firstBarOfSession)
		{
			if (Globals.TraceSwitch.Strict)
				Trace.Assert(count > 0);

			int					dataIdx				= 0; // ref
			byte[]				buf					= GetChunkBuf(count - 1, ref dataIdx);
			long				barDelta			= 0;

			// A zero tick size falls back to the instrument's. From the second bar on, a tick size
			// that differs from the chunk's is stored behind the record and flagged by info bit 6.
			double effectiveTickSize 	= tickSizeIn != 0 ? tickSizeIn : bars.Instrument.MasterInstrument.TickSize;

			
			// price values are stored as tick deltas to the first open of the chunk,
			// offset biased so negative numbers fit into the same number of bytes
			bool tickSizeChange = count >= 2
				? (effectiveTickSize == 0 ? false : !(((Chunk[])chunkGroups[count - 1 + offset >> 12])[count - 1 + offset >> 4 & 0xff].TickSize == effectiveTickSize))
				: false;

			// dataIdx starts on the byte before the record. The two flag bytes take the next two
			// positions, and the variable fields follow them.
			int opLoPos = dataIdx = dataIdx + 1;		// first byte: bytes used for open, high, low, close
			int infoPos = dataIdx = dataIdx + 1;		// second byte: time bytes, volume type, tick size change, first bar of session
			
			// Both flag bytes are zeroed first because each field adds its code to them.
			buf[opLoPos] = 0;
			buf[infoPos] = 0;
			if (firstBarOfSession)													// to indicate a firstBarOfSession, set bit 7
				buf[infoPos] += 128;
			if (tickSizeChange)													// to indicate a tick size stored behind the bar, set bit 6
				buf[infoPos] += 64;

			// 1-tick records carry only a time delta in whole seconds and the open; the high, low
			// and close are not written.
			if (is1TickSeries)
			{
                #region 1Tick Date and Open

                if ((count - 1 + offset & 0x0f) == 0)
                    WriteFirstTime(count - 1, time);
                else
                {
                    // Seconds since the chunk base, rounded and floored at 0. A delta of exactly 1
                    // needs no bytes, since time code 0 means one unit.
                    barDelta = (long)Math.Max(0,Math.Round(time.Subtract(GetFirstTime(count - 1)).TotalSeconds, 0));
                    
                    if (barDelta != 1)
                    {
                        // Example: 300 seconds is over 255, so code 2 writes 1 and 44, because 1 *
                        // 256 + 44 = 300.
                        if (barDelta <= 255)
                        {
                            buf[infoPos] += 1;
                            buf[++dataIdx] = (byte)barDelta;
                        }
                        else if (barDelta <= 65535)
                        {
                            buf[infoPos] += 2;
                            buf[++dataIdx] = (byte)(barDelta >> 8);
                            barDelta -= buf[dataIdx] << 8;
                            buf[++dataIdx] = (byte)barDelta;
                        }
                        else if (barDelta <= 0xFFFFFF)
                        {
                            buf[infoPos] += 3;
                            buf[++dataIdx] = (byte)(barDelta >> 16);
                            barDelta -= buf[dataIdx] << 16;
                            buf[++dataIdx] = (byte)(barDelta >> 8);
                            barDelta -= buf[dataIdx] << 8;
                            buf[++dataIdx] = (byte)barDelta;
                        }
                        else
						{
                			// A gap too big for three bytes is only logged. No delta bytes are
                			// written, so the time code stays 0.
                			LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.MemBars.WriteLastBar: data for '" + bars.Instrument.FullName + "' at " + time + " exceeds time gap maximum", LogLevel.Error));
						}
                    }
                }
				
				// Get processed tick value to represent open
				double firstOpen = GetFirstOpen(count - 1);
				
				// Calculate current distance in ticks from first bar in chunk
				barDelta = (long) Math.Round((open - firstOpen) / effectiveTickSize, 0);
				
				// there is a difference then proceed
				if (barDelta != 0)
				{
					// The open delta is counted in ticks from the chunk's first open and biased by
					// 128, 32768 or 8388608, so negative values fit in 1, 2 or 3 unsigned bytes. A
					// zero delta writes nothing and leaves code 0.
					if (-128 < barDelta && barDelta < 128)
					{
						barDelta += 0x80;
						buf[opLoPos] += 1;
						buf[++dataIdx] = (byte) barDelta;
					}
					else if (-32768 < barDelta && barDelta < 32768)
					{
						barDelta += 32768;
						buf[opLoPos] += 2;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
                    }		                    
					else
					{
                        // Deltas beyond the three-byte range are clamped to its ends, 0 or
                        // 0xFFFFFF.
                        if (barDelta < -8388608) 
							barDelta = 0;
						else if (barDelta > 8388608)
							barDelta = 0xFFFFFF;
						else
							barDelta = barDelta + 8388608;
						buf[opLoPos] += 3;
						buf[++dataIdx] = (byte) (barDelta >> 16);
						barDelta -= buf[dataIdx] << 16;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
				}
                #endregion
			}
			else
			{
                #region Bar Date and Open, write indicator on how Date is stored

				// for the first bar of chunk, we just store its base time
				if ((count - 1 + offset & 0x0f) == 0)
					WriteFirstTime(count - 1, time);
				else
				{
					//  Subtract date using chunk reference time
					switch (buildFromPeriodId)
					{
						// Minute and tick deltas are truncated to whole units and day deltas are
						// floored; negative deltas become 0.
						case PeriodType.Minute:
							barDelta = (long)Math.Max(0,time.Subtract(GetFirstTime(count - 1)).TotalMinutes);
							break;
						case PeriodType.Day:
							barDelta = (long)Math.Max(0, Math.Floor(time.Subtract(GetFirstTime(count - 1)).TotalDays));
							break;
						case PeriodType.Tick:
							barDelta = (long)Math.Max(0,time.Subtract(GetFirstTime(count - 1)).TotalSeconds);
							break;
					}
					
					if (barDelta != 1)
					{
						if (barDelta <= 255)
						{
							buf[infoPos] += 1;
							buf[++dataIdx] = (byte) barDelta;
						}
						else if (barDelta <= 65535)
						{
							buf[infoPos] += 2;
							buf[++dataIdx] = (byte) (barDelta >> 8);
							barDelta -= buf[dataIdx] << 8;
							buf[++dataIdx] = (byte) barDelta;
						}
						else if (barDelta <= 0xFFFFFF)
						{
							buf[infoPos] += 3;
							buf[++dataIdx] = (byte) (barDelta >> 16);
							barDelta -= buf[dataIdx] << 16;
							buf[++dataIdx] = (byte) (barDelta >> 8);
							barDelta -= buf[dataIdx] << 8;
							buf[++dataIdx] = (byte) barDelta;
						}
			            else
						{
                			LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.MemBars.WriteLastBar: data for '" + bars.Instrument.FullName + "' at " + time + " exceeds time gap maximum", LogLevel.Error));
						}                        
					}
				}
				
		
				// Get processed tick value to represent open
				double firstOpen = GetFirstOpen(count - 1);
		
				// Calculate current distance in ticks from first bar in chunk
				barDelta = (long) Math.Round((open - firstOpen) / effectiveTickSize, 0);
				if (barDelta != 0)
				{
					if (-128 < barDelta && barDelta < 128)
					{
						barDelta += 128;
						buf[opLoPos] += 1;
						buf[++dataIdx] = (byte) barDelta;
					}
					else if (-32768 < barDelta && barDelta < 32768)
					{
						barDelta += 32768;
						buf[opLoPos] += 2;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
					else
					{
						if (barDelta < -8388608) 
							barDelta = 0;
						else if (barDelta > 8388608)
							barDelta = 0xFFFFFF;
						else
							barDelta = barDelta + 8388608;
						
						buf[opLoPos] += 3;
						buf[++dataIdx] = (byte) (barDelta >> 16);
						barDelta -= buf[dataIdx] << 16;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
				}
		
				// Subtract high and get difference in ticks
				barDelta = (long) Math.Round((high - firstOpen) / effectiveTickSize, 0);
				// The high uses opLo bits 2-3, so its codes are added as 4, 8 and 12. The low uses
				// 16, 32 and 48, and the close 64, 128 and 192.
				if (barDelta != 0)
				{
					if (-128 < barDelta && barDelta < 128)
					{
						barDelta += 128;
				
						buf[opLoPos] += 4;
						buf[++dataIdx] = (byte) barDelta;
					}
					else if (-32768 < barDelta && barDelta < 32768)
					{
						barDelta += 32768;
						
						buf[opLoPos] += 8;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
					else
					{
                        if (barDelta < -8388608) 
							barDelta = 0;
						else if (barDelta > 8388608)
							barDelta = 0xFFFFFF;
						else
							barDelta += 8388608;
						
						buf[opLoPos] += 12;
						buf[++dataIdx] = (byte) (barDelta >> 16);
						barDelta -= buf[dataIdx] << 16;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
				}
		
				barDelta = (long) Math.Round((low - firstOpen) / effectiveTickSize, 0);
				if (barDelta != 0)
				{
					if (-128 < barDelta && barDelta < 128)
					{
						barDelta += 128;
				
						buf[opLoPos] += 16;
						buf[++dataIdx] = (byte) barDelta;
					}
					else if (-32768 < barDelta && barDelta < 32768)
					{
						barDelta += 32768;
						
						buf[opLoPos] += 32;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
					else
					{
                        if (barDelta < -8388608) 
							barDelta = 0;
						else if (barDelta > 8388608)
							barDelta = 0xFFFFFF;
						else
							barDelta += 8388608;
								
						buf[opLoPos] += 48;
						buf[++dataIdx] = (byte) (barDelta >> 16);
						barDelta -= buf[dataIdx] << 16;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
				}
		
				// Subtract close and get difference in ticks
				barDelta = (long) Math.Round((close - firstOpen) / effectiveTickSize, 0);
				if (barDelta != 0)
				{
					if (-128 < barDelta && barDelta < 128)
					{
						barDelta += 128;

						buf[opLoPos] += 64;
						buf[++dataIdx] = (byte) barDelta;
					}
					else if (-32768 < barDelta && barDelta < 32768)
					{
						barDelta += 32768;
						
  						buf[opLoPos] += 128;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}
					else
					{
                        if (barDelta < -8388608) 
							barDelta = 0;
						else if (barDelta > 8388608)
							barDelta = 0xFFFFFF;
						else
							barDelta = barDelta + 8388608;
						
						buf[opLoPos] += 192;
						buf[++dataIdx] = (byte) (barDelta >> 16);
						barDelta -= buf[dataIdx] << 16;
						buf[++dataIdx] = (byte) (barDelta >> 8);
						barDelta -= buf[dataIdx] << 8;
						buf[++dataIdx] = (byte) barDelta;
					}			
				}
                #endregion
			}

			// Zero volume writes nothing and leaves volume code 0. Smaller encodings are tried
			// first: exact multiples of 100, 500 and 1000 fit in one byte when the quotient is at
			// most 255. Example: 1200 is stored as 12 with code 0x0C. 25600 / 100 = 256 is too
			// large, and 25600 is no exact multiple of 500 or 1000, so it takes two bytes with
			// code 0x18.
			if (volume != 0)
			{
				if (volume <= 255)
				{
					barDelta = volume;
					buf[infoPos] += 0x04;
                    buf[++dataIdx] = (byte) barDelta;
				}
				else if ((int)(volume / 100.0d) * 100 == volume && (volume / 100) <= 255)
				{
					barDelta = (volume / 100);
					buf[infoPos] += 0x0C;
                    buf[++dataIdx] = (byte) barDelta;
				}
				else if ((int)(volume / 500.0d) * 500 == volume && (volume / 500) <= 255)
				{
					barDelta = (volume / 500);
					buf[infoPos] += 0x10;
                    buf[++dataIdx] = (byte) barDelta;
				}
				else if ((int)(volume / 1000.0d) * 1000 == volume && (volume / 1000) <= 255)
				{
					barDelta = (volume / 1000);
					buf[infoPos] += 0x14;
                    buf[++dataIdx] = (byte) barDelta;
				}
				else if (volume <= 65535)
				{
					// Volumes of two bytes and more are written big-endian, high byte first. Each
					// written byte is subtracted from barDelta before the next byte is taken.
					barDelta = volume;
					buf[infoPos] += 0x18;
                    buf[++dataIdx] = (byte) (barDelta >> 8);
                    barDelta -= (long) buf[dataIdx] << 8;
                    buf[++dataIdx] = (byte) barDelta;
				}
				else if (volume <= 4294967295)
				{
					barDelta = volume;
					buf[infoPos] += 0x1c;
					buf[++dataIdx] = (byte)(barDelta >> 24);
                    barDelta -= (long) buf[dataIdx] << 24;
                    buf[++dataIdx] = (byte) (barDelta >> 16);
                    barDelta -= (long) buf[dataIdx] << 16;
                    buf[++dataIdx] = (byte) (barDelta >> 8);
                    barDelta -= (long) buf[dataIdx] << 8;
                    buf[++dataIdx] = (byte) barDelta;
				}
				else
				{
					barDelta = volume;
					buf[infoPos] += 0x08;
					buf[++dataIdx] = (byte)(barDelta >> 56);
                    barDelta -= (long) buf[dataIdx] << 56;
                    buf[++dataIdx] = (byte) (barDelta >> 48);
                    barDelta -= (long) buf[dataIdx] << 48;
                    buf[++dataIdx] = (byte) (barDelta >> 40);
                    barDelta -= (long) buf[dataIdx] << 40;
                    buf[++dataIdx] = (byte) (barDelta >> 32);
                    barDelta -= (long) buf[dataIdx] << 32;
                    buf[++dataIdx] = (byte) (barDelta >> 24);
                    barDelta -= (long) buf[dataIdx] << 24;
                    buf[++dataIdx] = (byte) (barDelta >> 16);
                    barDelta -= (long) buf[dataIdx] << 16;
                    buf[++dataIdx] = (byte) (barDelta >> 8);
                    barDelta -= (long) buf[dataIdx] << 8;
                    buf[++dataIdx] = (byte) barDelta;
				}
			}

			if (tickSizeChange)
			{
				unsafe
				{
					for(int i = 0; i < 8; i++)
						buf[++dataIdx] = ((byte*)&effectiveTickSize)[i];
				}
			}

			    // When the overflow marker points at this bar but the bar's end still fits in one
			    // byte, the marker moves to the next position, with 15 wrapping to 0 (unset). The
			    // end offset stored next keeps only the low eight bits of dataIdx - 28. Example:
			    // dataIdx 400 stores 116, and the next bar, lying past the marker, adds 284 to get
			    // back 400.
			    if (buf[OVERFLOWBARIDX] > 0    // overflow barlength index has been set and  
					&& (buf[OVERFLOWBARIDX]  == ((count - 1 + offset) & 0x0f)) // it points to this bar
			    	&& (dataIdx - OVERFLOWBARIDX) <= 255) // and the bar still ends within the short barlength range
				    buf[OVERFLOWBARIDX] = (byte)((buf[OVERFLOWBARIDX] + 1) % 16); 	// move it to the next bar

			// store the end of this bar (start of the next one) relative to the bar data start
			    buf[count - 1 + offset & 0x0f] = (byte)(dataIdx - 256 - OVERFLOWBARIDX);

		}
		#endregion
	}
}
