using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.SymbolEnablement
{
    /// <summary>
    /// Provider home for symbol enablement
    /// </summary>
    public sealed class SymbolEnablementProviderHome : ComponentHome<ISymbolEnablementProvider>
    {
        /// <summary>
        /// The private constructor stops direct instantiation; any instance has to come from the
        /// ComponentHome base.
        /// </summary>
        private SymbolEnablementProviderHome()
        {
        }
    }
}
