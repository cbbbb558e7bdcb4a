using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	[ComVisible(false)]
	public enum PriceType
	{
		/// <summary>
		/// Close is 0, so an unset PriceType reads as Close.
		/// </summary>
		Close,
		High,
		Low,
		Median,
		Open,
		Typical,
		Weighted,
		/// <summary>
		/// No price type given (an input that is not a price series)
		/// </summary>
		Unknown
	}
}
