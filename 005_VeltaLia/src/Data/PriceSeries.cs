#region Using declarations

using System;
using System.Diagnostics;

using VeltaLia.Indicator;
using VeltaLia.MarketAnalyzer;
using VeltaLia.Strategy;


#endregion
 


namespace VeltaLia.Data
{
	/// <summary>
	/// Enables price series objects to be accessed by index, as if they were an array, 
	/// where position 0 is the most recent bar available at the current point in execution.
	/// </summary>
	/// <remarks>
	/// <see cref="VeltaLia.Data.PriceSeries" /> objects are sub-objects of NinjaScript
	/// objects such as <see cref="VeltaLia.Indicator.Indicator" /> or
	/// <see cref="VeltaLia.MarketAnalyzer.Column" />, and provide simplified
	/// indexed access to the open, high, low, close, median, typical, or weighted price
	/// price data for each bar.
	/// </remarks>
	public class PriceSeries : IDataSeries
	{
		private PriceType			priceType;
		internal Bars				bars;
		

		/// <summary>
		/// Gets the <see cref="VeltaLia.Data.Bars" /> object(s) for the NinjaScript object that
		/// contains this <see cref="VeltaLia.Data.PriceSeries" /> object.
		/// </summary>
		public Bars Bars
		{
			get { return bars; }
		}


		/// <summary>
		/// Gets the number of data values or count of bars in the DataSeries for the current point in execution.
		/// </summary>
		public int Count
		{
			get { return bars.Count; }
		}


		internal int CurrentBar
		{
			get { return bars.CurrentBar; }
		}


		public bool IsValidPlot(int barIdx)
		{
			return bars.IsValidPlot(barIdx);
		}


		/// <summary>
		/// Gets the price value at the requested bars ago (0=current bar) at the current point in execution.
		/// </summary>
		public double this [int barsAgo]
		{
			get
			{
                // barsAgo counts back from the current bar, so the absolute index is CurrentBar -
                // barsAgo. For example, with CurrentBar 99, barsAgo 3 reads bar 96.
                if (barsAgo < 0)
				{
                    throw new ApplicationException("Price[barsAgo]: barsAgo must be greater/equal 0 but was " + barsAgo);
				}
                // Count is the upper bound, so barsAgo may reach Count-1 and the computed index
                // never goes below 0.
                if (barsAgo >= bars.Count)
				{
                    throw new ApplicationException("Price[barsAgo]: barsAgo out of valid range 0 through " + (bars.Count-1) + ", was " + barsAgo + ".");
				}

                switch (priceType)
				{
					// A price type of -1 reads as Close, the same as PriceType.Close.
					case (PriceType) (-1):	// default in case of incomplete indicators
					  return bars.GetClose(bars.CurrentBar - barsAgo);

					case PriceType.Close:
					  return bars.GetClose(bars.CurrentBar - barsAgo);

					case PriceType.High:
						return bars.GetHigh(bars.CurrentBar - barsAgo);

					case PriceType.Low:
						return bars.GetLow(bars.CurrentBar - barsAgo);

					// Example bar with High 12, Low 8 and Close 11: Median = (12+8)/2 = 10.
					case PriceType.Median:
						return (bars.GetHigh(bars.CurrentBar - barsAgo) + bars.GetLow(bars.CurrentBar - barsAgo)) / 2.0;

					case PriceType.Open:
						return bars.GetOpen(bars.CurrentBar - barsAgo);

					// For the same bar, Typical = (8+12+11)/3 = 10.33.
					case PriceType.Typical:
						return (bars.GetLow(bars.CurrentBar - barsAgo) +
							bars.GetHigh(bars.CurrentBar - barsAgo) +
							bars.GetClose(bars.CurrentBar - barsAgo)) / 3.0;

					// Close counts twice here, so for the same bar Weighted = (8+12+2*11)/4 =
					// 10.5.
					case PriceType.Weighted:
						return (bars.GetLow(bars.CurrentBar - barsAgo) +
							bars.GetHigh(bars.CurrentBar - barsAgo) +
							2.0 * bars.GetClose(bars.CurrentBar - barsAgo)) / 4.0;

					// Any other enum value asserts and then returns 0.0, which callers cannot tell
					// from a real price.
					default:
                        Trace.Assert(false, "Cbi.PriceSeries.Item: unexpected priceTypeId value " + (int) priceType);
						return 0.0;
				}
			}
		}


		/// <summary>
		/// Holds only the bars and the price type; every value is computed from the bars on each
		/// read, so nothing here goes stale when new bars arrive.
		/// </summary>
		internal PriceSeries(Bars bars, PriceType priceType)
		{
			this.priceType = priceType;
			this.bars = bars;
		}

		/// <summary>
		/// Gets the current value as a string representation.
		/// </summary>
		public override string ToString()
		{
			return this[0].ToString();
		}
	}
}
