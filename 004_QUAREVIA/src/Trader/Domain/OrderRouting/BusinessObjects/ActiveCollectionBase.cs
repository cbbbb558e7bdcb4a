/*
 * Keeps a filtered, sorted, live view of items keyed by unique identifier and reports each change
 * through Changed. Items arrive by AddOrUpdate or ProcessChangedEvent, which the static bridge or
 * a weak event manager can call, and leave by Remove or ProcessClear; each path runs the filter,
 * then adds, re-places or drops the item in the SortingArrayList. Completeness comes from an
 * attached query while one is set and from a local flag otherwise, and clears or newly authorized
 * accounts can reset it and ask for data again.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	public abstract class ActiveCollectionBase<TItem, TKey> : IActiveCollection<TItem>, ICollectionBridgeCallback<TItem>, WeakEventListenerManager<TItem>.IEventListener
		where TItem : class, IIdentityProvider<TKey> where TKey : IEquatable<TKey>
	{
		public const int UNDEFINED_ITEM_INDEX = -1;

		private SortingArrayList<TItem, TKey> _data;

		private QUAREVIA.Trader.Domain.OrderRouting.Queries.QueryBase<TItem> _query;

		/// <summary>
		/// Null means every item is accepted, as set by the sort-only constructor.
		/// </summary>
		protected IFilter<TItem> Filters;
		private bool _isDataComplete;

		private ISort<TItem> _sorts;

		/// <summary>
		/// When true, items already present are left untouched on update and no notice is raised
		/// for them; adds and removals still happen.
		/// </summary>
		protected bool SkipModificationEvents;

		public event System.Action<CollectionChangedEventArgs<TItem>> Changed;

		public event Action DataRerequestNeeded;

		public abstract void RetrieveDataFromGateway();

		protected SortingArrayList<TItem, TKey> GetData() { return _data; }
			
		internal ActiveCollectionBase(IFilter<TItem> filters, ISort<TItem> sorts,
			IEnumerable<TItem> inputData)
		{
			if (filters == null)
				throw new ArgumentNullException(GetType().Name, "Trying to create a collection with a null filter.");
			if (sorts == null)
				throw new ArgumentNullException(GetType().Name, "Trying to create a collection with a null sort.");

			initialize(filters, sorts, inputData);
		}

		internal ActiveCollectionBase(ISort<TItem> sorts, IEnumerable<TItem> inputData)
		{
			if (sorts == null)
				throw new ArgumentNullException(GetType().Name, "Trying to create a collection with a null sort.");

			initialize(null, sorts, inputData);
		}

		public virtual int Count
		{
			get { return _data.Count; }
		}

		public TItem this[int index]
		{
			get { return _data.GetKey(index); }
		}

		public virtual bool DataComplete
		{
			// While a query is attached its own completion state wins; the local flag only counts
			// once clearQuery has detached it.
			get { return _query != null ? _query.DataComplete : _isDataComplete; }
			set
			{
				// A DataComplete notice goes out only on a false-to-true change of the local flag,
				// while the Collection notice is raised on every set, even when the value is
				// unchanged.
				bool firstTime = !_isDataComplete && value;
				_isDataComplete = value;

				if (firstTime)
					OnChanged(new CollectionChangedEventArgs<TItem>(null, ChangeType.DataComplete, UNDEFINED_ITEM_INDEX));

				OnChanged(new CollectionChangedEventArgs<TItem>(null, ChangeType.Collection, UNDEFINED_ITEM_INDEX));
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<TItem> GetEnumerator()
		{
			return _data.GetEnumerator();
		}

		public int AddOrUpdate(TItem biz)
		{
			ChangeType changeType;
			int changedBizIndex = addOrUpdateWithoutNotification(biz, out changeType);

			// there was no change to the data
			if (changedBizIndex == -1)
				return changedBizIndex;

			OnChanged(new CollectionChangedEventArgs<TItem>(biz, changeType, changedBizIndex));
			return changedBizIndex;
		}

		public void OnEvent(TItem item)
		{
			ProcessChangedEvent(item);
		}

		public override string ToString()
		{
			return new ToStringUtility(GetType()).Append("Data", _data).ToString();
		}

		/// <summary>
		/// Rmoves the passed in biz object from the collection.
		/// </summary>
		/// <param name="bizItem">Biz object to remove from the collection.</param>
		public void Remove(TItem bizItem)
		{
			// An item that no longer passes the filter is left in place by this path; such items
			// are dropped in addOrUpdateWithoutNotification instead.
			if (Filters == null || Filters.Matches(bizItem))
			{
				int index = _data.IndexOfValue(bizItem.UniqueIdentifier);

				if (index >= 0)
				{
					_data.RemoveAt(index);
					OnChanged(new CollectionChangedEventArgs<TItem>(bizItem, ChangeType.Remove, index));
				}
			}
		}

		public void ProcessAuthorizedAccountAdded(int accountId)
		{
			// The base check always returns false, so only subclasses that override
			// IsAccountFilterMatches drop their query, mark themselves incomplete and ask
			// DataRerequestNeeded listeners to reload.
			if (IsAccountFilterMatches(accountId))
			{
				clearQuery();
				DataComplete = false;

				onDataRerequestNeeded();
			}
		}

		public void ProcessChangedEvent(TItem changedItem)
		{
			// A null item stands for a change to the whole set and only produces a Collection
			// notice.
			if (changedItem == null)
			{
				OnChanged(new CollectionChangedEventArgs<TItem>(null, ChangeType.Collection, UNDEFINED_ITEM_INDEX));
				return;
			}

			AddOrUpdate(changedItem);
		}

		public void ProcessClear(bool rerequestData)
		{
			// Walking from the end means each RemoveAt leaves the indices of the items still to
			// visit unchanged, so every Remove notice carries the index the item had at that
			// moment.
			for (int index = _data.Count - 1; index >= 0; index--)
			{
				var closable = _data.GetKey(index) as IClosable;
				if (closable != null)
					closable.DetachFromEvents();

				TItem item = _data.GetKey(index);
				_data.RemoveAt(index);
				OnChanged(new CollectionChangedEventArgs<TItem>(item, ChangeType.Remove, index));
			}

			clearQuery();
			DataComplete = false;

			if (rerequestData)
			{
				try
				{
					RetrieveDataFromGateway();
				}
				catch (ArgumentException)
				{
				}
			}
		}

		/// <summary>
		/// Clear the current query, in any.
		/// </summary>
		private void clearQuery()
		{
			if (_query != null)
				_query.QueryCompleted -= processQueryCompleted;

			_query = null;
		}

		private void initialize(IFilter<TItem> filters, ISort<TItem> sorts,
			IEnumerable<TItem> inputData)
		{
			Filters = filters;
			_sorts = sorts;

			_data = new SortingArrayList<TItem, TKey>(_sorts);

			if (inputData != null)
				addOrUpdateWithoutNotification(inputData);

			// The bridge keeps only a weak reference, so registering does not keep the collection
			// alive.
			BizCollectionBridge<TItem>.AddCollection(this);
		}

		private int addOrUpdateWithoutNotification(TItem item, out ChangeType changeType)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(item, "item");
			bool newItemMatchesFilter = (Filters == null || Filters.Matches(item));
			int currentItemIndex = _data.IndexOfValue(item.UniqueIdentifier);
			bool currentItemFound = currentItemIndex >= 0;
			int result;

			// Not matching and absent gives -1 with no change; not matching but present removes it
			// and returns its old index; matching and absent adds it; matching and present goes to
			// updateItem.
			if (!newItemMatchesFilter)
			{
				if (!currentItemFound)
				{
					changeType = ChangeType.Collection;
					result = -1;
				}
				else
				{
					changeType = ChangeType.Remove;
					_data.RemoveAt(currentItemIndex);
					result = currentItemIndex;
				}
			}
			else if (!currentItemFound)
			{
				changeType = ChangeType.Add;
				result = _data.Add(item, item.UniqueIdentifier);
			}
			else
				result = updateItem(item, currentItemIndex, out changeType);
			return result;
		}

		private int updateItem(TItem item, int itemIndex, out ChangeType changeType)
		{
			if (SkipModificationEvents)
			{
				changeType = ChangeType.Collection;
				return -1;
			}

			// Taking the item out and putting it back lets the sorted list place it by its current
			// values; an item at 5 landing at 2 reports Collection with index 2, one that stays at
			// 5 reports Modify with 5.
			_data.RemoveAt(itemIndex);
			int newItemIndex = _data.Insert(itemIndex, item, item.UniqueIdentifier);

			if (newItemIndex == itemIndex)
			{
				changeType = ChangeType.Modify;
				return newItemIndex;
			}
			
			changeType = ChangeType.Collection;
			return Math.Min(itemIndex, newItemIndex);
		}

		private void addOrUpdateWithoutNotification(IEnumerable<TItem> inputCollection)
		{
			if (inputCollection == null)
				throw new ArgumentNullException("inputCollection", "Trying to add or update collection with null input collection.");

			foreach (TItem inputItem in inputCollection)
			{
				ChangeType dummyChangeType;
				addOrUpdateWithoutNotification(inputItem, out dummyChangeType);
			}
		}

		private void processQueryCompleted()
		{
			// The query is detached before the flag is set so that the DataComplete getter reads
			// the local true value rather than the finished query.
			clearQuery();
			DataComplete = true;
		}

		protected void OnBizCollectionChanged(TItem changedBiz, ChangeType changeType, int changedBizIndex)
		{
			if (Changed != null)
				Changed(new CollectionChangedEventArgs<TItem>(changedBiz, changeType, changedBizIndex));
		}

		private void onDataRerequestNeeded()
		{
			if (DataRerequestNeeded != null)
				DataRerequestNeeded();
		}

		/// <summary>
		/// Override to provide specific account filtering.
		/// </summary>
		/// <param name="accountId">The account identifier.</param>
		/// <returns>True if we care about this account.</returns>
		protected virtual bool IsAccountFilterMatches(int accountId)
		{
			return false;
		}

		/// <summary>
		/// Set the current query.
		/// </summary>
		/// <param name="query"></param>
		protected void SetQuery(QueryBase<TItem> query)
		{
			// A null query is ignored and leaves any current query attached; otherwise the
			// previous one is unsubscribed before the new one's completion is hooked up.
			if (query == null)
				return;

			clearQuery();
			_query = query;
			_query.QueryCompleted += processQueryCompleted;
		}

		
		#region Collection Event Wrappers
		protected void OnChanged(CollectionChangedEventArgs<TItem> e)
		{
			if (Changed != null)
				Changed(e);
		}
		#endregion


	}
}
