/*
 * Delegate signature for order selection events carrying OrderSelectedEventArgs.
 */
namespace VeltaLia.Gui
{
	public delegate void OrderSelectedEventHandler(object sender, OrderSelectedEventArgs e);
}
