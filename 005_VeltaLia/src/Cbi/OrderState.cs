/*
 * Order states with implicit values from zero; Unknown is pinned at 99.
 */
namespace VeltaLia.Cbi
{
	public enum OrderState
	{
		Accepted,
		Cancelled,
		Filled,
		Initialized,
		PartFilled,
		PendingCancel,
		PendingChange,
		PendingSubmit,
		Rejected,
		Working,
		Unknown = 99
	}
}
