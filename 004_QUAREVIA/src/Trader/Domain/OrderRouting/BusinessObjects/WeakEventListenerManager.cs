/*
 * Holds event listeners through weak references per instance; each SendEvent pass delivers the
 * item to live listeners in queue order and drops those already garbage collected.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	internal sealed class WeakEventListenerManager<TItem>
	{
		public interface IEventListener
		{
			void OnEvent(TItem item);
		}

		private readonly Queue<System.WeakReference> _listeners = new Queue<System.WeakReference>();

		public void SendEvent(TItem item)
		{
			// Only listeners queued before the pass are visited.
			int count = _listeners.Count;

			while (count > 0)
			{
				var listenerReference = _listeners.Dequeue();
				var eventListener = listenerReference.Target as IEventListener;

				if (eventListener != null)
				{
					_listeners.Enqueue(listenerReference);

					eventListener.OnEvent(item);
				}

				count--;
			}
		}

		public void AddListener(IEventListener eventListener)
		{
			_listeners.Enqueue(new System.WeakReference(eventListener));
		}
	}
}
