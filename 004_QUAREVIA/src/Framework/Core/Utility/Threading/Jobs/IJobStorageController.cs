/*
 * Persists jobs for a job manager. It lists and registers jobs, saves job records and event-log
 * messages, and records a finished run's XML and result through CompleteJob. It also supplies
 * manager configuration and the current UTC time.
 */
namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    using System;
    using System.Collections.Generic;

    public interface IJobStorageController
    {
        void CompleteJob(int jobId, string xmlData, JobResult result);
        object GetJobConfiguration(int jobId);
        DateTime GetDateTimeUtc();
        IEnumerable<IJobData> GetJobList();
        JobManagerConfiguration GetJobManagerConfiguration();
        void RegisterJobs(IEnumerable<JobBase> jobs);
        void SaveJob(IJobData jobData);
        void SaveJobEventLog(int jobId, string message);
    }
}
