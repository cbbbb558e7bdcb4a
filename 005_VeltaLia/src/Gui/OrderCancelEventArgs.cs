using System;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Arguments of an order grid's cancel request: the order to cancel.
	/// </summary>
	public class OrderCancelEventArgs : EventArgs
	{
		private Order order;

		public OrderCancelEventArgs(Order order)
		{
			this.order = order;
		}

		public Order Order
		{
			get { return order; }
		}
	}
}
