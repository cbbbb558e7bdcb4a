/*
 * Adapts an observer to IObserverStateProvider: GetState reads straight from the observer, and
 * StateChanged subscriptions go directly onto the observer's own event. The id is kept only for
 * ToString output.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>Performs state management of observer instance.</summary>
    /// <typeparam name="T">Data type, returned by observer.</typeparam>
    public sealed class ObserverStateProvider<T> : IObserverStateProvider
    {
        private readonly string _observerId;
        private readonly IObserver<T> _observer;

        public ObserverStateProvider(IObserver<T> observer, string observerId)
        {
            _observer = observer;
            _observerId = observerId;
        }

        public ObserverState GetState()
        {
            return _observer.GetState();
        }

        /// <summary>
        /// The observer's own StateChanged event.
        /// </summary>
        public event DataEventHandler<ObserverState> StateChanged
        {
            // Handlers are attached to the wrapped observer itself, so they receive whatever
            // sender it passes, and removing a handler here removes it from the wrapped observer.
            add { _observer.StateChanged += value; }
            remove { _observer.StateChanged -= value; }
        }

        public override string ToString()
        {
            var toStringUtility = new ToStringUtility(typeof(ObserverStateProvider<T>));
            toStringUtility.Append("_observerId", _observerId);
            // The state is read at the moment ToString runs, not cached.
            toStringUtility.Append("ObserverState", _observer.GetState());
            return toStringUtility.ToString();
        }
    }
}
