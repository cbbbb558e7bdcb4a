/*
 * Delegate signature for handlers of execution updates carrying ExecutionUpdateEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void ExecutionUpdateEventHandler(object sender, ExecutionUpdateEventArgs e);
}
