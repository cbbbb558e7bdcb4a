using System;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// A message a job logged.
    /// </summary>
    public class JobLogEventArgs : EventArgs
    {
        public JobLogEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
