/*
 * Two column kinds: BarGraph is 0 and the default, Regular 1.
 */
namespace VeltaLia.MarketAnalyzer
{
	public enum ColumnType
	{
		BarGraph,
		Regular
	}
	
}
