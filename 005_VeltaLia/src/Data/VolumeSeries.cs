#region Using declarations

using System;

using VeltaLia.Cbi;
using VeltaLia.MarketAnalyzer;
using VeltaLia.Strategy;
using VeltaLia.Indicator;

#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Enables volume series objects to be accessed by index, as if they were an array, 
	/// where position 0 is the most recent bar available at the current point in execution.
	/// </summary>
	/// <remarks>
	/// <see cref="VeltaLia.Data.VolumeSeries" /> objects are sub-objects of NinjaScript
	/// objects such as <see cref="VeltaLia.Indicator.Indicator" /> or
	/// <see cref="VeltaLia.MarketAnalyzer.Column" />, and provide simplified
	/// indexed access to the volume for each bar.
	/// </remarks>
	public class VolumeSeries : IDataSeries
	{
		internal Bars				bars;
		
		/// <summary>
		/// Gets the <see cref="VeltaLia.Data.Bars" /> object(s) for the NinjaScript object that
		/// contains this <see cref="VeltaLia.Data.VolumeSeries" /> object.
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
		/// Gets the current value as a string representation.
		/// </summary>
		public override string ToString()
		{
			// Formats the current bar's volume, so it throws when the bars have no bars yet.
			return this[0].ToString();
		}

		/// <summary>
		/// Gets the volume at the requested bars ago (0=current bar) at the current point in execution.
		/// </summary>
		public double this [int barsAgo]
		{
			get
			{
                // The range check matches PriceSeries and TimeSeries. For example, with Count 50,
                // barsAgo 50 throws while 49 reads bar CurrentBar-49.
                if (barsAgo < 0)
				{
                    throw new ApplicationException("Volume[barsAgo]: barsAgo must be greater/equal 0 but was " + barsAgo);
				}
                if (barsAgo >= bars.Count)
				{
                    throw new ApplicationException("Volume[barsAgo]: barsAgo out of valid range 0 through " + (bars.Count-1) + ", was " + barsAgo + ".");
				}
				return bars.GetVolume(bars.CurrentBar - barsAgo);
			}
		}


		/// <summary>
		/// Values are read from the bars on each access; this object stores none of them.
		/// </summary>
		internal VolumeSeries(Bars bars)
		{
			this.bars = bars;
		}
	}
}
