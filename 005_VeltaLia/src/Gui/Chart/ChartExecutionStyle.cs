/*
 * How executions are plotted: not at all, markers, or text and marker.
 */
namespace VeltaLia.Gui.Chart
{
	public enum ChartExecutionStyle
	{
		DoNotPlot,
		MarkersOnly,
		TextAndMarker
	}
}
