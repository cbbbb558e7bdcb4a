using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    /// <summary>
    /// Home for ITimeManager component
    /// </summary>
    public sealed class TimeManagerHome : ComponentHome<ITimeManager>
    {
        /// <summary>
        /// Private constructor keeps this type from being instantiated; it only names the component
        /// type.
        /// </summary>
        private TimeManagerHome()
        {
        }
    }
}
