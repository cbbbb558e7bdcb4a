/*
 * Delegate signature for master instrument selection carrying MasterInstrumentSelectedEventArgs.
 */
namespace VeltaLia.Gui
{
	public delegate void MasterInstrumentSelectedEventHandler(object sender, MasterInstrumentSelectedEventArgs e);
}
