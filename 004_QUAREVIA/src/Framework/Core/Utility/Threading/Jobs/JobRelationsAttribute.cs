using System;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// Declares, on the assembly holding a job, the job's id, its type and the type of its
    /// configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class JobRelationsAttribute : Attribute
    {
        public JobRelationsAttribute(int jobId, Type jobType, Type jobConfigType)
        {
            JobId = jobId;
            JobType = jobType;
            JobConfigType = jobConfigType;
        }

        public int JobId { get; private set; }

        public Type JobType { get; private set; }

        public Type JobConfigType { get; private set; }
    }
}
