using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;


namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Exception for missing log cleaning settings. It derives from QUAREVIAException with the same
    /// three constructors as the header exception.
    /// </summary>
    [Serializable]
    public class MissingLogsCleaningConfigurationException : QUAREVIAException
    {
        public MissingLogsCleaningConfigurationException()
        {
        }

        public MissingLogsCleaningConfigurationException(string message)
            : base(message)
        {
        }
        public MissingLogsCleaningConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
