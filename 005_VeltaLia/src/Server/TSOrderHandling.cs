/*
 * SubmitMarketOrder is explicitly 0, so it is the default; others follow.
 */
namespace VeltaLia.Server
{
	public enum TSOrderHandling
	{
		SubmitMarketOrder = 0,
		SubmitAsIs,
		SubmitAndForget
	}
}
