/*
 * Internal counter kinds: calls per second, average microseconds per call, and that average's
 * base.
 */
namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
    internal enum PerformanceMetricCounterType
    {
        CallsPerSec,
        AvgMicrosecPerCall,
        AvgMicrosecPerCallBase
    }
}
