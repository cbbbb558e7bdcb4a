/*
 * Names the eight stretches of monitor work that IDataflowTrackerConfigurator hands out processors
 * for: initialization, symbol and bunch applying, refresh, DirectX and GDI painting, sleeping
 * update and async requests.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
    public enum DataflowSection
    {
        PortfolioMonitorAxInitialization,
        MonitorSymbolApplying,
        MonitorSymbolBunchApplying,
        MonitorRefresh,
        MonitorDirectXPainting,
        MonitorGdiPainting,
        MonitorSleepingUpdate,
        MonitorAsyncRequestsCompleted
    }
}
