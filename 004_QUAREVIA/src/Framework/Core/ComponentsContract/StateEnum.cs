/*
 * Lifecycle states with explicit, non-contiguous values; settled states use 1 to 12 and
 * transitional ones 13 to 16.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    public enum StateEnum
    {
        /// <summary>
        /// Numeric order doesn't follow the lifecycle (Loading is 13, Loaded is 3), so compare
        /// states for equality only. default(StateEnum) is 0, which no member names.
        /// </summary>
        Uninitialized = 1,
        Loaded = 3,
        Started = 5,
        Online = 6,
        Offline = 7,
        Stopped = 9,
        Unloaded = 11,
        Invalid = 12,
        Loading = 13,
        Starting = 14,
        Stopping = 15,
        Unloading = 16,
    }
}
