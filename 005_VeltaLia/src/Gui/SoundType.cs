/*
 * Sound event kinds, covering connection changes, order and fill events, and auto-trade actions.
 */
namespace VeltaLia.Gui
{
	public enum SoundType
	{
		Announcement,
		AutoBreakEven,
		AutoChase,
		AutoTrail,
		Connected,
		ConnectionLost,
		OrderPending,
		OrderCancelled,
		OrderFilled,
		PositionClosed,
		Reversing,
		StopFilled,
		TargetFilled
	}
}
