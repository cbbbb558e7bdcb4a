/*
 * Delegate signature for replay data events carrying ReplayDataEventArgs.
 */
namespace VeltaLia.Data
{
	public delegate void ReplayDataEventHandler(object sender, ReplayDataEventArgs e);
}
