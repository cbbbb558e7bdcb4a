/*
 * Hands out one reporter per metric and closes them with CloseReporters; the key can be a member
 * of any enum because the parameter is System.Enum.
 */
namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
    using System;

    public interface IPerformanceMeasurer
    {
        void CloseReporters();
        IPerformanceMetricReporter GetReporter(Enum performanceMetric);
    }
}
