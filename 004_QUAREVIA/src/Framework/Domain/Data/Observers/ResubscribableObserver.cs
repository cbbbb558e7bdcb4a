/*
 * Wraps a current observer and can move to a pending one. GetState and GetLast forward to the
 * current observer. Its StateChanged and LastChanged notifications are raised again as this
 * wrapper's own events, with this wrapper as the sender. Resubscribe stores the pending observer
 * and tries a switch at once. A later DataAvailable status from the pending observer triggers the
 * switch again.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;
using log4net;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>
    /// The class <see cref="ResubscribableObserver{T}"/> inplements IObserver semantic providing mechanism to replace the wrapped observer 
    /// on another while transiting its state.
    /// </summary>
    /// <typeparam name="T">The type of the observable data item</typeparam>
    public sealed partial class ResubscribableObserver<T> : IObserver<T>, IReleasable {
        #region Private members
        private IObserver<T> _observer;
        private IObserver<T> _nextObserver;
        #endregion

        #region Public events/properties/methods

        /// <summary>
        /// Private, so instances are created only from inside the class; a null observer is
        /// rejected.
        /// </summary>
        private ResubscribableObserver(IObserver<T> observer) {
            _observer = observer.EnsureArgumentNotNull("observer");
        }

        /// <summary>
        /// The earlier pending observer is released before being replaced, so at most one pending
        /// observer is held.
        /// </summary>
        public void Resubscribe(IObserver<T> nextObserver) {
            nextObserver.VerifyArgumentNotNull("nextObserver");
            releaseNextObserver();
            _nextObserver = nextObserver;
            changeObserver();
        }

        public event System.EventHandler Resubscribed;

        /// <summary>
        /// Releases the pending observer before the current one.
        /// </summary>
        public void Release() {
            releaseNextObserver();
            releaseObserver();
        }

        /// <summary>
        /// Answers from whichever observer is current at the time of the call.
        /// </summary>
        public ObserverState GetState() {
            return _observer.GetState();
        }

        public T GetLast() {
            return _observer.GetLast();
        }

        public event DataEventHandler<ObserverState> StateChanged;

        public event DataEventHandler<T> LastChanged;
        #endregion Public events/properties/methods

        #region Internal methods

        private void onNextObserverStateChanged(object sender, DataEventArgs<ObserverState> e) {
            // Other statuses of the pending observer are ignored, so the current observer stays in
            // place until the pending one has data.
            if (e.Data.Status == ObserverStatus.DataAvailable) {
                changeObserver();
            }
        }

        private void onObserverStateChanged(object sender, DataEventArgs<ObserverState> e) {
            raiseStateChanged(e);
        }

        private void onObserverLastChanged(object sender, DataEventArgs<T> e) {
            raiseLastChanged(e);
        }

        private void raiseLastChanged(DataEventArgs<T> eventArgs) {
            EventsHelper.SafeInvoke(LastChanged, this, eventArgs);
        }

        private void raiseStateChanged(DataEventArgs<ObserverState> eventArgs) {
            EventsHelper.SafeInvoke(StateChanged, this, eventArgs);
        }

        #endregion
    }
}
