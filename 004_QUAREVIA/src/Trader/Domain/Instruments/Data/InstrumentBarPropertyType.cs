using System;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Which values of a day bar an update changed.
	/// </summary>
	[Flags]
	public enum InstrumentBarPropertyType
	{
		None = 0,
		Open = 1,
		High = 2,
		Low = 4,
		Close = 8,
		Settlement = 16,
		TimeOfSettlement = 32,
		DailyVolume = 64,
		TradingDate = 128
	}
}
