namespace VeltaLia.Indicator
{
	using VeltaLia.Data;
	using VeltaLia.Gui.Chart;

	/// <summary>
	/// This is an access helper class to allow ToString() to work as expected and performs the index effectively
	/// </summary>
	internal class VolumeSeriesHelper : DataSeriesHelper
	{
		/// <summary>
		/// Volume of a bars series, indexed by bars ago.
		/// </summary>
		public VolumeSeriesHelper(IDataSeries dataSeries) : base(dataSeries)
		{
		}

		public override double this[int barsAgo]
		{
			get
			{
				// A bars series gives its volume counted back from the current bar; any other
				// series returns its own value.
				if (DataSeries is Bars)
					return (DataSeries as Bars).GetVolume((DataSeries as Bars).CurrentBar - barsAgo);
				else
					return DataSeries[barsAgo];
			}
		}
	}
}
