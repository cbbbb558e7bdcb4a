/*
 * Delegate signature for order status events carrying OrderStatusEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void OrderStatusEventHandler(object sender, OrderStatusEventArgs e);
}
