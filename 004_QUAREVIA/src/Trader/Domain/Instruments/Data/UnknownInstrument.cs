using System.Diagnostics.CodeAnalysis;

using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{   
    /// <summary>
    /// An instrument of unknown type
    /// </summary>
    internal sealed class UnknownInstrument : Instrument
    {    
        /// <summary>
        /// Fallback used when an underlying's type is neither Cash nor Future.
        /// </summary>
        public UnknownInstrument(InstrumentMetadata metadata) : base(metadata) {}
    }
}
