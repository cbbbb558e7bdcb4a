/*
 * Cash spot instrument type that adds no members and passes its metadata straight to Instrument.
 */
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Cash spot instrument
	/// </summary>
	internal sealed class CashSpotInstrument : Instrument
	{
		public CashSpotInstrument(InstrumentMetadata metadata)
			: base(metadata)
		{
		}
	}
}
