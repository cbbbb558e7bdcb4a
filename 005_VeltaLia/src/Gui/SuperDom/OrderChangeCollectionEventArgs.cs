using System;

namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// Carries the order changes of an OrderChangeCollectionEventHandler event.
	/// </summary>
	public class OrderChangeCollectionEventArgs : EventArgs
	{
		private OrderChangeCollection orderChanges;

		public OrderChangeCollectionEventArgs(OrderChangeCollection orderChanges)
		{
			this.orderChanges = orderChanges;
		}

		public OrderChangeCollection OrderChanges
		{
			get { return orderChanges; }
		}
	}
}
