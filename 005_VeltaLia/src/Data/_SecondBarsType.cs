/*
 * Builds intraday bars of a fixed number of seconds from tick data. Each tick is filed under the
 * end time of its second bucket, ticks that share the last bucket are merged, and the default is
 * 30-second bars over two days.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Data
{
	// This class is for internal use only.
	internal class _SecondBarsType : BarsType
	{
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			// Bars are stamped with the bucket end from GetBarEnd, so with a 30-second period
			// every tick in one bucket yields the same barEnd and is merged by UpdateBar. The
			// Count check comes first, so an empty series starts with AddBar.
			DateTime barEnd = GetBarEnd(bars, time, TimeSpan.FromSeconds(bars.Period.Value));
			if (bars.Count > 0 && barEnd == bars.TimeLastBar)
				UpdateBar(bars, open, high, low, close, barEnd, volume, isRealtime);
			else
				AddBar(bars, open, high, low, close, barEnd, volume, isRealtime);
		}

		public override void ApplyDefaults(BarsData barsData)
		{
			barsData.DaysBack = 2;
			barsData.Period.Value = DefaultValue;
		}

		public override PeriodType BuiltFrom { get { return PeriodType.Tick; } }

		public override string ChartDataBoxDate(DateTime time)
		{
			return time.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		public override string ChartLabel(ChartControl chartControl, DateTime time)
		{
			return time.ToString(chartControl.LabelFormatSecond, Globals.CurrentCulture);
		}

		public override object Clone()
		{
			return new _SecondBarsType();
		}

		public override int DefaultValue { get { return 30; } }

		public override string DisplayName { get { return Period.Id.ToString(); } }

		public override bool IsIntraday { get { return true; } }

		/// <summary>
		/// Always asks for one day, whatever the period and the number of bars requested.
		/// </summary>
		public override int GetInitialLookBackDays(Period period, int barsBack) { return 1; }

		public override double GetPercentComplete(Bars bars, DateTime now) { return TimeBasedPercentComplete(bars, now, TimeSpan.FromSeconds(bars.Period.Value)); }

		public _SecondBarsType() : base(PeriodType.Second) { }

		public override string ToString(Period period)
		{
			return period.Value + @" Second";
		}
	}
}
