namespace VeltaLia.Indicator
{
	using System;
	using VeltaLia.Data;

	/// <summary>
	/// Input series of an indicator: a data series, or for bars one of their prices (PriceType),
	/// indexed by bars ago.
	/// </summary>
	public class DataSeriesHelper : IDataSeries
	{
		internal IDataSeries	dataSeries;
		private PriceType		priceType		= PriceType.Close;

		public DataSeriesHelper(IDataSeries dataSeries) : this(dataSeries, PriceType.Close)
		{}

		public DataSeriesHelper(IDataSeries dataSeries, PriceType priceType)
		{
			this.dataSeries	= dataSeries;
			this.priceType	= priceType;
		}

		public int Count { get { return dataSeries == null ? 0 : dataSeries.Count; } }

		public IDataSeries DataSeries
		{
			get { return dataSeries; }
			set { dataSeries = value; }
		}

		public bool IsValidPlot(int barIdx)
		{
			return dataSeries != null && dataSeries.IsValidPlot(barIdx);
		}

		public PriceType PriceType
		{
			get { return priceType; }
			set { priceType = value; }
		}

		/// <summary>
		/// A bars series gives the price of PriceType counted back from its current bar (a look-back
		/// before the first bar gives the first bar's); any other series its own value.
		/// </summary>
		public virtual double this[int barsAgo]
		{
			get
			{
				Bars bars = dataSeries as Bars;
				if (bars == null)
					return dataSeries[barsAgo];

				int index = Math.Max(0, bars.CurrentBar - barsAgo);
				switch (priceType)
				{
					case PriceType.High:		return bars.GetHigh(index);
					case PriceType.Low:			return bars.GetLow(index);
					case PriceType.Median:		return (bars.GetHigh(index) + bars.GetLow(index)) / 2;
					case PriceType.Open:		return bars.GetOpen(index);
					case PriceType.Typical:		return (bars.GetHigh(index) + bars.GetLow(index) + bars.GetClose(index)) / 3;
					case PriceType.Weighted:	return (bars.GetHigh(index) + bars.GetLow(index) + 2 * bars.GetClose(index)) / 4;
					default:					return bars.GetClose(index);
				}
			}
		}

		public override string ToString()
		{
			return Count == 0 ? string.Empty : this[0].ToString();
		}
	}
}
