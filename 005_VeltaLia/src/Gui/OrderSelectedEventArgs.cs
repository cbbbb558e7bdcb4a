using System;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Arguments of an order grid's selection: the order selected.
	/// </summary>
	public class OrderSelectedEventArgs : EventArgs
	{
		private Order order;

		public OrderSelectedEventArgs(Order order)
		{
			this.order = order;
		}

		public Order Order
		{
			get { return order; }
		}
	}
}
