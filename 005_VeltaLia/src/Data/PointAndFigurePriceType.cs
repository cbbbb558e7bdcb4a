/*
 * Point and figure price basis: close, or highs and lows.
 */
namespace VeltaLia.Data
{
	public enum PointAndFigurePriceType
	{
		Close,
		HighsAndLows
	}
}
