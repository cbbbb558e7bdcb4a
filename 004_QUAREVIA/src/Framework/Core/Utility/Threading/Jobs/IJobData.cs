/*
 * Record of one stored job: id, enabled flag, status, XML data, and the UTC times of its last and
 * next start.
 */
namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    using System;

    public interface IJobData
    {
        int Id { get; }
        bool IsEnabled { get; set; }
        /// <summary>
        /// Nullable because JobResult's 0 is Success, so null rather than the default marks a job
        /// that has no result.
        /// </summary>
        JobResult? LastResult { get; set; }
        DateTime? LastStartUtcDateTime { get; set; }
        DateTime? NextStartUtcDateTime { get; set; }
        JobStatus Status { get; set; }
        string XmlData { get; }
    }
}
