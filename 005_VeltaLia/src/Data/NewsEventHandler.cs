/*
 * Delegate signature for handlers of news events carrying NewsEventArgs.
 */
namespace VeltaLia.Data
{
	public delegate void NewsEventHandler(object sender, NewsEventArgs e);
}
