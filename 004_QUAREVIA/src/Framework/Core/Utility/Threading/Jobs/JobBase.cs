using System;
using System.Collections.Generic;
using System.Reflection;
using QUAREVIA.Framework.Core.Utility.Xml;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// Defines the base class for standalone job.
    /// </summary>
    public abstract class JobBase
    {
        #region Member Variables

        /// <summary>
        /// Application configuration object
        /// </summary>
        private object _configuration;
        private JobExecutor _jobExecutor;

        #endregion

        #region Public events

        /// <summary>
        /// Occurs when any message of the information type is posted by job.
        /// </summary>
        public event EventHandler<JobLogEventArgs> InfoMessage;

        /// <summary>
        /// Occurs when any message of the error type is posted by job.
        /// </summary>
        public event EventHandler<JobLogEventArgs> ErrorMessage;

        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JobBase"/> class.
        /// </summary>
        protected JobBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobBase"/> class.
        /// </summary>
        /// <param name="relations">An object containing Job Id/Job Type and Job Type/Config Type relations.</param>
        protected JobBase(JobRelationsAttribute relations)
        {
            // This constructor dereferences relations without a check, so null throws
            // NullReferenceException.
            Id = relations.JobId;
            ExecutionStatus = JobStatus.Idle;
            // A job must be constructed with the attribute registered for its own concrete type;
            // Id is already assigned if this throws.
            QUAREVIAUtils.VerifyArgument(relations.JobType == GetType(), "Incorrect JobRelationsAttribute passed.");
        }
        #endregion Constructors / Destructors

        #region Properties

        /// <summary>
        /// Gets the job name, which uniquely identifies the job type.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the job id, which uniquely identifies job instance.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets job execution status.
        /// </summary>
        public JobStatus ExecutionStatus { get; private set; }

        /// <summary>
        /// Service status configuration type.
        /// </summary>
        public Type ConfigType
        {
            // Resolving the config type scans the assembly's attributes on every read and throws
            // if the type has no registration.
            get { return GetJobRelationsAttribute(GetType()).JobConfigType; }
        }

        /// <summary>
        /// Gets or sets start UTC timestamp.
        /// </summary>
        public DateTime JobStartUtcTimestamp { get; set; }

        /// <summary>
        /// Gets extended data type.
        /// </summary>
        /// <remarks>
        /// Extended types can be used to persist additional data.
        /// </remarks>
        protected virtual Type ExtendedDataType
        {
            get { return null; }
        }

        /// <summary>
        /// Gets extended data instance
        /// </summary>
        protected object ExtendedData { get; private set; }

        #endregion Properties
        
        #region Public Methods

        /// <summary>
        /// Gets an instance of <see cref="JobExecutor"/> for the specified job.
        /// </summary>
        /// <param name="storageController">Job storage controller.</param>
        /// <param name="alertManager">Job alert manager.</param>
        /// <returns><see cref="JobExecutor"/> instance.</returns>
        public JobExecutor GetExecutor(IJobStorageController storageController, JobAlertManagerBase alertManager)
        {
            // The executor is created once; later calls return it and ignore their arguments. The
            // lazy creation is not locked.
            return _jobExecutor ?? (_jobExecutor = CreateJobExecutor(Id, storageController, alertManager));
        }

        /// <summary>
        /// Calculates next time to run this job.
        /// </summary>
        /// <param name="jobData">Job data container.</param>
        /// <param name="currentUtcDateTime">Current UTC time.</param>
        /// <returns>Next UTC time to run.</returns>
        public abstract DateTime GetNextRunUtcDateTime(IJobData jobData, DateTime currentUtcDateTime);

        /// <summary>
        /// Starts job.
        /// </summary>
        public void Start()
        {
            // Stop only sets the status; StartInternal has to watch for Stopping itself. The
            // finally block returns the job to Idle even when it throws, which overwrites a
            // pending Stopping.
            ExecutionStatus = JobStatus.InProgress;
            try
            {
                StartInternal();
            }
            finally
            {
                ExecutionStatus = JobStatus.Idle;
            }
        }

        /// <summary>
        /// Stops job.
        /// </summary>
        public void Stop()
        {
            ExecutionStatus = JobStatus.Stopping;
        }

        /// <summary>
        /// Resets job state.
        /// </summary>
        public void Reset()
        {
            ExecutionStatus = JobStatus.Idle;
        }

        /// <summary>
        /// Gets configuration object, which holds job alert configuration info.
        /// </summary>
        public virtual JobAlertConfiguration GetAlertConfiguration()
        {
            // Returns null if the job is unconfigured or the configuration is some other type,
            // which disables alerts.
            return _configuration as JobAlertConfiguration;
        }

        /// <summary>
        /// Configures job with the specified configuration object.
        /// </summary>
        /// <param name="configuration">Configuration object.</param>
        public virtual void Configure(object configuration)
        {
            SetConfiguration(configuration);
        }

        /// <summary>
        /// Gets a value indicating whether the job is configured.
        /// </summary>
        protected internal virtual bool IsConfigured
        {
            // Reads with verify off, otherwise GetConfiguration would call IsConfigured and
            // recurse forever.
            get { return GetConfiguration(verify: false) != null; }
        }

        /// <summary>
        /// If job execution exceeds this time it is considered as hanging job.
        /// </summary>
        /// <remarks>Use zero <see cref="TimeSpan"/> for disabling hanging job detection.</remarks>
        public virtual TimeSpan GetExecutionTimeout()
        {
            // Zero means no hang detection; subclasses override this to enable it.
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Overrides the String representation by the 
        /// QUAREVIA.Framework.Core.Utility.Threading.Jobs.JobBase format.
        /// </summary>
        /// <returns>Job information in the form: ID, Name</returns>
        public override string ToString()
        {
            return string.Format("[ID={0} Name={1}]", Id, Name);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Performs the job work.
        /// </summary>
        protected abstract void StartInternal();

        /// <summary>
        /// Creates an instance of the <see cref="JobExecutor"/> for the specified job.
        /// </summary>
        /// <remarks>Override this method to customized <see cref="JobExecutor"/> for job.</remarks>
        /// <param name="jobId">Job id.</param>
        /// <param name="storageController">Job storage controller.</param>
        /// <param name="alertManager">Job alert manager.</param>
        /// <returns><see cref="JobExecutor"/> instance.</returns>
        protected virtual JobExecutor CreateJobExecutor(
            int jobId,
            IJobStorageController storageController,
            JobAlertManagerBase alertManager)
        {
            return new JobExecutor(this, storageController, alertManager);
        }

        /// <summary>
        /// Gets configuration object.
        /// </summary>
        /// <param name="verify">Indication verify that job configured.</param>
        protected object GetConfiguration(bool verify = true)
        {
            // Throws when verify is on and the job has no configuration; pass false to read a
            // possibly null value.
            QUAREVIAUtils.Verify(!verify || IsConfigured, "Job is not configured");
            return _configuration;
        }

        /// <summary>Sets job configuration object.</summary>
        protected virtual bool SetConfiguration(object configuration)
        {
            _configuration = configuration;
            return true;
        }

        /// <summary>
        /// Makes all necessary notification for the error message posted by job.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <param name="format">A format of error message.</param>
        /// <param name="args">Arguments.</param>
        protected void OnErrorMessage(Exception ex, String format, params Object[] args)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(format, "format");

            // The message is logged first, then raised to subscribers through EventsHelper.
            string message = SafeFormatter.SafeFormat(format, args);
            Log.Error(ex, message);
            // The exception's text is appended to the event message even when ex is null.
            EventsHelper.InvokeEventHandler(ErrorMessage, this, new JobLogEventArgs(message + " Exception:" + ex));
        }

        /// <summary>
        /// Makes all necessary notification for the warning message posted by job.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <param name="format">A format of error message.</param>
        /// <param name="args">Arguments.</param>
        protected void OnWarnMessage(Exception ex, String format, params Object[] args)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(format, "format");

            string message = SafeFormatter.SafeFormat(format, args);
            Log.Warn(ex, message);
            // Warnings go through InfoMessage, not ErrorMessage.
            EventsHelper.InvokeEventHandler(InfoMessage, this, new JobLogEventArgs(message + " Exception:" + ex));
        }

        /// <summary>
        /// Handles any information message posted by job.        
        /// </summary>
        /// <param name="format">A format of info message.</param>
        /// <param name="args">Arguments.</param>
        protected void OnInfoMessage(String format, params Object[] args)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(format, "format");

            string message = SafeFormatter.SafeFormat(format, args);
            Log.Info(message);
            EventsHelper.InvokeEventHandler(InfoMessage, this, new JobLogEventArgs(message));
        }

        #endregion Protected Methods

        #region Helper Method

        /// <summary>
        /// Gets xml string which represented job extended data.
        /// </summary>
        /// <returns>Xml string.</returns>
        internal string SerializeJobExtendedData()
        {
            if (ExtendedData == null)
            {
                return null;
            }

            return XmlUtility.SerializeObject(ExtendedData, null);
        }

        /// <summary>
        /// Deserializes Job extended data from xml representation.
        /// </summary>
        /// <param name="xmlData">Job extended data in xml.</param>
        internal void LoadJobExtendedData(string xmlData)
        {
            // Saved data is deserialized into ExtendedDataType, which must then be non-null; with
            // no saved data a fresh default instance is created, or nothing if there is no
            // extended type.
            if (!string.IsNullOrEmpty(xmlData))
            {
                QUAREVIAUtils.VerifyNotNull(ExtendedDataType, "ExtendedData type is null.");
                // ExtendedData is only ever set here, so SerializeJobExtendedData returns null
                // until extended data has been loaded.
                ExtendedData = XmlUtility.DeserializeObject(ExtendedDataType, xmlData, false);
            }
            else
            {
                if (ExtendedDataType != null)
                {
                    ExtendedData = Activator.CreateInstance(ExtendedDataType);
                }
            }
        }

        #endregion Helper Method

        #region Internal Operations

        /// <summary>
        /// Gets job relations attribute of the specified job type.
        /// </summary>
        /// <param name="jobType">Job type.</param>
        /// <returns><see cref="JobRelationsAttribute"/> object.</returns>
        public static JobRelationsAttribute GetJobRelationsAttribute(Type jobType)
        {
            // Only the assembly that declares the job type is searched for its attribute.
            Assembly assembly = Assembly.GetAssembly(jobType);
            JobRelationsAttribute attr = getJobRelationsAttribute((jra) => jra.JobType == jobType, assembly);
            QUAREVIAUtils.VerifyNotNull(attr, "JobRelationsAttribute for job type '{0}' not found.", jobType);
            return attr;
        }

        /// <summary>
        /// Gets all job relation attributes.
        /// </summary>
        public static IEnumerable<JobRelationsAttribute> GetJobRelationsAttributes(Assembly jobsAssembly)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(jobsAssembly, "assembly");

            // Get relations from the assembly
            foreach (JobRelationsAttribute jobRelations in
                jobsAssembly.GetCustomAttributes(typeof(JobRelationsAttribute), false))
            {
                yield return jobRelations;
            }
        }

        #endregion Internal Operations
        
        #region Private Operations

        private static JobRelationsAttribute getJobRelationsAttribute(Func<JobRelationsAttribute, bool> predicate, Assembly jobsAssembly)
        {
            foreach (JobRelationsAttribute attr in GetJobRelationsAttributes(jobsAssembly))
            {
                if (predicate(attr))
                {
                    // If more than one attribute matches, the first one the runtime returns wins.
                    return attr;
                }
            }
            return null;
        }
        #endregion Private Operations
   
        /// <summary>
        /// Gets job relations attribute with the specified job id.
        /// </summary>
        /// <param name="jobId">Job id.</param>
        /// <param name="jobsAssembly">Job assembly.</param>
        /// <returns><see cref="JobRelationsAttribute"/> object.</returns>
        public static JobRelationsAttribute GetJobRelationsAttribute(int jobId, Assembly jobsAssembly)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(jobsAssembly, "assembly");

            // The job id must match a registration in the given assembly or this throws.
            JobRelationsAttribute attr =
                    getJobRelationsAttribute((jra) => jra.JobId == jobId, jobsAssembly);

            QUAREVIAUtils.VerifyNotNull(attr, "JobRelationsAttribute for job ID='{0}' not found.", jobId);
            return attr;
        }
    }
}
