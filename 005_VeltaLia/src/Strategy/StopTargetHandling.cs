/*
 * ByStrategyPosition is 0 and the default value; PerEntryExecution is 1.
 */
namespace VeltaLia.Strategy
{
	public enum StopTargetHandling
	{
		ByStrategyPosition = 0,
		PerEntryExecution,
	}
}
