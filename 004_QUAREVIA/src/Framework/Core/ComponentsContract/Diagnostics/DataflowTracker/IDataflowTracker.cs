/*
 * Records that the flow identified by dataflowId reached a checkpoint; the second overload takes
 * the timestamp from the caller as a long.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
    public interface IDataflowTracker
    {
        void ReportCheckpoint(object dataflowId, DataflowCheckpoint checkpoint);
        void ReportCheckpoint(object dataflowId, DataflowCheckpoint checkpoint, long timestamp);
    }
}
