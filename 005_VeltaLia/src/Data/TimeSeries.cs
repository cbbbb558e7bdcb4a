#region Using declarations

using System;

using VeltaLia.Indicator;
using VeltaLia.MarketAnalyzer;
using VeltaLia.Strategy;


#endregion
 
namespace VeltaLia.Data
{
	/// <summary>
	/// Enables time series objects to be accessed by index, as if they were an array, 
	/// where position 0 is the most recent bar available at the current point in execution.
	/// </summary>
	/// <remarks>
	/// <see cref="VeltaLia.Data.TimeSeries" /> objects are sub-objects of NinjaScript
	/// objects such as <see cref="VeltaLia.Indicator.Indicator" /> or
	/// <see cref="VeltaLia.MarketAnalyzer.Column" />, and provide simplified
	/// indexed access to the time data for each bar.
	/// </remarks>
	public class TimeSeries
	{
		private Bars				bars;
		
		/// <summary>
		/// Gets the Bars object(s) for the NinjaScript object that
		/// contains this TimeSeries object.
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


		/// <summary>
		/// Gets the time value at the requested bars ago(0=current bar) within the DataSeries, 
		/// at the current point in execution.
		/// </summary>
		public DateTime this [int barsAgo]
		{
			get
			{
                // Maps barsAgo to CurrentBar - barsAgo, just like PriceSeries. The valid range is
                // 0 through Count-1, and an out-of-range value throws ApplicationException rather
                // than wrapping.
                if (barsAgo < 0)
				{
                    throw new ApplicationException("Time[barsAgo]: barsAgo must be greater/equal 0 but was " + barsAgo);
				}
                if (barsAgo >= bars.Count)
				{
                    throw new ApplicationException("Time[barsAgo]: barsAgo out of valid range 0 through " + (bars.Count-1) + ", was " + barsAgo + ".");
				}
				return bars.GetTime(bars.CurrentBar - barsAgo);
			}
		}


		/// <summary>
		/// Holds only the bars, so each read reflects the bars as they are at that moment.
		/// </summary>
		internal TimeSeries(Bars bars)
		{
			this.bars = bars;
		}
	}
}
