// Market Analyzer column script: the program compiles it at run time from
// <user data>\bin\Custom\MarketAnalyzer (Code/Compiler.cs); it is not part of VeltaLia.Core.
using VeltaLia.Data;
using VeltaLia.Gui.Design;

namespace VeltaLia.MarketAnalyzer
{
	/// <summary>
	/// The last price of the instrument, as the market data stream reports it.
	/// </summary>
	[DisplayName("Last price")]
	public class LastPrice : ColumnBase
	{
		protected override void Initialize()
		{
			RequiresBars = false;
		}

		protected override string Format(double value)
		{
			return value == double.MaxValue || value == double.MinValue || base.Instrument == null ? base.Format(value) : base.Instrument.MasterInstrument.FormatPrice(value);
		}

		protected override void OnMarketData(MarketDataEventArgs e)
		{
			if (e.MarketDataType == MarketDataType.Last)
				Value = e.Price;
		}
	}
}
