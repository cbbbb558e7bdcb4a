/*
 * Delegate signature for handlers of collection events carrying CollectionEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void CollectionEventHandler(object sender, CollectionEventArgs e);
}
