/*
 * Builds monthly bars from daily data by handing AddOrUpdate a key that numbers calendar months,
 * with no progress figure for the open bar.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Data
{
	// This class is for internal use only.
	internal class _MonthBarsType : BarsType
	{
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			// The key counts months from year zero, so neighbouring months differ by one even
			// across a year end: December of year Y gives 12Y + 11 and January of Y+1 gives 12Y +
			// 12.
			AddOrUpdate(bars, open, high, low, close, time, volume, isRealtime, t => t.Year * 12 + t.Month - 1);
		}

		public override void ApplyDefaults(BarsData barsData)
		{
			barsData.DaysBack = 1825;
			barsData.Period.Value = DefaultValue;
		}

		public override PeriodType BuiltFrom { get { return PeriodType.Day; } }

		public override string ChartDataBoxDate(DateTime time)
		{
			return time.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		public override string ChartLabel(ChartControl chartControl, DateTime time)
		{
			return time.ToString(chartControl.LabelFormatMonth, Globals.CurrentCulture);
		}

		public override object Clone()
		{
			return new _MonthBarsType();
		}

		public override int DefaultValue { get { return 1; } }

		public override string DisplayName { get { return Period.Id.ToString(); } }

		public override bool IsIntraday { get { return false; } }

		/// <summary>
		/// Allows a flat 31 days per month of the period, so 256 one-month bars ask for 7936 days.
		/// </summary>
		public override int GetInitialLookBackDays(Period period, int barsBack) { return barsBack * period.Value * 31; }

		public override double GetPercentComplete(Bars bars, DateTime now) { return 0; }

		public _MonthBarsType() : base(PeriodType.Month) { }

		public override string ToString(Period period)
		{
			return period.Value + @" Month";
		}
	}
}
