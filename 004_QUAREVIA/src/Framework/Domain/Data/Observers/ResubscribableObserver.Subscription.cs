using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed partial class ResubscribableObserver<T>
    {
        /// <summary>
        /// Wraps the observer and passes its events on until a resubscription replaces it.
        /// </summary>
        public static ResubscribableObserver<T> Create(IObserver<T> observer)
        {
            var result = new ResubscribableObserver<T>(observer);
            result.subscribeObserver();
            return result;
        }

        /// <summary>
        /// Switches to the next observer once it has data: the current one is released and the
        /// listeners get the new state and value. Until then the next observer is watched.
        /// </summary>
        private void changeObserver()
        {
            if (_nextObserver == null)
            {
                return;
            }
            _nextObserver.StateChanged -= onNextObserverStateChanged;
            if (_nextObserver.GetState().Status != ObserverStatus.DataAvailable)
            {
                _nextObserver.StateChanged += onNextObserverStateChanged;
                return;
            }
            releaseObserver();
            _observer = _nextObserver;
            _nextObserver = null;
            subscribeObserver();
            EventsHelper.SafeInvoke(Resubscribed, this, System.EventArgs.Empty);
            raiseStateChanged(new DataEventArgs<ObserverState>(_observer.GetState()));
            raiseLastChanged(new DataEventArgs<T>(_observer.GetLast()));
        }

        private void subscribeObserver()
        {
            _observer.StateChanged += onObserverStateChanged;
            _observer.LastChanged += onObserverLastChanged;
        }

        private void releaseObserver()
        {
            _observer.StateChanged -= onObserverStateChanged;
            _observer.LastChanged -= onObserverLastChanged;
            _observer.Release();
        }

        private void releaseNextObserver()
        {
            if (_nextObserver != null)
            {
                _nextObserver.StateChanged -= onNextObserverStateChanged;
                _nextObserver.Release();
                _nextObserver = null;
            }
        }
    }
}
