/*
 * Run state of a job, stored as a byte; Idle is 0 and so the default.
 */
namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    public enum JobStatus : byte
    {
        Idle,
        InProgress,
        Stopping
    }
}
