/*
 * Builds volume bars from tick data. The last bar of a session takes ticks until its volume
 * reaches the period, and progress is its volume's share of the period.
 */
using System;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Data
{
	// This class is for internal use only.
	internal class _VolumeBarsType : BarsType
	{
		/// <summary>
		/// The volume test is made before the tick is added, and a tick is never split, so a bar
		/// can overshoot. With period 1000 and the last bar at 900, a tick of 300 is merged to give
		/// 1200, and only the next tick opens a new bar.
		/// </summary>
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			// The last bar takes the volume until it holds the period's volume; a new session
			// always opens a new bar.
			if (bars.Count > 0 && bars.GetSessionDate(time) == bars.GetSessionDate(bars.TimeLastBar) && bars.GetVolume(bars.Count - 1) < bars.Period.Value)
				UpdateBar(bars, open, high, low, close, time, volume, isRealtime);
			else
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
			return new _VolumeBarsType();
		}

		public override int DefaultValue { get { return 1000; } }

		public override string DisplayName { get { return Period.Id.ToString(); } }

		public override bool IsIntraday { get { return true; } }

		public override int GetInitialLookBackDays(Period period, int barsBack) { return 1; }

		/// <summary>
		/// The cast to double keeps the division from truncating, so 900 of 1000 gives 0.9. The cap
		/// at 1 covers bars that overshot, such as one at 1200.
		/// </summary>
		public override double GetPercentComplete(Bars bars, DateTime now) { return bars.Count == 0 ? 0 : Math.Min(1, bars.GetVolume(bars.Count - 1) / (double) bars.Period.Value); }

		public _VolumeBarsType() : base(PeriodType.Volume) { }

		public override string ToString(Period period)
		{
			return period.Value + @" Volume";
		}
	}
}
