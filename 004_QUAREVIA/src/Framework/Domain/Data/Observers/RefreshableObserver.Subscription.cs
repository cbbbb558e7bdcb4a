namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed partial class RefreshableObserver<TData>
    {
        /// <summary>
        /// Takes the wrapped observer's current state and value, follows its changes and joins the
        /// repository that refreshes it.
        /// </summary>
        private void initialize()
        {
            lock (_syncRoot)
            {
                _last = _lastTransformation.Transform(_last, _wrappedObserver.GetLast());
                _lastState = _wrappedObserver.GetState();
            }
            _wrappedObserver.StateChanged += onWrappedObserverStateChanged;
            _wrappedObserver.LastChanged += onWrappedObserverLastChanged;
            registerObserver();
        }

        /// <summary>
        /// Stops following the wrapped observer, leaves the repository and releases the wrapped
        /// observer; later calls do nothing.
        /// </summary>
        public void Unsubscribe()
        {
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                _unsubscribed = true;
            }
            _wrappedObserver.StateChanged -= onWrappedObserverStateChanged;
            _wrappedObserver.LastChanged -= onWrappedObserverLastChanged;
            unregisterObserver();
            _wrappedObserver.Release();
        }
    }
}
