/*
 * Merges the trading sessions of every bars series on a chart into one begin-sorted list of
 * non-overlapping session parts. It uses that list to convert between gross clock time and net
 * time spent inside sessions. The list is built lazily: GetNetTimeDiff, GetGrossTimeDiff,
 * GetValidTime, InSession, Update and the BarsMinTime and BarsMaxTime getters call Recalculate
 * under a lock on the instance when the list is empty, and Reset empties it to force a rebuild.
 * Recalculate also sets the earliest and latest bar times and caches the net time between them,
 * which Update refreshes as newer bars arrive.
 */
#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// A single part of the common session with its begin and end times
	/// </summary>
	internal class SessionPart
	{
		#region Variables
		/// <summary>
		/// Begin and End bound the part; the Included flags say whether a bar stamped exactly on
		/// that boundary lies inside the part, as checked by InSession when checkBeginEnd is true.
		/// </summary>
		private DateTime	begin					= Globals.MinDate;
		private bool		beginIncluded			= true;
		private DateTime	end						= Globals.MinDate;
		private bool		endIncluded				= true;
		private TimeSpan	sessionTime				= TimeSpan.Zero;
		#endregion

		#region Properties
		public DateTime Begin { get { return begin; } set { begin = value; } }
		
		public bool BeginIncluded { get { return beginIncluded; } set { beginIncluded = value; } }
		
		public DateTime End { get { return end; } set { end = value; } }
		
		public bool EndIncluded { get { return endIncluded; } set { endIncluded = value; } }
		
		/// <summary>
		/// End minus Begin, reset by Recalculate each time it sets or extends End.
		/// </summary>
		public TimeSpan SessionTime { get { return sessionTime; } set { sessionTime = value; } }
		#endregion
	}
	
	/// <summary>
	/// Common session for all bars series
	/// </summary>
	public class CommonSession
	{
		#region Variables
		/// <summary>
		/// Latest last-bar end time over all series, set by Recalculate and moved forward by
		/// Update; stays Globals.MinDate when no series has bars.
		/// </summary>
		private DateTime		barsMaxTime					= Globals.MinDate;
		/// <summary>
		/// Earliest first-bar end time over all series; Recalculate leaves it at Globals.MaxDate
		/// when no series has bars.
		/// </summary>
		private DateTime		barsMinTime					= Globals.MinDate;
		/// <summary>
		/// Cached net session time between BarsMinTime and BarsMaxTime, refreshed only when
		/// BarsMaxTime is not before BarsMinTime.
		/// </summary>
		private TimeSpan		barsNetTime					= TimeSpan.Zero;
		private ChartControl 	chartControl = null;
		/// <summary>
		/// Span of the sessions Recalculate generated: begin of the earliest first session and end
		/// of the latest last session.
		/// </summary>
		private DateTime		firstSessionBegin			= Globals.MaxDate;
		private DateTime		lastSessionEnd				= Globals.MinDate;
		/// <summary>
		/// SessionPart objects in Begin order, with overlapping or touching parts merged; an empty
		/// list means it must be rebuilt.
		/// </summary>
		private ArrayList		sessions					= new ArrayList();
		#endregion
 		
		#region Constructor, destructor
		public CommonSession(ChartControl chartControl)
		{ this.chartControl= chartControl; }
		#endregion
		
		#region Misc methods				
		/// <summary>
		/// Returns how much of the span from actTime to actTime plus grossTimeDiff lies inside
		/// session parts, walking forward part by part and skipping gaps. Example with parts
		/// 09:00-12:00 and 13:00-17:00, actTime 11:00 and gross 3h: 2h of gross is spent reaching
		/// 13:00, with 1h counted as net, and the remaining 1h fits in the second part, giving 2h.
		/// Zero, negative or out-of-range input gives zero.
		/// </summary>
		public TimeSpan GetNetTimeDiff(DateTime actTime, TimeSpan grossTimeDiff)
		{
			lock (this) { if (sessions.Count == 0) Recalculate(); }
			
			TimeSpan netTime = TimeSpan.Zero;
			int debugPos = 0;
			// Rebuilt before each step so an unexpected error can be traced with the last input
			// state; a formatting failure is ignored.
			string lastTraceMessage = string.Empty;
			try { lastTraceMessage = string.Format("debugPos: {0}\tactTime: {1}\tgrossTimeDiff: {2}\tsessions.Count: {3}", debugPos++, actTime, grossTimeDiff, sessions.Count); } catch {}
			
			try
			{
				if (grossTimeDiff == TimeSpan.Zero) return grossTimeDiff;
				if (actTime == Globals.MinDate) return TimeSpan.Zero;
				if (grossTimeDiff < TimeSpan.Zero) return TimeSpan.Zero;
				// An actTime before the first part's Begin or after the last part's End yields
				// zero rather than a partial count.
				if (sessions.Count > 0 && actTime < ((SessionPart)sessions[0]).Begin) return TimeSpan.Zero;
				if (sessions.Count > 0 && actTime > ((SessionPart)sessions[sessions.Count - 1]).End) return TimeSpan.Zero;
				if (sessions.Count == 0) return TimeSpan.Zero;
				
				// The index is the first part ending at or after actTime, so actTime may sit in
				// the gap before that part.
				int sessionIndex = GetSessionPartIndex(actTime);
				DateTime sessionEnd, nextBegin;
				while(true)
				{			
					try { lastTraceMessage = string.Format("pos: {0}\tactTime: {1}\tgrossTimeDiff: {2}\tsessions.Count: {3}\tsessionIndex: {4}", debugPos++, actTime, grossTimeDiff, sessions.Count, sessionIndex); } catch {}
					
					sessionEnd = ((SessionPart)sessions[sessionIndex]).End;
					nextBegin = sessionIndex + 1 < sessions.Count ? ((SessionPart)sessions[sessionIndex + 1]).Begin : Globals.MaxDate;
				
					// The whole span ends inside this part, so all remaining gross time counts.
					if (actTime.Add(grossTimeDiff) <= sessionEnd) {netTime += grossTimeDiff; break;} 
					// The span ends in the gap before the next part, so only the time up to this
					// part's End counts; with actTime 11:00 and gross 1.5h the end is 12:30,
					// giving 1h.
					if (actTime.Add(grossTimeDiff) < nextBegin) {netTime += sessionEnd.Subtract(actTime); break;}  
					// No later part exists, so time beyond the last part's End is not counted.
					if (sessionIndex == sessions.Count - 1) { break; }
				
					//in this session part seems to be a gap between to similar session parts
					grossTimeDiff = grossTimeDiff - nextBegin.Subtract(actTime);
					// Gross shrinks by the full distance to the next Begin, net grows only by the
					// in-session piece, and the walk restarts at the next part's Begin.
					netTime		  = netTime + sessionEnd.Subtract(actTime);
					actTime		  = nextBegin;
					sessionIndex ++;
				}
			}
			catch (Exception ex)
			{
				// An index error with an empty list counts as zero net time; any other failure is
				// written to the trace with the last recorded position and rethrown.
				if ((ex is ArgumentOutOfRangeException) && sessions.Count == 0)
					netTime = TimeSpan.Zero;
				else
				{
					try { Trace.WriteLine(string.Format("ERROR in CommonSession.GetNetTimeDiff(): {0}", lastTraceMessage)); } catch {}
					throw ex;
				}
			}
			return netTime;
		}
		
		/// <summary>
		/// Maps a time onto the sessions: a time inside a part, boundaries included, is returned
		/// unchanged, and a time outside the bar range is clamped to BarsMinTime or BarsMaxTime. A
		/// time in a gap yields the next part's Begin when after is true, otherwise the previous
		/// part's End. Returns Globals.MinDate when the chart has no bars.
		/// </summary>
		public DateTime GetValidTime(DateTime time, bool after)
		{
			if (chartControl.BarsArray.Length == 0 || chartControl.GetBarsArrayBarsCount() == 0) return Globals.MinDate;

			lock (this)
			{
				if (sessions.Count == 0) Recalculate();
				{
					if (InSession(time, false)) return time;
					if (time < barsMinTime) return barsMinTime; if (time > barsMaxTime) return barsMaxTime;
				}
			}
			int index = GetSessionPartIndex(time);
			// For a time in a gap, index is the part after the gap, so index - 1 is the part
			// before it.
			return after ? ((SessionPart)sessions[index]).Begin : ((SessionPart)sessions[index - 1]).End; 
		}
		
		/// <summary>
		/// Linear search for the first part whose End is at or after time; a time past every part's
		/// End also yields 0.
		/// </summary>
		private int GetSessionPartIndex(DateTime time)
		{
			for (int i = 0; i < sessions.Count; i++)
				if (time <= ((SessionPart)sessions[i]).End) return i;
			return 0;
		}
		
		/// <summary>
		/// Returns XTime begin/end pairs for the parts covering the painted range. The range runs
		/// from the last part beginning at or before firstBarTimePainted (or the first part) to the
		/// first part ending after lastBarTimePainted. If no part ends after lastBarTimePainted,
		/// end stays -1 and the list is empty.
		/// </summary>
		internal ArrayList GetSessionsOnChart(DateTime firstBarTimePainted, DateTime lastBarTimePainted)
		{
			ArrayList times = new ArrayList();
			if (sessions.Count == 0) return times;
			
			int begin = 0;
			int end = -1;
			for (int i = 0; i < sessions.Count; i++)
			{
				if (((SessionPart)sessions[i]).Begin > firstBarTimePainted) break;
				begin = i;
			}
			for (int i = 0; i < sessions.Count; i++)
				if (((SessionPart)sessions[i]).End > lastBarTimePainted) { end = i; break; }
			
			for (int i = begin; i <= end; i++)
			{
				XTime xTime = new XTime();
				xTime.beginTime = ((SessionPart)sessions[i]).Begin;
				xTime.endTime = ((SessionPart)sessions[i]).End;
				times.Add(xTime);
			}
			return times;		
		}				
		/// <summary>
		/// Inverse of GetNetTimeDiff: returns the clock span from actTime that holds netTimeDiff of
		/// session time, adding each gap crossed. Forward example with parts 09:00-12:00 and
		/// 13:00-17:00, actTime 11:00 and net 2h: 1h is used up to 12:00, gross reaches 2h at
		/// 13:00, and the remaining 1h ends at 14:00, giving 3h.
		/// </summary>
		public TimeSpan GetGrossTimeDiff(DateTime actTime, TimeSpan netTimeDiff)
		{
			lock (this) { if (sessions.Count == 0) Recalculate(); }
			if (actTime == Globals.MinDate) return TimeSpan.Zero;
			if (netTimeDiff == TimeSpan.Zero) return TimeSpan.Zero;
			if (sessions.Count > 0 && actTime < ((SessionPart)sessions[0]).Begin) return TimeSpan.Zero;
			if (sessions.Count > 0 && actTime > ((SessionPart)sessions[sessions.Count - 1]).End) return TimeSpan.Zero;
			if (sessions.Count == 0) return TimeSpan.Zero;
				
			TimeSpan grossTime = TimeSpan.Zero;
			int sessionIndex = GetSessionPartIndex(actTime);
 			if (netTimeDiff > TimeSpan.Zero)
			{
				DateTime sessionEnd;
				while (true)
				{
					SessionPart p = (SessionPart)sessions[ sessionIndex ];
					sessionEnd = p.End;
					if (actTime.Add(netTimeDiff) <= sessionEnd) {grossTime += netTimeDiff; break;}
					// Past the last part, the gross time gathered so far is returned and the
					// unused net time is dropped.
					if (sessionIndex == sessions.Count - 1) return grossTime;
				
					DateTime nextBegin = sessionIndex + 1 < sessions.Count ? ((SessionPart)sessions[sessionIndex + 1]).Begin : Globals.MaxDate;
					netTimeDiff = netTimeDiff - sessionEnd.Subtract(actTime);
					grossTime	= grossTime + nextBegin.Subtract(actTime);
					actTime		= nextBegin;
					sessionIndex ++;
				}
			}
			else if (netTimeDiff < TimeSpan.Zero)
				while (netTimeDiff < TimeSpan.Zero)
				{
					SessionPart p = (SessionPart)sessions[ sessionIndex ];
					DateTime sessionBegin = p.Begin;
					// In the first part the walk stops at its Begin instead of crossing further
					// back.
					if (actTime.Add(netTimeDiff) < sessionBegin && sessionIndex == 0) {grossTime += sessionBegin.Subtract(actTime); break;}
					if (actTime.Add(netTimeDiff) >= sessionBegin) {grossTime += netTimeDiff; break;}
								
					DateTime prevEnd = sessionIndex - 1 >= 0 ? ((SessionPart)sessions[sessionIndex - 1]).End : Globals.MinDate;
					// Net shrinks by the in-session piece and gross by the whole distance back to
					// the previous End. Example: actTime 13:30 and net -1h; 0.5h is used down to
					// 13:00, gross becomes -1.5h at 12:00, and the remaining -0.5h ends at 11:30,
					// giving -2h.
					netTimeDiff  = netTimeDiff + actTime.Subtract(sessionBegin);
					grossTime	 = grossTime - actTime.Subtract(prevEnd);
					actTime		 = prevEnd;
					sessionIndex --;
				}
			return grossTime;
		}

		/// <summary>
		/// True when time falls inside the part found by GetSessionPartIndex. With checkBeginEnd
		/// false both boundaries count as inside; with true a boundary counts only if its Included
		/// flag is set. Returns false when the chart has no bars.
		/// </summary>
		internal bool InSession(DateTime time, bool checkBeginEnd) 
		{
			if (chartControl.BarsArray.Length == 0 || chartControl.GetBarsArrayBarsCount() == 0) return false;

			lock (this) { if (sessions.Count == 0) Recalculate(); }
			
			int indexSession = GetSessionPartIndex(time);
			SessionPart sessionPart = (SessionPart)sessions[indexSession];
			
			if (time > sessionPart.Begin && time < sessionPart.End) return true;
			if (!checkBeginEnd)	if (time == sessionPart.Begin || time == sessionPart.End) return true;
								
			if (checkBeginEnd && time == sessionPart.Begin) return sessionPart.BeginIncluded;
			if (checkBeginEnd && time == sessionPart.End)	return sessionPart.EndIncluded;
			return false;
		}
				
		/// <summary>
		/// Rebuilds the merged session list in three passes: find the bar time range, collect every
		/// series' sessions keyed by begin time, then merge overlapping or touching parts in begin
		/// order.
		/// </summary>
		private void Recalculate()
		{
			DateTime minTime = Globals.MinDate;
			DateTime maxTime = Globals.MaxDate;
			foreach (Bars work in chartControl.BarsArray)
				if (work.Count != 0) {
					// maxTime is lowered to the earliest first-bar end time and minTime raised to
					// the latest last-bar end time; a time at or beyond Globals.MaxDate pins the
					// value there.
					if (work.GetTimeEnd(0) >= Globals.MaxDate) maxTime = Globals.MaxDate; 
					else if (work.GetTimeEnd(0) < maxTime) maxTime = work.GetTimeEnd(0);
					if (work.GetTimeEnd(work.Count - 1) >= Globals.MaxDate) minTime = Globals.MaxDate; 
					else if (work.GetTimeEnd(work.Count - 1) > minTime) minTime = work.GetTimeEnd(work.Count - 1);
				}
				
			// The crossed assignment stores the earliest time as barsMinTime and the latest as
			// barsMaxTime.
			barsMaxTime = minTime;barsMinTime = maxTime;

			// Sessions reach at least 365 days past the latest bar, or as many days as the bars
			// span if more; bars spanning 500 days reach 500 days ahead. With no bars it falls
			// back to 365.
			int daysVisible = (minTime == Globals.MinDate || maxTime == Globals.MaxDate) ? 365 : Math.Max(365, (int)minTime.Subtract(maxTime).TotalDays);
			DateTime sessionBegin = Globals.MinDate, sessionEnd = Globals.MinDate;
			DateTime firstBarsSessionBegin = Globals.MaxDate, lastBarsSessionEnd = Globals.MinDate;
			
			foreach (Bars work in chartControl.BarsArray)
			{
				// For minute-built and non-intraday bars a part's end time is included and its
				// begin excluded; other bars get the opposite flags.
				bool includesEndTimeStamp = work.BarsType.BuiltFrom == PeriodType.Minute || !work.BarsType.IsIntraday;
				// The sessions GetNextBeginEnd returns for the earliest bar time and for the
				// latest bar time plus daysVisible bound the range every series is expanded over.
				work.Session.GetNextBeginEnd(maxTime, includesEndTimeStamp, out sessionBegin, out sessionEnd);
				if (sessionBegin < firstBarsSessionBegin) firstBarsSessionBegin = sessionBegin;
				
				work.Session.GetNextBeginEnd(minTime.AddDays(daysVisible), includesEndTimeStamp, out sessionBegin, out sessionEnd);
				if (sessionEnd > lastBarsSessionEnd) lastBarsSessionEnd = sessionEnd;
			}
			firstSessionBegin = firstBarsSessionBegin; lastSessionEnd = lastBarsSessionEnd;
			
			SortedList commonSessions = new SortedList();
			foreach (Bars work in chartControl.BarsArray)
			{
				bool includesEndTimeStamp = work.BarsType.BuiltFrom == PeriodType.Minute || !work.BarsType.IsIntraday;
				// Each step restarts one second after the session just returned, so the loop moves
				// on to the following session.
				for (DateTime begin = firstBarsSessionBegin;begin <= lastBarsSessionEnd;begin = sessionEnd.AddSeconds(1))
				{
					work.Session.GetNextBeginEnd(begin, includesEndTimeStamp, out sessionBegin, out sessionEnd);
					// Sessions from different series with the same begin are folded into one part:
					// begin inclusion can be gained, a longer end extends the part, and an equal
					// end can only gain end inclusion.
					SessionPart cSessionPart = (SessionPart)commonSessions[sessionBegin];
					if (cSessionPart != null)
					{
					//session already included
						if (!cSessionPart.BeginIncluded && !includesEndTimeStamp)
							cSessionPart.BeginIncluded = true;
						
						// A shorter session with the same begin adds nothing beyond the begin flag
						// set above.
						if (sessionEnd < cSessionPart.End) continue;
						
						if (cSessionPart.End == sessionEnd && !cSessionPart.EndIncluded && includesEndTimeStamp != false)
							cSessionPart.EndIncluded = true;
						else if (sessionEnd > cSessionPart.End)
						{
							//session part extended
							cSessionPart.End = sessionEnd;
							cSessionPart.EndIncluded = includesEndTimeStamp;
							cSessionPart.SessionTime = cSessionPart.End.Subtract(cSessionPart.Begin);
						}
						continue;
					}

					//session part not found, so insert the new one
					SessionPart nSessionPart = new SessionPart();
					nSessionPart.Begin				= sessionBegin;
					nSessionPart.BeginIncluded		= !includesEndTimeStamp;
					nSessionPart.End				= sessionEnd;
					nSessionPart.EndIncluded		= includesEndTimeStamp;
					nSessionPart.SessionTime		= nSessionPart.End.Subtract(nSessionPart.Begin); 
					commonSessions.Add(sessionBegin, nSessionPart);		
				}
			}
			
			// Second pass: each begin-sorted part absorbs every following part that lies inside it
			// or starts at or before its End, and i advances past each absorbed part so it is not
			// added again.
			sessions.Clear();
			for(int i = 0;i < commonSessions.Count;i++)
			{
				SessionPart cSessionPart = (SessionPart)commonSessions.GetByIndex(i);
				sessions.Add(cSessionPart);
				
				int j = i;
				//remove gaps between similar parts in sequence
				for(int k = j + 1;k < commonSessions.Count;k++)
				{
					SessionPart nextSessionPart = (SessionPart)commonSessions.GetByIndex(k);
					// A part ending earlier is wholly contained and is skipped.
					if (nextSessionPart.End < cSessionPart.End)
						++i;
					else if (nextSessionPart.End == cSessionPart.End && nextSessionPart.EndIncluded && !cSessionPart.EndIncluded)
					{
						// Same end, but the later part includes its end time, so the merged part
						// does too.
						++i;
						cSessionPart.EndIncluded = true;	
					} 					
					else if (nextSessionPart.Begin <= cSessionPart.End)
					{
						//session part extended
						cSessionPart.End					= nextSessionPart.End;
						// The current part takes over the later End and its flag; 09:00-12:00
						// followed by 11:00-14:00 becomes 09:00-14:00.
						cSessionPart.EndIncluded			= nextSessionPart.EndIncluded;
						cSessionPart.SessionTime			= nextSessionPart.End.Subtract(cSessionPart.Begin); 
						++i;
					}
					else 
						break;
				}
			}
			// Net time is cached only when at least one series had bars; otherwise barsMaxTime is
			// still before barsMinTime.
			if (barsMaxTime >= barsMinTime)
				barsNetTime = GetNetTimeDiff(BarsMinTime, BarsMaxTime.Subtract(BarsMinTime));
		}
		
		/// <summary>
		/// The next access finds the list empty and rebuilds it.
		/// </summary>
		public void Reset()
		{ sessions.Clear(); }
		
		/// <summary>
		/// Called with a new bar time: rebuilds when the list is empty or the time is past the last
		/// part, then moves BarsMaxTime forward (never back) and refreshes the cached net time.
		/// Globals.MaxDate or later pins BarsMaxTime at Globals.MaxDate.
		/// </summary>
		public void Update(DateTime date)
		{
			lock (this) { if (sessions.Count == 0 || date > ((SessionPart)sessions[sessions.Count - 1]).End) Recalculate(); }
			if (date >= Globals.MaxDate)
			{
				barsMaxTime = Globals.MaxDate;
				
				if (barsMaxTime >= barsMinTime)
					barsNetTime = GetNetTimeDiff(BarsMinTime, BarsMaxTime.Subtract(BarsMinTime));	
			}
			else if (date > BarsMaxTime)
			{	
				barsMaxTime = date;
				
				if (barsMaxTime >= barsMinTime)
					barsNetTime = GetNetTimeDiff(BarsMinTime, BarsMaxTime.Subtract(BarsMinTime));	
			}
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Holds max bar date
		/// </summary>
		public DateTime BarsMaxTime { get { lock (this) { if (sessions.Count == 0) Recalculate(); } return barsMaxTime;} }
		
		/// <summary>
		/// Holds min bar date
		/// </summary>
		public DateTime BarsMinTime { get { lock (this) { if (sessions.Count == 0) Recalculate(); } return barsMinTime; } }
		
		/// <summary>
		/// Returns the net time between BarsMinTime and BarsMaxTime
		/// </summary>
		public TimeSpan BarsNetTime { get { return barsNetTime; } }
		#endregion
	}
}
