/*
 * Order types with implicit values from zero; Unknown is pinned at 99.
 */
namespace VeltaLia.Cbi
{
	public enum OrderType
	{
		Market,
		Limit,
		Stop,
		StopLimit,
		Unknown = 99
	}
}
