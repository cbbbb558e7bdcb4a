using System;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// Runs one job: when it is enabled, configured and due, it is started with its extended
    /// data, within its execution timeout when it has one. The result, the extended data and
    /// the next run time go to the storage; a failure raises an alert and a later success
    /// clears it.
    /// </summary>
    public class JobExecutor
    {
        private readonly JobBase _job;
        private readonly IJobStorageController _storageController;
        private readonly JobAlertManagerBase _alertManager;

        public JobExecutor(JobBase job, IJobStorageController storageController, JobAlertManagerBase alertManager)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(job, "job");
            QUAREVIAUtils.VerifyArgumentNotNull(storageController, "storageController");
            _job = job;
            _storageController = storageController;
            _alertManager = alertManager;
        }

        public JobBase Job
        {
            get { return _job; }
        }

        /// <summary>
        /// Runs the job if it is due; returns whether it ran. A job without a next run time
        /// gets one first.
        /// </summary>
        public bool ExecuteIfDue(IJobData jobData)
        {
            if (!jobData.IsEnabled || !_job.IsConfigured || jobData.Status != JobStatus.Idle)
            {
                return false;
            }
            DateTime now = _storageController.GetDateTimeUtc();
            if (jobData.NextStartUtcDateTime == null)
            {
                jobData.NextStartUtcDateTime = _job.GetNextRunUtcDateTime(jobData, now);
                _storageController.SaveJob(jobData);
            }
            if (jobData.NextStartUtcDateTime > now)
            {
                return false;
            }
            Execute(jobData);
            return true;
        }

        /// <summary>
        /// Runs the job now and records the result.
        /// </summary>
        public JobResult Execute(IJobData jobData)
        {
            DateTime start = _storageController.GetDateTimeUtc();
            jobData.Status = JobStatus.InProgress;
            jobData.LastStartUtcDateTime = start;
            _job.JobStartUtcTimestamp = start;
            _storageController.SaveJob(jobData);

            JobResult result;
            try
            {
                _job.LoadJobExtendedData(jobData.XmlData);
                TimeSpan timeout = _job.GetExecutionTimeout();
                if (timeout > TimeSpan.Zero)
                {
                    MethodUtil.Invoke(_job.Start, timeout);
                }
                else
                {
                    _job.Start();
                }
                result = JobResult.Success;
                if (_alertManager != null)
                {
                    _alertManager.ClearAndSendJobIsFixedAck(_job);
                }
            }
            catch (Exception e)
            {
                result = JobResult.Failure;
                Log.Error(e, "Job {0} failed.", _job);
                _storageController.SaveJobEventLog(_job.Id, e.ToString());
                JobAlertConfiguration alertConfiguration = _job.GetAlertConfiguration();
                if (_alertManager != null && alertConfiguration != null && alertConfiguration.AlertEnabled)
                {
                    _alertManager.AddJobAlert(_job, e.Message);
                }
            }

            jobData.Status = JobStatus.Idle;
            jobData.LastResult = result;
            jobData.NextStartUtcDateTime = _job.GetNextRunUtcDateTime(jobData, _storageController.GetDateTimeUtc());
            _storageController.CompleteJob(_job.Id, _job.SerializeJobExtendedData(), result);
            _storageController.SaveJob(jobData);
            return result;
        }
    }
}
