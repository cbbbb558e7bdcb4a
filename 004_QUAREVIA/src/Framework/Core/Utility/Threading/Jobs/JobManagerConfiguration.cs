using System;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// Settings of the jobs' storage: how often due jobs are looked for.
    /// </summary>
    [Serializable]
    public class JobManagerConfiguration
    {
        public JobManagerConfiguration()
        {
            PollingInterval = (SerializableTimeSpan)TimeSpan.FromMinutes(1);
        }

        public SerializableTimeSpan PollingInterval { get; set; }
    }
}
