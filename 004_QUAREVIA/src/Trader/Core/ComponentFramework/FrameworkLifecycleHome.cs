namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Component home for <see cref="IFrameworkLifecycle"/> interface.
    /// </summary>
    public sealed class FrameworkLifecycleHome : ComponentHome<IFrameworkLifecycle>
    {
        /// <summary>
        /// Private constructor - no instances are allowed to create
        /// </summary>
        private FrameworkLifecycleHome()
        {
        }
    }
}
