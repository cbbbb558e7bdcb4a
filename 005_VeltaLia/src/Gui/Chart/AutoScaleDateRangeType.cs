/*
 * Auto-scale date range: screen range, or entire range of series only.
 */
namespace VeltaLia.Gui.Chart
{
	public enum AutoScaleDateRangeType
	{
		ScreenDateRange,
		EntireDateRangeSeriesOnly
	}
}
