/*
 * Ways to get high, low and close values, hidden from COM clients.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	[ComVisible(false)]
	public enum HLCCalculationMode
	{
		CalcFromIntradayData,
		DailyBars,
		UserDefinedValues
	}
}
