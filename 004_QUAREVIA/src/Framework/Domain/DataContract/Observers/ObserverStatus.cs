/*
 * Status of an observer's data; DataRequestInProgress is 0 and so the default.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    public enum ObserverStatus
    {
        DataRequestInProgress,
        DataAvailable,
        DataUnavailable
    }
}
