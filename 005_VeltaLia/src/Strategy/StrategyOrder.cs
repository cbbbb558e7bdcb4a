/*
 * Wraps an order a strategy placed so that it can still be reported after the strategy's order
 * proxy no longer holds the order, adding the error a rejected submission gave. Every property
 * except Error and NativeError reads the wrapped order at the moment it is called.
 */
#region Using declarations
using System;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// What a strategy's order proxy reports when it no longer holds the order itself: the order
	/// the strategy placed, with the error a rejected submission gave.
	/// </summary>
	internal class StrategyOrder
	{
		/// <summary>
		/// Both error fields keep their empty defaults when the one-argument constructor is used,
		/// so ToString then prints only the order.
		/// </summary>
		private ErrorCode	error			= ErrorCode.NoError;
		private string		nativeError		= string.Empty;
		private Order		order;

		internal StrategyOrder(Order order)
		{
			this.order = order;
		}

		/// <summary>
		/// Chains to the one-argument constructor to store the order first, then records the
		/// rejection's error and the native text that came with it.
		/// </summary>
		internal StrategyOrder(Order order, ErrorCode error, string nativeError) : this(order)
		{
			this.error			= error;
			this.nativeError	= nativeError;
		}

		public double AvgFillPrice			{ get { return order.AvgFillPrice; } }
		public ErrorCode Error				{ get { return error; } }
		public int Filled					{ get { return order.Filled; } }
		public string FromEntrySignal		{ get { return order.FromEntrySignal; } }
		public Instrument Instrument		{ get { return order.Instrument; } }
		public double LimitPrice			{ get { return order.LimitPrice; } }
		public bool LiveUntilCancelled		{ get { return order.LiveUntilCancelled; } }
		public string Name					{ get { return order.Name; } }
		public string NativeError			{ get { return nativeError; } }
		public string Oco					{ get { return order.Oco; } }
		internal Order Order				{ get { return order; } }
		public OrderAction OrderAction		{ get { return order.OrderAction; } }
		public string OrderId				{ get { return order.OrderId; } }
		public OrderState OrderState		{ get { return order.OrderState; } }
		public OrderType OrderType			{ get { return order.OrderType; } }
		public bool OverFill				{ get { return order.OverFill; } }
		public int Quantity					{ get { return order.Quantity; } }
		public double StopPrice				{ get { return order.StopPrice; } }
		public DateTime Time				{ get { return order.Time; } }
		public TimeInForce TimeInForce		{ get { return order.TimeInForce; } }
		public string Token					{ get { return order.Token; } }

		public override string ToString()
		{
			// The error part is appended only when an error was set, e.g. " Error=X
			// NativeError='text'".
			return order.ToString() + (error != ErrorCode.NoError ? " Error=" + error + " NativeError='" + nativeError + "'" : string.Empty);
		}
	}
}
