using System;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// One change that a screen collects for an order before OrderChangeCollection.Submit sends
	/// the lot: a cancel, or a decrease to a new quantity.
	/// </summary>
	public class OrderChange
	{
		public enum ChangeType
		{
			Cancel,
			Decrease
		}

		private ChangeType	changeType;
		private double		limitPrice;
		private string		oco;
		private Order		order;
		private int			quantity;
		private double		stopPrice;

		public OrderChange(ChangeType changeType, double limitPrice, string oco, Order order, int quantity, double stopPrice)
		{
			this.changeType	= changeType;
			this.limitPrice	= limitPrice;
			this.oco		= oco;
			this.order		= order;
			this.quantity	= quantity;
			this.stopPrice	= stopPrice;
		}

		public ChangeType Type
		{
			get { return changeType; }
		}

		public double LimitPrice
		{
			get { return limitPrice; }
		}

		public string Oco
		{
			get { return oco; }
		}

		public Order Order
		{
			get { return order; }
		}

		public int Quantity
		{
			get { return quantity; }
		}

		public double StopPrice
		{
			get { return stopPrice; }
		}

		/// <summary>
		/// Cancels the order, or sets its new quantity and sends the change.
		/// </summary>
		public void Submit()
		{
			if (changeType == ChangeType.Cancel)
				order.Cancel();
			else
			{
				order.Quantity = quantity;
				order.Change();
			}
		}
	}
}
