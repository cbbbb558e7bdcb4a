/*
 * Change kinds for chart objects: added, moved or removed.
 */
namespace VeltaLia.Gui.Chart
{
	public enum ChangedAction
	{
		Added,
		Moved,
		Removed
	}
}
