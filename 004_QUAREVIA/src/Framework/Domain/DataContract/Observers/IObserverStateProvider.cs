/*
 * Has the same state members as IObserver<T>, which does not extend it, so an observer is not a
 * provider by type.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    public interface IObserverStateProvider
    {
        ObserverState GetState();
        event DataEventHandler<ObserverState> StateChanged;
    }
}
