/*
 * Component home for IUnitsValuesProvider; its private constructor stops other code creating
 * instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{   
    /// <summary>
    /// Home for IUnitsValuesProvider component
    /// </summary>
    public sealed class UnitsValuesProviderHome : ComponentHome<IUnitsValuesProvider>
    {
        private UnitsValuesProviderHome() {}
    }
}
