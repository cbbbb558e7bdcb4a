using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Core.Logger
{
    /// <summary>
    /// A home to grants the capabilities of accessing to the Logger component
    /// </summary>
    public sealed class LoggerHome : ComponentHome<ILogger>
    {
        #region Private Ctor Override
        /// <summary>
        /// To deny creating of new instances of this class
        /// </summary>
        private LoggerHome() { }
        #endregion
    }
}
