/*
 * Converts between prices and pixel rows on this panel's y-axes, sizes axis label steps and
 * gridlines, and reports which scales are in use. GetValueSnapMode scores candidate prices by
 * feeding each through GetYByValue and keeping the one whose row lies nearest the cursor.
 * GetYByValue maps linearly or through a signed log transform; the log path keeps the last min,
 * max, log-min and divisor in panel fields, recomputing them only when GetMin or GetMax return
 * something new. The Has...Axis properties scan barsArray and indicators, skipping
 * ignoreIndicatorOnScale.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Timers;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;

using Debug = System.Diagnostics.Debug;
#endregion
namespace VeltaLia.Gui.Chart
{
	internal partial class ChartPanel 
	{
		/// <summary>
		/// Returns the bar or indicator value whose y-pixel is closest to y, reporting its owner in
		/// objectToAttachTo; returns double.MinValue if snapping runs but no candidate is scored.
		/// </summary>
		internal double GetValueSnapMode(Bars snapBars, ArrayList snapIndicators, int snapIdx, int y, ScaleJustification scaleJustification, bool isFirstClick, out object objectToAttachTo)
		{
			objectToAttachTo = null;

			// With snapBars null the index is not range-checked; with snapBars set it needs at
			// least one bar and snapIdx below Count. Otherwise the plain conversion at the end is
			// used.
			if (chartControl.SnapModePrice && (snapBars == null || snapIdx < snapBars.Count) && ((snapBars == null) || (snapBars.Count > 0)))
			{
				ArrayList arrayListToIterate = new ArrayList();
				// A negative snapIdx widens the search from the given bars to every bars in
				// barsArray.
				if (snapBars != null && snapIdx >= 0)
					arrayListToIterate.Add(snapBars);
				else
					foreach (Bars bars in barsArray)
						arrayListToIterate.Add(bars);
				
				double valueToReturn = double.MinValue;
				// Best pixel distance so far; comparisons are strict, so on a tie the earlier
				// candidate (open, high, low, close, then indicators) is kept.
				int cachedDeltaResult = int.MaxValue;
				foreach (Bars bars in arrayListToIterate)
				{
					// An index inside the painted range scans only that bar; outside it, the whole
					// painted range is scanned. With bars 100 to 150 painted, snapIdx 120 scans
					// just 120, while snapIdx -1 scans 100 through 150.
					int firstIdx = snapIdx < bars.cacheFirstIdxPainted || snapIdx > bars.cacheLastIdxPainted ? bars.cacheFirstIdxPainted : snapIdx;
					int lastIdx = snapIdx < bars.cacheFirstIdxPainted || snapIdx > bars.cacheLastIdxPainted ? bars.cacheLastIdxPainted : snapIdx;
					for (int idx = firstIdx; idx <= lastIdx; idx++)
					{
						// The first click considers every series; later clicks only those on the
						// same scale as the first, so both points share one axis.
						if (isFirstClick || (!isFirstClick && bars.ScaleJustification == scaleJustification))
						{
							double open	 = bars.GetOpen(idx);
							double high  = bars.GetHigh(idx);
							double low	 = bars.GetLow(idx);
							double close = bars.GetClose(idx);

							if (Math.Abs(y - GetYByValue(open, bars.ScaleJustification)) < cachedDeltaResult)
							{	
								valueToReturn = open; 
								cachedDeltaResult = Math.Abs(y - GetYByValue(open, bars.ScaleJustification));
								objectToAttachTo = bars;
							}
							if (Math.Abs(y - GetYByValue(high, bars.ScaleJustification)) < cachedDeltaResult)
							{	
								valueToReturn = high; 
								cachedDeltaResult = Math.Abs(y - GetYByValue(high, bars.ScaleJustification));
								objectToAttachTo = bars;
							}
							if (Math.Abs(y - GetYByValue(low, bars.ScaleJustification)) < cachedDeltaResult)
							{	
								valueToReturn = low;  
								cachedDeltaResult = Math.Abs(y - GetYByValue(low, bars.ScaleJustification));
								objectToAttachTo = bars;
							}
							if (Math.Abs(y - GetYByValue(close, bars.ScaleJustification)) < cachedDeltaResult)
							{	
								valueToReturn = close;
								cachedDeltaResult = Math.Abs(y - GetYByValue(close, bars.ScaleJustification));
								objectToAttachTo = bars;
							}
						}
						// Indicators built on these bars are tested at the same bar index, every
						// plot they have.
						foreach (IndicatorBase indicator in indicators)
							if (indicator.BarsArray[0] == bars)
								if (isFirstClick || (indicator.ScaleJustification == scaleJustification))
									foreach (DataSeries dataSeries in indicator.Values)
									{
										double dataVal = dataSeries.Get(idx);
										if (Math.Abs(y - GetYByValue(dataVal, indicator.ScaleJustification)) < cachedDeltaResult)
										{	
											valueToReturn = dataVal; 
											cachedDeltaResult = Math.Abs(y - GetYByValue(dataVal, indicator.ScaleJustification));
											objectToAttachTo = indicator;
										}
									}
					}
				}

				// Indicators are searched on their own only when there were no bars to iterate,
				// using snapIndicators if any were passed and all panel indicators otherwise.
				if (arrayListToIterate.Count == 0)
				{
					ArrayList indicatorList = new ArrayList();
					if (snapIndicators != null && snapIndicators.Count > 0)
						foreach (IndicatorBase indicator in snapIndicators)
							indicatorList.Add(indicator);
					else
						foreach (IndicatorBase indicator in indicators)
							indicatorList.Add(indicator);
					foreach (IndicatorBase indicator in indicatorList)
						if (isFirstClick || (indicator.ScaleJustification == scaleJustification))
						{
							// Same painted-range rule as for bars, using the indicator's own
							// painted indices.
							int firstIndex = (snapIdx < indicator.FirstBarIndexPainted || snapIdx > indicator.LastBarIndexPainted ? indicator.FirstBarIndexPainted : snapIdx);
							int lastIndex =  (snapIdx < indicator.FirstBarIndexPainted || snapIdx > indicator.LastBarIndexPainted ? indicator.LastBarIndexPainted  : snapIdx);
							foreach (DataSeries dataSeries in indicator.Values)
								for (int indicatorIdx = firstIndex; indicatorIdx <= lastIndex; indicatorIdx++)
								{
									double dataVal = dataSeries.Get(indicatorIdx);
									double newValue = dataVal;
									if (Math.Abs(y - GetYByValue(newValue, indicator.ScaleJustification)) < cachedDeltaResult )
									{
										valueToReturn = newValue;
										cachedDeltaResult = Math.Abs(y - GetYByValue(newValue, indicator.ScaleJustification));
										objectToAttachTo = indicator;
									}
								} 
						}
				}
				
				return valueToReturn;
			}
			
			// Without snapping the value comes from the cursor row alone.
			return GetValueByY(y);
		}

		internal static double GetYAxisStepSize(double min, double max, int axisLength, Font labelFont, double tickSize)
		{
			// The larger of range/25 and range divided by how many labels of 1.5 line-heights fit.
			// Range 100 on a 300 px axis with 10 px text gives max(4, 100/20) = 5.
			double stepSize = Math.Max(ChartControl.MaxMinusMin(max,min) / 25, ChartControl.MaxMinusMin(max,min) / Math.Floor(axisLength / (1.5 * labelFont.GetHeight()))); // max 25 labels
			
			// With no tick size the step is rounded and then raised to the first
			// MasterInstrument.TickSizes entry not below it; if no entry qualifies it stays as
			// rounded.
			if (tickSize == 0)
			{
				stepSize = Cbi.MasterInstrument.RoundPrice(stepSize, tickSize);
				foreach (double data in Cbi.MasterInstrument.TickSizes)
					if (stepSize <= data)
					{
						stepSize = data;
						break;
					}
				return Math.Max(stepSize, tickSize);
			}
			// Rounds the step up to a whole number of ticks: step 5 with tick 0.3 gives
			// ceil(16.67) = 17 ticks, or 5.1.
			return Math.Ceiling(Math.Max(stepSize, tickSize) / tickSize) * tickSize;
		}

		public int GetYByValue(double val)
		{
			return GetYByValue(val, ScaleJustification.Right);
		}

		internal int GetYByValue(double val, ScaleJustification scaleJustification)
		{
			double minVal = GetMin(scaleJustification);
			double maxVal = GetMax(scaleJustification);
			
			if ((scaleJustification == ScaleJustification.Right && this.PanelData.YAxisScalingTypeRight == YAxisScalingType.Linear)
				|| (scaleJustification == ScaleJustification.Left && this.PanelData.YAxisScalingTypeLeft == YAxisScalingType.Linear)
				|| (scaleJustification == ScaleJustification.Overlay && this.PanelData.YAxisScalingTypeOver == YAxisScalingType.Linear))
			{
				// Linear map with min at the bottom edge. Bounds Y 0, height 200, range 0 to 100,
				// value 25 gives 200 - 50.5 = 149.5, truncated to 149.
				return (int) (bounds.Y + bounds.Height - (0.5 + ((val - minVal) / ChartControl.MaxMinusMin(maxVal, minVal)) * (double) bounds.Height));
			}
			
			// One cache is shared by all scales, so alternating justifications recompute it on
			// each switch.
			if (minVal == this.cacheMin && maxVal == this.cacheMax)
			{
				// Signed log: log10(v+1) for positive v, -log10(1-v) for negative, 0 at zero, so
				// values around zero stay finite.
				double l;
				if (val < 0)
					l = -Math.Log10(Math.Abs(val - 1));
				else if (val > 0)
					l = Math.Log10(val + 1);
				else
					l = 0;
				return (int) (this.bounds.Y + this.bounds.Height - ((l - this.cacheLogMin) / this.cacheDivisor) * this.bounds.Height);
			}
			else
			{
				this.cacheMin = minVal;
				this.cacheMax = maxVal;
				this.cacheLogMin = this.cacheMin > 0 ? Math.Log10(this.cacheMin + 1) : -Math.Log10(Math.Abs(this.cacheMin - 1));
				this.cacheDivisor = ChartControl.MaxMinusMin(this.cacheMax > 0 ? Math.Log10(this.cacheMax + 1) : -Math.Log10(Math.Abs(this.cacheMax - 1)), this.cacheLogMin);
				
				double l;
				if (val < 0)
					l = -Math.Log10(Math.Abs(val - 1));
				else if (val > 0)
					l = Math.Log10(val + 1);
				else
					l = 0;
				return (int) (this.bounds.Y + this.bounds.Height - ((l - this.cacheLogMin) / this.cacheDivisor) * this.bounds.Height);
			}
			
		}

		private double GetYAxisStepSizeIndicator(double yMinVal, double yMaxVal, int yPixels, int maxLabelHeight, bool isFractionalPrice, double tickSize)
		{			
			// At most 25 labels, each given 1.5 label heights; the Max(1, …) below keeps a tiny
			// axis from dividing by zero.
			int maxLabels = Math.Min(25, ((int) (yPixels / (1.5 * maxLabelHeight))));  // max 25 labels

			double stepSize = (yMaxVal - yMinVal) / Math.Max(1, maxLabels);
			// Fractional prices step in 1/128, 1/64 or 1/32, and any larger step becomes 1/8. A
			// range of 2 over 16 labels gives 0.125, returned as 1/8.
			if (isFractionalPrice)
			{
				if (stepSize < (1.0 / 128))
					return (1.0 / 128);
				else if (stepSize < (1.0 / 64))
					return (1.0 / 64);
				else if (stepSize < (1.0 / 32))
					return (1.0 / 32);
				else
					return (1.0 / 8);
			}
			else
				return Cbi.Globals.RoundUpTo125(stepSize);
		}

		/// <summary>
		/// Points intervals are returned as is; tick intervals are multiplied by the first bars'
		/// tick size, or give 0 with no bars. Any case other than Right, or Left with Points,
		/// reaches the last branch and uses the left interval.
		/// </summary>
		internal double GetHorizontalGridlineUI(ScaleJustification scaleJustification)
		{
			if (scaleJustification == ScaleJustification.Right && this.PanelData.HorizontalGridLinesIntervalTypeRight == HorizontalGridlinesIntervalType.Points)
				return this.PanelData.HorizontalGridLinesIntervalRight;
			else if (scaleJustification == ScaleJustification.Right && this.PanelData.HorizontalGridLinesIntervalTypeRight == HorizontalGridlinesIntervalType.Ticks)
				return barsArray.Length > 0 ? barsArray[0].Instrument.MasterInstrument.TickSize * this.PanelData.HorizontalGridLinesIntervalRight : 0;
			else if (scaleJustification == ScaleJustification.Left && this.PanelData.HorizontalGridLinesIntervalTypeLeft == HorizontalGridlinesIntervalType.Points)
				return this.PanelData.HorizontalGridLinesIntervalLeft;
			else
				return barsArray.Length > 0 ? barsArray[0].Instrument.MasterInstrument.TickSize * this.PanelData.HorizontalGridLinesIntervalLeft : 0;
		}

 		/// <summary>
 		/// True when any bars or counted indicator sits on the left scale.
 		/// </summary>
 		public bool HasLeftYAxis
		{ 
			get 
			{
				foreach (Bars barsLocal in barsArray)
					if (barsLocal.ScaleJustification == ScaleJustification.Left)
						return true;
				foreach (IndicatorBase indicator in indicators)
					if (indicator != ignoreIndicatorOnScale && indicator.ScaleJustification == ScaleJustification.Left)
						return true;
				return false;
			}
		}
		
		public bool HasOverlayScale
		{ 
			get 
			{
				foreach (Bars barsLocal in barsArray)
					if (barsLocal.ScaleJustification == ScaleJustification.Overlay)
						return true;
				foreach (IndicatorBase indicator in indicators)
					if (indicator != ignoreIndicatorOnScale && indicator.ScaleJustification == ScaleJustification.Overlay)
						return true;
				return false;
			}
		}
		
		public bool HasRightYAxis
		{ 
			get 
			{
				foreach (Bars barsLocal in barsArray)
					if (barsLocal.ScaleJustification == ScaleJustification.Right)
						return true;
				foreach (IndicatorBase indicator in indicators)
					if (indicator != ignoreIndicatorOnScale && indicator.ScaleJustification == ScaleJustification.Right)
						return true;
				return false;
			}
		}
	}
}
