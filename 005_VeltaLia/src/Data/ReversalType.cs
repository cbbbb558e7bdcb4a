/*
 * Reversal amount given in percent or in ticks.
 */
namespace VeltaLia.Data
{
	public enum ReversalType
	{
		Percent,
		Tick
	}
}
