/*
 * Delegate signature for handlers of account updates carrying AccountUpdateEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void AccountUpdateEventHandler(object sender, AccountUpdateEventArgs e);
}
