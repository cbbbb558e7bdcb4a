/*
 * Delegate signature for handlers of dictionary events carrying DictionaryEventArgs.
 */
namespace VeltaLia.Cbi
{
	public delegate void DictionaryEventHandler(object sender, DictionaryEventArgs e);
}
