/*
 * Three stop-order choices numbered 0 to 2; SubmitAsIs is the default.
 */
namespace VeltaLia.Server
{
	public enum TSStopOrderHandling
	{
		SubmitAsIs = 0,
		Convert2StopLimit,
		SubmitAsSimStop
	}
}
