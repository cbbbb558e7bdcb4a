/*
 * AllEntries is 0 and the default value; UniqueEntries is 1.
 */
namespace VeltaLia.Strategy
{
	public enum EntryHandling
	{
		AllEntries = 0,
		UniqueEntries,
	}
}
