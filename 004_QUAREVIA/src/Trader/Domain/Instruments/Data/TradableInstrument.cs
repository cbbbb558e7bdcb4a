using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Class extends for some usage cases
    /// </summary>
    internal sealed class TradableInstrument : Instrument
    {
        #region [ Constructors ]
        /// <summary>
        /// Constructor of instrument
        /// </summary>
        public TradableInstrument(InstrumentMetadata metadata)
            : base(metadata)
        {
        }
        #endregion
    }
}
