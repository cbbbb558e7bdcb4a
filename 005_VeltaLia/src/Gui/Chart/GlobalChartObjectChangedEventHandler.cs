/*
 * Delegate signature for global chart object changes carrying GlobalChartObjectChangedEventArgs.
 */
namespace VeltaLia.Gui.Chart
{
	public delegate void GlobalChartObjectChangedEventHandler(object sender, GlobalChartObjectChangedEventArgs e);
}
