/*
 * Carries one reported state change of an order and applies it. Process first brings the order up
 * to date from the event. If the order belongs to an OCO group, it then queues
 * Order.HandleOcoOrdersNow with this event through Globals.SynchronizeInvoke.AsyncInvoke. Last, it
 * calls the account's orderStatusEventHandler with the account as sender. The string indexer reads
 * and writes every persisted field by name, and the internal parameterless constructor gives an
 * empty instance for it to fill.
 */
#region Using declarations
using System;
using System.Diagnostics;
using Wilson.ORMapper;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// A state change of an order as its adapter (or the simulator) reports it. Processing it
	/// brings the order up to date, lets the other orders of its OCO group follow, and tells the
	/// account's OrderStatus subscribers. It is also one row of the order's history in the
	/// database.
	/// </summary>
	public class OrderStatusEventArgs : NTEventArgs, IObjectHelper
	{
		#region Variables
		private double		avgFillPrice;
		private int			filled;
		private double		limitPrice;
		private Order		order;
		private string		orderId;
		private OrderState	orderState;
		private int			quantity;
		private double		stopPrice;
		private DateTime	time;
		#endregion

		/// <summary>
		/// For the database, which fills the values in through the indexer.
		/// </summary>
		internal OrderStatusEventArgs() : base(null)
		{}

		/// <summary>
		/// The connection comes from the order, so a null order gives a null connection, and a null
		/// native error is stored as an empty string.
		/// </summary>
		public OrderStatusEventArgs(Order order, ErrorCode errorCode, string nativeError, string orderId, double limitPrice, double stopPrice, int quantity, double avgFillPrice, int filled, OrderState orderState, DateTime time)
			: base(order == null ? null : order.Connection, errorCode, nativeError == null ? string.Empty : nativeError)
		{
			this.avgFillPrice	= avgFillPrice;
			this.filled			= filled;
			this.limitPrice		= limitPrice;
			this.order			= order;
			this.orderId		= orderId;
			this.orderState		= orderState;
			this.quantity		= quantity;
			this.stopPrice		= stopPrice;
			this.time			= time;
		}

		#region Properties
		public double AvgFillPrice		{ get { return avgFillPrice; } }
		public override ClassId ClassId	{ get { return ClassId.OrderStatusEventArgs; } }
		public int Filled				{ get { return filled; } }
		public double LimitPrice		{ get { return limitPrice; } }
		/// <summary>
		/// The only settable property, so the order can be attached or replaced after the event was
		/// built.
		/// </summary>
		public Order Order				{ get { return order; } set { order = value; } }
		public string OrderId			{ get { return orderId; } }
		public OrderState OrderState	{ get { return orderState; } }
		public int Quantity				{ get { return quantity; } }
		public double StopPrice			{ get { return stopPrice; } }
		public DateTime Time			{ get { return time; } }
		#endregion

		protected internal override void Process()
		{
			// Expects order to be set, because every step below dereferences it.
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + order.Connection.Name + ") Cbi.OrderStatusEventArgs.Process: " + ToString());

			// Update runs first so that the OCO handling and the subscribers below see the order
			// already in its new state.
			order.Update(this);

			// A null or empty Oco string means the order has no group; otherwise the group
			// handling is queued rather than run here, with this event and null as its arguments.
			if (order.Oco != null && order.Oco.Length > 0)
				Globals.SynchronizeInvoke.AsyncInvoke(new Connection.WorkerArgs2(Order.HandleOcoOrdersNow), new object[] { this, null });

			// Subscribers are called directly on this thread, with the account as sender and this
			// event as arguments.
			if (order.Account.orderStatusEventHandler != null)
				order.Account.orderStatusEventHandler(order.Account, this);
		}

		public override string ToString()
		{
			// Prints empty text where the order or its instrument is missing, so an event can be
			// logged before an order is attached; the order name appears both after the id and as
			// Name.
			return "Order='" + orderId + "/" + (order == null ? string.Empty : order.Name) +
				"' Name='" + (order == null ? string.Empty : order.Name) +
				"' State=" + orderState +
				" Instrument='" + (order == null || order.Instrument == null ? string.Empty : order.Instrument.FullName) +
				"' Action=" + (order == null ? string.Empty : order.OrderAction.ToString()) +
				" Limit price=" + limitPrice +
				" Stop price=" + stopPrice +
				" Quantity=" + Gui.Globals.FormatQuantity(quantity, false) +
				" Filled=" + filled +
				" Fill price=" + avgFillPrice +
				" Error=" + Error +
				" Native error='" + NativeError + "'";
		}

		#region IObjectHelper
		public object this[string memberName]
		{
			get
			{
				switch (memberName)
				{
					case "AvgFillPrice":	return avgFillPrice;
					// Enums are handed over as int, and the setter casts the stored value back to
					// the enum type.
					case "Error":			return (int) Error;
					case "Filled":			return filled;
					case "LimitPrice":		return limitPrice;
					case "NativeError":		return NativeError;
					case "Order":			return order;
					case "OrderId":			return orderId;
					case "OrderState":		return (int) orderState;
					case "Quantity":		return quantity;
					case "StopPrice":		return stopPrice;
					case "Time":			return time;
					// Any name outside this list throws, so a new persisted field needs a case in
					// both the getter and the setter.
					default: throw new Exception("Cbi.OrderStatusEventArgs: Invalid Member '" + memberName + "'");
				}
			}
			set
			{
				switch (memberName)
				{
					case "AvgFillPrice":	avgFillPrice	= (double) value;			break;
					case "Error":			Error			= (ErrorCode) value;		break;
					case "Filled":			filled			= (int) value;				break;
					case "LimitPrice":		limitPrice		= (double) value;			break;
					case "NativeError":		NativeError		= (string) value;			break;
					case "Order":			order			= (Order) value;			break;
					case "OrderId":			orderId			= (string) value;			break;
					case "OrderState":		orderState		= (OrderState) value;		break;
					case "Quantity":		quantity		= (int) value;				break;
					case "StopPrice":		stopPrice		= (double) value;			break;
					case "Time":			time			= (DateTime) value;			break;
					default: throw new Exception("Cbi.OrderStatusEventArgs: Invalid Member '" + memberName + "'");
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Status events of one order, oldest first.
	/// </summary>
	public class OrderStatusEventCollection : NTCollection
	{
		public void Add(OrderStatusEventArgs e)
		{
			// Appends only, so the collection keeps events in the order they were added.
			List.Add(e);
		}

		public OrderStatusEventArgs this[int index]
		{
			get { return (OrderStatusEventArgs) List[index]; }
		}
	}
}
