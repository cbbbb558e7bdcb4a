using System;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data.Observers;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>Provides possibility to set 'last' value of an observer in non thread-safe manner.</summary>
    /// <typeparam name="TData">Type of a last value.</typeparam>
    /// <remarks>
    ///     <para>Creates possibility to determine if an 'last' value was changed. It is required that changed value of
    ///     'last' implements <see cref="IEquatable{T}" /> interface, otherwise 'last' value will be always considered as
    ///     'changed'.</para>
    ///     <para><see cref="IRefreshable.Invalidated" /> event may be called on non-UI thread.</para>
    /// </remarks>
    public sealed partial class RefreshableObserver<TData> : IRefreshable, DataContract.Observers.IObserver<TData>, IReleasable, IUnsubscribable
    {
        #region Implementation

        private readonly object _syncRoot = new object();

        private readonly IRefreshableItemsRepository _refreshableItemsRepository;
        private readonly DataContract.Observers.IObserver<TData> _wrappedObserver;
        private readonly ReleaseDelegate<TData> _releaseMethod;

        private TData _last;
        private volatile ObserverState _lastState;

        private volatile bool _isStateInvalidated;
        private volatile bool _isLastInvalidated;

        private bool _isStateRefreshed;
        private bool _isLastRefreshed;

        private readonly IObserverLastTransformation<TData> _lastTransformation;
        private bool _unsubscribed;
        #endregion

        #region Factory methods

        /// <summary>
        /// All four arguments are required. Construction is private so that Create can run
        /// initialize afterward.
        /// </summary>
        private RefreshableObserver(DataContract.Observers.IObserver<TData> observer, IRefreshableItemsRepository refreshableItemsRepository,
                                    IObserverLastTransformation<TData> lastTransformation,
                                    ReleaseDelegate<TData> releaseMethod)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(observer, "observer");
            QUAREVIAUtils.VerifyArgumentNotNull(refreshableItemsRepository, "refreshableItemsRepository");
            QUAREVIAUtils.VerifyArgumentNotNull(lastTransformation, "lastTransformation");
            QUAREVIAUtils.VerifyArgumentNotNull(releaseMethod, "releaseMethod");

            _wrappedObserver = observer;
            _refreshableItemsRepository = refreshableItemsRepository;
            _lastTransformation = lastTransformation;
            _releaseMethod = releaseMethod;
        }

        /// <summary>Creates instance of the <see cref="RefreshableObserver{TData}" /> class.</summary>
        /// <param name="observer">Instance of the <see cref="IObserver{T}" /> interface.</param>
        /// <param name="refreshableItemsRepository">Repository that should track if observer data content was changed.</param>
        /// <returns></returns>
        public static RefreshableObserver<TData> Create(DataContract.Observers.IObserver<TData> observer,
                                                        IRefreshableItemsRepository refreshableItemsRepository)
        {
            // The default release casts the observer to IUnsubscribable; it throws
            // InvalidCastException if the passed object is not one.
            return Create(observer, refreshableItemsRepository, new CommonObserverLastTransformation<TData>(),
                          onObserverRelease);
        }

        /// <summary>Creates instance of the <see cref="RefreshableObserver{TData}" /> class.</summary>
        /// <param name="observer">Instance of the <see cref="IObserver{T}" /> interface.</param>
        /// <param name="refreshableItemsRepository">Repository that should track if observer data content was changed.</param>
        /// <param name="releaseMethod">A method to release wrapped observer.</param>
        /// <returns>New instance of the <see cref="RefreshableObserver{TData}" /> class.</returns>
        public static RefreshableObserver<TData> Create(DataContract.Observers.IObserver<TData> observer,
                                                        IRefreshableItemsRepository refreshableItemsRepository,
                                                        ReleaseDelegate<TData> releaseMethod)
        {
            return Create(observer, refreshableItemsRepository, new CommonObserverLastTransformation<TData>(),
                          releaseMethod);
        }

        /// <summary>Creates instance of the <see cref="RefreshableObserver{TData}" /> class.</summary>
        /// <param name="observer">Instance of the <see cref="IObserver{T}" /> interface.</param>
        /// <param name="refreshableItemsRepository">Repository that should track if observer data content was changed.</param>
        /// <param name="lastTransformation">Transformation of last values from <see cref="IObserver{T}" />.</param>
        /// <param name="releaseMethod">A method to release wrapped observer.</param>
        /// <returns>New instance of the <see cref="RefreshableObserver{TData}" /> class.</returns>
        public static RefreshableObserver<TData> Create(DataContract.Observers.IObserver<TData> observer,
                                                        IRefreshableItemsRepository refreshableItemsRepository,
                                                        IObserverLastTransformation<TData> lastTransformation,
                                                        ReleaseDelegate<TData> releaseMethod)
        {
            var result = new RefreshableObserver<TData>(observer, refreshableItemsRepository, lastTransformation,
                                                        releaseMethod);
            result.initialize();
            return result;
        }

        #endregion

        #region IRefreshable<IObserver<TData>> Members

        // event
        /// <summary>Occurs when value of an observer 'last' data is changed.</summary>
        public event EventHandler Invalidated;

        // properties
        /// <summary>Indicates whether value of an observer 'last' is changed.</summary>
        public bool IsInvalidated
        {
            [DebuggerStepThrough]
            get
            {
                // Volatile flags let this be read without the lock, which the handlers rely on
                // while they hold it.
                return _isStateInvalidated || _isLastInvalidated;
            }
        }

        public void Refresh()
        {
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                if (IsInvalidated)
                {
                    // The transformation receives the previous and new value, so it can merge or
                    // replace. Both state and last are copied even if only one flag was set.
                    _last = _lastTransformation.Transform(_last, _wrappedObserver.GetLast());
                    _lastState = _wrappedObserver.GetState();
                    // The refreshed flags are combined with OR, so two Refresh calls without
                    // NotifyListeners in between still notify once for each kind of change.
                    _isLastRefreshed |= _isLastInvalidated;
                    _isStateRefreshed |= _isStateInvalidated;
                    _isLastInvalidated = false;
                    _isStateInvalidated = false;
                }
            }
        }

        public void NotifyListeners()
        {
            bool isStateRefreshed;
            bool isLastRefreshed;
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                // The flags are taken and cleared under the lock, but handlers run outside it.
                // Each change is reported once, and handlers may call GetLast without deadlocking.
                isStateRefreshed = _isStateRefreshed;
                isLastRefreshed = _isLastRefreshed;
                _isStateRefreshed = false;
                _isLastRefreshed = false;
            }

            if (isStateRefreshed)
            {
                // State is reported before last, so listeners can check availability first.
                invokeDataEventHandler(StateChanged, _lastState);
            }

            if (isLastRefreshed)
            {
                invokeDataEventHandler(LastChanged, _last);
            }
        }
        #endregion

        #region IObserver<TData> Members

        /// <summary>
        /// Returns the value copied at the last Refresh, not the wrapped observer's live state. It
        /// reads the volatile field without a lock.
        /// </summary>
        public ObserverState GetState()
        {
            return _lastState;
        }

        public TData GetLast()
        {
            lock (_syncRoot)
            {
                return _last;
            }
        }

        // event
        /// <summary>Occurs when wrapped observer state has been changed.</summary>
        public event DataEventHandler<ObserverState> StateChanged;

        // event
        /// <summary>Occurs when wrapped observer data content has been changed.</summary>
        public event DataEventHandler<TData> LastChanged;

        #endregion

        #region IReleasable Members

        /// <summary>Releases an observer. When observer is released it can not be revived again.</summary>
        /// <remarks>
        ///     <para>Releasing an observer is required to free resources (objects and network streams) that are used in 'last'
        ///     properties of an observer.</para>
        /// </remarks>
        public void Release()
        {
            // Delegated to the method chosen at creation. The default unsubscribes this instance.
            _releaseMethod(this);
        }
        #endregion

        #region Implementation

        private void onWrappedObserverStateChanged(object sender, DataEventArgs<ObserverState> e)
        {
            bool eventRequired;
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                // Invalidated is raised only when the observer goes from clean to dirty, so many
                // wrapped events before one Refresh produce a single repository entry.
                eventRequired = !IsInvalidated;
                _isStateInvalidated = true;
            }
            // Raised outside the lock. The repository's handler takes its own lock, and holding
            // both could deadlock.
            if (eventRequired) raiseInvalidated();
        }

        private void onWrappedObserverLastChanged(object sender, DataEventArgs<TData> e)
        {
            bool eventRequired;
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                eventRequired = !IsInvalidated;
                _isLastInvalidated = true;
            }
            if (eventRequired) raiseInvalidated();
        }

        private void raiseInvalidated()
        {
            EventsHelper.InvokeEventHandler(Invalidated, this, EventArgs.Empty);
        }

        private void invokeDataEventHandler<T>(DataEventHandler<T> handler, T args)
        {
            if (handler != null)
            {
                handler(this, new DataEventArgs<T>(args));
            }
        }

        private void registerObserver()
        {
            _refreshableItemsRepository.Register(this);
        }

        private void unregisterObserver()
        {
            _refreshableItemsRepository.Unregister(this);
        }

        private static void onObserverRelease(DataContract.Observers.IObserver<TData> observer)
        {
            ((IUnsubscribable) observer).Unsubscribe();
        }

        #endregion
    }
}
