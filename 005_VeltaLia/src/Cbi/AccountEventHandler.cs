/*
 * Delegate signature for handlers of account events carrying AccountEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void AccountEventHandler(object sender, AccountEventArgs e);
}
