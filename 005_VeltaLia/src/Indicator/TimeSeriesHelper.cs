/*
 * Wraps a data series so its bar times can be read by bars-ago offset and printed as text. Only a
 * Bars series yields real times; any other series returns the minimum date for every offset. The
 * text form is the time of the current bar.
 */
namespace VeltaLia.Indicator
{
	using System;
	using VeltaLia.Data;
	using VeltaLia.Gui.Chart;
	using VeltaLia.Cbi;

	/// <summary>
	/// This is an access helper class to allow ToString() and offset to work together for ITimeSeries objects.
	/// </summary>
	internal class TimeSeriesHelper : ITimeSeries
	{
		internal IDataSeries dataSeries;
		
		#region Public properties, methods and event
		
		public IDataSeries DataSeries
		{
			get { return dataSeries; }
			set { dataSeries = value; }
		}
		
		public int Count 
		{
			get 
			{
				// A null series counts as empty.
				if (dataSeries != null)
					return dataSeries.Count;
				else
					return 0;
			}
		}
		
		#endregion
		
		#region Constructor
		
		public TimeSeriesHelper(IDataSeries dataSeries){ DataSeries = dataSeries; }
		#endregion
		
		#region public overrides
		public override string ToString()
		{
			return this[0].ToString();
		}
		#endregion

		#region Indexer

		public virtual DateTime this[int barsAgo]
		{
			get 
			{
				if (dataSeries is Bars) 
				{
					Bars  bars = (Bars) dataSeries;
					// Bars-ago is turned into an absolute index from the current bar; e.g. current
					// bar 100 and offset 3 read the end time of bar 97.
					return bars.GetTimeEnd(bars.CurrentBar - barsAgo);
				}
				else
				{
					return Globals.MinDate;
				}
			}
		}

		#endregion
		
	}
}
