/*
 * Gann fan directions with explicit values zero to three.
 */
namespace VeltaLia.Gui.Chart
{
	public enum GannFanDirection
	{
		UpLeft = 0,
		UpRight = 1,
		DownLeft = 2,
		DownRight = 3
	}
}
