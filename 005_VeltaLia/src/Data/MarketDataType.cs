/*
 * Market data field kinds, hidden from COM; Unknown is last, with implicit value 8.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	[ComVisible(false)]
	public enum MarketDataType
	{
		Ask,
		Bid,
		Last,
		DailyHigh,
		DailyLow,
		DailyVolume,
		LastClose,
		Opening,
		Unknown
	}
}
