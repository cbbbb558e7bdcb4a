/*
 * Builds tick bars by folding each incoming tick into the last bar until that bar holds
 * Period.Value ticks or the session date changes, then starting a new bar. It also supplies
 * default settings, chart labels and a bar-progress figure for this bar type.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Data
{
	// This class is for internal use only.
	internal class _TickBarsType : BarsType
	{
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			// The first tick always opens a bar, so the later checks can read TimeLastBar safely.
			if (bars.Count == 0)
			{
				AddBar(bars, open, high, low, close, time, volume, isRealtime);
				return;
			}

			// With period 150, a tick merges while TickCount is 149 or less and opens a new bar at
			// 150; a 1-tick period never merges.
			if (bars.Count > 0 && bars.GetSessionDate(time) == bars.GetSessionDate(bars.TimeLastBar) && bars.Period.Value > 1 && bars.TickCount < bars.Period.Value)
			{
				UpdateBar(bars, open, high, low, close, time, volume, isRealtime);
				return;
			}
			AddBar(bars, open, high, low, close, time, volume, isRealtime);
		}

		public override void ApplyDefaults(BarsData barsData)
		{
			barsData.DaysBack = 3;
			barsData.Period.Value = DefaultValue;
		}

		public override PeriodType BuiltFrom { get { return PeriodType.Tick; } }

		public override string ChartDataBoxDate(DateTime time)
		{
			return time.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		public override string ChartLabel(ChartControl chartControl, DateTime time)
		{
			return time.ToString(chartControl.LabelFormatTick, Globals.CurrentCulture);
		}

		public override object Clone()
		{
			return new _TickBarsType();
		}

		public override int DefaultValue { get { return 150; } }

		public override string DisplayName { get { return Period.Id.ToString(); } }

		public override bool IsIntraday { get { return true; } }

		public override int GetInitialLookBackDays(Period period, int barsBack) { return 1; }

		/// <summary>
		/// Fraction of the bar filled, for example 75 of 150 ticks gives 0.5.
		/// </summary>
		public override double GetPercentComplete(Bars bars, DateTime now) { return (bars.TickCount / (double) bars.Period.Value); }

		public _TickBarsType() : base(PeriodType.Tick) { }

		public override string ToString(Period period)
		{
			return period.Value + @" Tick";
		}
	}
}
