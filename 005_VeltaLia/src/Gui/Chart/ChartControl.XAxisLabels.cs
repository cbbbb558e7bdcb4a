/*
 * Computes where the chart's x-axis date and time labels go and also holds the canvas-bound,
 * cursor and chart-style properties. CalculateXAxisLabelsDaily and CalculateXAxisLabelsIntraday
 * both clear tmpXLabels and then fill the parallel arrays tmpXLabelBarIdx, tmpXLabelBarPos,
 * tmpXLabelTime and tmpXDateLabelType, from left to right. Each candidate gets an x position and a
 * label type, and may be dropped by step filters. lastX, the previous label's x plus its width,
 * catches overlaps, which either demote, skip or abandon labels. A false return means the filled
 * arrays are not a finished layout.
 */
#region Using Directives
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Reflection;
	using System.Windows.Forms;
	using VeltaLia.Cbi;
	using VeltaLia.Data;
#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : UserControl, ICloneable, IChartData, VeltaLia.Data.IHotKeyProcessor
	{
		/// <summary>
		/// Number of filled slots in the tmpXLabel arrays, which is also the index of the next free
		/// slot; each calculation resets it to 0.
		/// </summary>
		internal int tmpXLabels;
		
		#region CalculateXAxisLabelsDaily
		/// <summary>
		/// Takes the label types to use at a year change, a month change and on other bars.
		/// GetBarsMinPeriod picks one of four loops: week, month, year, or any other period.
		/// Returns false when there are no bars or when a label would start before the previous one
		/// ends.
		/// </summary>
		private bool CalculateXAxisLabelsDaily(ChartControl.DateLabelType labelTypeYear, ChartControl.DateLabelType labelTypeMonth, ChartControl.DateLabelType labelTypeDay)
		{
			tmpXLabels	= 0;

			// With no bars it returns false, leaving tmpXLabels at 0.
			Bars bars = this.BarsArray[0];
			if (bars.Count == 0)
				return false;
			else
				estimatedFutureBarTimeDiff = bars.EstimatedFutureBarTimeDiff;

			Period			barsMinPeriod	= this.GetBarsMinPeriod().Period;
			
			// A week period, as Id or base type, falls to the last else branch, a month to the one
			// before, a year to the next, and anything else runs the first loop.
			if (barsMinPeriod.Id != PeriodType.Week && barsMinPeriod.BasePeriodType != PeriodType.Week)
				if (barsMinPeriod.Id != PeriodType.Month && barsMinPeriod.BasePeriodType != PeriodType.Month)					
					if (barsMinPeriod.Id != PeriodType.Year && barsMinPeriod.BasePeriodType != PeriodType.Year)
					{
						int				lastX			= 0;
						DateLabelType	lastLabelType	= DateLabelType.Empty;
						DateTime		tmpDate			= Globals.MinDate;
						
						// Walks every painted slot from left to right, including slots beyond the
						// last real bar.
						for (int i = 0; i < this.BarsPainted; i++)
						{
							// Once the arrays are full the loop stops and the method still returns
							// true.
							if (tmpXLabels >= this.tmpXLabelBarIdx.Length)
								break;
							
							// Maps the slot to a bar index, e.g. LastBarPainted 99 and BarsPainted
							// 50 give 50 for i = 0 and 99 for i = 49; it is negative when slots
							// precede the first bar and at least Count in the future area.
							int barIdx = this.LastBarPainted - this.BarsPainted + 1 + i;
							
							if (EquidistantBars && barIdx < 0)
								continue;

							// set last bar time for equidistant logic
							if (EquidistantBars && barIdx >= 2 && barIdx < (bars.Count))
								lastBarTimeIndex = barIdx;
							
							// The slot centre: the last slot sits at CanvasRight - BarMarginRight
							// - half the bar width, and each earlier slot is BarSpace further
							// left, e.g. 800, 10, 6, 8 and three slots give 771, 779, 787.
							int			x			= this.CanvasRight - this.BarMarginRight - this.GetBarPaintWidth(null) / 2 - (this.BarsPainted - 1) * this.BarSpace + i * this.BarSpace;
							// For equidistant bars, real bars use their end time. Future slots
							// extrapolate from the last bar's end by (barIdx - lastBarTimeIndex) *
							// estimatedFutureBarTimeDiff seconds, passed through
							// commonSession.GetGrossTimeDiff. Otherwise the time comes from
							// GetTimeByX.
							DateTime	barTime 		= this.EquidistantBars ? (barIdx < bars.Count ? bars.GetTimeEnd(barIdx) : bars.GetTimeEnd(bars.Count-1).Add(commonSession.GetGrossTimeDiff(bars.GetTimeEnd(bars.Count-1), new TimeSpan(0, 0, (barIdx - lastBarTimeIndex) * estimatedFutureBarTimeDiff)))) : this.GetTimeByX(x);
							// While tmpDate is still Globals.MinDate the first slot never counts
							// as a new year or month.
							bool		newYear			= tmpDate != Globals.MinDate && barTime.Year != tmpDate.Year;
							bool		newMonth		= tmpDate != Globals.MinDate && (barTime.Year != tmpDate.Year || barTime.Month != tmpDate.Month);
							
							tmpDate = barTime;
							
							// A year change outranks a month change, which outranks a plain day.
							DateLabelType newLabelType = newYear ? labelTypeYear : newMonth ? labelTypeMonth : labelTypeDay;
							
							if (newLabelType == DateLabelType.Empty)
								continue;
							
							// Day2_7 labels are kept only on Mondays.
							if (newLabelType == DateLabelType.Day2_7 && barTime.DayOfWeek != DayOfWeek.Monday)
								continue;
							
							// These quarter types pass only when (Month + 2) % 3 == 0, i.e. months
							// 1, 4, 7 and 10.
							if ((newLabelType == DateLabelType.Month1_3 || newLabelType == DateLabelType.Month3_3) && (barTime.Month + 2) % 3 != 0)
								continue;
							
							// A Monday label that would run into a preceding month or year label
							// is dropped rather than failing the whole layout.
							if (newLabelType == DateLabelType.Day2_7 && lastX >= x && (lastLabelType == DateLabelType.Month1 || lastLabelType == DateLabelType.Month3 || lastLabelType == DateLabelType.Month1_3 || lastLabelType == DateLabelType.Month3_3 || lastLabelType == DateLabelType.Year2 || lastLabelType == DateLabelType.Year4 || lastLabelType == DateLabelType.Year4_5))
								continue;
							
							// Any other overlap abandons the layout with the arrays partly filled.
							if (tmpXLabels > 0 && lastX >= x)
								return false;
							
							// A label past the right canvas edge ends the loop with a true result.
							if (x > this.CanvasRight)
								break;
							
							tmpXLabelBarIdx[this.tmpXLabels] = barIdx;
							tmpXLabelBarPos[this.tmpXLabels] = x;
							tmpXLabelTime[this.tmpXLabels] = barTime;
							tmpXDateLabelType[this.tmpXLabels] = newLabelType;
							// Reserves room up to the label's end so the next label can be tested
							// against it.
							lastX = x + GetLabelWidthFromType(newLabelType, barsMinPeriod);
							lastLabelType = newLabelType;
							tmpXLabels++;
						}
					}
					else
					// year1/2 or year4/5
					{
						// Year layout: only bars where the year changes get a label, each with
						// labelTypeYear.
						int				lastX			= 0;
						DateTime		tmpDate			= Globals.MinDate;
						
						for (int i = 0; i < this.BarsPainted; i++)
						{
							if (tmpXLabels >= this.tmpXLabelBarIdx.Length)
								break;
							
							int barIdx = this.LastBarPainted - this.BarsPainted + 1 + i;
							
							if (EquidistantBars && barIdx < 0)
								continue;

							// set last bar time for equidistant logic
							if (EquidistantBars && barIdx >= 2 && barIdx < (bars.Count))
								lastBarTimeIndex = barIdx;
							
							int			x			= this.CanvasRight - this.BarMarginRight - this.GetBarPaintWidth(null) / 2 - (this.BarsPainted - 1) * this.BarSpace + i * this.BarSpace;
							// Here real bars use GetTime, and future times add the extrapolated
							// seconds directly, without commonSession.
							DateTime	barTime 		= this.EquidistantBars ? (barIdx < bars.Count ? bars.GetTime(barIdx) : bars.GetTime(bars.Count-1).Add(new TimeSpan(0, 0, (barIdx - lastBarTimeIndex) * estimatedFutureBarTimeDiff))) : this.GetTimeByX(x);
							bool		newYear			= tmpDate != Globals.MinDate && barTime.Year != tmpDate.Year;
							
							tmpDate = barTime;
							
							if (!newYear)
								continue;
							
							// Year4_5 keeps only years divisible by 5, e.g. 2020 but not 2021.
							if (labelTypeYear == ChartControl.DateLabelType.Year4_5 && barTime.Year % 5 != 0)
								continue;

							if (tmpXLabels > 0 && lastX >= x)
								return false;
							
							if (x > this.CanvasRight)
								break;
							
							tmpXLabelBarIdx[this.tmpXLabels] = barIdx;
							tmpXLabelBarPos[this.tmpXLabels] = x;
							tmpXLabelTime[this.tmpXLabels] = barTime;
							tmpXDateLabelType[this.tmpXLabels] = labelTypeYear;
							lastX = x + GetLabelWidthFromType(labelTypeYear, barsMinPeriod);
							tmpXLabels++;
						}
					}
				else
				// month 1/3 or month 3/6
				{
					// Month layout: a year change gets labelTypeYear and every other bar
					// labelTypeMonth, subject to the filters below.
					int				lastX			= 0;
					DateTime		tmpDate			= Globals.MinDate;
					
					for (int i = 0; i < this.BarsPainted; i++)
					{
						if (tmpXLabels >= this.tmpXLabelBarIdx.Length)
							break;
						
						int barIdx = this.LastBarPainted - this.BarsPainted + 1 + i;
						
						if (EquidistantBars && barIdx < 0)
							continue;

						// set last bar time for equidistant logic
						if (EquidistantBars && barIdx >= 2 && barIdx < (bars.Count))
							lastBarTimeIndex = barIdx;
						
						int			x			= this.CanvasRight - this.BarMarginRight - this.GetBarPaintWidth(null) / 2 - (this.BarsPainted - 1) * this.BarSpace + i * this.BarSpace;
						DateTime	barTime 		= this.EquidistantBars ? (barIdx < bars.Count ? bars.GetTime(barIdx) : bars.GetTime(bars.Count-1).Add(new TimeSpan(0, 0, (barIdx - lastBarTimeIndex) * estimatedFutureBarTimeDiff))) : this.GetTimeByX(x);
						bool		newYear			= tmpDate != Globals.MinDate && barTime.Year != tmpDate.Year;
						bool		firstBar		= tmpDate == Globals.MinDate;
						
						tmpDate = barTime;
						
						DateLabelType newLabelType = newYear ? labelTypeYear : labelTypeMonth;

						// The first visible bar is never labelled, since no change can be detected
						// there.
						if (firstBar)
							continue;
						
						// With labelTypeMonth Empty only year changes get through.
						if (!newYear && labelTypeMonth == DateLabelType.Empty)
							continue;
						
						// This test uses labelTypeYear, so when it is Year4_5 month labels are
						// also dropped in years not divisible by 5.
						if (labelTypeYear == ChartControl.DateLabelType.Year4_5 && barTime.Year % 5 != 0)
							continue;
						
						// Month3_6 passes only months 1 and 7, where (Month + 5) % 6 == 0.
						if (newLabelType == DateLabelType.Month3_6 && (barTime.Month + 5) % 6 != 0)
							continue;
						
						// Month3_2 passes only odd months, where (Month + 1) % 2 == 0.
						if (newLabelType == DateLabelType.Month3_2 && (barTime.Month + 1) % 2 != 0)
							continue;

						if (tmpXLabels > 0 && lastX >= x)
							return false;
						
						if (x > this.CanvasRight)
							break;
						
						tmpXLabelBarIdx[this.tmpXLabels] = barIdx;
						tmpXLabelBarPos[this.tmpXLabels] = x;
						tmpXLabelTime[this.tmpXLabels] = barTime;
						tmpXDateLabelType[this.tmpXLabels] = newLabelType;
						// The space reserved is the width of labelTypeYear, whatever type this
						// label got.
						lastX = x + GetLabelWidthFromType(labelTypeYear, barsMinPeriod);
						tmpXLabels++;
					}
				}
			else
			// week
			{
				// Week layout: labels appear only where the month changes, using the year type
				// when the year also changes.
				int				lastX			= 0;
				DateTime		tmpDate			= Globals.MinDate;
				
				for (int i = 0; i < this.BarsPainted; i++)
				{
					if (tmpXLabels >= this.tmpXLabelBarIdx.Length)
						break;
						
					int barIdx = this.LastBarPainted - this.BarsPainted + 1 + i;
						
					if (EquidistantBars && barIdx < 0)
						continue;
					
					// set last bar time for equidistant logic
					if (EquidistantBars && barIdx >= 2 && barIdx < (bars.Count))
						lastBarTimeIndex = barIdx;
					
					int			x			= this.CanvasRight - this.BarMarginRight - this.GetBarPaintWidth(null) / 2 - (this.BarsPainted - 1) * this.BarSpace + i * this.BarSpace;
					DateTime	barTime 		= this.EquidistantBars ? (barIdx < bars.Count ? bars.GetTime(barIdx) : bars.GetTime(bars.Count-1).Add(new TimeSpan(0, 0, (barIdx - lastBarTimeIndex) * estimatedFutureBarTimeDiff))) : this.GetTimeByX(x);
					bool		newYear			= tmpDate != Globals.MinDate && barTime.Year != tmpDate.Year;
					bool		newMonth		= tmpDate != Globals.MinDate && (barTime.Year != tmpDate.Year || barTime.Month != tmpDate.Month);
					
					tmpDate = barTime;
					
					// Skips bars without a month change and changes whose matching label type is
					// Empty.
					if ((!newMonth || (newYear && labelTypeYear == DateLabelType.Empty) || (!newYear && labelTypeMonth == DateLabelType.Empty)))
						continue;					
					
					DateLabelType type;
					if (newYear)
						type = labelTypeYear;
					else
						type = labelTypeMonth;
				
					// The continue inside this switch moves on to the next bar, so quarter types
					// keep only months 1, 4, 7 and 10.
					switch (type)
					{
						case ChartControl.DateLabelType.Month1_3:
						case ChartControl.DateLabelType.Month3_3:
							if ((barTime.Month + 2) % 3 != 0)
								continue;
							break;
					}
					
					if (tmpXLabels > 0 && lastX >= x)
						return false;
					
					if (x > this.CanvasRight)
						break;
					
					tmpXLabelBarIdx[this.tmpXLabels] = barIdx;
					tmpXLabelBarPos[this.tmpXLabels] = x;
					tmpXLabelTime[this.tmpXLabels] = barTime;
					tmpXDateLabelType[this.tmpXLabels] = type;
					lastX = x + GetLabelWidthFromType(type, barsMinPeriod);
					tmpXLabels++;
				}
			}
			
			return true;
		}
		#endregion
		
		#region CalculateXAxisLabelsIntraday
		/// <summary>
		/// stepWidth is the minute spacing between candidate labels. Equidistant charts that use
		/// the default logic or are not minute-based label per bar. Equidistant minute charts step
		/// through time in stepWidth minutes. All others are built from session times.
		/// </summary>
		private bool CalculateXAxisLabelsIntraday(int stepWidth, bool useDefaultLogic)
		{
			tmpXLabels	= 0;
			
			if (EquidistantBars && (useDefaultLogic || BarsArray[0].Period.Id != PeriodType.Minute))
			{
				Bars bars = BarsArray[0];
				if (bars.Count == 0)
					return false;
				else
					estimatedFutureBarTimeDiff 	= BarsArray[0].EstimatedFutureBarTimeDiff;
				
				Period					barsMinPeriod	= bars.Period;
				DateTime				tmpDate			= Globals.MinDate;
				DateLabelType			lastLabelType	= DateLabelType.Empty;
				int						lastX			= 0;
				int						lastXEquidist	= 0;
				// True when the first and last painted bars are 5 or more days apart; with the
				// default logic it then drops intraday labels.
				bool					manyDays		= bars.GetTimeByBarIdx(this, LastBarPainted).Subtract(bars.GetTimeByBarIdx(this, FirstBarPainted)).TotalDays >= 5;
				
				for (int i = 0; i < this.BarsPainted; i++)
				{
					if (tmpXLabels >= this.tmpXLabelBarIdx.Length)
						break;
					
					int barIdx = this.LastBarPainted - this.BarsPainted + 1 + i;
					
					// Slots before the first bar are skipped in every case in this branch.
					if (barIdx < 0)
						continue;
					
					// set last bar time for equidistant logic
					if (barIdx >= 2 && barIdx < bars.Count)
						lastBarTimeIndex = barIdx;
					
					int			x			= this.CanvasRight - this.BarMarginRight - this.GetBarPaintWidth(null) / 2 - (this.BarsPainted - 1) * this.BarSpace + i * this.BarSpace;
					// The same future-time extrapolation as the daily layout, but from the bar's
					// start time.
					DateTime	barTime 	= barIdx < bars.Count ? bars.GetTime(barIdx) : bars.GetTime(bars.Count-1).Add(commonSession.GetGrossTimeDiff(bars.GetTime(bars.Count-1), new TimeSpan(0, 0, (barIdx - lastBarTimeIndex) * estimatedFutureBarTimeDiff)));
					
					DateTime	date			= barTime.Date;
					bool		newDay			= tmpDate != Globals.MinDate && date != tmpDate;
					// The first bar of a new calendar day gets a Date label and all others get
					// Intraday.
					DateLabelType newLabelType = newDay ? DateLabelType.Date : DateLabelType.Intraday;
					
					tmpDate = date;
					
					if (manyDays && useDefaultLogic && newLabelType == DateLabelType.Intraday)
						continue;
					
					// Only the first matching rule runs: an overlapping intraday label after a
					// date becomes a gridline, a date overlapping the last real label becomes a
					// gridline, a date overlapping anything else demotes the previous label, and
					// any other overlap is skipped.
					if (lastX >= x && newLabelType == DateLabelType.Intraday && lastLabelType == DateLabelType.Date)
						newLabelType = DateLabelType.GridlineOnly;
					else if (useDefaultLogic && lastXEquidist >= x && newLabelType == DateLabelType.Date)
						newLabelType = DateLabelType.GridlineOnly;
					else if (lastX >= x && newLabelType == DateLabelType.Date && tmpXLabels > 0)
						tmpXDateLabelType[tmpXLabels - 1] = DateLabelType.GridlineOnly;
					else if (lastX >= x && tmpXLabels > 0 && newLabelType != DateLabelType.Date)
						continue;
					
					if (x > this.CanvasRight)
						break;
					
					tmpXLabelBarIdx[this.tmpXLabels] 		= barIdx;
					tmpXLabelBarPos[this.tmpXLabels] 		= x;
					tmpXDateLabelType[this.tmpXLabels]		= newLabelType;
					// This branch stores no time; the bar index carries the position.
					tmpXLabelTime[this.tmpXLabels]			= Globals.MinDate;
					
					lastX = x + GetLabelWidthFromType(newLabelType, barsMinPeriod);
					
					// Only labels that print text move lastXEquidist, so gridlines and intraday
					// labels do not block later dates.
					if (newLabelType != DateLabelType.GridlineOnly && newLabelType != DateLabelType.Empty && newLabelType != DateLabelType.Intraday)
						lastXEquidist = lastX;
					
					lastLabelType = newLabelType;
					
					tmpXLabels++;
				}
			}
			else if (EquidistantBars && BarsArray[0].Period.Id == PeriodType.Minute)
			{
					DateTime tmpDate				= Globals.MinDate;
					DateLabelType lastLabelType		= DateLabelType.Empty;
					int lastX						= 0;
					DateTime i						= Globals.MinDate;
					// Receives the session end from GetNextBeginEnd, which this method does not
					// read.
					DateTime junk					= Globals.MinDate;
					Bars bars 						= BarsArray[0];
					
					if (bars.Count == 0)
						return false;
					
					estimatedFutureBarTimeDiff	= BarsArray[0].EstimatedFutureBarTimeDiff;
					Period barsMinPeriod			= bars.Period;
					
					// start on the next session open to avoid problems with weekends
					bars.Session.GetNextBeginEnd(bars.GetTime(Math.Max(0, LastBarPainted - BarsPainted + 1)), barsMinPeriod.Id == PeriodType.Minute, out i, out junk);
					
					DateTime barTimeEnd = bars.GetTimeByBarIdx(this, LastBarPainted);
					// Steps from the session start by stepWidth minutes up to the time of the last
					// painted bar.
					for (; i <= barTimeEnd; i = i.AddMinutes(stepWidth))
					{
						// In this branch full arrays make the whole result false.
						if (tmpXLabels >= this.tmpXLabelBarIdx.Length)
							return false;
		           
						// Keeps only times at or after the first painted bar's end that fall
						// inside commonSession.
						if (i >= bars.GetTimeEnd(Math.Max(0, LastBarPainted - BarsPainted + 1)) && commonSession.InSession(i, true))
						{
							// Positions come from the time itself, not from a bar slot.
							int			x			= this.GetXByTimeEquidistant(i, false);
							DateTime	barTime 	= i;
							
							DateTime	date			= barTime.Date;
							bool		newDay			= tmpDate != Globals.MinDate && date != tmpDate;
							DateLabelType newLabelType = newDay ? DateLabelType.Date : DateLabelType.Intraday;
							
							tmpDate = date;

							if (lastX >= x && newLabelType == DateLabelType.Intraday && lastLabelType == DateLabelType.Date)
								newLabelType = DateLabelType.GridlineOnly;
							else if (lastX >= x && newLabelType == DateLabelType.Date && tmpXLabels > 0)
								tmpXDateLabelType[tmpXLabels - 1] = DateLabelType.GridlineOnly;
							else if (lastX >= x && barsMinPeriod.Id == PeriodType.Minute && tmpXLabels > 0 && newLabelType != DateLabelType.Date)
								return false;
							else if (lastX >= x && barsMinPeriod.Id != PeriodType.Minute && tmpXLabels > 0 && newLabelType != DateLabelType.Date)
								continue;
							
							if (x > this.CanvasRight)
								break;
						
							// A bar index of -1 marks a label placed by time only.
							tmpXLabelBarIdx[this.tmpXLabels] 		= -1;
							tmpXLabelBarPos[this.tmpXLabels] 		= x;
							tmpXDateLabelType[this.tmpXLabels]		= newLabelType;
							tmpXLabelTime[this.tmpXLabels]			= barTime;
													
							lastX = x + GetLabelWidthFromType(newLabelType, barsMinPeriod);
							
							lastLabelType = newLabelType;
							
							tmpXLabels++;					
						}
					}
			}
			else
			// use default logic handling
			{
				DateTime				tmpDate			= Globals.MinDate;
				DateTime				tmpDateEquidist = tmpDate;
				DateLabelType			lastLabelType	= DateLabelType.Empty;
				int						lastX			= 0;
				int						lastXEquidist	= lastX;
				bool					useSubOptimalLogic = false;
				ArrayList				allLabelTimes	= new ArrayList();
				ArrayList				oneLabelPerTimes	= new ArrayList();
				
				// Collects candidate minutes session by session, skipping sessions that end before
				// the first painted time and stopping at the first one that starts after the last.
				XTime[] sessionFold = GetSessionsOnChart();
				for (int idx2 = 0; idx2 < sessionFold.Length; idx2++)
				{
					XTime session = sessionFold[idx2];
					
					if (session.endTime < FirstBarTimePainted)
						continue;
					
					if (session.beginTime > LastBarTimePainted)
						break;

					// Clamps the session to the painted time range and truncates both ends to
					// whole minutes.
					DateTime minTimeBasedOnSession	= new DateTime(Math.Max(FirstBarTimePainted.Ticks, session.beginTime.Ticks));
					DateTime minTime				= new DateTime(minTimeBasedOnSession.Year, minTimeBasedOnSession.Month, minTimeBasedOnSession.Day, minTimeBasedOnSession.Hour, minTimeBasedOnSession.Minute, 0); // minute-align
					
					DateTime maxTimeBasedOnSession	= new DateTime(Math.Min(LastBarTimePainted.Ticks, session.endTime.Ticks));
					DateTime maxTime				= new DateTime(maxTimeBasedOnSession.Year, maxTimeBasedOnSession.Month, maxTimeBasedOnSession.Day, maxTimeBasedOnSession.Hour, maxTimeBasedOnSession.Minute, 0);
					
					// Truncation can move the start before the first painted time, so it is moved
					// one minute forward.
					if(minTime < FirstBarTimePainted)
						minTime = minTime.AddMinutes(1);
					
					// Counting starts at midnight of minTime's date, but the guards below skip
					// every minute before minTime.
					for (DateTime i = minTime.Date; i <= maxTime; i = i.AddMinutes(1))
					{
						if (i < FirstBarTimePainted) 
							continue;
						if (i > LastBarTimePainted) 
							break;
						if (i < minTime) 
							continue;
						
						// Past 90 collected times the default logic switches to one label per day
						// and other callers get false. After the switch the step filter no longer
						// applies, but only each date's first minute is added.
						if (allLabelTimes.Count > 90)
						{
							if (useDefaultLogic)
								useSubOptimalLogic = true;
							else
								return false;
						}
						else if ((int) Math.Floor(i.Subtract(minTime.Date).TotalMinutes) % stepWidth > 0)
							continue;

						if (!useSubOptimalLogic)
							allLabelTimes.Add(i);
						
						// In parallel keeps the first candidate of each date, the fallback list if
						// too many times pile up.
						if (oneLabelPerTimes.Count == 0 || i.Date != tmpDateEquidist)
						{
							oneLabelPerTimes.Add(i);
							tmpDateEquidist = i.Date;
						}
					}
				}
				
				if (useSubOptimalLogic)
					allLabelTimes = oneLabelPerTimes;
				
				for (int idx = 0; idx < allLabelTimes.Count; idx++)
				{
					if(tmpXLabels >= this.tmpXLabelBarIdx.Length)
						break;
					
					DateTime i = (DateTime) allLabelTimes[idx];
					if(i < FirstBarTimePainted || i > LastBarTimePainted)
						continue;
					
					DateTime		barTime 	= i;
					DateTime		date		= barTime.Date;
					// Maps the time to x without regard to bar slots.
					int				x			= this.GetXByTime(i);
					bool			newDay		= (tmpDate != Globals.MinDate && date != tmpDate);
					DateLabelType	newLabelType = newDay ? DateLabelType.Date : DateLabelType.Intraday;
					
					tmpDate = date;
					
					// The default logic keeps only day-change labels here.
					if (useDefaultLogic && newLabelType == DateLabelType.Intraday)
						continue;
					
					// Overlap rules, in order: an intraday label after a date becomes a gridline,
					// a date overlapping the last text label becomes a gridline, a date
					// overlapping a non-date label demotes that label, and a same-type overlap on
					// the same day is skipped or fails.
					if (lastX >= x && newLabelType == DateLabelType.Intraday && lastLabelType == DateLabelType.Date)
						newLabelType = DateLabelType.GridlineOnly;
					else if (lastXEquidist >= x && newLabelType == DateLabelType.Date && tmpXLabels > 0)
						newLabelType = DateLabelType.GridlineOnly;
					else if (lastX >= x && newLabelType == DateLabelType.Date && lastLabelType != DateLabelType.Date && tmpXLabels > 0)
						tmpXDateLabelType[tmpXLabels - 1] = DateLabelType.GridlineOnly;
					else if(lastX >= x && tmpXLabels > 0 && lastLabelType == newLabelType && !newDay)
					{
						if (useDefaultLogic)
							continue;
						return false;
					}
				
					if(x > this.CanvasRight)
						break;
		            
					tmpXLabelBarIdx[tmpXLabels] 		= -1;
					tmpXLabelBarPos[tmpXLabels] 		= x;
					tmpXDateLabelType[tmpXLabels]		= newLabelType;
					tmpXLabelTime[tmpXLabels]			= barTime;
					
					// The label width is looked up with the minimum period across all bar series.
					lastX = x + GetLabelWidthFromType(newLabelType, GetBarsMinPeriod().Period);
					
					if (newLabelType != DateLabelType.GridlineOnly && newLabelType != DateLabelType.Empty && newLabelType != DateLabelType.Intraday)
						lastXEquidist = lastX;
					
					lastLabelType = newLabelType;
					
					tmpXLabels++;

				}
			}
				
			return true;
		}
		#endregion
		
		[Browsable(false)]
		public ColorSeries CandleOutlineColorSeries 
		{
			get { return candleOutlineColorSeries; }
			set { candleOutlineColorSeries = value; }
		}
		
	
		public int CanvasBottom
		{
			// The panel height less the x-axis offset, bottom margin and axis width, plus 1.
			get { return this.PanelHeight - this.XAxisOffset - this.MarginBottom - this.axisWidth + 1; }
		}
		
		public int CanvasLeft
		{ 
			// Adds the left y-axis space only when that axis is shown.
			get { return this.MarginLeft + (this.HasLeftYAxis ? this.yAxisOffsetLeft + this.axisWidth : 0); }
		}
		
		public int CanvasRight
		{ 
			// With a right y-axis its offset and width replace marginRight; without one only
			// marginRight is kept free.
			get {return this.PanelWidth - (this.HasRightYAxis ? this.yAxisOffsetRight + this.axisWidth : this.marginRight); }
		}
		
		public int CanvasTop
		{ 
			get { return this.marginTop; }
		}
		

		[Browsable(false)]
		public ChartCursor ChartCursor
		{
			// Reads and writes go through chartData, so the cursor mode lives there.
			get { return this.chartData.ChartCursor; }
			set 
			{ 
				// super hack to fix Form Designer
				if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
					return;
				
				// check direct mouse entry
				if ((value == ChartCursor.CrossHair || value == ChartCursor.GlobalCrossHair) && this.chartData.DirectChartEntry) return;
		
				// The same value also becomes chartCursorBeforeEdit, which holds the mode to go
				// back to.
				this.chartData.ChartCursor = chartCursorBeforeEdit = value;
				
				if (value == ChartCursor.Order)
				{
					// Each Order selection loads a new Cursor from an embedded resource stream.
					pnlChart.Cursor = cursorBeforeEdit = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.Order.cur"));
				}
				else if (value == ChartCursor.CrossHair)
				{
					// A background brightness of 0.5 or more gets the black cross-hair, a darker
					// one the white.
					pnlChart.Cursor = cursorBeforeEdit = currentCursor = BackColor.GetBrightness() >= 0.5 ? 
						new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.CrossHairBlack.cur")) :
						new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.CrossHairWhite.cur"));
					btnCursor.Image = mnuCrossHair.Image;
				}
				else if (value == ChartCursor.GlobalCrossHair)
				{
					pnlChart.Cursor = cursorBeforeEdit = currentCursor = BackColor.GetBrightness() >= 0.5 ? 
						new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.CrossHairBlack.cur")) :
						new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.CrossHairWhite.cur"));
					btnCursor.Image = mnuGlobalCrossHair.Image;
				}
				else
				{
					// Every other mode falls back to the arrow cursor and the pointer button
					// image.
					pnlChart.Cursor = cursorBeforeEdit = currentCursor = Cursors.Arrow;
					btnCursor.Image = mnuPointer.Image;
				}
				
				// Runs after each accepted change, not when the setter returns early.
				Arrange();
			}
		}
		
		[Browsable(false)]
		public ChartObjectCollection ChartObjects 
		{
			get { return chartObjects; }
		}
		
		/// <summary>
		/// The handlers sit in a static delegate, so they are shared by every ChartControl.
		/// </summary>
		public static event GlobalChartObjectChangedEventHandler GlobalChartObjectChanged 
		{ 
				add	{ ChartControl.globalChartObjectChangedEventHandler += value; }
				remove	{ ChartControl.globalChartObjectChangedEventHandler -= value; }
		}
		
		[Browsable(false)]
		public Panel ChartPanel
		{ 
			get {return this.pnlChart;}
		}		
		
		[Browsable(false)]
		public ChartStyle ChartStyle 
		{
			get 
			{ 
				// Style reads and writes always use the first entry of BarsArray.
				return this.BarsArray[0].barsData.ChartStyle; 
			}
			set	
			{ 
				this.BarsArray[0].barsData.ChartStyle = value;
			}	
		}
		
		[Browsable(false)]
		public ChartStyleType ChartStyleType
		{
			get 
			{ 
				// The type is read from and written to the first series' ChartStyle object itself.
				return this.BarsArray[0].barsData.ChartStyle.ChartStyleType; 
			}
			set	
			{ 
				this.BarsArray[0].barsData.ChartStyle.ChartStyleType = value;
			}	
		}

	}
}
