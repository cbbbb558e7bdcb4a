/*
 * A Component whose Value mirrors the wrapped observer's last value; both the state and last event
 * handlers take the same path through updateValue.
 */
using System.ComponentModel;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>Represents a component that can update QUAREVIA observer value on state change.</summary>
    public class ObserverReader<T> : Component
    {
        private readonly IObserver<T> _observer;
        private bool _disposed;

        /// <summary>Observer value.</summary>
        public T Value
        {
            get;
            private set;
        }

        private void onObserverStateChanged(object sender, DataEventArgs<ObserverState> e)
        {
            updateValue();
        }

        private void onObserverLastChanged(object sender, DataEventArgs<T> e)
        {
            updateValue();
        }

        private void updateValue()
        {
            // For any other status Value is left as it was, which is default(T) before the first
            // available update.
            if (_observer.GetState().Status == ObserverStatus.DataAvailable)
            {
                Value = _observer.GetLast();
            }
        }
    }
}
