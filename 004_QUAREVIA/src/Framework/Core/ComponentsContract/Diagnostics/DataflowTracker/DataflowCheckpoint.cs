/*
 * Names the points a caller passes to IDataflowTracker.ReportCheckpoint as a monitor is created,
 * initialized, loaded, fed symbols, refreshed, painted and updated.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
    public enum DataflowCheckpoint
    {
        /// <summary>
        /// PortfolioMonitorAxCreated is the only member without a partner, and as the first member
        /// it is the default value 0. Every other member belongs to a Started and Finished pair, 11
        /// pairs in all.
        /// </summary>
        PortfolioMonitorAxCreated,
        PortfolioMonitorAxInitStarted,
        PortfolioMonitorAxInitFinished,
        PortfolioMonitorAxLoadStarted,
        PortfolioMonitorAxLoadFinished,
        PortfolioMonitorAxInitCompletionStarted,
        PortfolioMonitorAxInitCompletionFinished,
        MonitorSymbolResolutionStarted,
        MonitorSymbolResolutionFinished,
        MonitorSymbolApplyingStarted,
        MonitorSymbolApplyingFinished,
        MonitorSymbolBunchApplyingStarted,
        MonitorSymbolBunchApplyingFinished,
        MonitorRefreshStarted,
        MonitorRefreshFinished,
        MonitorDirectXPaintStarted,
        MonitorDirectXPaintFinished,
        MonitorGdiPaintStarted,
        MonitorGdiPaintFinished,
        MonitorSleepingUpdateStarted,
        MonitorSleepingUpdateFinished,
        MonitorAsyncRequestsStarted,
        MonitorAsyncRequestsFinished
    }
}
