/*
 * Builds daily bars and can merge several days into one bar. Historical daily bars are appended or
 * folded into the last bar according to Period.Value and bars.DayCount. Real-time ticks are mapped
 * to their session date and update the bar of that date.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Data
{
	// This class is for internal use only.
	internal class _DayBarsType : BarsType
	{
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			// A real-time tick goes into the bar of its session date.
			if (isRealtime)
			{
				time = bars.GetSessionDate(time);
				// A tick whose session date equals the last bar's time updates that bar without
				// changing DayCount; a new date falls through to the day-counting rule.
				if (bars.Count > 0 && bars.GetTime(bars.Count - 1) == time)
				{
					UpdateBar(bars, open, high, low, close, time, volume, isRealtime);
					return;
				}
			}
			// With a value above 1 the last bar takes daily bars until it holds that many days.
			if (bars.Count > 0 && bars.DayCount < bars.Period.Value)
			{
				UpdateBar(bars, open, high, low, close, time, volume, isRealtime);
				bars.DayCount++;
			}
			else
			{
				AddBar(bars, open, high, low, close, time, volume, isRealtime);
				// With value 3, days one to three form one bar, and the fourth starts a new bar
				// with DayCount back at 1.
				bars.DayCount = 1;
			}
		}

		public override void ApplyDefaults(BarsData barsData)
		{
			barsData.DaysBack = 365;
			barsData.Period.Value = DefaultValue;
		}

		public override PeriodType BuiltFrom { get { return PeriodType.Day; } }

		public override string ChartDataBoxDate(DateTime time)
		{
			return time.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		public override string ChartLabel(ChartControl chartControl, DateTime time)
		{
			return time.ToString(chartControl.LabelFormatDay, Globals.CurrentCulture);
		}

		public override object Clone()
		{
			return new _DayBarsType();
		}

		public override int DefaultValue { get { return 1; } }

		public override string DisplayName { get { return Period.Id.ToString(); } }

		public override bool IsIntraday { get { return false; } }

		/// <summary>
		/// Allows 7 calendar days per 5 trading days: 10 bars of 2 days ask for ceil(10*2*7/5) = 28
		/// days.
		/// </summary>
		public override int GetInitialLookBackDays(Period period, int barsBack) { return (int) Math.Ceiling(barsBack * period.Value * 7 / 5d); }

		public override double GetPercentComplete(Bars bars, DateTime now) { return 0; }

		public _DayBarsType() : base(PeriodType.Day) { }

		public override string ToString(Period period)
		{
			return period.Value + @" Day";
		}
	}
}
