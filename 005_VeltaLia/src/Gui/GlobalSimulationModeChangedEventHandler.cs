/*
 * Delegate signature for global simulation mode changes carrying
 * GlobalSimulationModeChangedEventArgs.
 */
namespace VeltaLia.Gui
{
	public delegate void GlobalSimulationModeChangedEventHandler(object sender, GlobalSimulationModeChangedEventArgs e);
}
