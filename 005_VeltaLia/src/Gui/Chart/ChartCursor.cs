/*
 * Chart cursor modes with explicit values zero to three.
 */
namespace VeltaLia.Gui.Chart
{
	public enum ChartCursor
	{
		CrossHair = 0,
		GlobalCrossHair = 1,
		Order = 2,
		Pointer = 3
	}
}
