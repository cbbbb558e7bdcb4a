/*
 * Delegate signature for crosshair change events carrying CrosshairChangedEventArgs.
 */
namespace VeltaLia.Gui
{
	public delegate void CrossHairChangedEventHandler(object sender, CrosshairChangedEventArgs e);
}
