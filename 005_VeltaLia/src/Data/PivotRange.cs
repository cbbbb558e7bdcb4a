/*
 * Pivot ranges: daily, weekly or monthly, hidden from COM.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	[ComVisible(false)]
	public enum PivotRange
	{
		Daily,
		Weekly,
		Monthly
	}
}
