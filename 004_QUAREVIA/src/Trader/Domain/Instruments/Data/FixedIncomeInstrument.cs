/*
 * A sealed Instrument subtype that adds no members of its own and passes its metadata unchanged to
 * the base constructor.
 */
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Represents a T-Note/T-Bond instrument.
    /// </summary>
    sealed internal class FixedIncomeInstrument : Instrument
    {
        public FixedIncomeInstrument(InstrumentMetadata metadata)
            : base(metadata)
        {           
        }
    }
}
