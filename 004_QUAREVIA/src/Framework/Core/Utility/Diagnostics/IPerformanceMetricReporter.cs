/*
 * Brackets one measured operation: BeginReport opens it, and EndReport or CancelReport closes it.
 */
namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
    public interface IPerformanceMetricReporter
    {
        void BeginReport();
        void CancelReport();
        void EndReport();
    }
}
