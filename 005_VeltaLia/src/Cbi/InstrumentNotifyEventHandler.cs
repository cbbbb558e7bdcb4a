/*
 * Delegate signature for instrument notifications carrying InstrumentNotifyEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void InstrumentNotifyEventHandler(object sender, InstrumentNotifyEventArgs e);
}
