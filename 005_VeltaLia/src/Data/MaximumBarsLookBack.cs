/*
 * Look-back limit for bars: 256 or infinite.
 */
namespace VeltaLia.Data
{
	public enum MaximumBarsLookBack
	{
		TwoHundredFiftySix,
		Infinite
	}
}
