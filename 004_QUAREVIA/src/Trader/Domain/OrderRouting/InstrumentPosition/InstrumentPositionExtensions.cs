/*
 * Helpers on positions: one tells whether an instrument is attached, the other picks the realtime
 * OTE when the position can have one, else MVO when allowed, else null.
 */
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
	public static class InstrumentPositionExtensions
	{
		public static bool IsInstrumentResolved(this IInstrumentPosition instrumentPosition)
		{
			return instrumentPosition.Instrument != null;
		}

		public static decimal? GetOteOrMvo(this IRealtimeInstrumentPosition realtimeInstrumentPosition)
		{
			if (realtimeInstrumentPosition.CanHaveOte)
				return realtimeInstrumentPosition.LocalRealtimeInfo.OTE;
			if (realtimeInstrumentPosition.CanHaveMvo)
				return realtimeInstrumentPosition.LocalRealtimeInfo.MVO;
			
			return null;
		}
	}
}
