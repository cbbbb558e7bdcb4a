/*
 * Delegate signature for handlers of timer events carrying TimerEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void TimerEventHandler(object sender, TimerEventArgs e);
}
