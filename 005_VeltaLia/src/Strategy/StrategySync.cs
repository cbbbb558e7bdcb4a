/*
 * SubmitImmediately is 0 and the default value; WaitUntilFlat is 1.
 */
namespace VeltaLia.Strategy
{
	public enum StrategySync
	{
		SubmitImmediately = 0,
		WaitUntilFlat,
	}
}
