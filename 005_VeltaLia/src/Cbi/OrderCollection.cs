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
		/// The order with this id that is (terminated true) or is not (false) in a final state.
		/// </summary>
		public Order FindByOrderId(string orderId, bool terminated)
		{
			lock (this)
				foreach (Order order in List)
					if (order.OrderId == orderId && order.TerminatedState == terminated)
						return order;
			return null;
		}

		public int IndexOf(Order order)
		{
			return List.IndexOf(order);
		}

		public void Remove(Order order)
		{
			List.Remove(order);
		}

		public Order this[int index]
		{
			get { return (Order) List[index]; }
		}
	}
}
