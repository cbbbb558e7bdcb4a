/*
 * Registry of live collections for one item type, used to broadcast changes, removals, clears and
 * newly authorized accounts to all of them. Each closed generic type has its own static queue of
 * weak references, so a collection nobody else holds can be garbage collected and is dropped from
 * the queue the next time any broadcast passes over it.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	public static class BizCollectionBridge<TObject>
	{
		private static readonly Queue<System.WeakReference> _collections = new Queue<System.WeakReference>();

		public static void ClearAllBizBaseCollections()
		{
			ClearAllBizBaseCollections(true);
		}

		public static void ClearAllBizBaseCollections(bool rerequestData)
		{
			clearAllBaseCollections(rerequestData);
		}

		public static void RemoveBizObjectFromAllCollections(TObject bizObject)
		{
			removeBizObjectFromAllCollectionsOfType(bizObject);
		}

		public static void ProcessAllBaseCollectionChanged(TObject changedItem)
		{
			// Capturing the count first limits the pass to entries present at its start, so
			// entries added during callbacks wait for the next pass; each live entry is queued
			// again and dead ones fall out.
			int count = _collections.Count;
			while (count > 0)
			{
				System.WeakReference item = _collections.Dequeue();
				var collection = ((ICollectionBridgeCallback<TObject>) item.Target);
				if (collection != null)
				{
					_collections.Enqueue(item);
					collection.ProcessChangedEvent(changedItem);
				}
				count--;
			}
		}

		public static void AuthorizedAccountAdded(int accountId)
		{
			int count = _collections.Count;
			while (count > 0)
			{
				System.WeakReference item = _collections.Dequeue();
				var collection = ((ICollectionBridgeCallback<TObject>) item.Target);
				if (collection != null)
				{
					_collections.Enqueue(item);
					collection.ProcessAuthorizedAccountAdded(accountId);
				}
				count--;
			}
		}

		internal static void AddCollection(ICollectionBridgeCallback<TObject> collection)
		{
			_collections.Enqueue(new System.WeakReference(collection));
		}

		private static void clearAllBaseCollections(bool rerequestData)
		{
			// Forcing a collection first lets collections that are no longer referenced be dropped
			// instead of being cleared and asked to reload.
			System.GC.Collect();
			int count = _collections.Count;
			while (count > 0)
			{
				System.WeakReference item = _collections.Dequeue();
				var collection = (ICollectionBridgeCallback<TObject>) item.Target;
				if (collection != null)
				{
					collection.ProcessClear(rerequestData);
					_collections.Enqueue(item);
				}
				count--;
			}
		}

		private static void removeBizObjectFromAllCollectionsOfType(TObject bizObject)
		{
			// The object is detached from its events once here, before any collection removes it.
			var closable = bizObject as IClosable;
			if (closable != null)
				closable.DetachFromEvents();

			int count = _collections.Count;
			while (count > 0)
			{
				System.WeakReference item = _collections.Dequeue();
				var collection = ((ICollectionBridgeCallback<TObject>) item.Target);
				if (collection != null)
				{
					collection.Remove(bizObject);
					_collections.Enqueue(item);
				}
				count--;
			}
		}
	}
}
