/*
 * Lifetime stages: initialized, running in real time, or terminated.
 */
namespace VeltaLia.Cbi
{
	public enum LifeTimeStatus
	{
		Initialized,
		RealTime,
		Terminated
	}
}
