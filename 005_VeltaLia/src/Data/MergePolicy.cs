/*
 * Policies for merging data series, hidden from COM clients.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	[ComVisible(false)]
	public enum MergePolicy
	{
		DoNotMerge,
		MergeBackAdjusted,
		MergeNonBackAdjusted,
		UseGlobalSettings
	}
}
