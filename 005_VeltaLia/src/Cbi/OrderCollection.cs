#region Using declarations
using System;
using System.Collections;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Orders of an account or a strategy.
	/// </summary>
	public class OrderCollection : NTCollection
	{
		public void Add(Order order)
		{
			List.Add(order);
		}

		public bool Contains(Order order)
		{
			return List.Contains(order);
		}

		public void CopyTo(Order[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public Order FindByOrderId(string orderId)
		{
			lock (this)
				foreach (Order order in List)
					if (order.OrderId == orderId)
						return order;
			return null;
		}

		/// <summary>
		/// The order with this id that is not in a final state, or, with terminated true, in any state.
		/// </summary>
		public Order FindByOrderId(string orderId, bool terminated)
		{
			lock (this)
				foreach (Order order in List)
					if (order.OrderId == orderId && (terminated || !order.TerminatedState))
						return order;
			return null;
		}

		/// <summary>
		/// Lowers the outstanding quantity of the working orders by the given amount, from the
		/// last order back: orders that would keep nothing are cancelled, the last one reached
		/// is changed.
		/// </summary>
		public void DecreaseQuantity(int quantity)
		{
			ArrayList orders;
			lock (this)
				orders = new ArrayList(InnerList);
			for (int i = orders.Count - 1; i >= 0 && quantity > 0; i--)
			{
				Order order = (Order) orders[i];
				if (order.TerminatedState)
					continue;
				int outstanding = order.Quantity - order.Filled;
				if (outstanding <= quantity)
				{
					order.Cancel();
					quantity -= outstanding;
				}
				else
				{
					order.Quantity -= quantity;
					order.Change();
					quantity = 0;
				}
			}
		}

		public Order FindByToken(string token)
		{
			lock (this)
				foreach (Order order in List)
					if (order.Token == token)
						return order;
			return null;
		}

		public int IndexOf(Order order)
		{
			return List.IndexOf(order);
		}

		/// <summary>
		/// Quantity still to be filled over the orders that are not in a final state.
		/// </summary>
		public int OutstandingQuantity
		{
			get
			{
				int quantity = 0;
				lock (this)
					foreach (Order order in List)
						if (!order.TerminatedState)
							quantity += order.Quantity - order.Filled;
				return quantity;
			}
		}

		public void Remove(Order order)
		{
			List.Remove(order);
		}

		public void Sort(IComparer comparer)
		{
			lock (this)
				InnerList.Sort(comparer);
		}

		public Order this[int index]
		{
			get { return (Order) List[index]; }
		}
	}
}
