/*
 * Callback handed the IObserver<T> that is being released.
 */
namespace QUAREVIA.Framework.Domain.Data.Observers
{
    using QUAREVIA.Framework.Domain.DataContract.Observers;

    public delegate void ReleaseDelegate<T>(IObserver<T> observer);
}
