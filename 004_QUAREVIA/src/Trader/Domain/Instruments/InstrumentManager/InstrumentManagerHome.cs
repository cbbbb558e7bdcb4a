/*
 * A typed ComponentHome for IInstrumentManager; the private constructor prevents instances, so
 * only its inherited static members are used.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
    /// <summary>
    /// Implements ComponentHome pattern
    /// </summary>
    public sealed class InstrumentManagerHome : ComponentHome<IInstrumentManager>
    {
        private InstrumentManagerHome()
        {
        }
    }
}
