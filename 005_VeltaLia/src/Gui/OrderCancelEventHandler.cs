/*
 * Delegate signature for order cancel events carrying OrderCancelEventArgs.
 */
namespace VeltaLia.Gui
{
	public delegate void OrderCancelEventHandler(object sender, OrderCancelEventArgs e);
}
