using System;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Which values of an instrument's state an update changed.
	/// </summary>
	[Flags]
	public enum InstrumentStatePropertyType
	{
		None = 0,
		Bid = 1,
		Ask = 2,
		/// <summary>The bid/ask/trade/exchange indicator.</summary>
		Bate = 4,
		LastTradePrice = 8,
		LastTradeVolume = 16,
		LastTradeTime = 32,
		IndicativeOpenPrice = 64,
		IndicativeOpenVolume = 128
	}
}
