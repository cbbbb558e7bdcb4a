/*
 * Horizontal gridline spacing measured in ticks or in points.
 */
namespace VeltaLia.Gui.Chart
{
	public enum HorizontalGridlinesIntervalType
	{
		Ticks,
		Points
	}
}
