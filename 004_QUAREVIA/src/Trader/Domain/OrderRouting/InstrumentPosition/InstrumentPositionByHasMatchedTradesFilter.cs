/*
 * Singleton filter that accepts a realtime instrument position only when both its total long value
 * and its total short value are above zero.
 */
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
	public sealed class InstrumentPositionByHasMatchedTradesFilter : FilterBase<IRealtimeInstrumentPosition>
	{
		/// <summary>
		/// The private constructor means the only instance is the one exposed by Instance.
		/// </summary>
		private InstrumentPositionByHasMatchedTradesFilter() { }

		public static FilterBase<IRealtimeInstrumentPosition> Instance
		{
			get { return _instance; }
		}

		public override bool Matches(IRealtimeInstrumentPosition realtimeInstrumentPosition)
		{
			// Both sides must be strictly positive: long 100 with short 40 passes, while long 100
			// with short 0 fails.
			return realtimeInstrumentPosition.Position.TotalLongValue > 0 && realtimeInstrumentPosition.Position.TotalShortValue > 0;
		}

		private static readonly FilterBase<IRealtimeInstrumentPosition> _instance = new InstrumentPositionByHasMatchedTradesFilter();
	}
}
