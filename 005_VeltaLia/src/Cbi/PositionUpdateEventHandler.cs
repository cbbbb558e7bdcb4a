/*
 * Delegate signature for position updates carrying PositionUpdateEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void PositionUpdateEventHandler(object sender, PositionUpdateEventArgs e);
}
