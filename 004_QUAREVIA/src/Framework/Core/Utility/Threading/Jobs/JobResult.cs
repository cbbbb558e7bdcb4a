/*
 * Outcome of a job run, stored as a byte; Success is 0.
 */
namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    public enum JobResult : byte
    {
        Success,
        Failure
    }
}
