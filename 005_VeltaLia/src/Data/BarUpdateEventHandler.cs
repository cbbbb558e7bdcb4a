/*
 * Delegate signature for bar update events carrying BarUpdateEventArgs.
 */
namespace VeltaLia.Data
{
	public delegate void BarUpdateEventHandler(object sender, BarUpdateEventArgs e);
}
