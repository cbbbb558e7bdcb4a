#region Using declarations
using System;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents an order that has been submitted to VeltaLia. You
	/// can obtain order objects by calling the indexer in OrderCollection.
	/// </summary>
	public class OrderProxy : IOrder
	{
		/// <summary>
		/// Exactly one of these is set at a time: a live Order or a simulated StrategyOrder. Each
		/// getter reads whichever is set.
		/// </summary>
		private VeltaLia.Cbi.Order	order;
		private StrategyOrder	strategyOrder;
		
		/// <summary>
		/// The average fill price of the order (from fills applied to this order)
		/// </summary>
		public double AvgFillPrice
		{ get { return order == null ? strategyOrder.AvgFillPrice : order.AvgFillPrice; } }
		/// <summary>
		/// Gets the most recent order error code.
		/// </summary>
		public ErrorCode Error 
		{ get { return order == null ? strategyOrder.Error : ErrorCode.NoError; } }
		/// <summary>
		/// The number of filled shares in this order.
		/// </summary>
		public int Filled { get { return order == null ? strategyOrder.Filled : order.Filled; } }
		/// <summary>
		/// Points to the entry order name if a stop order.
		/// </summary>
		public string FromEntrySignal { get { return order == null ? strategyOrder.FromEntrySignal : order.FromEntrySignal; } }
		/// <summary>
		/// Gets the instrument object associated with this Order.
		/// </summary>
		public Instrument Instrument
		{ get { return order == null ? strategyOrder.Instrument : order.Instrument; } }
		/// <summary>
		/// Gets the limit price of the order.
		/// </summary>
		public double LimitPrice
		{ get { return order == null ? strategyOrder.LimitPrice : order.LimitPrice; } }
		/// <summary>
		/// Gets a value indicating whether the order lives until it is cancelled.
		/// </summary>
		public bool LiveUntilCancelled
		{ get { return order == null ? strategyOrder.LiveUntilCancelled : order.LiveUntilCancelled; } }
		/// <summary>
		/// Gets the order's name.  The order's name is used by VeltaLia to
		/// uniquely identify its orders.
		/// </summary>
		public string Name
		{ get { return order == null ? strategyOrder.Name : order.Name; } }
		/// <summary>
		/// This is the original error string received from the data feed
		/// </summary>
		public string NativeError
		{ get { return order == null ? strategyOrder.NativeError : string.Empty;	} }
		/// <summary>
		/// Setting a live order drops the strategy order; with neither set the getter returns null.
		/// </summary>
		internal Order Order 
		{ 
			get
			{
				if (order != null)
					return order;
				
				if (strategyOrder != null)
					return strategyOrder.Order;
				return null;
			}
			set
			{
				this.order = value;
				strategyOrder = null;
			}
		}
		/// <summary>
		/// 0 buy / 1 sell
		/// </summary>
		public OrderAction OrderAction
		{ get { return order == null ? strategyOrder.OrderAction : order.OrderAction; } }
		/// <summary>
		/// This is the unique identifier for an order
		/// </summary>
		public string OrderId
		{ get { return order == null ? strategyOrder.OrderId : order.OrderId; } }
		/// <summary>
		/// Registers this proxy on the order so that the order can find its wrapper; order must not
		/// be null.
		/// </summary>
		internal OrderProxy(Order order) 
		{
			this.order = order;
			this.order.Proxy = this;
		}
		/// <summary>
		/// Gets the name of the OCO block of which this order is part.
		/// </summary>
		public string Oco
		{ get { return order == null ? strategyOrder.Oco : order.Oco; } }
		/// <summary>
		/// Represents the type of order.
		/// </summary>
		public OrderType OrderType
		{ get { return order == null ? strategyOrder.OrderType : order.OrderType; } }
		/// <summary>
		/// Gets a value indicating whether the order was overfilled.
		/// </summary>
		public bool OverFill
		{ get { return order == null ? strategyOrder.OverFill : order.OverFill; } }
		/// <summary>
		/// Gets order quantity.
		/// </summary>
		public int Quantity
		{ get { return order == null ? strategyOrder.Quantity : order.Quantity; } }
		/// <summary>
		/// State of this order
		/// </summary>
		public OrderState OrderState
		{ get { return order == null ? strategyOrder.OrderState : order.OrderState; } }
		/// <summary>
		/// Switches the proxy to a simulated order and drops any live order. Getters then throw if
		/// strategyOrder is null.
		/// </summary>
		internal void SetStrategyOrder(StrategyOrder strategyOrder)
		{
			this.order = null;
			this.strategyOrder = strategyOrder;
		}
		/// <summary>
		/// Gets the stop price of the order.
		/// </summary>
		public double StopPrice
		{ get { return order == null ? strategyOrder.StopPrice : order.StopPrice; } }
		/// <summary>
		/// Gets the timestamp of the order.
		/// </summary>
		public DateTime Time
		{ get { return order == null ? strategyOrder.Time : order.Time; } }
		/// <summary>
		/// GTC or GTT
		/// </summary>
		public TimeInForce TimeInForce
		{ get { return order == null ? strategyOrder.TimeInForce : order.TimeInForce; } }
		/// <summary>
		/// Token is a string token passed to the account for tracking purposes.
		/// </summary>
		public string Token
		{ get { return order == null ? strategyOrder.Token : order.Token; } }
		
		/// <summary>
		/// Gets a text representation of the order.  The value of this property can
		/// be displayed to identify the order to the user.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return order == null ? strategyOrder.ToString() : order.ToString();
		}
	}
}
