/*
 * Delegate signature for bars reload events carrying BarsReloadEventArgs.
 */
namespace VeltaLia.Data
{
	public delegate void BarsReloadEventHandler(object sender, BarsReloadEventArgs e);
}
