/*
 * Delegate signature for handlers of log events carrying LogEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void LogEventHandler(object sender, LogEventArgs e);
}
