/*
 * Event data holding only the id of the instrument whose metadata changed, fixed at construction.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs
{
	public class InstrumentMetadataChangedEventArgs : System.EventArgs
	{
		public readonly int InstrumentId;

		public InstrumentMetadataChangedEventArgs(int instrumentId)
		{
			InstrumentId = instrumentId;
		}
	}
}
