/*
 * Delegate signature for handlers of events carrying NTEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void NTEventHandler(object sender, NTEventArgs e);
}
