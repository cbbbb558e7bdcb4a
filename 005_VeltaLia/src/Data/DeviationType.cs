/*
 * Deviation measured in percent or in points, hidden from COM.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	[ComVisible(false)]
	public enum DeviationType
	{
		Percent,
		Points
	}
}
