/*
 * Delegate for custom assembly compiled events carrying plain EventArgs.
 */
namespace VeltaLia.Gui
{
	public delegate void CustomAssemblyCompiledEventHandler(object sender, System.EventArgs e);
}
