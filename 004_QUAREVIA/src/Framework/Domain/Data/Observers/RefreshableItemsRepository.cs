using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>Represents repository of data items which value may be changed.</summary>
    public sealed class RefreshableItemsRepository : IRefreshableItemsRepository, IRefreshable
    {
        #region Implementation

        private readonly object _syncRoot;

        private IList<IRefreshable> _invalidatedList;
        private IList<IRefreshable> _refreshList;

        #endregion

        #region .ctor

        /// <summary>Initializes new instance of the <see cref="RefreshableItemsRepository" /> class.</summary>
        public RefreshableItemsRepository()
        {
            _syncRoot = new object();
            _invalidatedList = new List<IRefreshable>();
            _refreshList = new List<IRefreshable>();
        }

        #endregion

        #region IRefreshableItemsRepository implementation

        // event
        public event EventHandler Invalidated;

        // property
        public bool IsInvalidated
        {
            get
            {
                lock (_syncRoot)
                {
                    return _invalidatedList.Count > 0;
                }
            }
        }

        /// <summary>
        /// Swaps the lists under the lock and refreshes outside it. Items invalidated during the
        /// loop go to the new list and will wait for the next Refresh. _refreshList is kept so that
        /// NotifyListeners notifies the same batch.
        /// </summary>
        public void Refresh()
        {
            lock (_syncRoot)
            {
                _refreshList = _invalidatedList;
                _invalidatedList = new List<IRefreshable>(_refreshList.Count);
            }
            foreach (var refreshable in _refreshList)
            {
                refreshable.Refresh();
            }
        }

        /// <summary>
        /// Must follow Refresh. It walks the batch captured by the last Refresh, and runs without
        /// the lock.
        /// </summary>
        public void NotifyListeners()
        {
            foreach (var refreshable in _refreshList)
            {
                refreshable.NotifyListeners();
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Registers item which refreshable value may be retrieved by calling or refreshable object will notify
        /// repository on next update event.
        /// </summary>
        /// <param name="refreshableObject"><see cref="IRefreshable" /> object which should be registered in repository.</param>
        public void Register(IRefreshable refreshableObject)
        {
            // Subscribes before checking IsInvalidated so an invalidation arriving between the two
            // steps is not lost. That same race can add an item twice, and the item is then
            // refreshed twice.
            refreshableObject.Invalidated += onInvalidated;
            if (refreshableObject.IsInvalidated)
            {
                addToInvalidatedCollection(refreshableObject);
            }
        }

        /// <summary>Unregisters item from repository.</summary>
        /// <param name="refreshableObject"><see cref="IRefreshable" /> object which should be removed from repository.</param>
        public void Unregister(IRefreshable refreshableObject)
        {
            // Only detaches the handler. An item already queued in the invalidated list is still
            // refreshed on the next Refresh.
            refreshableObject.Invalidated -= onInvalidated;
        }

        #endregion

        private void onInvalidated(object sender, EventArgs e)
        {
            var invalidated = sender as IRefreshable;
            if (invalidated != null)
            {
                addToInvalidatedCollection(invalidated);
            }
        }

        private void onInvalidated()
        {
            EventsHelper.InvokeEventHandler(Invalidated, this, null);
        }

        /// <summary>
        /// Invalidated is raised only on the empty-to-non-empty transition. Further additions
        /// before the next Refresh raise nothing, so listeners get one signal per batch.
        /// </summary>
        private void addToInvalidatedCollection(IRefreshable refreshable)
        {
            bool eventRequired;
            lock (_syncRoot)
            {
                eventRequired = !IsInvalidated;
                _invalidatedList.Add(refreshable);
            }
            // Raised outside the lock so handlers may call back into the repository without
            // deadlocking.
            if (eventRequired) onInvalidated();
        }
    }
}
