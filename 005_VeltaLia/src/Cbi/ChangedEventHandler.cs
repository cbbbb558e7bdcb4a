/*
 * Delegate signature for handlers of change events carrying ChangedEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void ChangedEventHandler(object sender, ChangedEventArgs e);
}
